/*
 * Loads a client task version and copies its fields into a ClientTaskData transfer object. The
 * static lookups and the instance GetTaskItem overrides all lead into GetTaskItemDataCore. They
 * differ only in the strict flag passed to the version lookup, which is false for the one-argument
 * forms. The core runs inside a profiling scope and database and security contexts, which are
 * disposed when it returns or throws. Remote client tasks get the RemoteClientTaskData subtype
 * with their platform data, and every other item gets the plain type.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime;
using System.Runtime.CompilerServices;
using Brareza.DotNetLib;
using Brareza.DotNetLib.Logging;
using Brareza.DotNetLib.Threading;
using Brareza.NS.ContextManagement;
using Brareza.NS.Security;
using Brareza.Profiling.CodeProfiling;
using Brareza.TaskManagement.Common;
using Brareza.TaskManagement.Common.ClientTask;
using Brareza.TaskManagement.Common.ClientTask.Data;
using Brareza.TaskManagement.Common.ClientTask.Interfaces.Tasks;

namespace Brareza.TaskManagement.ClientTask.Data
{
	/// <summary>
	/// Summary description for BrarezaSQLDataEngine.
	/// </summary>
	public class BrarezaSQLDataEngine : BaseClientTaskDataManagement
	{
		#region Construction
		[MethodImpl(MethodImplOptions.AggressiveInlining), TargetedPatchingOptOut("Performance critical")]
		public BrarezaSQLDataEngine() : base()
		{
			// The connection field belongs to the base class; each engine instance gets its own
			// local SQL connection.
			m_connection = new LocalBrarezaSqlConnection();
		}
		#endregion

		#region Get Task Item
		/// <summary>
		/// This method is used to get a task by passing a Guid Id
		/// Returns a ClientTaskData object
		/// </summary>
		/// <param name="taskVersionGuid"></param>
		/// <returns></returns>
		[MethodImpl(MethodImplOptions.AggressiveInlining), TargetedPatchingOptOut("Performance critical")]
		public static ClientTaskData GetTaskItemData(TaskVersionGuid taskVersionGuid)
		{
			return GetTaskItemDataCore(taskVersionGuid, false);
		}

		/// <summary>
		/// This method is used to get a task by passing a Guid Id
		/// Returns a ClientTaskData object
		/// </summary>
		/// <param name="taskVersionGuid"></param>
		/// <returns></returns>
		[MethodImpl(MethodImplOptions.AggressiveInlining), TargetedPatchingOptOut("Performance critical")]
		internal static ClientTaskData GetTaskItemData(TaskVersionGuid taskVersionGuid, bool strict)
		{
			return GetTaskItemDataCore(taskVersionGuid, strict);
		}

		#pragma warning disable 618
		private static ClientTaskData GetTaskItemDataCore(TaskVersionGuid taskVersionGuid, bool strict)
		{
			using (CodeProfiler.StartProfiling("BrarezaSQLDataEngine", "GetTaskItemData"))
			{
				using (AdminDatabaseContext.GetTopContext())
				using (SecurityContext.GetContext(false))
				{
					try
					{
                        // The strict flag goes straight through to the version lookup; this method
                        // gives it no meaning of its own.
                        IItemVersion versionItem = VersionItem.GetVersion(taskVersionGuid, strict);
						ClientTaskData standardTaskData;
						// Remote tasks get the subtype so callers can read the advanced properties
						// and supported platforms; the common fields below are filled through the
						// base reference in either case.
						if (versionItem is IRemoteClientTaskBase)
						{
							IRemoteClientTaskBase remoteClientTaskBase = versionItem as IRemoteClientTaskBase;
							RemoteClientTaskData remoteClientTaskData = new RemoteClientTaskData();
							standardTaskData = remoteClientTaskData;
							remoteClientTaskData.RemoteAdvancedProperties = remoteClientTaskBase.RemoteAdvancedProperties;
							remoteClientTaskData.SupportedAgentPlatforms = remoteClientTaskBase.SupportedAgentPlatforms;
						}
						else
							standardTaskData = new ClientTaskData();

						standardTaskData.TaskVersionGuid = TaskVersionGuid.CreateTaskVersionGuid(versionItem.VersionGuid);
						standardTaskData.Guid = versionItem.Guid;
						standardTaskData.Version = versionItem.Version;
						standardTaskData.Name = versionItem.Name;
						standardTaskData.Description = versionItem.Description;
						// An item that is not a BaseClientTask throws InvalidCastException here,
						// which the general catch below wraps like any other failure.
						standardTaskData.ClientAgentHandlerXml = ((BaseClientTask)versionItem).ClientAgentHandlerXml;
						standardTaskData.ClientTaskHandlerList = ((BaseClientTask)versionItem).ClientTaskHandlerList;
						standardTaskData.ClientTaskName = ((BaseClientTask)versionItem).ClientTaskName;
						standardTaskData.AdvancedPropertyXml = ((BaseTask)versionItem).AdvancedPropertyXml;

						return standardTaskData;
					}
					catch (System.Threading.ThreadAbortException)
					{
						// The abort is rethrown first so it is not wrapped in the generic
						// exception below.
						throw;
					}
					catch (Exception e)
					{
						// Logging happens only when task execution logging is above zero and
						// profile logging is on; the exception is rethrown or wrapped either way.
						if (LogHelper.TaskExecution > 0 && SellarixLog.IsProfile)
						{
							SellarixLog.ReportProfile(SellarixLog.ExceptionMessage("Failed to get task data for task version: " + taskVersionGuid, e));
						}
                        if (e.IsFataltException())
						{
							throw;
						}
						// Non-fatal errors are wrapped with the version GUID in braced format, and
						// the original is kept as the inner exception.
						throw new Exception("Unable to get item " + ((BrarezaGuid) taskVersionGuid).ToString("B"), e);
					}
				}
			}
		}
		#pragma warning restore 618
		/// <summary>
		/// Gets one client task by ID
		/// </summary>
		/// <param name="ItemVersionGuid">ClientTask ID (whose format is VersionGuid)</param>
		/// <returns>ClientTask</returns>
		public override ClientTaskData GetTaskItem(TaskVersionGuid ItemVersionGuid)
		{
			return BrarezaSQLDataEngine.GetTaskItemData(ItemVersionGuid);
		}

		public override ClientTaskData GetTaskItem(TaskVersionGuid ItemVersionGuid, bool strict)
		{
			return BrarezaSQLDataEngine.GetTaskItemData(ItemVersionGuid, strict);
		}

		#endregion

		public override string Name
		{
			get
			{
				return "BrarezaSQLDataEngine";
			}
		}
	}
}
