using System;
using System.Runtime.InteropServices;
using Brareza.NS.ItemManagement;
using Brareza.NS.ItemManagement.DelayLoad;

namespace Brareza.NS.StandardItems.Collection.Scoping
{
    /// <summary>
    /// Represents an IResourceCollection that is delay loaded. This can improve performance because objects that hold
    /// references to IResourceCollections can be constructed and cached without actually retrieving the IResourceCollection
    /// from the cache.
    /// 
    /// This class should never be used directly.
    /// </summary>
    [Serializable]
    internal class DelayLoadIResourceCollection : DelayLoadIItem<IResourceCollection>
    {
        /// <summary>
        /// the parameter-less constructor (for use in serialization, others should never need to call it)
        /// </summary>
        public DelayLoadIResourceCollection() : base() { }

        /// <summary>
        /// Construct a delay loader for an IResourceCollection by its guid
        /// </summary>
        public DelayLoadIResourceCollection(Guid guid) : base(guid) { }

        /// <summary>
        /// Construct a delay loader for an IResourceCollection by its actual instance.
        /// </summary>
        public DelayLoadIResourceCollection(IResourceCollection instance)
            : base(instance)
        {
        }
    }
}
