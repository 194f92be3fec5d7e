/*
 * On each scheduled run, reads inventory summary rows from a stored procedure and loads them into
 * a summary data class, each row attributed to the configured NS resource. Rows are first
 * collected in full into a DataClassRows set while the database context is open, then loaded in
 * one call after it is disposed. Every exception is logged instead of rethrown, and an unset
 * resource GUID ends the run before any database work.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Runtime.InteropServices;
using Brareza.NS.ItemManagement;
using Brareza.NS.Logging;
using Brareza.NS.Utilities;
using Brareza.NS.StandardItems.Policies;
using Brareza.NS.Configuration;
using Brareza.NS.ResourceManagement;
using Brareza.NS.ContextManagement;

namespace Brareza.NS.StandardItems
{
	[Guid("E4236A19-1F77-47ea-A66A-F878C222D514")]
	public class ResourceSummaryUpdate : Policy, IItemScheduling, IItem
	{
		#region IItemScheduling
		public override void OnSchedule(string identifier)
		{
			// Runs the update directly; the base OnSchedule is not invoked.
			UpdateResourceInventorySummary();
		}
		#endregion

		public void UpdateResourceInventorySummary()
		{
			try
			{
				Guid nsResourceGuid = Configuration.Core.NSResourceGuid;
				// An empty GUID ends the run silently, with no log entry.
				if (nsResourceGuid == Guid.Empty) return;
				DataClassRows rows = new DataClassRows(true);

				using (DatabaseContext context = DatabaseContext.GetContext())
				{
					IDbCommand cmd = null;
					IDataReader rdr = null;
					try
					{
						cmd = context.CreateCommand();
						cmd.CommandText = "exec spGetResourceInventorySummary";
						// Allows the procedure up to 1800 seconds, thirty minutes.
						cmd.CommandTimeout = 1800;
						// Columns are read by name, and a NULL in any of them makes the matching
						// Get call throw, ending the run in the outer catch.
						using (rdr = cmd.ExecuteReader())
						{
							while (rdr.Read())
							{
								DataClassRow row = new DataClassRow();
								row.ResourceGuid = nsResourceGuid;
								row.AddColumn(new DataClassColumn("LocalServerName", rdr.GetString(rdr.GetOrdinal("LocalServerName"))));
								row.AddColumn(new DataClassColumn("ServerName", rdr.GetString(rdr.GetOrdinal("ServerName"))));
								row.AddColumn(new DataClassColumn("ResourceTypeName", rdr.GetString(rdr.GetOrdinal("ResourceTypeName"))));
								row.AddColumn(new DataClassColumn("DataClassName", rdr.GetString(rdr.GetOrdinal("DataClassName"))));
								row.AddColumn(new DataClassColumn("ResourceCount", rdr.GetInt32(rdr.GetOrdinal("ResourceCount")).ToString()));
								row.AddColumn(new DataClassColumn("TotalRows", rdr.GetInt32(rdr.GetOrdinal("TotalRows")).ToString()));
								// Dates use a fixed invariant format with a T separator, so the
								// text does not depend on server culture.
								row.AddColumn(new DataClassColumn("FirstCreated", rdr.GetDateTime(rdr.GetOrdinal("FirstCreated")).ToString("yyyy-MM-ddTHH\\:mm\\:ss", System.Globalization.CultureInfo.InvariantCulture)));
								row.AddColumn(new DataClassColumn("LastUpdated", rdr.GetDateTime(rdr.GetOrdinal("LastUpdated")).ToString("yyyy-MM-ddTHH\\:mm\\:ss", System.Globalization.CultureInfo.InvariantCulture)));
								row.AddColumn(new DataClassColumn("LocalServerGuid", rdr.GetGuid(rdr.GetOrdinal("LocalServerGuid")).ToString()));
								row.AddColumn(new DataClassColumn("ServerGuid", rdr.GetGuid(rdr.GetOrdinal("ServerGuid")).ToString()));
								row.AddColumn(new DataClassColumn("ResourceTypeGuid", rdr.GetGuid(rdr.GetOrdinal("ResourceTypeGuid")).ToString()));
								row.AddColumn(new DataClassColumn("DataClassGuid", rdr.GetGuid(rdr.GetOrdinal("DataClassGuid")).ToString()));
								rows.Add(row);
							}
						}
					}
					finally
					{
						// The reader is already closed by its using block when the command is
						// disposed here.
						if (cmd != null)
						{
							cmd.Dispose();
						}
					}
				}

				// The target data class is fetched by a fixed GUID and cast to DataClass, so an
				// item of another type there makes the cast throw.
				IItem summaryDataClass = Item.GetItem(new Guid("1143249F-C128-4572-9804-42FD8407AFFA"));
				// All collected rows load in one call; if the procedure returned no rows, an empty
				// set is passed.
				DataClassRowCollection.LoadData((DataClass)summaryDataClass, rows);

			}
			catch (Exception ex)
			{
				// Catching every exception after logging it means OnSchedule itself never throws.
				EventLog.ReportException("Failed to update inventory summary", ex);
			}
		}
	}
}
