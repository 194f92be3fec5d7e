/*
 * Runs a scheduled check that asks the database whether any policies changed since the last run
 * and, if so, updates the collections it names. OnSchedule holds a lock while OnSchedule_Impl
 * reads the last-run date stored under settingName and calls a stored procedure, retrying on
 * deadlock. It then collects collection Guids from the procedure's second result set and passes
 * them to UpdateCollections under the same setting name. Errors are logged rather than thrown.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Runtime.InteropServices;
using Brareza.Common;
using Brareza.Database;
using Brareza.NS.Configuration;
using Brareza.NS.ContextManagement;
using Brareza.NS.Exceptions;
using Brareza.NS.ItemManagement;
using Brareza.NS.Logging;

namespace Brareza.NS.StandardItems.Collection
{
	[Serializable, Guid("936FECA2-0BF6-435e-9164-B53B7DCC3662")]
	public class PolicyChangeCollectionUpdateSchedule : CollectionUpdateSchedule
	{


		#region Constructors and Destructors
		/// <summary>
		/// Empty constructor
		/// </summary>
		public PolicyChangeCollectionUpdateSchedule()
		{
		}
		#endregion

		#region ScheduledAbstractItem Implementation
		/// <summary>
		/// Called when the appropriate scheduler calls into NS with the predefined or custom
		/// schedule identifier.
		/// </summary>
		/// <param name="identifier">Any schedule identifier</param>
		public override void OnSchedule(string identifier)
		{
			// The lock is on the base type rather than this subclass, so this run is serialized
			// with any other code that locks typeof(CollectionUpdateSchedule).
			lock (typeof(CollectionUpdateSchedule))
			{
				OnSchedule_Impl(identifier);
			}
		}
		#endregion

		#region collection property overrides
		private readonly string settingName = "PolicyChangeCollectionUpdateLastRunDate";
		#endregion

		private void OnSchedule_Impl(string identifier)
		{
			Profile collectionSchedProfile = new Profile("Policy Changed Collection Update Schedule");
			collectionSchedProfile.Start();
			try
			{
				int numUpdatedResources = 0;
				int numCollections = 0;
				GuidCollection collectionGuids = new GuidCollection();

				DateTime lastRunDate = LastRunDate (settingName);
				using (DatabaseContext context = DatabaseContext.GetContext())
				{
					DatabaseContext.PerformWithDeadlockRetry(Core.DBDeadlockMaxRetries, delegate (IDatabaseContext localContext) {
						using (SqlCommand command = (SqlCommand)localContext.CreateCommand())
						{
							command.CommandText = "spPolicyChangedCollectionUpdateCheck";
							command.CommandType = CommandType.StoredProcedure;
							command.Parameters.Add ("@LastRunDate", SqlDbType.DateTime).Value = lastRunDate;

							using (SqlDataReader reader = command.ExecuteReader())
							{
								// The first result set must hold one row of two integers: the
								// changed-resource count and the total collection count. An empty
								// result throws, and the catch below logs it.
								if (reader.Read())
								{
									numUpdatedResources = reader.GetInt32(0);
									numCollections = reader.GetInt32(1);
								}
								else
								{
									throw new BrireRenException("Policy Changed Collection Update Check stored procedure did not return any results");
								}
								// The second result set is read only when something changed.
								if (numUpdatedResources > 0)
								{
									// collections that need updating
									reader.NextResult();
									while (reader.Read())
									{
										collectionGuids.Add (reader.GetGuid (0));
									}
								}
							}
						}
					}, delegate (DeadlockRetryArgs retryArgs) {
						// The wait grows linearly with each retry; the third retry sleeps three
						// times DBDeadlockDelayMSecs.
						System.Threading.Thread.Sleep(Core.DBDeadlockDelayMSecs * retryArgs.RetryCount);
					});
					if (numUpdatedResources > 0)
					{
						EventLog.ReportInfo (String.Format ("Collection update: {0} policy(ies) have been modified. Updating {1} of {2} collections.", numUpdatedResources, collectionGuids.Count, numCollections), this.GetType().FullName);
						this.UpdateCollections (collectionGuids, settingName);
					}
					else
					{
						EventLog.ReportVerbose ("Collection update: No policies changed since last collection update. Not updating collections.", this.GetType().FullName);
					}
				}

				// This runs after the database context is disposed, whether or not any collections
				// were updated.
				WriteLegacyRegistryKey();
			}
			catch (Exception ex)
			{
				// Failures are logged here and never reach the scheduler.
				EventLog.ReportError("Error occurred during collection updating: " + ex.ToString(), this.GetType().FullName);
			}
			finally
			{
				collectionSchedProfile.Stop();
				collectionSchedProfile.Report();
			}
		}

	}
}
