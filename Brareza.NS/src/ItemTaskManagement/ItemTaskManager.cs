/*
 * Gives client code one place to start, stop, kill and query item tasks, and hosts the service
 * object that carries those calls out. Outside a paused Start, each client call gets an
 * IItemTaskManager through Manager, passes the request on and turns a SocketException into an
 * Exception with a fixed message. When task managers are paused, Start queues the task as a
 * delayed activity instead. ItemTaskManagerService passes every request except GetItemTaskGuids to
 * the shared ItemTaskManagerServiceHost instance, and calls StopAll when it is disposed or
 * finalized.
 */
using System;
using System.Collections;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

using Brareza.Common;
using Brareza.GroupCommunications;
using Brareza.NS.Configuration;
using Brareza.NS.DelayedActivities;
using Brareza.NS.Logging;
using Brareza.NS.Security;
using Brareza.NS.TaskManagement;
using Brareza.NS.Utilities;

namespace Brareza.NS.ItemTaskManagement
{
	[Serializable]
	[Guid("0c483b95-796e-49c9-ab7c-82e324cc6d59")]
	public static class ItemTaskManager
	{
		#region Private Properties
		/// <summary>
		/// Resolved again on each access, not cached: the in-process host instance is used when it
		/// exists, otherwise a remote object is fetched under the name "ItemTaskManagerService".
		/// </summary>
		private static IItemTaskManager Manager
		{
			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			[System.Runtime.TargetedPatchingOptOut("Performance critical")]
			get
			{
				IItemTaskManager iItemTaskManager = ItemTaskManagerServiceHost.Instance;
				if (iItemTaskManager == null) {
					iItemTaskManager = BrireRenActivator.GetObject<IItemTaskManager>("ItemTaskManagerService");
				}
				return iItemTaskManager;
			}
		}

		#endregion

		#region Public Methods
		public static GuidCollection GetItemTaskGuids(
			ItemTaskStatus states)
		{
			try
			{
				return Manager.GetItemTaskGuids(states);
			}
			catch (System.Net.Sockets.SocketException)
			{
				throw new Exception(CannotEstablishConnection);
			}
		}

		public static ItemTaskState GetItemTaskState(Guid itemTaskGuid)
		{
			try
			{
				return Manager.GetItemTaskState(itemTaskGuid);
			}
			catch (System.Net.Sockets.SocketException)
			{
				throw new Exception(CannotEstablishConnection);
			}
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static Guid Start(
			Guid taskGuid)
		{
			// Passes an empty argument table, so this overload is paused and queued the same way
			// as the two-argument one.
			return Start(taskGuid, new Hashtable());
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		private static bool InBrireRenConfig()
		{
			// True when the current process name contains "aexconfig" in any letter case, since
			// IndexOf returns -1 only when the text is absent.
			return -1 != Brareza.Profiling.Threading.ProfilingPerformance.ProcessName.IndexOf("aexconfig", StringComparison.CurrentCultureIgnoreCase);
		}

		public static Guid Start(
			Guid taskGuid,
			Hashtable taskArgs)
		{
			using (Brareza.Profiling.CodeProfiling.CodeProfiler cp = Brareza.Profiling.CodeProfiling.CodeProfiler.StartProfiling(LogCategory, nameof(Start)))
			{
				// The profiler may be null, so arguments are attached only when one was returned.
				if (cp != null)
				{
					cp.Attach(nameof(taskGuid), taskGuid);
					cp.AttachCount(nameof(taskArgs), taskArgs);
				}

				// The call goes straight to the service unless task managers are paused, and a
				// process matched by InBrireRenConfig skips the pause even when it is set.
				if (!Core.PauseNSTaskManagers || InBrireRenConfig())
					return StartImpl(taskGuid, taskArgs);

				//Ideally, we should queue the call at the service, not the client,
				//but at this point doing it in the service is much more complicated.
				if (EventLog.IsVerbose)
					EventLog.ReportVerbose("ItemTaskManager is paused, queuing task until unpaused: " + taskGuid, LogCategory);

				// The task is queued under the item task manager group with the current UTC time
				// and the caller's original arguments, so it can be started later.
				DelayedCoreActivities.QueueItemTask(ItemTaskManagerGroupGuid, taskGuid, EDelayedCoreActivity.Singleton | EDelayedCoreActivity.Persistent | EDelayedCoreActivity.ItemTask, DateTime.UtcNow, taskArgs);

				// Guid.Empty tells the caller that no item task was started yet.
				return Guid.Empty;
			}
		}

		public static void Stop(
			Guid taskGuid)
		{
			try
			{
				Manager.Stop(taskGuid);
			}
			catch (System.Net.Sockets.SocketException)
			{
				throw new Exception(CannotEstablishConnection);
			}
		}

		public static void Kill(
			Guid taskGuid)
		{
			try
			{
				Manager.Kill(taskGuid);
			}
			catch (System.Net.Sockets.SocketException)
			{
				throw new Exception(CannotEstablishConnection);
			}
		}

		public static bool StopAll()
		{
			try
			{
				Manager.StopAll();
				// Only reached when StopAll returned without throwing; a socket failure throws
				// instead of returning false.
				return true;
			}
			catch (System.Net.Sockets.SocketException)
			{
				throw new Exception(CannotEstablishConnection);
			}
		}
		#endregion

		#region Private Methods
		private static Guid StartImpl(
			Guid taskGuid,
			Hashtable taskArgs)
		{
			try
			{
				return Manager.Start(taskGuid, taskArgs);
			}
			catch (System.Net.Sockets.SocketException e)
			{
				// The socket error is kept here as the inner exception.
				throw new Exception(CannotEstablishConnection, e);
			}
		}
		#endregion

		#region Private Members
		private const string LogCategory = "ItemTaskManager";
		private const string CannotEstablishConnection = "Cannot establish a connection with the item task manager service";
		/// <summary>
		/// Group under which Start calls made while paused are queued.
		/// </summary>
		static readonly Guid ItemTaskManagerGroupGuid = new Guid("{92211C98-FD7C-436B-955D-E851E422C076}");

		#endregion
	}

	#region Service implementation
	[Guid("bdf56b0e-3e75-4f12-92c1-e698cf81ae33")]
	internal class ItemTaskManagerService : ContextBoundObject, IItemTaskManager, IDisposable
	{
		#region Constructors
		public ItemTaskManagerService()
		{
		}
		#endregion

		/// <summary>
		/// Every service request except GetItemTaskGuids is passed to this shared host instance.
		/// </summary>
		internal static ItemTaskManagerServiceHost Host
		{
			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			[System.Runtime.TargetedPatchingOptOut("Performance critical")]
			get { return ItemTaskManagerServiceHost.Instance; }
		}

		#region ISingletonCommunicator
		public string Name
		{
			get
			{
				return LogCategory;
			}
		}
		#endregion

		#region Internal Methods
		internal static bool DatabaseIsReady
		{
			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			[System.Runtime.TargetedPatchingOptOut("Performance critical")]
			get
			{
				return TaskManagerService.DatabaseIsReady;
			}
		}

		private static int TaskRestartCount
		{
			get
			{
				// Read from Core.Settings on each access, with 3 passed as the default.
				return Core.Settings.GetInt("TaskManagerTaskRestartCount", 3);
			}
		}

		private static int TaskRestartIntervalMinutes
		{
			get
			{
				// Read on each access, with 10 minutes passed as the default.
				return Core.Settings.GetInt("TaskManagerTaskRestartIntervalMinutes", 10);
			}
		}

		private static int StopAllTasksTimeout
		{
			get
			{
				// Read on each access, with 30 passed as the default.
				return Core.Settings.GetInt("TaskManagerStopAllTasksTimeout", 30);
			}
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		public ItemTaskState GetItemTaskState(Guid itemTaskGuid)
		{
			return Host.GetItemTaskState(itemTaskGuid);
		}

		public GuidCollection GetItemTaskGuids(
			ItemTaskStatus states)
		{
			try
			{
				// Answered straight from ItemTaskState rather than through the host; any failure
				// is rethrown with its message placed into the "GetTaskIDsFailed" resource string.
				return ItemTaskState.GetItemTaskGuids(states);
			}
			catch (Exception e)
			{
				throw new Exception(
					string.Format(ResMgr.GetString("GetTaskIDsFailed"), e.Message));
			}
		}

		public Guid Start(
			Guid taskGuid,
			Hashtable taskArguments)
		{
			return Host.Start(taskGuid, taskArguments);
		}
		#endregion

		#region Protected Methods


		#region Dispose
		/// <summary>
		/// Exceptions from Dispose(false) are logged and not rethrown, because an exception
		/// escaping a finalizer ends the process.
		/// </summary>
		~ItemTaskManagerService()
		{
			try
			{
				Dispose(false);
			}
			catch (Exception e)
			{
				EventLog.ReportException(
					"Item task service finalizer failed.",
					e);
			}
		}

		protected virtual void Dispose(bool disposing)
		{
			// Both disposing and finalizing stop all item tasks on the host, whatever the flag
			// says.
			StopAll();
		}
		#endregion

		#endregion

		#region IItemTaskManager Interface Implementation
		/// <summary>
		/// Returning null gives this remoted object an unlimited lease, so the remoting lifetime
		/// manager does not release it while clients still use it.
		/// </summary>
		public override object InitializeLifetimeService()
		{
			return null;
		}

		public void Stop(Guid itemTaskGuid)
		{
			Host.Stop(itemTaskGuid);
		}

		public void StopAll()
		{
			Host.StopAll();
		}

		public void Kill(Guid taskGuid)
		{
			Host.Kill(taskGuid);
		}
		#endregion

		#region Constants
		internal static readonly BrarezaResourceManager ResMgr = BrarezaResourceManager.GetResourceManager(typeof(ItemTaskManagerService));
		/// <summary>
		/// Returned by Name, and different from the client class's "ItemTaskManager" category.
		/// </summary>
		private const string LogCategory = "ItemTaskManagerService";
		#endregion
	}
	#endregion
}
