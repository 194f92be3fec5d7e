namespace Brareza.NS.ItemManagement
{
	/// <summary>
	/// Enum that defines the type of item the item action is
	/// dedicated towards.
	/// </summary>
	public enum ItemActionTarget
	{
		/// <summary>
		/// Calls the ItemAction.IniItem.OnItemActionCallback function
		/// </summary>
		ItemCallback = 1,
		/// <summary>
		/// Opens up the target page in a modal dialog box
		/// </summary>
		ModalDialog = 2,
		/// <summary>
		/// Opens up the target page in a new window and sets the target page name to "_targetPageName"
		/// </summary>
		NewWindow = 4,
		/// <summary>
		/// //Opens up the target page in a new window and sets the target page name to "Data"
		/// </summary>
		NamedWindow = 5,

		/// <summary>
		/// Opens up the target page in the same window only in the javascript window.open
		/// </summary>
		VirtualWindow = 6,
		/// <summary>
		/// Opens up the target page in a new window and forces a new window to be opened instead of reusing
		/// </summary>
		ForceNewWindow = 7
	}
}
