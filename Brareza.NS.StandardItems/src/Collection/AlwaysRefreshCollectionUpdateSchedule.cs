/*
 * Runs one pass that asks the database which collections need refreshing and passes their guids to
 * the inherited UpdateCollections routine. OnSchedule takes a lock on the CollectionUpdateSchedule
 * type object, so no two passes that lock that object run at the same time. The stored procedure
 * is read inside a deadlock-retry helper whose wait grows with each retry. It returns a count row
 * first, then a set of guids. Any exception is logged and not rethrown, and the timing profile is
 * reported whether the pass succeeds or fails.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Threading;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;


using Brareza.NS;
using Brareza.NS.Logging;
using Brareza.NS.ItemManagement;
using Brareza.NS.Exceptions;
using Brareza.NS.Security;
using Brareza.NS.Utilities;
using Brareza.NS.Configuration;

using Brareza.Common;
using Brareza.Parameters;
using Brareza.Database;
using Brareza.NS.ContextManagement;

namespace Brareza.NS.StandardItems.Collection
{


	[Guid("9031A66E-8473-449A-8C26-21101AEB96F4")]
    [Serializable]
    public class AlwaysRefreshCollectionUpdateSchedule : CollectionUpdateSchedule
	{
		/// <summary>
		/// Passed to UpdateCollections as this schedule's setting key; it is the same for every
		/// instance.
		/// </summary>
		private readonly string settingName = "AlwaysRefreshCollectionUpdateLastRunDate";
		#region Construction / Initialization

		public AlwaysRefreshCollectionUpdateSchedule()
		{}
		
		#endregion
		
		#region Events

		//--------------------------------------------------------------------------------------
		public override void OnSchedule(string identifier)
		{
			// We use this to enforce the rule that only one schedule can be running at a time.
			// Aside from efficiecy we also are reducing the concurrency of the database calls
			// that could cause deadlocks and other sql issues.

			lock(typeof(CollectionUpdateSchedule))
			{
				OnSchedule_Impl(identifier);
			}
		}
		
		private void OnSchedule_Impl(string identifier)
		{
			Profile         profile = null;
			
			//--------------------------------------------------------------
			int             	numCollections = 0;
			GuidCollection  	collectionGuids;	
			
			//--------------------------------------------------------------
			
			profile = new Profile("Always Refresh Collection Update Schedule");
			profile.Start();
			try
			{
				collectionGuids = new GuidCollection();
				
				//--------------------------------------------------------------
				// Add the collections to update.
				//--------------------------------------------------------------
				while (true)
				{
					// Get the database context for this operation.
					using (DatabaseContext databaseContext = DatabaseContext.GetContext())
					{
						// Execute the stored procedure read data set
						DatabaseContext.PerformWithDeadlockRetry(
							Core.DBDeadlockMaxRetries,
							
							delegate(IDatabaseContext context)
							{
								using (SqlCommand dbCommand = (SqlCommand)context.CreateCommand())
								{
									dbCommand.CommandText = "spAlwaysRefreshCollectionUpdateCheck";
									dbCommand.CommandType = CommandType.StoredProcedure;
									
									using (SqlDataReader dataReader = dbCommand.ExecuteReader())
									{
										// Get the number of collection items that use this policy
										if (dataReader.Read())
										{
											// The first result set must hold at least one row; its
											// first column is the total count, which is used only
											// in the log message below.
											numCollections = dataReader.GetInt32(0);
										}
										else
										{
											// An empty first result set is treated as an error; it
											// ends up in the catch below and is logged.
											throw new BrireRenException("Always Refresh Collection Update Check stored procedure did not return any results");
										}
										
										// Retrieve the recordset.
										dataReader.NextResult();
										while (dataReader.Read())
										{
											// Each row of the second result set supplies one
											// collection guid from its first column.
											collectionGuids.Add(dataReader.GetGuid(0));
										}
									}
								}
							},
							
							delegate(DeadlockRetryArgs retryArgs)
							{
								// The wait grows linearly with the retry count; for example, a 200
								// ms setting waits 200, 400, then 600 ms.
								System.Threading.Thread.Sleep(
									Core.DBDeadlockDelayMSecs * retryArgs.RetryCount);
							});
						
						if (collectionGuids.Count > 0)
						{
							// The message shows how many guids were returned against the total
							// count; for example, "Updating 3 out of 10 collection(s)".
							EventLog.ReportInfo(
								string.Format(
								"Collection update: Updating {0} out of {1} collection(s).",
								collectionGuids.Count,
								numCollections),
								GetType().FullName);
							
							UpdateCollections(
								collectionGuids,
								settingName, false
								);
						}
						else //No in use collection to update
						{
							EventLog.ReportVerbose(
								"Collection update: No in use collections.",
								GetType().FullName);
						}
					}
					// The unconditional break means the loop body runs exactly once.
					break;
				}
				// This is reached only when the update above completes without throwing.
				WriteLegacyRegistryKey();
			}
			catch (Exception e)
			{
				// Failures are logged here and not rethrown, so the caller of OnSchedule never
				// sees them.
				EventLog.ReportError("Error occurred during collection updating: " + e.ToString(), GetType().FullName);
			}
			finally
			{
				// Runs on both success and failure, so timing is reported for every pass.
				profile.Stop();
				profile.Report();
			}
			
		}
		#endregion
	}
}
