using System;
using System.Runtime.InteropServices;

using Brareza.NS;
using Brareza.NS.ItemManagement;
using Brareza.NS.ResourceManagement;
using Brareza.Resource;

namespace Brareza.AssetContractCommon.Types
{
	// Resource Item for custom Resource Type being used in the Catalog

	[Serializable]
	[Guid("F7BA8798-5B8D-4f3f-8662-AC3BA9B10538")]
	public class UserDefinedResourceItem : ResourceItem
	{
		/// <summary>
		/// Adds no members; the type and its COM Guid are what set custom catalog items apart from
		/// ResourceItem.
		/// </summary>
		public UserDefinedResourceItem() {}
	}
}
