using System;
using System.Runtime.InteropServices;

namespace Brareza.Diagnostics.Support.TaskScheduler
{
	/// <summary>
	/// The Task Scheduler's ITaskTrigger COM interface; methods in vtable order.
	/// </summary>
	[ComImport, Guid("148BD52B-A2AB-11CE-B11F-00AA00530503"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	internal interface ITaskTrigger
	{
		void SetTrigger([In, Out, MarshalAs(UnmanagedType.Struct)] ref TaskTrigger trigger);

		void GetTrigger([In, Out, MarshalAs(UnmanagedType.Struct)] ref TaskTrigger trigger);

		void GetTriggerString(out IntPtr trigger);
	}
}
