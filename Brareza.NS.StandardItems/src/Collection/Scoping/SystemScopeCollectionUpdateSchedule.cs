/*
 * Runs the scheduled update for every installed system scope collection. Each call finds the
 * installed item classes that derive from SystemScopeCollection and whose folder row has
 * ParentFolderGuid 0x0, ordered by folder depth descending. It loads those items with install
 * state and security, then calls OnSchedule on each one that has AutoUpdate set. A lock on the
 * type object lets only one run go at a time within the process. A collection that throws is
 * logged and skipped, so the others still update.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Web;
using Brareza.NS.ContextManagement;
using Brareza.NS.ItemManagement;
using Brareza.NS.Logging;
using Brareza.Profiling.CodeProfiling;

namespace Brareza.NS.StandardItems.Collection.Scoping
{
	[Serializable]
	[Guid("401A3582-8D17-4fc7-AE63-5ECC0FB36FC1")]
	public class SystemScopeCollectionUpdateSchedule : ManagementItem, IItemScheduling
	{
		public SystemScopeCollectionUpdateSchedule()
		{
		}

		public override void OnSchedule(string identifier)
		{
			using (CodeProfiler profiler = CodeProfiler.StartProfiling("SystemScopeCollectionUpdateSchedule", "OnSchedule"))
			{
				CodeProfiler.AttachFunctionParameter(profiler, "identifier", identifier);
				// The lock is on the type, not on the instance, so two separate schedule items of
				// this class also wait for each other.
				lock (typeof (SystemScopeCollectionUpdateSchedule))
				{
					// Get all the available scopes
					using (DatabaseContext dbContext = DatabaseContext.GetContext())
					{
						System.Data.IDbCommand command = dbContext.CreateCommand("SELECT ic.Guid FROM ItemClass ic\r\n" +
																				 "\t\t\t\t\t\t\tJOIN ClassBaseClass cbc ON ic.ClassGuid = cbc.ClassGuid\r\n" +
																				 "\t\t\t\t\t\t\tJOIN FolderBaseFolder fbf ON ic.Guid = fbf.FolderGuid\r\n" +
																				 "\t\t\t\t\t\t\tJOIN vInstalledItem ii ON ic.Guid = ii.Guid\r\n" +
																				 "\t\t\t\t\t\t\tWHERE cbc.BaseClassGuid = @baseClassGuid\r\n" +
																				 "\t\t\t\t\t\t\tAND fbf.ParentFolderGuid = 0x0\r\n" +
																				 "\t\t\t\t\t\t\tORDER BY fbf.Depth DESC");
						// The base class filter uses the Guid attribute value of
						// SystemScopeCollection, so the query returns only items whose class
						// derives from that type.
						dbContext.AddParameter(command, "@baseClassGuid", System.Data.DbType.Guid).Value = typeof(SystemScopeCollection).GUID;
						List<Guid> scopeGuids = new List<Guid>();
						using (System.Data.IDataReader reader = command.ExecuteReader())
						{
							while (reader.Read())
							{
								scopeGuids.Add(reader.GetGuid(0));
							}
						}

						// Load the scopes
						IList<SystemScopeCollection> systemScopeCollections = null;
						// Passes the guids in the depth-descending order the query returned them.
						GetScopeSystemCollectionsToUpdate(scopeGuids, out systemScopeCollections);
						if (systemScopeCollections != null && systemScopeCollections.Count > 0)
						{
							foreach (SystemScopeCollection systemScopeCollection in systemScopeCollections)
							{
								// Each collection has its own try block, so an exception in one is
								// reported and the loop goes on to the next.
								try
								{
									if (systemScopeCollection.AutoUpdate)
									{
										// Give the scope collection the opportunity to update itself
										systemScopeCollection.OnSchedule(identifier);
									}
								}
								catch (Exception exception)
								{
									EventLog.ReportException("Failed to update scope collection", exception);
								}
							}
						}
					}
				}
			}
		}

		private static void GetScopeSystemCollectionsToUpdate(IEnumerable<Guid> scopeGuids, out IList<SystemScopeCollection> systemScopeCollections)
		{
			systemScopeCollections = new List<SystemScopeCollection>();
			// TryGetItems writes the out parameter, so the list made above is what callers see
			// only if that call leaves it as it is.
			ManagementItem.TryGetItems<SystemScopeCollection>(scopeGuids, 
				ItemLoadFlags.LoadInstallState | ItemLoadFlags.LoadSecurity, out systemScopeCollections);
		}
	}
}
