using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Xml;
using Brareza.Common;
using Brareza.Common.Collections.Generic;
using Brareza.Database;
using Brareza.Diagnostics.Utility;
using Brareza.DotNetLib.Collections;
using Brareza.NS;
using Brareza.NS.Configuration;
using Brareza.NS.ContextManagement;
using Brareza.NS.DataAccessLayer;
using Brareza.NS.ItemManagement;
using Brareza.NS.Logging;
using Brareza.Profiling.CodeProfiling;
using Brareza.Profiling.Support;
using Brareza.Resource;
using Brareza.SoftwareManagement;
using Brareza.SoftwareManagement.Resources;
using Brareza.SoftwareManagement.SoftwareDelivery;
using Brareza.TaskManagement;
using Brareza.TaskManagement.Common;
using Brareza.TaskManagement.Common.Execution;
using Brareza.TaskManagement.Common.Execution.Exceptions;
using Brareza.TaskManagement.ServerTasks;

namespace Brareza.SoftwareManagement.Tasks
{
	/// <summary>
	/// This is a task that is responsible for cleaning orphaned file details in the databse. Should be executed just periodically.
	/// </summary>
	[Guid("ff814f9d-b825-47a2-a1fd-9cbc9834998b")]
	public class FileResourceMaintenanceTask : LongBaseServerTask, IItemPresentation
	{
		#region Class Members

		private const string LogCategory = "FileResourceMaintenanceTask";

		private static readonly Mutex FileMaintenanceTaskMutex = new Mutex(false, "SMF_FileMaintenanceTaskMutex");
		private const int MutexTimeoutMilliseconds = 30000;
		private const int MaxEntriesToReport = 100;
		private const int CheckStopAmountInterval = 100;

		/// <summary>
		/// Initializes a new instance of the FileResourceMaintenenaceTask class.
		/// </summary>
		public FileResourceMaintenanceTask()
		{
			
		}

		#endregion

		#region LongBaseCustomTask Overrides

		/// <summary>
		/// Additional task's state export.
		/// </summary>
		/// <param name="xmlBuilder">Output XML.</param>
		protected override void OnToVersionXml(XmlTextWriter xmlBuilder)
		{
			base.OnToVersionXml(xmlBuilder);
		}

		/// <summary>
		/// Imports additional task's state from saved XML.
		/// </summary>
		/// <param name="itemNode">Input XML.</param>
		protected override void OnFromVersionXml(XmlNode itemNode)
		{
			base.OnFromVersionXml(itemNode);
		}

		/// <summary>
		/// If implemented, performs task-specific actions when task execution.
		/// </summary>
		/// <param name="instance">Server Task instance Execution Item</param>
		/// <returns>Execution result of the task.</returns>
		protected override TaskManagement.Common.Execution.ExecutionResult OnExecute(IServerTaskExecutionInstance instance)
		{
			// Creating output parameters collection for Execution result.
			ParameterValueCollection outputParameters = new ParameterValueCollection();
			// These stay 1 and true only if every step returns normally; most steps catch their
			// own errors, so a step that fails internally still leaves the task reported as
			// completed.
			int taskResultCode = 1;
			bool bTaskCompleted = true;

			EventLog.ReportInfo("File maintenance task started.", LogCategory);

			try
			{
				// Get task running state to see if we need to stop
				CheckToStop(instance);

				try
				{
					// A named mutex serialises this task across every process on the machine that
					// opens the same name; if another run holds it for 30 seconds this run gives
					// up with TaskStoppedBeforeStartException.
					if (!FileMaintenanceTaskMutex.WaitOne(MutexTimeoutMilliseconds))
					{
						throw new TaskStoppedBeforeStartException();
					}
				}
				catch (AbandonedMutexException)
				{
					// An abandoned mutex still hands ownership to this thread, so execution
					// continues as if WaitOne had succeeded.
					if (EventLog.IsVerbose) EventLog.ReportVerbose("Abandoned mutex exception.", LogCategory);
				}

				// The steps run in a fixed order, and a TaskStoppedException from any stop check
				// skips all the steps after it.
				RestorePackageData();

				ProcessOrphanedFileResources(instance);

				ProcessEmptyNamedResources();

				CreateAssociationsBetweenSoftwareComponentsAndPlatforms();

				CreateAssociationsBetweenDeliverableSoftwareAndPlatforms();

				RemoveOrphanDeliveryTasks();

                // This step and RemoveOrphanMdpItems rethrow TaskStoppedException, so a stop
                // request raised in them ends the whole run.
                RemoveDuplicateArpRows(instance);

                RemoveOrphanMdpItems(instance);

                UpdateOldMpdPolicies(instance);

				using (CodeProfiler.StartProfiling(LogCategory, "HideNonLoadableDataProviderPluginTasks"))
				{
					SoftwareManagementHelper.HideNonLoadableDataProviderPluginTasks();
				}
			}
			catch (Exception ex)
			{
				try
				{
					if (ex is TaskStoppedException)
					{
						// we don't report that the execution was failed if our code throw a task stopped execption
						// task stopped exception must be handled by the task framework logic
						EventLog.ReportInfo("Task stopped", LogCategory);
						// Rethrowing from inside the try still runs the inner finally, so a
						// stopped task also gets result code -1 and the exception in its output
						// parameters before the framework sees it.
						throw;
					}

					if (ex is TaskStoppedBeforeStartException)
					{
						EventLog.ReportException(EventLog.SEVERITY_WARNING, "Failed to acquire mutex. Exit because other instance of this task is in progress.", ex); // intentionally use the Warning level
					}
					else
					{
						EventLog.ReportException(EventLog.SEVERITY_INFORMATION, "Failed with unexpected error.", ex);
					}
				}
				finally
				{
					bTaskCompleted = false;
					taskResultCode = -1;

					// Adding Exception into Task's output parameters
					outputParameters.Add(OutputPropertyConstants.Exception, ex.ToString());
					outputParameters.Add(OutputPropertyConstants.ExceptionType, ex.GetType().Name);
				}
			}
			finally
			{
				try
				{
					// ReleaseMutex throws when this thread does not own the mutex, which happens
					// when WaitOne timed out or CheckToStop threw before the wait; that exception
					// is swallowed here.
					FileMaintenanceTaskMutex.ReleaseMutex();
				}
				catch
				{
					// intentionally ignore any exception here
				}
			}

			EventLog.ReportInfo("Task finished.", LogCategory);

			// Execution item is responsible for setting xml.
			return ExecutionResult.Completed(taskResultCode, bTaskCompleted, outputParameters);
		}

		/// <summary>
		/// Rename company and software component names if the known as rule has empty company or software component name.
		/// </summary>
		private static void ProcessEmptyNamedResources()
		{
			using(CodeProfiler.StartProfiling(LogCategory, "ProcessEmptyNamedResources"))
			{
				String[] arrQueries = 
				{
					@"SELECT sc._ResourceGuid as [Guid], scadd.DiscoveryName FROM dbo.vCompany sc
								   INNER JOIN dbo.Inv_Alvovio_Common_Agent_Discovery_Details scadd ON sc._ResourceGuid = scadd._ResourceGuid
									WHERE sc.Name = ''"
					,
					@"SELECT sc.Guid, scadd.DiscoveryName FROM dbo.vSoftwareComponent sc
								   INNER JOIN dbo.Inv_Alvovio_Common_Agent_Discovery_Details scadd ON sc.Guid = scadd._ResourceGuid
									WHERE sc.Name = ''"
				};
				// Each factory is matched to the query at the same index: index 0 is companies and
				// index 1 is software components.
				KnownAsBase[] arrKnowAsAbstractRowFactory = new KnownAsBase[] {new KnownAs.CompanyKnownAs(), new KnownAs.SoftwareComponentKnownAs()}; 

				for(Int32 i = 0; i < arrQueries.Length; ++i)
				{
					// This read is to get the resources that have empty company/software component names.
					DataTable dt = null;
					AdminDatabaseContext.PerformWithDeadlockRetry(
						ctx =>
						{
							using(SqlDataAdapter adapter = (SqlDataAdapter)ctx.CreateDataAdapter(arrQueries[i]))
							{
								// An invariant locale avoids a SET LANGUAGE round trip on Fill.
								dt = new DataTable() {Locale = CultureInfo.InvariantCulture}; // to avoid unnecessary SET language command invocation
								adapter.Fill(dt);
							}
						},
						"Retrieving resources with empty names", LogCategory);

					if(dt != null)
					{
						foreach(DataRow row in dt.Rows)
						{
							// we don't want to call this proc when the server is shutting down or stopped because of the DB corruption
							SoftwareManagementHelper.CheckAndWaitIfNSPaused(true);
							if (Server.IsShuttingDown) break;
                        
							SoftwareManagementHelper.ProcessSoftwareManagementKnownAs(
								(Guid)row["Guid"],
								"",
								(String)row["DiscoveryName"],
								arrKnowAsAbstractRowFactory[i]);
						}
					}
				}
			}
		}
		
		/// <summary>
		/// Remove the File details for orphaned file resources.
		/// </summary>
		/// <param name="instance">TaskManager instance that hosts the current execution.</param>
		[SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
		private static void ProcessOrphanedFileResources(IServerTaskExecutionInstance instance)
		{
			using(CodeProfiler.StartProfiling(LogCategory, "ProcessOrphanedFileResources"))
			{
				Set<Guid> toDelete = null;

				// This collection can potentially be pretty huge.
				GuidCollection orphanedFiles = SoftwareManagementFrameworkDAL.Instance.spFindOrphanedFileResources();

				if (orphanedFiles == null || orphanedFiles.Count <= 0)
				{
					if (EventLog.IsProfile) EventLog.ReportProfile("Found no orphaned file resources.", LogCategory);
					return;
				}

				if (EventLog.IsProfile) EventLog.ReportProfile("Found orphaned file resources: " + orphanedFiles.Count.ToString("N00"), LogCategory);

				Set<Guid> filesWithForeignKey = SoftwareManagementFrameworkDAL.Instance.spGetResourceItemsWithDCForeignKeyAsSet(orphanedFiles, Constants.ResourceTypes.File, "Inv_Installed_File_Details");

				if (EventLog.IsProfile) EventLog.ReportProfile("Found orphaned file resources with foreign keys: " + filesWithForeignKey.Count.ToString("N00"), LogCategory);

				// this way we report more orphaned file resources in the profile level
				List<Guid> orphanesToDelete = new List<Guid>(orphanedFiles.Except(filesWithForeignKey));

				// Per-entry logging is enabled only below 100 orphans, so large cleanups do not
				// flood the log.
				bool reportDeletedFileResources = orphanesToDelete.Count < MaxEntriesToReport;

				int checkToStopCounter = 0;
				
				foreach(var fileToDelete in orphanesToDelete)
				{
					// we don't want to call this proc when the server is shutting down or stopped because of the DB corruption
					SoftwareManagementHelper.CheckAndWaitIfNSPaused(true);
					if (Server.IsShuttingDown) break;

					// The stop event is polled once per 101 processed entries, because the counter
					// is checked before it is reset.
					if (++checkToStopCounter > CheckStopAmountInterval)
					{
						CheckToStop(instance);
						checkToStopCounter = 0;
					}

					FileResource fileResource;
					// Files that load as items are deleted through the item API. Those that do not
					// load have only their Inv_File_Details rows deleted, directly in SQL batches.
					if(Item.TryGetItem<FileResource>(fileToDelete, ItemLoadFlags.ConsiderIncomplete, out fileResource))
					{
						try
						{
							// NOTE: Now we try to delete the resource even if it is not currently
							//		 in the delete time period (not older than N-days (default - 90 days)).
							//		 The reason for this is a change in behaviour for Software component
							//		 inventory cleanup logic in ProcessDeletedAndUpdateARPTables task, which we want to synchronize
							fileResource.Delete();

							if (reportDeletedFileResources)
							{
								EventLog.ReportInfo("FileMaintenanceTask: Removing file details entry for " + fileResource.Guid + " as no references exist.");
							}
						}
						catch (Exception ex)
						{
							EventLog.ReportWarning(string.Format("FileMaintenanceTask: Removing file details entry for {0} failed with error: {1}", fileResource.Guid, ex));
						}
					}
					else
					{
						if (toDelete == null) toDelete = new Set<Guid>(15);

						toDelete.Add(fileToDelete);
						// A batch is flushed at 64 ids, which keeps each IN list short; whatever
						// is left over is flushed after the loop.
						if (toDelete.Count >= 64)
						{
							DeleteUnnecessaryResources(toDelete, reportDeletedFileResources);
							toDelete.Clear();
						}
					}
				}

				// toDelete may still be null here if every orphan loaded as an item;
				// DeleteUnnecessaryResources returns early for a null or empty collection.
				DeleteUnnecessaryResources(toDelete, reportDeletedFileResources);
			}
		}

		private static void RestorePackageData()
		{
			using(CodeProfiler.StartProfiling(LogCategory, "RestorePackageData"))
			{
				// just resaving resource should fix all the problems
				// ResaveResource seemed to reset some (Released/Fixed bug fixes)
				try
				{
					Set<Guid> setProblematicPackages = SoftwareManagementFrameworkDAL.Instance.spGetProblematicPackagesAsSet();
					if (setProblematicPackages == null || setProblematicPackages.Count <= 0) return;

					if (EventLog.IsProfile) EventLog.ReportProfile("Found problematic packages to be resaved: " + setProblematicPackages.Count.ToString("N00"), LogCategory);

					foreach (Guid problematicID in setProblematicPackages)
					{
						try
						{
							EventLog.ReportInfo("Found problematic package, saving it: " + problematicID, LogCategory); // we intentionally use Info as we want mark it more explicitly
							IItem problematicPackage;
							if (Item.TryGetItem(problematicID, ItemLoadFlags.ConsiderIncomplete | ItemLoadFlags.Writeable | ItemLoadFlags.NoGetWritePermissions, out problematicPackage))
							{
								problematicPackage.Save();
							}
						}
						catch (ThreadAbortException)
						{
							throw;
						}
						catch (Exception ex)
						{
							EventLog.ReportException("Failed to resave package: " + problematicID, ex); // we want to log this info
						}
					}
				}
				catch (ThreadAbortException)
				{
					throw;
				}
				catch (Exception ex)
				{
					EventLog.ReportException("FileMaintenanceTask: Error getting problematic packages.", ex); // always log exceptions
				}
			}
		}

		/// <summary>
		/// Creates associations between software components and platforms that they apply to
		/// </summary>
		internal static void CreateAssociationsBetweenSoftwareComponentsAndPlatforms()
		{
			using(CodeProfiler.StartProfiling(LogCategory, "CreateAssociationsBetweenSoftwareComponentsAndPlatforms"))
			{
				try
				{
					List<ComponentPlatformEntry> notAssociated = SoftwareComponentResourceDAL.Instance.spSMF_GetInstalledSoftwareComponentsWithoutPlatformEntries();

					if (notAssociated == null || notAssociated.Count <= 0)
					{
						if (EventLog.IsProfile) EventLog.ReportProfile("Found no components to be associated to plaforms.", LogCategory);
						return;
					}

					if (EventLog.IsProfile) EventLog.ReportProfile("Found components to be associated to plaforms: " + notAssociated.Count.ToString("N00"), LogCategory);

					// sort to be able to save resources sequentially
					notAssociated.Sort(ComponentPlatformEntrySorter.Instance);

					SoftwareComponentResource swComponent = null;
					foreach(var platform in notAssociated)
					{
						try
						{
							// sequentionally save resources to reduce number of save operations
							if(swComponent == null)
							{
								swComponent = Item.GetItem<SoftwareComponentResource>(platform.Component, ItemLoadFlags.ConsiderIncomplete|ItemLoadFlags.Writeable|ItemLoadFlags.NoGetWritePermissions);
							}
							else if(swComponent.Guid != platform.Component)
							{
								// The previous component is saved only when the Guid changes,
								// which depends on the list being sorted.
								swComponent.Save();
								swComponent = Item.GetItem<SoftwareComponentResource>(platform.Component, ItemLoadFlags.ConsiderIncomplete|ItemLoadFlags.Writeable|ItemLoadFlags.NoGetWritePermissions);
							}

							// If GetItem returned null, this component's platforms are skipped,
							// and the next Guid change dereferences null; that exception is caught
							// per entry.
							if(swComponent != null)
							{
								// associate the platform
								swComponent.Data.ParentResourceAssociations[Constants.ResourceAssociations.SoftwareComponentAppliesToPlatformGuid].Resources.Add(platform.Platform);
							}
						}
						catch (ThreadAbortException)
						{
							throw;
						}
						catch (Exception ex)
						{
							EventLog.ReportException("Failed to associate component to platform: component=" + platform.Component + ", platform=" + platform.Platform, ex); // we want to log this info
						}
					}

					// The last component in the list is never saved inside the loop, so it is
					// saved here.
					if(swComponent != null) // save if the last item was not saved yet
					{
						swComponent.Save();
					}
				}
				catch (Exception ex)
				{
					EventLog.ReportException("Failed to create component to platform associations.", ex);
				}
			}
		}

		/// <summary>
		/// Creates associations between deliverable software used in tasks and service plans
		/// and platforms that they apply to.
		/// </summary>
		internal static void CreateAssociationsBetweenDeliverableSoftwareAndPlatforms()
		{
			using(CodeProfiler.StartProfiling(LogCategory, "CreateAssociationsBetweenDeliverableSoftwareAndPlatforms"))
			{
				try
				{
					List<DeliverableSoftwarePlatformEntry> toProcess = SoftwareComponentResourceDAL.Instance.spSMF_GetDeliverableSoftwareWithoutPlatformEntries();

					if (toProcess == null || toProcess.Count <= 0)
					{
						if (EventLog.IsProfile) EventLog.ReportProfile("Found no deliverable software components to be associated to plaforms.", LogCategory);
						return;
					}

					if (EventLog.IsProfile) EventLog.ReportProfile("Found deliverable software components to be associated to plaforms: " + toProcess.Count.ToString("N00"), LogCategory);
					
					// Sorting the whole list saves us having to deal with updates to the relative order in the list - 
					// by sorting them obviously - thus resulting in cleaner and smaller code. Further because there is only 
					// an entry for each to-be-processed Dev in the SPacks it should be a very small list (ie. maybe less than ten items).
					toProcess.Sort( DeliverableSoftwarePlatformEntrySorter.Instance );

					SoftwareComponentResource sc					= null;
					Boolean						bScNeedsSaving = false;

					foreach(DeliverableSoftwarePlatformEntry packageEntry in toProcess)
					{
						try
						{
							SoftwareInstallationFileResource.ComponentDetails bdsap;
							// PrepareBdsap saves and replaces sc only when the component changes.
							// When it returns false, sc and the pending save flag are left
							// unchanged.
							if ( !PrepareBdsap( packageEntry, ref bScNeedsSaving, out bdsap, ref sc ))
							{
								// we get back false if the file is not prepared:
								continue;
							}

							foreach ( Guid platformGuid in bdsap.arrSupportedPlatforms )
							{
								// Sanity check:
								IResourceAssociations platformAssociations 
									= sc.Data.ParentResourceAssociations[ Constants.ResourceAssociations.SoftwareComponentAppliesToPlatformGuid ];
								
								// Only platforms not already associated are added, so the
								// component is marked for saving only when something actually
								// changed.
								if ( !platformAssociations.Resources.Contains( platformGuid ) )
								{
									platformAssociations.Resources.Add( platformGuid );
									bScNeedsSaving = true;
								}
							}
						}
						catch(ThreadAbortException)
						{
							throw;
						}
						catch (Exception ex)
						{
							EventLog.ReportException( "Unexpected exeption during associate deliverable software and platform.", ex ); // we want to this to be reported
						}
					}
					// The last component in the list is saved only if it gained a platform.
					if ( sc != null && bScNeedsSaving )
					{
						sc.Save();
					}
				}
				catch(ThreadAbortException)
				{
					throw;
				}
				catch (Exception ex)
				{
					EventLog.ReportException( "Unexpected exeption in CreateAssociationsBetweenDeliverableSoftwareAndPlatforms.", ex ); // we want to this to be reported
				}
			}
		}

		/// <summary>
		/// Returns false and leaves sc untouched when the install file, the package or the platform
		/// list is missing. Otherwise it makes sc the component for entry, saving the previous
		/// component first if it has pending changes.
		/// </summary>
		private static bool PrepareBdsap ( DeliverableSoftwarePlatformEntry entry,
		                                  ref Boolean bScNeedsSaving,
		                                  out SoftwareInstallationFileResource.ComponentDetails bdsap,
		                                  ref SoftwareComponentResource sc )
		{
			SoftwareInstallationFileResource installFile
				= Item.GetItem<SoftwareInstallationFileResource>(
				entry.InstallFile, ItemLoadFlags.ConsiderIncomplete );

			if ( installFile == null )
			{
				if ( EventLog.IsProfile )
				{
					EventLog.ReportProfile( "Unable to load install file: " + entry.InstallFile, LogCategory );
				}
				bdsap = default( SoftwareInstallationFileResource.ComponentDetails );
				return false;
			}

			SoftwarePackageResource package
				= Item.GetItem<SoftwarePackageResource>(
				entry.Package, ItemLoadFlags.ConsiderIncomplete );
			
			if ( package == null )
			{
				if ( EventLog.IsProfile )
				{
					EventLog.ReportProfile( "Unable to load package: " + entry.Package, LogCategory );
				}
				bdsap = default( SoftwareInstallationFileResource.ComponentDetails );
				return false;
			}

			// URL-sourced packages read the component file from the package directory, and other
			// source types read it from the package location.
			String directory
				= package.SourceType == SoftwarePackageResource.SourceTypes.Url
				  ? package.PackageDirectory
				  : package.Location;

			String componentFile
				= Path.Combine( directory, installFile.Name );

			bdsap = installFile.GetComponentDetails( componentFile );
			if ( bdsap.arrSupportedPlatforms == null || bdsap.arrSupportedPlatforms.Count <= 0 )
			{
				if ( EventLog.IsProfile )
				{
					EventLog.ReportProfile( "No supported platform details for component: " + package + ", source type=" + package.SourceType.ToString() + ",\n file=" + componentFile, LogCategory ); // we want to log this info
				}
				bdsap = default( SoftwareInstallationFileResource.ComponentDetails );
				return false;
			}
			if ( sc != null && sc.Guid != entry.Component )
			{
				if ( bScNeedsSaving )
				{
					// bScNeedsSaving is not reset here after the save, so once it is set, later
					// components are also saved when they are swapped out.
					sc.Save();
				}
				sc = Item.GetItem<SoftwareComponentResource>(
					entry.Component, ItemLoadFlags.ConsiderIncomplete|ItemLoadFlags.Writeable|ItemLoadFlags.NoGetWritePermissions );
			}
			else if ( sc == null )
			{
				sc = Item.GetItem<SoftwareComponentResource>(
					entry.Component, ItemLoadFlags.ConsiderIncomplete|ItemLoadFlags.Writeable|ItemLoadFlags.NoGetWritePermissions );
			}

			return true;
		}

		/// <summary>
		/// Gets the number of duplicate add/remove program rows deleted per stored procedure call, read from the registry.
		/// </summary>
		[SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
		private static Int32 DuplicateArpRowsToDeletePerEachSpCall
		{
			get
			{
				// The default is 3000 rows per call. It is used when the registry key is missing,
				// because key is then null and the resulting exception is caught, and also when
				// the value cannot be converted.
				Int32 registryValue = 3000;

				try
				{
					using(Microsoft.Win32.RegistryKey key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Brareza\SoftwareManagement"))
					{
						// GetValue returns the default when the key exists but the value name does
						// not.
						registryValue = Convert.ToInt32(key.GetValue("DuplicateARPRowsToDeletePerEachSPCall", registryValue));
					}

					if (EventLog.IsProfile) EventLog.ReportProfile("DuplicateARPRowsToDeletePerEachSPCall is: " + registryValue, LogCategory);
				}
				catch (ThreadAbortException)
				{
					throw;
				}
				catch (Exception ex)
				{
					if (EventLog.IsVerbose) EventLog.ReportException(EventLog.SEVERITY_VERBOSE, "Failed to read 'DuplicateARPRowsToDeletePerEachSPCall' registry value.", ex);
				}

				return registryValue;
			}
		}

		/// <summary>
		/// Removes duplicate add/remove program rows for the same machine+product code+upgrade code tuple
		/// </summary>
		[SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
		private static void RemoveDuplicateArpRows(IServerTaskExecutionInstance instance)
		{
			using(CodeProfiler.StartProfiling(LogCategory, "RemoveDuplicateArpRows"))
			{
				try
				{
					using(AdminDatabaseContext.GetTopContext())
					{
						if (EventLog.IsVerbose) EventLog.ReportVerbose("Starting removal of the duplicated rows in Inv_AddRemoveProgram table", LogCategory);
						// Starting at 1 only seeds the variable; the do-while always makes at
						// least one call.
						int duplicatedRowsDeleted = 1; // start loop
						Int32 nMaxRowsToDelete = DuplicateArpRowsToDeletePerEachSpCall;
					
						DateTime toStopCheck = DateTime.UtcNow;
						do
						{
							// We are not worried if there is a registry value returned or not, failure to delete duplicates is not a huge issue.
							DatabaseContext<AdminDatabaseContext>
								.PerformWithDeadlockRetry(Core.DBDeadlockMaxRetries,
								ctx =>
									{
										duplicatedRowsDeleted = SoftwareComponentResourceDAL.Instance.spSMF_DeleteDuplicateARPRows(nMaxRowsToDelete);
									},
									ar =>
									{
										if (EventLog.IsVerbose) EventLog.ReportVerbose(string.Format("RemoveDuplicateARPRows: Deadlock #{0} occured while trying to delete duplicate AaddRemoveProgram rows.", ar.RetryCount), LogCategory);										
										
										// A stop request is also checked between deadlock retries,
										// so repeated deadlocks cannot hold the task past a stop
										// request for long.
										CheckToStop(instance, toStopCheck);
										toStopCheck = DateTime.UtcNow;
						
										ar.SleepBeforeRetry(Core.DBDeadlockDelayMSecs);
									});
						
							CheckToStop(instance, toStopCheck);
							toStopCheck = DateTime.UtcNow;
						}
						while (duplicatedRowsDeleted > 0);

						if (EventLog.IsVerbose) EventLog.ReportVerbose("Finished removal of the duplicated rows in Inv_AddRemoveProgram table", LogCategory);
					}
				}
				catch(ThreadAbortException)
				{
					throw;
				}
				catch(TaskStoppedException)
				{
					if (EventLog.IsVerbose) EventLog.ReportVerbose("Stopped due to task stop request");
					throw;
				}
				catch (Exception ex)
				{
					EventLog.ReportException("Unexpected exeption in " + "RemoveDuplicateARPRows", ex);
				}
			}
		}

		/// <summary>
		/// Going through all delivery tasks to find orphans. 
		/// Orphans are tasks that do not have references to DS and does not have properly populated Package and command line.
		/// Only orphan tasks are deleted, for other lost tasks we create new DS.
		/// </summary>
		private static void RemoveOrphanDeliveryTasks()
		{
			using (CodeProfiler.StartProfiling(LogCategory, "RemoveOrphanDeliveryTasks"))
			{
				try
				{
					// From the 13th august 2009 we'll create a DS for a task if it's not belong to any DS. 
					// So here we need to delete only tasks without PGUID or command line and fix other tasks. 

					// first check QuickDelivery tasks
					uint nUpdated = 0;
					// Only task with no references to service plans or delivery policies should be converted into VSD.
					Brareza.Common.Collections.Generic.ISet<Guid> resources = ItemHelper.GetItemGuidsByClassAsSet(typeof(DeliverSoftwareEx).GUID);
					foreach (Guid guid in resources)
					{
						ItemReferenceCollection collection = ItemReferenceHelper.Load(guid);
						// Only QuickDelivery items that have no DS task reference and that do have
						// a delivery task Guid get that reference added.
						if (collection != null && collection[DeliverSoftwareEx.DSTaskReferenceHint].Count == 0)
						{
							DeliverSoftwareEx ds;
							if (Item.TryGetItem<DeliverSoftwareEx>(guid, ItemLoadFlags.ConsiderIncomplete, out ds) &&
								ds.SoftwareDeliverTaskGuid != Guid.Empty)
							{
								// generate reference
								collection.Add(ds.SoftwareDeliverTaskGuid, DeliverSoftwareEx.DSTaskReferenceHint, ItemReferenceType.RelatedChild);
								ItemReferenceHelper.Save(guid, collection);

								nUpdated++;

								// reset cache in order to give system opportunity to reinit object
								Item.InvalidateCachedItem(guid);
								Item.InvalidateCachedHashStrings(guid);
							}
						}
					}

					if (nUpdated > 0)
					{
						EventLog.ReportInfo("QuickDelivery tasks were updated: " + nUpdated, LogCategory); // we want to log this info
					}

					// second, remove orphaned tasks
					nUpdated = 0;
					resources = SoftwareComponentResourceDAL.Instance.spSMF_GetOrphanDeliverySoftwareTasksAsSet();
					foreach (Guid taskguid in resources)
					{
						try
						{
							DeliverSoftware task;
							// Only tasks that have neither a package nor a command line are
							// deleted; other orphaned tasks are left alone.
							if (Item.TryGetItem<DeliverSoftware>(taskguid, ItemLoadFlags.ConsiderIncomplete, out task) &&
								task.PackageGuid == Guid.Empty && string.IsNullOrEmpty(task.CommandLine))
							{
								task.Delete();
								nUpdated++;
							}
						}
						catch (ThreadAbortException)
						{
							throw;
						}
						catch (Exception ex)
						{
							EventLog.ReportException("Failed to delete orphaned delivery task: " + taskguid, ex); // we want to log this info
						}
					}

					if (nUpdated > 0)
					{
						EventLog.ReportInfo("Orphaned delivery tasks were deleted: " + nUpdated, LogCategory); // we want to log this info
					}
				}
				catch (ThreadAbortException)
				{
					throw;
				}
				catch (Exception ex)
				{
					EventLog.ReportException("Unexpected exeption in " + "RemoveOrphanDeliveryTasks", ex); // we want to this to be reported
				}
			}
		}

		/// <summary>
		/// Performs Task's clean up (delete unnecessary items) which belong to Execution
		/// </summary>
		/// <param name="instance">TaskManager instance that hosts the current execution.</param>
		[SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
		private static void RemoveOrphanMdpItems(IServerTaskExecutionInstance instance)
		{
			using(CodeProfiler.StartProfiling(LogCategory, "RemoveOrphanMdpItems"))
			{
				EventLog.ReportInfo("RemoveOrphanMDPItems started.", LogCategory);

				try
				{
					int nDeleted = 0, nFailed = 0;
					// The five item classes are processed in turn and share the same deleted and
					// failed counters.
					RemoveUnreferencedItems(typeof(SetupDefaultPolicy).GUID, "SetupDefaultPolicy", instance, ref nDeleted, ref nFailed);
					RemoveUnreferencedItems(typeof(SoftwareExecution).GUID, "SoftwareExecution", instance, ref nDeleted, ref nFailed);
					RemoveUnreferencedItems(typeof(DownloadSoftware).GUID, "DownloadSoftware", instance, ref nDeleted, ref nFailed);
					RemoveUnreferencedItems(typeof(InventoryRuleCheck).GUID, "InventoryRuleCheck", instance, ref nDeleted, ref nFailed);
					RemoveUnreferencedItems(typeof(SoftwareDeliveryItem).GUID, "SoftwareDeliveryItem", instance, ref nDeleted, ref nFailed);

					EventLog.ReportInfo(string.Format("MDP orphaned items deleted: '{0}', failed to delete: '{1}'", nDeleted, nFailed), LogCategory);
				}
				catch (ThreadAbortException)
				{
					throw;
				}
				catch (Exception ex)
				{
					EventLog.ReportException("RemoveOrphanMDPItems has failed.", ex);
				}

				EventLog.ReportInfo("RemoveOrphanMDPItems finished.", LogCategory);
			}
		}

		/// <summary>
		/// It might happen that after upgrade some classic policies doesn't have properly initied new properties.
		/// To avoid errors save them.
		/// </summary>
		/// <param name="instance">TaskManager instance that hosts the current execution.</param>
		[SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
		private static void UpdateOldMpdPolicies(IServerTaskExecutionInstance instance)
		{
			using (CodeProfiler.StartProfiling(LogCategory, "UpdateOldMpdPolicies"))
			{
				EventLog.ReportInfo("UpdateOldPolicies started", LogCategory);

				int nSaved = 0;
				// get software management product
				IProduct softwareManagementProduct;
				// Without the product item, policy resaving is skipped entirely.
				if (!Item.TryGetItem(new Guid("AD3F5980-D9E9-11D3-A318-0008C7A09198"), out softwareManagementProduct))
				{
					if (EventLog.IsVerbose) EventLog.ReportVerbose("FileResourceMaintenanceTask: skipping managed delivery policies to update as there is Software Management Solution is not installed.", LogCategory);
					return;
				}

				try
				{
					// find all classic policies that are not saved from the product installation
					List<Guid> resourcesToSave = new List<Guid>(100);
					using (AdminDatabaseContext ctx = DatabaseContext<AdminDatabaseContext>.GetContext())
					using (SqlCommand cmd = (SqlCommand) ctx.CreateCommand(
						"select ic.Guid "+
						"from ItemClass ic "+
						"inner join ItemActive ia on (ic.Guid=ia.Guid and ic.ClassGuid='2d3a170e-5028-4570-ba0c-3db775cb8bde' and ia.Enabled=1) "+
						"inner join Item i on ic.Guid=i.Guid "+
						"where i.ModifiedDate<@ModifiedDate"))
					{
						// Only enabled items of the policy class last modified before the product
						// item's ModifiedDate are resaved.
						cmd.Parameters.AddWithValue("@ModifiedDate", softwareManagementProduct.ModifiedDate);

						using (SqlDataReader rd = cmd.ExecuteReader())
						{
							while (rd.Read())
							{
								resourcesToSave.Add(rd.GetGuid(0));
							}
						}
					}

					// resave this resources
					foreach (Guid guid in resourcesToSave)
					{
						try
						{
							// The Writeable load flag together with NoGetWritePermissions loads the
							// item for a save without a write-permission check.
							IItem itemToSave = Item.GetItem(guid, ItemLoadFlags.ConsiderIncomplete | ItemLoadFlags.Writeable | ItemLoadFlags.NoGetWritePermissions);
							itemToSave.Save();
							nSaved++;
						}
						catch (ThreadAbortException)
						{
							throw;
						}
						catch (Exception ex)
						{
							EventLog.ReportException("Unable to resave managed delivery policy: " + guid, ex);
						}
					}
				}
				catch (ThreadAbortException)
				{
					throw;
				}
				catch (Exception ex)
				{
					EventLog.ReportException("Unexpected exception during executing query.", ex);
				}

				EventLog.ReportInfo("UpdateOldPolicies finished. " + nSaved + " managed delivery policies saved.", LogCategory);
			}
		}

		/// <summary>
		/// Removes all items of given class that are not used by anyone else.
		/// </summary>
		/// <param name="classGuid">Target class guid</param>
		/// <param name="className">Optional parameter - class name. Can be null. Is used for logging only.</param>
		/// <param name="instance">TaskManager instance that hosts the current execution.</param>
		/// <param name="deletedItems">Count of successfully deleted items</param>
		/// <param name="failedItems">Count of failures during deletion</param>
		private static void RemoveUnreferencedItems(Guid classGuid, string className, IServerTaskExecutionInstance instance, ref int deletedItems, ref int failedItems)
		{
			try
			{
				CheckToStop(instance);

				// perform the sp to get the list of the orphans
				GuidCollection unreferenced = SoftwareComponentResourceDAL.Instance.spSMF_GetUnreferencedItems(classGuid);

				EventLog.ReportInfo(string.Format("RemoveUnreferencedItems: discovered '{0}' orphan items with class '{1}'", unreferenced.Count, className), LogCategory);

				// we don't need to keep item cached
				DateTime lastReport = DateTime.UtcNow;
				foreach (Guid orphanItem in unreferenced)
				{
					try
					{
						if (EventLog.IsVerbose) EventLog.ReportVerbose(string.Format("RemoveUnreferencedItems: removing orphan item '{0}' ('{1}') with class '{2}'", Item.GetName(orphanItem), orphanItem, className), LogCategory);
						Item.DeleteItem(orphanItem);
						++deletedItems;

						// The stop event is polled at most once per 60 seconds, so deletion is not
						// slowed by checking after every item.
						if ((DateTime.UtcNow - lastReport).TotalSeconds >= 60)
						{
							CheckToStop(instance);
							lastReport = DateTime.UtcNow;
						}
					}
					catch (ThreadAbortException)
					{
						throw;
					}
					catch (TaskStoppedException)
					{
						throw;
					}
					catch (Exception ex)
					{
						if (EventLog.IsVerbose) EventLog.ReportException(EventLog.SEVERITY_VERBOSE, "Failed to delete orphan item: " + orphanItem, ex);
						++failedItems;
					}
				}
			}
			catch(ThreadAbortException)
			{
				throw;
			}
			catch (TaskStoppedException)
			{
				// in such case do not log this item class as error but log that task stopped during execution
				EventLog.ReportInfo("RemoveUnreferencedItems stopped due to task stop request.", LogCategory);
				throw;
			}
			catch (Exception ex)
			{
				EventLog.ReportException($"RemoveUnreferencedItems failed to proceed orphan items deletion for class '{className}'.", ex);
			}
		}

		#endregion

		#region IItem Members

		public override TaskEditControlClassGuid TaskEditControl => new TaskEditControlClassGuid(typeof(FileMaintenanceTaskEditControl).GUID);

		/// <summary>
		/// Returns the task type item.
		/// </summary>
		public override TaskTypeItemGuid TaskTypeItem => new TaskTypeItemGuid("24768ca5-fa25-41fc-9287-9e828aa9e2d1");

		protected override string OnGetTreeNodeImage(TreeNodeImage treeNodeImage)
		{
			return "/Brareza/SoftwareManagement/images/cleanupfileresources20.gif";
		}

		#endregion

		#region Private static helpers
	
		/// <summary>
		/// Checks if task stop request was invoked
		/// </summary>
		/// <param name="instance">TaskManager instance that hosts the current execution.</param>
		private static void CheckToStop(IServerTaskExecutionInstance instance)
		{
            if (instance.CurrentState.EventStop.WaitOne(0, true))
            {
                // stop current execution of the trask and wait these threads.
                throw new TaskStoppedException();
            }
		}

		/// <summary>
		/// Checks if task stop request was invoked and reset timestamp. Should be used in pair with DateTime.UtcNow().
		/// </summary>
		/// <param name="instance">TaskManager instance that hosts the current execution.</param>
		/// <param name="begin">Timestamp of the beginning of the loop.</param>
		private static void CheckToStop(IServerTaskExecutionInstance instance, DateTime begin)
		{
			// The stop event is only polled once more than 60 seconds have passed since begin, so
			// a stop request can wait up to that long plus the duration of one step.
			if ((DateTime.UtcNow - begin).TotalSeconds > 60)
			{
				// Reassigning begin only changes this method's local copy, so callers must reset
				// their own timestamp after the call, as RemoveDuplicateArpRows does right after
				// each call.
				CheckToStop(instance);
				begin = DateTime.UtcNow;
			}
		}

		/// <summary>
		/// Deletes row from the database for the given resources IDs.
		/// </summary>
		/// <param name="toDelete">Collection of resources IDs for deletion.</param>
		/// <param name="bReportEachEntries">True if we need to report each resource, false otherwise</param>
		[SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
		private static void DeleteUnnecessaryResources(ICollection<Guid> toDelete, bool bReportEachEntries)
		{
			if(toDelete == null || toDelete.Count <= 0)
			{
				return;
			}

			StringBuilder sql = StringBuilderOps.Get("DELETE from Inv_File_Details WHERE _ResourceGuid IN (");
			// The ids are Guids formatted into quoted literals, so the IN list holds only GUID
			// text.
			string ids = GuidOps.GlueSingleQuoted(toDelete, ',');
			sql.Append(ids);
			sql.Append(")");
			try
			{
                string sqlQuery = sql.ToString();
				AdminDatabaseContext.PerformTransactedDeadlockRetry(
					ctx =>
						{
							using(IDbCommand delete = ctx.CreateCommand(sqlQuery))
							{
								delete.ExecuteNonQuery();
							}
						},
					"Deleting orphaned resources",
					LogCategory);
			}
			catch (ThreadAbortException)
			{
				throw;
			}
			catch (Exception ex)
			{
				EventLog.ReportException(EventLog.SEVERITY_WARNING, "Failed to delete orphaned resources.", ex); // we first need to monitor the warnings in the log
			}

			// Every id in the batch is logged, even when the delete itself failed and only a
			// warning was written above.
			if (bReportEachEntries)
			{
				EventLog.ReportInfo("Removing file details entries from database as no references exist:\n " + ids, LogCategory);
			}
		}

		#endregion

		#region Additional sorters

		private class ComponentPlatformEntrySorter : IComparer<ComponentPlatformEntry>
		{
			private ComponentPlatformEntrySorter()
			{
			}

			#region IComparer<ComponentPlatformEntry> Members

			/// <summary>
			/// The ordering compares component Guids only; the relative order of entries for the
			/// same component is not defined.
			/// </summary>
			public int Compare( ComponentPlatformEntry x, ComponentPlatformEntry y )
			{
				return x.Component.CompareTo( y.Component ); // sort by ascending component GUID
			}

			#endregion

			public static readonly ComponentPlatformEntrySorter Instance = new ComponentPlatformEntrySorter();
		}

		private class DeliverableSoftwarePlatformEntrySorter : IComparer<DeliverableSoftwarePlatformEntry>
		{
			private DeliverableSoftwarePlatformEntrySorter()
			{
			}

			#region IComparer<ComponentPlatformEntry> Members

			public int Compare( DeliverableSoftwarePlatformEntry x, DeliverableSoftwarePlatformEntry y )
			{
				return x.Component.CompareTo( y.Component ); // sort by ascending component GUID
			}

			#endregion

			public static readonly DeliverableSoftwarePlatformEntrySorter Instance = new DeliverableSoftwarePlatformEntrySorter();
		}

		#endregion
	}
}
