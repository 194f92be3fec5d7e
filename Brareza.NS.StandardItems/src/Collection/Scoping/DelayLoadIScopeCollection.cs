using System;
using Brareza.NS.ItemManagement;
using Brareza.NS.ItemManagement.DelayLoad;
using Brareza.NS.Scoping;


namespace Brareza.NS.StandardItems.Collection.Scoping
{
    /// <summary>
    /// Holds either a Guid, so the scope collection can be loaded on demand, or an instance that is already
    /// loaded.
    /// </summary>
    [Serializable]
    internal class DelayLoadIScopeCollection : DelayLoadIItem<IScopeCollection>
    {
        public DelayLoadIScopeCollection() { }
        public DelayLoadIScopeCollection(Guid guid) : base(guid) { }
        public DelayLoadIScopeCollection(Guid guid, ItemLoadFlags flags) : base(guid, flags) { }
        public DelayLoadIScopeCollection(IScopeCollection instance) : base(instance) { }
    }
}
