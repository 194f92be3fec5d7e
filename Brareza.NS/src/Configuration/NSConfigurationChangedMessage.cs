/*
 * Base for configuration-change messages; each instance, including every subclass here, starts at
 * VeryHigh priority.
 */
using System;
using System.Runtime.InteropServices;
using Brareza.NS.Messaging;

namespace Brareza.NS.Configuration
{
    [Guid( "C16CE475-2D05-4f8b-8144-982DBB760531" )]
    public class NSConfigurationChangedMessage : NSMessage
    {
        public NSConfigurationChangedMessage()
        {
            Priority = NSMessagePriority.VeryHigh;
        }
    }
}
