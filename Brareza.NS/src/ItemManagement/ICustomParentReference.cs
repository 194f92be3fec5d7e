using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace Brareza.NS.ItemManagement
{
	/// <exclude />
	[Guid("9F47B7AB-8366-446C-B22D-6E134804A9FC")]
	public interface ICustomParentReference
	{
		/// <summary>
		/// Package files.
		/// </summary>
		ICollection<Guid> ParentItemGuids
		{
			// The guids of the parents that reference this item as a child.
			get;
		}

		/// <summary>
		/// Should be package deletable. (This must use -1. So it can't be enum.)
		/// </summary>
		bool AllowChildDeletion
		{
			// When this is true, the parents do not block deletion of the child item.
			get;
		}
	}
}
