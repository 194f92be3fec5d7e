/*
 * Exposes a read-only HierarchyEditablePropertyCollection for the implementing item.
 */
namespace Brareza.NS.ItemManagement
{
	/// <exclude />
	public interface IItemHierarchyEditable
	{
		/// <exclude />
		HierarchyEditablePropertyCollection HierarchyEditableProperties
		{
			get;
		}
	}
}
