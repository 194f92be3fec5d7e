namespace Brareza.NS.ItemManagement
{
	/// <exclude />
	public interface IItemDeleteCustomAction
	{
		/// <exclude />
		bool CanDeleteItem(IItem item);
	}
}
