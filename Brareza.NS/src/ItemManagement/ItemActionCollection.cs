using System.Collections.ObjectModel;

namespace Brareza.NS.ItemManagement
{
	/// <summary>
	/// The item actions that apply to an item.
	/// </summary>
	public class ItemActionCollection : Collection<IItemAction>
	{
	}
}
