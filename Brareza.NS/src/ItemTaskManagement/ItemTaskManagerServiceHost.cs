using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

using Brareza.Common;
using Brareza.NS.ItemManagement;
using Brareza.NS.Logging;

namespace Brareza.NS.ItemTaskManagement
{
	/// <summary>
	/// Runs item tasks (items implementing IItemTask) in this process, one thread a run, and keeps each run's
	/// ItemTaskState in the database. A task may run more than once at a time; addressed by its item guid, its
	/// latest run answers for it, and Stop/Kill reach all its runs.
	/// </summary>
	internal sealed class ItemTaskManagerServiceHost : IItemTaskManager
	{
		private sealed class Run
		{
			public IItemTask Task;
			public ItemTaskState State;
			public Thread Thread;
		}

		private const string LogCategory = "ItemTaskManagerServiceHost";
		private static readonly ItemTaskManagerServiceHost s_instance = new ItemTaskManagerServiceHost();
		private readonly Dictionary<Guid, Run> _running = new Dictionary<Guid, Run>();

		public static ItemTaskManagerServiceHost Instance
		{
			get { return s_instance; }
		}

		public ItemTaskState GetItemTaskState(Guid itemTaskGuid)
		{
			Run run = FindRuns(itemTaskGuid).LastOrDefault();
			return run != null ? run.State : ItemTaskState.GetLatestItemTaskState(itemTaskGuid);
		}

		public GuidCollection GetItemTaskGuids(ItemTaskStatus statuses)
		{
			return ItemTaskState.GetItemTaskGuids(statuses);
		}

		/// <summary>
		/// Starts a run of the task item and returns the guid of its state.
		/// </summary>
		public Guid Start(Guid taskID, Hashtable taskArguments)
		{
			IItemTask task = Item.GetItem(taskID) as IItemTask;
			if (task == null)
				throw new ArgumentException("The item " + Item.ToString(taskID, true) + " is no item task.", "taskID");

			var state = new ItemTaskState();
			state.Create(taskID, taskArguments ?? new Hashtable());
			var run = new Run { Task = task, State = state };
			lock (_running)
				_running.Add(state.ItemTaskStateGuid, run);
			run.Thread = new Thread(() => Execute(run)) { IsBackground = true, Name = "ItemTask_" + taskID.ToString("N") };
			run.Thread.Start();
			return state.ItemTaskStateGuid;
		}

		private void Execute(Run run)
		{
			ItemTaskState state = run.State;
			state.m_startTime = DateTime.UtcNow;
			state.m_status = ItemTaskStatus.Running;
			state.Save();
			try
			{
				state.m_result = run.Task.ExecuteTask(state.m_arguments, state);
				if (state.m_status == ItemTaskStatus.Running)
					state.m_status = ItemTaskStatus.Completed;
				else if (state.m_status == ItemTaskStatus.StopPending)
					state.m_status = ItemTaskStatus.Stopped;
			}
			catch (ThreadAbortException)
			{
				state.m_status = ItemTaskStatus.Killed;
				Thread.ResetAbort();
			}
			catch (ItemTaskStoppedException)
			{
				state.m_status = ItemTaskStatus.Stopped;
			}
			catch (Exception ex)
			{
				state.m_exception = ex;
				state.m_status = ItemTaskStatus.Error;
				EventLog.ReportException("Item task " + Item.ToString(state.ItemTaskGuid, true) + " failed.", ex);
			}
			finally
			{
				state.m_endTime = DateTime.UtcNow;
				lock (_running)
					_running.Remove(state.ItemTaskStateGuid);
				state.Save();
			}
		}

		/// <summary>
		/// The runs of the task, in the order they started.
		/// </summary>
		private List<Run> FindRuns(Guid itemTaskGuid)
		{
			lock (_running)
				return _running.Values.Where(r => r.State.ItemTaskGuid == itemTaskGuid).OrderBy(r => r.State.StartTime).ToList();
		}

		/// <summary>
		/// Asks a stoppable task to stop; the run ends as Stopped when its ExecuteTask returns.
		/// </summary>
		public void Stop(Guid taskID)
		{
			foreach (Run run in FindRuns(taskID))
				Stop(run);
		}

		private static void Stop(Run run)
		{
			if (!run.Task.IsStoppable)
			{
				if (EventLog.IsVerbose)
					EventLog.ReportVerbose("Item task " + run.State.ItemTaskGuid + " cannot be stopped; it is left to finish.", LogCategory);
				return;
			}
			run.State.m_status = ItemTaskStatus.StopPending;
			run.Task.Stop();
		}

		public void Kill(Guid taskID)
		{
			foreach (Run run in FindRuns(taskID))
				if (run.Thread != null && run.Thread.IsAlive)
					run.Thread.Abort();
		}

		public void StopAll()
		{
			List<Run> runs;
			lock (_running)
				runs = _running.Values.ToList();
			foreach (Run run in runs)
				Stop(run);
		}
	}
}
