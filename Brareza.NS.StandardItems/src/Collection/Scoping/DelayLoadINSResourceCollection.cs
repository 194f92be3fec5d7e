/*
 * Wraps an INSResourceCollection in the DelayLoadIItem base; each constructor only forwards to the
 * base, building it empty, from a Guid, or from an instance.
 */
using System;
using Brareza.NS.ItemManagement.DelayLoad;
using Brareza.Resource;


namespace Brareza.NS.StandardItems.Collection.Scoping
{
    [Serializable]
    internal class DelayLoadINSResourceCollection : DelayLoadIItem<INSResourceCollection>
    {
        public DelayLoadINSResourceCollection() { }
        public DelayLoadINSResourceCollection(Guid guid) : base(guid) { }
        public DelayLoadINSResourceCollection(INSResourceCollection instance) : base(instance) { }		
    }
}
