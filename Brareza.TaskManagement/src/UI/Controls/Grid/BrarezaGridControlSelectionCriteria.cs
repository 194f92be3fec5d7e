using System;

namespace Brareza.TaskManagement.UI.Controls.Grid
{
	/// <summary>
	/// The row the grid selects when it loads: the first whose DataColumn holds Value.
	/// </summary>
	[Serializable]
	public class BrarezaGridControlSelectionCriteria
	{
		public string DataColumn { get; set; }

		public string Value { get; set; }
	}
}
