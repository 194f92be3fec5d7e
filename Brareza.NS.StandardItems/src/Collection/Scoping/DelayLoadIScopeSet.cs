using System;
using Brareza.NS.ItemManagement;
using Brareza.NS.ItemManagement.DelayLoad;
using Brareza.NS.Scoping;


namespace Brareza.NS.StandardItems.Collection.Scoping
{
    /// <summary>
    /// Holds either a Guid, so the scope set can be loaded on demand, or an instance that is already
    /// loaded.
    /// </summary>
    [Serializable]
    internal class DelayLoadIScopeSet : DelayLoadIItem<IScopeSet>
    {
        public DelayLoadIScopeSet() { }
        public DelayLoadIScopeSet(Guid guid) : base(guid) { }
        public DelayLoadIScopeSet(Guid guid, ItemLoadFlags flags) : base(guid, flags) { }
        public DelayLoadIScopeSet(IScopeSet instance) : base(instance) { }
    }
}
