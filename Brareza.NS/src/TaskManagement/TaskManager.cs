using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using Brareza.NS.Logging;

namespace Brareza.NS.TaskManagement
{
	// Runs long operations in this process: Start creates the task object by type name and calls
	// one of its methods on a background thread; the object stays reachable by task id (for
	// polling results or Stop) until it is stopped, killed or StopAll runs.
	public static class TaskManager
	{
		private sealed class Entry
		{
			public ITask Task;
			public TaskState State;
			public Thread Thread;
		}

		private const string LogCategory = "TaskManager";
		private static readonly Dictionary<string, Entry> s_tasks = new Dictionary<string, Entry>(StringComparer.OrdinalIgnoreCase);

		// An empty taskId gets a new Guid. Throws when the type is no ITask or has no method of that
		// name taking the arguments.
		public static string Start(string taskId, string name, string assemblyName, string className, string methodName, params object[] methodArguments)
		{
			if (string.IsNullOrEmpty(taskId))
				taskId = Guid.NewGuid().ToString();

			Type type = Assembly.Load(assemblyName).GetType(className, true);
			var task = Activator.CreateInstance(type) as ITask;
			if (task == null)
				throw new ArgumentException("The class " + className + " is no task.", "className");
			object[] arguments = methodArguments ?? new object[0];
			MethodInfo method = type.GetMethods(BindingFlags.Public | BindingFlags.Instance)
				.FirstOrDefault(m => m.Name == methodName && m.GetParameters().Length == arguments.Length);
			if (method == null)
				throw new MissingMethodException(className, methodName);

			task.ID = taskId;
			var entry = new Entry { Task = task, State = new TaskState(taskId, name) };
			task.OnProgress += (percent, status, description) =>
			{
				entry.State.PercentComplete = percent;
				entry.State.ProgressDescription = description;
			};

			lock (s_tasks)
			{
				if (s_tasks.ContainsKey(taskId))
					throw new InvalidOperationException("A task with the id " + taskId + " is already running.");
				s_tasks[taskId] = entry;
			}

			entry.Thread = new Thread(() => Run(entry, method, arguments)) { IsBackground = true, Name = "Task_" + name };
			entry.Thread.Start();
			return taskId;
		}

		private static void Run(Entry entry, MethodInfo method, object[] arguments)
		{
			entry.State.State = AsyncTaskState.Running;
			try
			{
				method.Invoke(entry.Task, arguments);
				if (entry.State.State == AsyncTaskState.Running)
					entry.State.State = AsyncTaskState.Completed;
			}
			catch (ThreadAbortException)
			{
				entry.State.State = AsyncTaskState.Killed;
				Thread.ResetAbort();
			}
			catch (Exception ex)
			{
				Exception error = ex is TargetInvocationException && ex.InnerException != null ? ex.InnerException : ex;
				entry.State.Exception = error;
				entry.State.State = AsyncTaskState.Error;
				EventLog.ReportException("Task '" + entry.State.Name + "' (" + entry.State.TaskId + ") failed.", error);
			}
			finally
			{
				entry.State.EndTime = DateTime.UtcNow;
			}
		}

		private static Entry Find(string taskId)
		{
			Entry entry;
			lock (s_tasks)
				return taskId != null && s_tasks.TryGetValue(taskId, out entry) ? entry : null;
		}

		// The task object, or null for an unknown id.
		public static ITask GetTaskObject(string taskId)
		{
			Entry entry = Find(taskId);
			return entry == null ? null : entry.Task;
		}

		public static TaskState GetState(string taskId)
		{
			Entry entry = Find(taskId);
			return entry == null ? null : entry.State;
		}

		public static TaskState[] GetStates(IList<Guid> taskIds)
		{
			return taskIds.Select(id => GetState(id.ToString())).Where(s => s != null).ToArray();
		}

		public static string[] GetTaskIDs(AsyncTaskState states)
		{
			lock (s_tasks)
				return s_tasks.Values.Where(e => (e.State.State & states) != 0).Select(e => e.State.TaskId).ToArray();
		}

		// Asks the task to stop and forgets it; a task that cannot stop keeps running unreachable.
		public static void Stop(string taskId)
		{
			Entry entry;
			lock (s_tasks)
			{
				if (taskId == null || !s_tasks.TryGetValue(taskId, out entry))
					return;
				s_tasks.Remove(taskId);
			}
			if (entry.Task.IsStoppable)
			{
				entry.Task.Stop();
				if (entry.State.State == AsyncTaskState.Running || entry.State.State == AsyncTaskState.StartPending)
					entry.State.State = AsyncTaskState.Stopped;
			}
			else if (EventLog.IsVerbose)
				EventLog.ReportVerbose("Task " + taskId + " cannot be stopped; it is left to finish.", LogCategory);
		}

		// Aborts the task's thread and forgets it.
		public static void Kill(string taskId)
		{
			Entry entry;
			lock (s_tasks)
			{
				if (taskId == null || !s_tasks.TryGetValue(taskId, out entry))
					return;
				s_tasks.Remove(taskId);
			}
			if (entry.Thread != null && entry.Thread.IsAlive)
				entry.Thread.Abort();
		}

		public static void StopAll()
		{
			string[] ids;
			lock (s_tasks)
				ids = s_tasks.Keys.ToArray();
			foreach (string id in ids)
				Stop(id);
		}
	}
}
