/*
 * A Guid-keyed object bag that carries the XmlDocument it was built with as its Argument.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using Brareza.Common.Collections.Generic;

namespace Brareza.NS.ItemManagement
{
    internal sealed class LegacyAccessCheckBag : NullableDictionary<Guid, object>, IAccessCheckBag<XmlDocument>
    {
        public LegacyAccessCheckBag(XmlDocument doc)
        {
            Argument = doc;
        }

        //
        // Properties
        //
        public XmlDocument Argument { get; private set; }

        /// <summary>
        /// The explicit dictionary indexer passes both reads and writes straight to the base class
        /// indexer.
        /// </summary>
        object IDictionary<Guid, object>.this[Guid key]
        {
            get
            {
                return base[key];
            }
            set
            {
                base[key] = value;
            }
        }
    }
}
