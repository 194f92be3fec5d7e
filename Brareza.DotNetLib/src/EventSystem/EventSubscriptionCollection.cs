/*
 * Dictionary keyed by Type, each entry holding a `BrarezaEventDelegateCollection`. The protected
 * constructor lets the base dictionary restore its contents during deserialization.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Brareza.DotNetLib.EventSystem
{
    [Serializable]
    public class EventSubscriptionCollection : Dictionary<Type, BrarezaEventDelegateCollection>
    {
        public EventSubscriptionCollection()
        {
        }

        protected EventSubscriptionCollection(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
