using System;
using System.Runtime.InteropServices;

namespace Brareza.Diagnostics.Support.TaskScheduler
{
	/// <summary>
	/// Base of the task triggers: holds the TASK_TRIGGER data and, for a trigger read from a
	/// task, the ITaskTrigger it came from.
	/// </summary>
	public abstract class Trigger
	{
		internal ITaskTrigger iTaskTrigger;
		internal TaskTrigger taskTrigger;

		/// <summary>
		/// A new trigger, beginning today.
		/// </summary>
		internal Trigger()
		{
			DateTime now = DateTime.Now;
			taskTrigger.TriggerSize = (ushort)Marshal.SizeOf(typeof(TaskTrigger));
			taskTrigger.BeginYear = (ushort)now.Year;
			taskTrigger.BeginMonth = (ushort)now.Month;
			taskTrigger.BeginDay = (ushort)now.Day;
		}

		/// <summary>
		/// A trigger bound to an existing ITaskTrigger, with its current data.
		/// </summary>
		internal Trigger(ITaskTrigger iTrigger)
		{
			if (iTrigger == null)
				throw new ArgumentNullException("iTrigger");

			iTaskTrigger = iTrigger;
			taskTrigger.TriggerSize = (ushort)Marshal.SizeOf(typeof(TaskTrigger));
			iTrigger.GetTrigger(ref taskTrigger);
		}
	}
}
