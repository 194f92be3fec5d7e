using Brareza.Database.DataAccessLayer.Attributes;
using System;

namespace Brareza.NS.UI.Controls.DataAccessLayer
{
	/// <summary>
	/// Represents a SharedSchedule item used to parse data from database
	/// </summary>
    public class ScheduleItem
	{
		/// <summary>
		/// Column 0 of the stored procedure result maps to Guid and column 1 to Name; reordering
		/// the result columns breaks this mapping.
		/// </summary>
		[ColumnNumberAttribute(0)]
		public Guid Guid;
		[ColumnNumberAttribute(1)]
		public string Name;
	}
}
