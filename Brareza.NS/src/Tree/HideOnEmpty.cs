namespace Brareza.NS.Tree
{
	#region enum IHideOnEmpty

	/// <summary>
	/// Called to determine when to hide container nodes that are empty.
	/// </summary>
	public enum HideOnEmpty
	{
		/// <summary>
		/// Always hide the i[OnEmpty] node,
		/// </summary>
		Always = 0,
		/// <summary>
		/// Hide node if the tree or tree fragment does not contain a known permitted resource.
		/// </summary>
		HiddenOnEmptyItems = 1,
		/// <summary>
		/// Hide node if the tree or tree fragment does not contain any nodes.
		/// </summary>
		Never = 2
	}
	#endregion
	

}
