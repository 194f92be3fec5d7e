/*
 * Checks for resources added since the last run and refreshes the resource collections that
 * spNewResourceCollectionUpdateCheck reports as affected. OnSchedule gets the cutoff from
 * LastRunDate, reads three counts and then collection GUIDs, and passes any GUIDs to
 * UpdateCollections. A deadlock retries the whole pass; any other failure is logged, not thrown.
 */
using System;
using System.Runtime.InteropServices;
using Brareza.NS.ContextManagement;
using Brareza.NS.Exceptions;
using Brareza.NS.Logging;
using System.Data.SqlClient;
using Brareza.NS;

namespace Brareza.NS.StandardItems.Collection
{
	/// <summary>
	/// Placeholder for backwards compatability for old NewResourceCollectionUpdateSchedules
	/// </summary>
	[Serializable]
	[Guid("4F8F1D9D-B248-4854-861F-0127F7E3BDB8")]
    [Obsolete("Delta Collection Update Schedule handles this.")]
	public class NewResourceCollectionUpdateSchedule : CollectionUpdateSchedule
	{
		/// <summary>
		/// The same key goes to LastRunDate for the cutoff and to UpdateCollections, so the read
		/// and the update use one stored setting.
		/// </summary>
		private readonly string settingName = "NewResourceCollectionUpdateLastRunDate";		
		
		public NewResourceCollectionUpdateSchedule()
		{
		}

		public override void OnSchedule(string identifier)
		{
			Profile profile = new Profile("New Resource Collection Update Schedule");
			profile.Start();
			try
			{

				Common.GuidCollection resourceCollectionGuids = new Common.GuidCollection();

				int newResourceCount, newResourceResultCount, triggeredCount;

				System.DateTime lastRunDate = this.LastRunDate(settingName);

				using(DatabaseContext context = DatabaseContext.GetContext())
				{
					bool doRetry = false;
					int retryNumber = 0;					
					do
					{
						doRetry = false;
						try
						{
							using (SqlCommand command = (SqlCommand)context.CreateCommand())
							{
								command.CommandText = "spNewResourceCollectionUpdateCheck";
								command.CommandType = System.Data.CommandType.StoredProcedure;
								command.Parameters.Add("@LastRunDate", System.Data.SqlDbType.DateTime).Value = lastRunDate;

								using (SqlDataReader countReader = command.ExecuteReader())
								{
									if (countReader.Read())
									{
										// Columns are read by position: new resources, total
										// result rows (the "of {2}" in the log), then triggered
										// rows.
										newResourceCount = countReader.GetInt32(0);
										newResourceResultCount = countReader.GetInt32(1);
										triggeredCount = countReader.GetInt32(2);
									}
									else
									{
										throw new BrireRenException("New Resource Collection Update Check stored procedure did not return any results");
									}
				                
									// The second result set is read only when either count is
									// positive; otherwise the GUID list stays empty and the
									// verbose no-update message is logged.
									if (newResourceCount > 0 || triggeredCount > 0)
									{
										//run the query to get the collection guids
										countReader.NextResult();
				                    
										while (countReader.Read())
										{
											resourceCollectionGuids.Add(countReader.GetGuid(0));
										}
									}
								}
							}

							if (resourceCollectionGuids.Count > 0)
							{
								EventLog.ReportInfo(string.Format("Collection update: {0} new resource(s) detected. {3} new vResourceSummary row detected. Updating {1} of {2} collections.", newResourceCount, resourceCollectionGuids.Count, newResourceResultCount, triggeredCount), this.GetType().FullName);

								UpdateCollections(resourceCollectionGuids, settingName);
							}
							else
							{
								EventLog.ReportVerbose("Collection update: No new resources since last update. Not updating collections.", this.GetType().FullName);
							}


						}
						catch(SqlException sqlException)
						{
							if(sqlException.Number == ErrorCode.SQL_DEADLOCKVICTIM)
							{
								// The delay grows linearly: with a 500 ms setting, the first retry
								// waits 500 ms and the second 1000 ms. Once retryNumber reaches
								// DBDeadlockMaxRetries, the exception is dropped and execution
								// continues to WriteLegacyRegistryKey.
								doRetry = retryNumber < Configuration.Core.DBDeadlockMaxRetries;
								if(doRetry)
								{
									retryNumber += 1;
									System.Threading.Thread.Sleep(Configuration.Core.DBDeadlockDelayMSecs * retryNumber);
								}
							}
							else
							{
								// Other SQL errors leave the loop and reach the outer catch, so
								// WriteLegacyRegistryKey is skipped.
								throw;
							}
						}

					} while (doRetry);
				}

				WriteLegacyRegistryKey();

			}
			catch (Exception e)
			{
				EventLog.ReportError("Error occurred during collection updating: " + e.ToString(), this.GetType().FullName);
			}
			finally
			{
				profile.Stop();
				profile.Report();
			}
		}
	}
}
