/*
 * Declares the stored-procedure contract that loads shared schedules into ScheduleItem rows.
 */
using Brareza.Database.DataAccessLayer.Attributes;
using Brareza.NS.DataAccessLayer;
using System.Collections.Generic;

namespace Brareza.NS.UI.Controls.DataAccessLayer
{
    /// <summary>
    /// DAL for the Scheduling Control
    /// </summary>
    public abstract class SchedulingControlDAL : DataAccessLayer<SchedulingControlDAL>
	{
		#region Stored procedures
		/// <summary>
		/// Result rows map into ScheduleItem by its column attributes: Guid from column 0, Name
		/// from column 1.
		/// </summary>
		public abstract List<ScheduleItem> spGetSharedSchedules(string Culture);
		#endregion
	}
}
