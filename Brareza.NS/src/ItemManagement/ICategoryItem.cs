using System.Runtime.InteropServices;

namespace Brareza.NS.ItemManagement
{
	/// <summary>
	/// An item that is a presentation category of the console, under which a product places the items it can create.
	/// </summary>
	[Guid("3C8E5A21-6F4B-4D17-A0B9-2E7D1C5F8A63")]
	public interface ICategoryItem : IItem
	{
	}
}
