using System;
using Brareza.NS.ItemManagement;
using Brareza.NS.ItemManagement.DelayLoad;

namespace Brareza.NS.ResourceManagement.DelayLoad
{
	// A resource known by guid and loaded on first use.
	[Serializable]
	public class DelayLoadResource : DelayLoadIItem<Resource>
	{
		public DelayLoadResource()
		{
		}

		public DelayLoadResource(Guid guid) : base(guid)
		{
		}

		public DelayLoadResource(Guid guid, ItemLoadFlags flags) : base(guid, flags)
		{
		}
	}
}
