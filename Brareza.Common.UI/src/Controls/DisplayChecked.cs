namespace Brareza.Common.UI.Controls
{
	/// <summary>
	/// DisplayChecked enumerates the possible settings of the ASPxDataGrid DisplayChecked property
	/// </summary>
	public enum DisplayChecked
	{ 
		/// <summary>
		/// Display all rows of the grid, whether they checked or not.
		/// </summary>
		All, 

		/// <summary>
		/// Display only the checked rows of the grid.
		/// </summary>
		Checked,

		/// <summary>
		/// Display only the unchecked rows of the grid.
		/// </summary>
		Unchecked
	};
}
