/*
 * Wraps an IResource in the DelayLoadIItem base; each constructor only forwards to the base,
 * building it empty, from a Guid, or from an instance.
 */
using System;
using Brareza.NS.ItemManagement.DelayLoad;
using Brareza.Resource;


namespace Brareza.NS.StandardItems.Collection.Scoping
{
    [Serializable]
    internal class DelayLoadIResource : DelayLoadIItem<IResource>
    {
        public DelayLoadIResource() { }
        public DelayLoadIResource(Guid guid) : base(guid) { }
        public DelayLoadIResource(IResource instance) : base(instance) { }		
    }
}
