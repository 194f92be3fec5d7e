using System;
using System.Data.Common;
using System.Data.SqlClient;

using Brareza.NS.ContextManagement;
using Brareza.NS.Logging;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Data;
using Brareza.NS.Configuration;
using Brareza.NS.ItemManagement;

namespace Brareza.NS.StandardItems.SoftwareDelivery
{
	/// <summary>
	/// Scheduled task to automatically unassign packages unused for a period of N days.
	/// </summary>
    [Serializable]
    [Guid("a9fa99ef-bfc3-4d02-93d9-801ba455ca44")]
    public class AutoUnassignPackageJob : Item, IItemScheduling
	{
        /// <summary>
        /// Constructs an default, uninitialized AutoUnassignPackageJob.
        /// <seealso cref="Item.Load"/>
        /// <seealso cref="Item.Save"/>
        /// </summary>
        public AutoUnassignPackageJob()
		{
            // empty
		}

	    /// <summary>
		/// Invokes unassignment of idle (N days not touched) packages.
		/// </summary>
		public override void OnSchedule(string identifier)
		{
			try
            {
                // A missing or non-numeric setting throws, and that is logged by the catch below.
                int numdays = int.Parse(Core.Settings["PkgSvrUnassignSites"].ToString());
				// A setting of 0 turns the job off, and the stored procedure is not run.
				if (numdays == 0)
					return;
				using (DatabaseContext dbcontext = DatabaseContext.GetContext())
				{
                    SqlCommand command = (SqlCommand)dbcontext.CreateCommand("spUnassignPackagesUnusedNDays");
					command.CommandType = System.Data.CommandType.StoredProcedure;
					// numdays is passed to the procedure as the idle period in days.
					command.Parameters.AddWithValue("@nWaitDaysPeriod", numdays);
					command.ExecuteNonQuery();
				}
			}
			catch (Exception e)
			{
				EventLog.ReportError("Unable to perform unassignment of auto-assigned packages (Exception: " + e.ToString() + ").", 
                                     MethodBase.GetCurrentMethod().ReflectedType.Name);
			}
		}
	}
}
