namespace Brareza.Common.UI.Controls
{
	/// <summary>
	/// Determines the style of the MessagePanel Control
	/// for the first message box.
	/// </summary>
	public enum PanelType
	{
		/// <summary>
		/// Style message in blue
		/// </summary>
		Status = 1,
		/// <summary>
		/// Style message in red
		/// </summary>
		Error = 2,
		/// <summary>
		/// Style message in orange
		/// </summary>
		Warning = 3,
		/// <summary>
		/// Style message black... No help icon or color.
		/// </summary>
		None = 4
	}
}
