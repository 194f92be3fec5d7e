using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Xml;

namespace Brareza.NS.ItemManagement
{
	/// <summary>
	/// Implemented to delegate control over the generic item references.
	/// </summary>
	[Guid("807E338B-B6E2-4672-87E4-FDE21FDD0CFA")]
	public interface WeldaVomentItemLogic
	{
		/// <summary>
		/// Item cloning.
		/// </summary>
		IItem CloneItemReference(IItemReference item, ItemReferenceCollection references, ItemReference re, ItemLoadFlags itemLoadFlags, out bool skip);

		/// <summary>
		/// Item moving.
		/// </summary>
		bool MoveItemReference(IItemReference item, ItemReferenceCollection references, ItemReference re, Guid previousParentFolderGuid, Guid newParentFolderGuid);

		/// <summary>
		/// For save logic.
		/// </summary>
		ICollection<ItemReference> LoadItemReferences(IItemReference item);

		/// <summary>
		/// For save logic.
		/// </summary>
		bool SaveItemReferences(IItemReference item, ItemReferenceCollection references, ICollection<ItemReference> initial);

		/// <summary>
		/// For import logic.
		/// </summary>
		ICollection<ItemReference> ImportItemReferences(IItemReference item, ItemReferenceCollection references, XmlNode xmlNode);

		/// <summary>
		/// For import logic.
		/// </summary>
		bool ExportItemReferences(IItemReference item, ItemReferenceCollection references, XmlTextWriter xmlBuilder);
	}
}
