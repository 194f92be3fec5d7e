using System;

namespace Brareza.NS.ResourceManagement
{
	// Raised before a resource is merged into the target resource; Item is the resource merged away.
	public class BeforeResourceMergeEventArgs : EventArgs
	{
		public BeforeResourceMergeEventArgs(Guid item)
		{
			Item = item;
		}

		public Guid Item { get; private set; }
	}
}
