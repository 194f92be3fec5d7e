using System;
using System.Runtime.InteropServices;

namespace Brareza.NS.ItemManagement
{
	/// <exclude />
	[Guid("77BD6AEF-5BFB-4716-98DF-ECE28CA80851")]
	public interface IItemReference: IItem
	{
		/// <exclude />
		ItemReferenceCollection References { get; }
	}
}
