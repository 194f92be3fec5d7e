using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Data;
using System.Data.SqlClient;
using System.Data.SqlTypes;

using Brareza.Database;
using Brareza.NS.Configuration;
using Brareza.NS.ContextManagement;
using Brareza.NS.Exceptions;
using Brareza.NS.ItemManagement;
using Brareza.NS.Logging;
using Brareza.Profiling.CodeProfiling;

namespace Brareza.NS.Licensing
{
	/// <summary>
	/// This item is used to determine the internal licensing state of NS.
	/// It will contain the values obtained from DMF which are used by all other aspects
	/// of NS including console plug-ins.
	/// </summary>
	[Serializable]
	[Guid( "428966A4-9756-4904-8C1E-C23BDF31BF6D" )]
	public class LicensingRefreshItem : Item, IItemScheduling
	{
		/// <summary>
		/// Serializes refreshes in this process so two schedules never fill and update the table at
		/// the same time; the SQL table lock only guards against other connections.
		/// </summary>
		private static readonly object LicenseStatusUpdateLock = new object();

		/// <summary>
		/// Refreshes the license status table during scheduled Item collections.
		/// </summary>
		/// <param name="identifier">The identifier of the collection point or command that initiated the collection.</param>
		public override void OnSchedule( string identifier )
		{
			// Don't fill the table while the server is paused.
			if ( !Server.IsPaused )
				UpdateLicenseStatusTable();
		}


		/// <summary>
		/// Default entry point: always compares cached policy terms with fresh ones and may restart
		/// licensing.
		/// </summary>
		internal static void UpdateLicenseStatusTable()
		{
			UpdateLicenseStatusTable( true );
		}


		// This method can only be called by the server/worker.
		internal static void UpdateLicenseStatusTable( bool checkIfReinitRequired )
		{
			// Any other caller gets an InvalidOperationException, thrown before the profiler, lock
			// or try block so it is not swallowed.
			if ( !LicensingHelper.InLicensingService )
				throw new InvalidOperationException( "UpdateLicenseStatusTable can only be run from the service." );

			using ( CodeProfiler profiler = CodeProfiler.StartProfiling( "LicensingRefreshItem", "UpdateLicenseStatusTable" ) )
			{
				if ( profiler != null )
				{
					CodeProfiler.AttachFunctionParameter( profiler, "checkIfReinitRequired", checkIfReinitRequired );
				}

				lock ( LicenseStatusUpdateLock )
				{
					EventLog.ReportInfo( "Refresh license table", typeof( LicensingRefreshItem ).Name );
					try
					{
						using ( DatabaseContext<AdminDatabaseContext>.GetContext() )
						{
							// The whole fill-compare-update pass runs as one retried unit; on a
							// deadlock the retry callback logs, sleeps and the pass starts over
							// from a fresh select.
							DatabaseContext<AdminDatabaseContext>.PerformWithDeadlockRetry( Core.DBDeadlockMaxRetries, false, null, false,
							ac =>
							{
								UpdateLicenseStatusTableImpl( checkIfReinitRequired, ac );
							},
							re =>
							{
								if ( EventLog.IsDeadlock )
									EventLog.ReportDeadlock( re, "Failed to refresh license policies", "UpdateLicenseStatusTable" );

								re.SleepBeforeRetry( Core.DBDeadlockDelayMSecs );
							} );
						}
					}
					catch ( Exception e )
					{
						// Report the exception (to the event log and Notification Manager) but don't throw it
						// as nobody is expecting this function to throw
						EventLog.ReportException( "Unable to update License table", e );
					}
				}
			}
		}


		private static void UpdateLicenseStatusTableImpl( bool checkIfReinitRequired, IDatabaseContext ac )
		{
			// xlock,tablock holds an exclusive lock on the whole table for the transaction, so no
			// other writer can change rows between the fill and the adapter update.
			using ( SqlCommand command = (SqlCommand)ac.CreateCommand( "select * from LicenseStatus with(xlock,tablock)" ) )
			{
				// Don't bother stepping through each row - update the datatable in memory
				//  then write all rows at once with dataAdapter.update.
				SqlDataAdapter dataAdapter = new SqlDataAdapter
				{
					SelectCommand = command,
					ContinueUpdateOnError = true, // Capture and report all errors, rather than stopping after the first one.
				};

				// Automatically generates insert, update, and delete commands in dataAdapter.
				DataTable licenseStatusTable = new DataTable();
				// The command builder derives insert and update statements from this select's
				// schema, so the table must keep a primary key for Update to work.
				dataAdapter.Fill( licenseStatusTable );
				using ( SqlCommandBuilder commandBuilder = new SqlCommandBuilder( dataAdapter ) )
				{
					if ( !licenseStatusTable.Columns.Contains( "PolicyType" ) )
					{
						// If the PolicyType column doesn't exist, then the licensing tables haven't been updated to match the new product code. This condition should be seen only during upgrade.
						EventLog.ReportInfo( "The PolicyType column of License Status table will not be populated since it is not available. This is expected during an upgrade." );
					}

					// Resetting installed licenses before reading policies makes
					// GetInstancesByProduct return freshly loaded terms, while p.LicensingPolicies
					// still holds the cached ones compared below.
					if ( checkIfReinitRequired )
						LicenseInstance.ResetInstalledLicenses();

					// Once any policy differs, comparison stops for all later products and
					// policies; one restart covers them all.
					bool reinit = false;
					foreach ( Guid guid in ProductManager.InstalledProducts )
					{
						// A failure for one product is logged and skipped so the remaining
						// products still get written.
						try
						{
							Dictionary<Guid, ILicensingPolicy> licensesBeforeRefresh = null;
							// If p is null no snapshot is taken, so that product's policies are
							// written but never compared.
							IProduct p = Item.GetItem<IProduct>( guid, ItemLoadFlags.IgnoreSecurity );
							if ( checkIfReinitRequired && !reinit && p != null )
								licensesBeforeRefresh = p.LicensingPolicies.ToDictionary( lp => lp.LicensingPolicyGuid );

							ILicensingPolicy[] licenses = LicensingPolicy.GetInstancesByProduct( p );
							foreach ( ILicensingPolicy lp in licenses )
							{
								ILicensingPolicy cachedLicense;
								if ( checkIfReinitRequired && !reinit && licensesBeforeRefresh != null && licensesBeforeRefresh.TryGetValue( lp.LicensingPolicyGuid, out cachedLicense ) )
								{
									reinit = InvalidateCacheCheck( guid, cachedLicense, lp );
								}

								// DataTable.Select filter on the Guid column; a missing row means
								// the policy is new and gets inserted.
								string strSelect = "LicensingPolicyGuid='" + lp.LicensingPolicyGuid + "'";
								DataRow[] rowSelect = licenseStatusTable.Select( strSelect );
								DataRow row;
								if ( rowSelect.Length > 0 )
								{
									row = rowSelect[0];
									// This is being set explicitly (it can be set in the UpdateLicensePolicyRow) in order to force it to update, so when we see that the object
									// has been modified, we intelligently ignore object change notifications, as they are fairly heavy weight.
									row["ModifiedDate"] = DateTime.Now;
								}
								else
								{
									row = licenseStatusTable.NewRow();
									row["LicensingPolicyGuid"] = lp.LicensingPolicyGuid;
									row["ProductGuid"] = guid;
								}

								UpdateLicensePolicyRow( row, lp );

								// The row is added only after it is fully populated, so a throw in
								// UpdateLicensePolicyRow leaves no half-filled new row to be
								// inserted.
								if ( rowSelect.Length == 0 )
								{
									licenseStatusTable.Rows.Add( row );
								}
							}
						}
						catch ( Exception ex_p )
						{
							EventLog.ReportWarning( "Update licensing status is failed for product: " + guid.ToString( "B" ), ex_p );
						}

					}
					// Restart happens before the table is written, so the restarted engine runs
					// while the exclusive table lock is still held.
					if ( checkIfReinitRequired )
						if ( reinit )
							LicensingEngine.RestartLicensing();

					// Push the updates to the server.
					dataAdapter.Update( licenseStatusTable );

					// After this point all of the database work has been done, so there is nothing
					//  to cause the transaction to fail. If the version check fails, it is NOT a DB error,
					//  and will not cause the transaction to roll back.

					try
					{
						// With ContinueUpdateOnError, failed rows do not throw; each carries its
						// error in RowError and is reported here.
						IEnumerable<DataRow> errors = from row in licenseStatusTable.Rows.Cast<DataRow>()
													  where !String.IsNullOrEmpty( row.RowError )
													  select row;

						foreach ( var row in errors )
						{
							EventLog.ReportWarning( "Update licensing status failed for LicensingPolicy[" + row[ "LicensingPolicyGuid" ] + "] with error: " + row.RowError );
						}
					}
					catch ( Exception ex_f )
					{
						EventLog.ReportWarning( "Failed to process results after licensing refresh.", ex_f );
					}
				}
			}
		}


		/// <summary>
		/// Copies one policy's counts, trial flag, dates, status and type into its row; unset dates
		/// become DBNull rather than null.
		/// </summary>
		private static void UpdateLicensePolicyRow( DataRow lpRow, ILicensingPolicy lp )
		{
			int licenseInUseCount = LicenseInUseCountManager.Instance.GetLicenseInUseCount( lp.LicenseGuid );

			ILicense license = lp.License;

			lpRow[ "LicenseGuidInUse" ] = lp.LicenseGuid;
			// A license counts as trial either by its type (Trial or ExtendedTrial) or by its
			// Trial flag.
			lpRow[ "IsTrial" ] = ( lp.License.LicenseType == LicenseType.Trial || lp.License.LicenseType == LicenseType.ExtendedTrial || lp.License.Trial );
			lpRow[ "TotalCount" ] = lp.License.Count;
			lpRow[ "LicenseInUseCount" ] = licenseInUseCount;
			lpRow[ "LicensingPolicyInUseCount" ] = lp.ProductInUseCount;
			// DateTime.MinValue marks "no expiry" and is stored as NULL instead of being clamped
			// to the SQL minimum.
			if ( license.NotAfter == DateTime.MinValue )
			{
				// Use DBNull.Value - NOT null for empty DB fields.
				lpRow[ "ExpireDate" ] = DBNull.Value;
			}
			else
			{
				lpRow[ "ExpireDate" ] = DateTimeToSqlDateTime( license.NotAfter );
			}

			DateTime aup = license.AupDate;
			if ( aup == License.NoAupDate )
			{
				lpRow[ "AupDate" ] = DBNull.Value;
			}
			else
			{
				lpRow[ "AupDate" ] = DateTimeToSqlDateTime( aup );
			}

			DateTime termDate = license.TerminationDate;
			if ( termDate == License.NoTerminationDate )
			{
				lpRow[ "TerminationDate" ] = DBNull.Value;
			}
			else
			{
				lpRow[ "TerminationDate" ] = DateTimeToSqlDateTime( termDate );
			}

			lpRow[ "Status" ] = lp.Status.ToString();
			// PolicyType is written only when the column exists, matching the upgrade case
			// reported earlier.
			if ( lpRow.Table.Columns.Contains( "PolicyType" ) )
				lpRow[ "PolicyType" ] = GetPolicyType( lp );
		}


		/// <summary>
		/// Returns true at the first differing term (trial days, trial licenses, dates, count,
		/// type, instance count), logging only that one difference.
		/// </summary>
		private static bool InvalidateCacheCheck( Guid productGuid, ILicensingPolicy cachedLicense, ILicensingPolicy realLicense )
		{
			// in case allowed trial days differ..
			ILicense cachedLic = cachedLicense.License;
			ILicense realLic = realLicense.License;

			string msgFormat = "Licensing refresh detected a missmatch in {0} for licensing policy {1}, product {2}. Before:{3} After: {4}";

			if ( cachedLic.AllowedTrialDays != realLic.AllowedTrialDays )
			{
				EventLog.ReportVerbose( string.Format( msgFormat, "allowed trial days", cachedLicense.LicensingPolicyGuid, productGuid, cachedLic.AllowedTrialDays, realLic.AllowedTrialDays ) );
				return true;
			}
			if ( cachedLic.AllowedTrialLicenses != realLic.AllowedTrialLicenses )
			{
				EventLog.ReportVerbose( string.Format( msgFormat, "allowed trial licenses", cachedLicense.LicensingPolicyGuid, productGuid, cachedLic.AllowedTrialLicenses, realLic.AllowedTrialLicenses ) );
				return true;
			}
			if ( cachedLic.AupDate != realLic.AupDate )
			{
				EventLog.ReportVerbose( string.Format( msgFormat, "aup date", cachedLicense.LicensingPolicyGuid, productGuid, cachedLic.AupDate, realLic.AupDate ) );
				return true;
			}
			if ( cachedLic.Count != realLic.Count )
			{
				EventLog.ReportVerbose( string.Format( msgFormat, "count", cachedLicense.LicensingPolicyGuid, productGuid, cachedLic.Count, realLic.Count ) );
				return true;
			}
			if ( cachedLic.NotAfter != realLic.NotAfter )
			{
				EventLog.ReportVerbose( string.Format( msgFormat, "not after", cachedLicense.LicensingPolicyGuid, productGuid, cachedLic.NotAfter, realLic.NotAfter ) );
				return true;
			}
			if ( cachedLic.NotBefore != realLic.NotBefore )
			{
				EventLog.ReportVerbose( string.Format( msgFormat, "not before", cachedLicense.LicensingPolicyGuid, productGuid, cachedLic.NotBefore, realLic.NotBefore ) );
				return true;
			}
			if ( cachedLic.TerminationDate != realLic.TerminationDate )
			{
				EventLog.ReportVerbose( string.Format( msgFormat, "termination date", cachedLicense.LicensingPolicyGuid, productGuid, cachedLic.TerminationDate, realLic.TerminationDate ) );
				return true;
			}
			if ( cachedLic.LicenseType != realLic.LicenseType )
			{
				EventLog.ReportVerbose( string.Format( msgFormat, "licensing type", cachedLicense.LicensingPolicyGuid, productGuid, cachedLic.LicenseType, realLic.LicenseType ) );
				return true;
			}
			// Instance counts are compared only when both arrays are non-null; a null on either
			// side is not treated as a change.
			if ( cachedLic.LicenseInstances != null && realLic.LicenseInstances != null && cachedLic.LicenseInstances.Length != realLic.LicenseInstances.Length )
			{
				EventLog.ReportVerbose( string.Format( msgFormat, "count of license instances", cachedLicense.LicensingPolicyGuid, productGuid, cachedLic.LicenseInstances.Length, realLic.LicenseInstances.Length ) );
				return true;
			}
			return false;
		}


		/// <summary>
		/// Checks run in this order, so a policy matching several types gets the first; anything
		/// unmatched is Custom.
		/// </summary>
		private static string GetPolicyType( ILicensingPolicy lp )
		{
			if ( null == lp )
				throw new ArgumentNullException( "lp" );

			if ( lp is LicensingPolicyUnlimited )
			{
				return LicenseStatusTablePolicyType.Unlimited.ToString();
			}
			if ( lp is LicensingPolicyServerBased )
			{
				return LicenseStatusTablePolicyType.Server.ToString();
			}
			if ( lp is LicensingPolicyInventoryBased )
			{
				return LicenseStatusTablePolicyType.Inventory.ToString();
			}
			if ( lp is LicensingPolicyConcurrentUserBased )
			{
				return LicenseStatusTablePolicyType.ConcurrentUser.ToString();
			}
			if ( lp is LicensingPolicyAgentBased )
			{
				return LicenseStatusTablePolicyType.Agent.ToString();
			}

			return LicenseStatusTablePolicyType.Custom.ToString();
		}


		/// <summary>
		/// Clamps to the SQL datetime range (1753-01-01 to 9999-12-31 23:59:59.997); for example, a
		/// date in year 1600 is stored as 1753-01-01.
		/// </summary>
		private static DateTime DateTimeToSqlDateTime( DateTime dateTime )
		{
			if ( dateTime < SqlDateTime.MinValue.Value )
			{
				return SqlDateTime.MinValue.Value;
			}
			if ( dateTime > SqlDateTime.MaxValue.Value )
			{
				return SqlDateTime.MaxValue.Value;
			}
			return dateTime;
		}
	}
}
