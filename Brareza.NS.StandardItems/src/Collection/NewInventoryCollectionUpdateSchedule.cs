/*
 * Runs as a scheduled job that asks the database which resources have received inventory since the
 * last run, and passes their guids to the inherited UpdateCollections. The stored procedure
 * spNewInventoryCollectionUpdateCheck is given the last run date. It returns a summary row, then a
 * second result set of resource guids when that row reports affected rows. SQL deadlocks cause the
 * whole check to be retried a limited number of times with a growing delay. Every other failure is
 * logged rather than thrown, and the run is timed by a Profile.
 */
using System;
using System.Data.SqlClient;
using Brareza.Common;
using Brareza.NS.Logging;
using Brareza.NS.ContextManagement;
using Brareza.NS.Exceptions;
using Brareza.NS.Configuration;
using System.Threading;
using System.Runtime.InteropServices;

namespace Brareza.NS.StandardItems.Collection
{
	[GuidAttribute("A4519B4B-4D5B-4CD4-A534-965A8A8EC4E5"), Serializable]
	[Obsolete("Delta Collection Update Schedule handles this.")]
	public class NewInventoryCollectionUpdateSchedule : CollectionUpdateSchedule
	{
		/// <summary>
		/// The same key is passed to LastRunDate, which supplies the cutoff date sent to the check,
		/// and to UpdateCollections, so both calls refer to one stored setting.
		/// </summary>
		private readonly string settingName = "NewInventoryCollectionUpdateLastRunDate";

		public NewInventoryCollectionUpdateSchedule()
		{
		}

		public override void OnSchedule(string identifier)
		{
			Profile profile = new Profile("New Inventory Collection Update Schedule");
			profile.Start();
			try
			{
				GuidCollection newInventoryResources = new GuidCollection();
				DateTime processDate = LastRunDate(settingName);

				// do the database check and update collections
				using (DatabaseContext context = DatabaseContext.GetContext())
				{
					bool retry = false;
					int retries = 0;

					do
					{
						retry = false;

						try
						{
							int rowsAffected;
							int resourceCount;
							using (SqlCommand command = (SqlCommand)context.CreateCommand())
							{
								command.CommandText = "spNewInventoryCollectionUpdateCheck";
								command.CommandType = System.Data.CommandType.StoredProcedure;
								command.Parameters.Add("@LastRunDate", System.Data.SqlDbType.DateTime).Value = processDate;

								using (SqlDataReader reader = command.ExecuteReader())
								{

									// read the resultset
									if (reader.Read())
									{
										// Column 0 is the count of affected rows and column 1 the
										// resource count. Both are used only in the log message
										// and in the decision below.
										rowsAffected = reader.GetInt32(0);
										resourceCount = reader.GetInt32(1);
									}
									else
										throw new BrireRenException("New Inventory Collection Update Check stored procedure did not return any results");

									// The guid list is read only when the summary reports affected
									// rows. With zero, the second result set is never read.
									if (rowsAffected > 0)
									{
										// read the resource list
										reader.NextResult();
										while (reader.Read())
											newInventoryResources.Add(reader.GetGuid(0));
									}
								}
							}

							if (rowsAffected > 0)
							{
								EventLog.ReportInfo(String.Format("Collection update: {0} resource(s) have new inventory. Updating {1} of {2} collections.", rowsAffected, newInventoryResources.Count, resourceCount), this.GetType().FullName);

								// and update collections
								UpdateCollections(newInventoryResources, settingName);
							}
							else
							{
								EventLog.ReportVerbose("Collection update: No inventory received since last collection update. Not updating collections.", this.GetType().FullName);
							}
						}
						catch (SqlException sx)
						{
							if (sx.Number == ErrorCode.SQL_DEADLOCKVICTIM)
							{
								// The delay grows linearly. With a delay of 500 ms and three
								// allowed retries, the waits are 500, 1000 and 1500 ms. Once
								// retries reaches the maximum, retry is false and the loop ends
								// without rethrowing, so execution continues to the registry
								// write.
								retry = retries < Core.DBDeadlockMaxRetries;
								if (retry)
								{
									// retry the operation after a delay					
									retries++;
									Thread.Sleep(Core.DBDeadlockDelayMSecs * retries);
								}
							}
							else
							{
								// Any SQL error other than a deadlock leaves the loop and is
								// logged by the outer catch, so OnSchedule itself does not throw.
								throw;
							}
						}
					} //retry
					while (retry);
				}

				// tell the collection membership processor that it should stop performing 
				// data classification when a collection update is running
				WriteLegacyRegistryKey();
			}
			catch (Exception cx)
			{
				EventLog.ReportError("Error occurred during collection updating: " + cx.ToString(), this.GetType().FullName);
			}
			finally
			{
				// This runs on success and on error, so the timing of every run is reported.
				profile.Stop();
				profile.Report();
			}
		}
	}
}
