using System;
using System.Runtime.InteropServices;

namespace Brareza.Interop
{
	/// <summary>
	/// The Task Scheduler's ITaskTrigger in vtable order; the TASK_TRIGGER structure is passed by pointer.
	/// </summary>
	[ComImport, Guid("148BD52B-A2AB-11CE-B11F-00AA00530503"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	public interface ITaskTrigger
	{
		void SetTrigger(IntPtr trigger);

		void GetTrigger(IntPtr trigger);

		void GetTriggerString([MarshalAs(UnmanagedType.LPWStr)] out string trigger);
	}
}
