namespace Brareza.NS.ItemManagement
{
	/// <summary>
	/// States of an item's lifetime that its own code asks about.
	/// </summary>
	public static class InternalItemStateExtension
	{
		/// <summary>
		/// The item's last save created it.
		/// </summary>
		public static bool InCreate(IItem item)
		{
			Item concrete = item as Item;
			return concrete != null && concrete.SaveCreated;
		}
	}
}
