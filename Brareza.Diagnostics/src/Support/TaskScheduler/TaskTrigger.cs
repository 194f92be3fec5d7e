using System.Runtime.InteropServices;

namespace Brareza.Diagnostics.Support.TaskScheduler
{
	/// <summary>
	/// TASK_TRIGGER of the Task Scheduler, in native field order.
	/// </summary>
	[StructLayout(LayoutKind.Sequential)]
	internal struct TaskTrigger
	{
		public ushort TriggerSize;
		public ushort Reserved1;
		public ushort BeginYear;
		public ushort BeginMonth;
		public ushort BeginDay;
		public ushort EndYear;
		public ushort EndMonth;
		public ushort EndDay;
		public ushort StartHour;
		public ushort StartMinute;
		public uint MinutesDuration;
		public uint MinutesInterval;
		public uint Flags;
		public TaskTriggerType Type;
		public TriggerTypeData Data;
		public ushort Reserved2;
		public ushort RandomMinutesInterval;

		/// <summary>
		/// TRIGGER_TYPE_UNION: the schedule details of the trigger type.
		/// </summary>
		[StructLayout(LayoutKind.Explicit, Size = 8)]
		internal struct TriggerTypeData
		{
			[FieldOffset(0)]
			public Daily daily;
		}
	}
}
