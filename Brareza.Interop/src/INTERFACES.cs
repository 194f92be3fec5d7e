/*
 * Declares two COM interfaces for calling a native task-scheduling object through its
 * IUnknown-based vtable. The marshalling attributes fix each argument's native width and string
 * form. Calls on InterfaceIsIUnknown interfaces go by slot position, so ITask repeats every
 * IScheduledWorkItem method in the same order before adding its own members for application name,
 * parameters, working directory, priority, task flags and maximum run time. Every method returns
 * void, so a failing HRESULT from the native side surfaces as a .NET exception, not as a return
 * value.
 */
using System;
using System.Runtime.InteropServices;

namespace Brareza.Interop
{
	/// <summary>
	/// Each method binds to the native slot at its position, so members must stay in this order.
	/// Inserting, removing or reordering one makes calls land on the wrong native method.
	/// </summary>
	[Guid("a6b952f0-a4b1-11d0-997d-00aa006887ec"),
	 InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	public interface IScheduledWorkItem
	{
		/// <summary>
		/// Both outputs are filled natively. Because the index is marshalled as U2 into a short, an
		/// index above 32767 reads back as a negative number.
		/// </summary>
		void CreateTrigger(
			[MarshalAs(UnmanagedType.U2)]   out short newTrigger,
			[MarshalAs(UnmanagedType.Interface)]  out ITaskTrigger trigger);

		void DeleteTrigger(
			[In, MarshalAs(UnmanagedType.U2)]   short trigger);

		void GetTriggerCount(
			[MarshalAs(UnmanagedType.U2)]   out short count);

		void GetTrigger(
			[In, MarshalAs(UnmanagedType.U2)]   short trigger,
			[MarshalAs(UnmanagedType.Interface)]  out ITaskTrigger taskTrigger);

		void GetTriggerString(
			[In , MarshalAs(UnmanagedType.U2)] short trigger,
			[MarshalAs(UnmanagedType.LPWStr)]  out string triggerString);

		/// <summary>
		/// count is passed both ways by ref. taskTimes comes back as a raw IntPtr, not a managed
		/// array, so the caller has to marshal the SystemTime entries behind it by hand.
		/// </summary>
		void GetRunTimes(
			[In, MarshalAs(UnmanagedType.Struct)]  SystemTime begin,
			[In , MarshalAs(UnmanagedType.Struct)] SystemTime end,
			ref short count,
			out IntPtr taskTimes);

		/// <summary>
		/// The SystemTime is marshalled in and back out, so the native side fills the caller's
		/// struct in place.
		/// </summary>
		void GetNextRunTime(
			[In, Out, MarshalAs(UnmanagedType.Struct)] 
			ref SystemTime nextRun);

		void SetIdleWait(
			[In, MarshalAs(UnmanagedType.U2)]  short idleMinutes,
			[In, MarshalAs(UnmanagedType.U2)]  short deadlineMinutes);

		void GetIdleWait(
			[ MarshalAs(UnmanagedType.U2)]  out short idleMinutes,
			[ MarshalAs(UnmanagedType.U2)]  out short deadlineMinutes);

		void Run();
		void Terminate();

		void EditWorkItem(
			[In, MarshalAs(UnmanagedType.U4)]  int parent,
			[In, MarshalAs(UnmanagedType.U4)]  int reserved);

		void GetMostRecentRunTime(
			[In, Out, MarshalAs(UnmanagedType.Struct)]  
			ref SystemTime lastRun);

		/// <summary>
		/// UnmanagedType.Error marshals the value as an HRESULT, so status carries a result code,
		/// not a plain number.
		/// </summary>
		void GetStatus( [MarshalAs(UnmanagedType.Error)] out int status);
		void GetExitCode( [MarshalAs(UnmanagedType.U4)] out int exitCode);

		void SetComment(
			[In, MarshalAs(UnmanagedType.LPWStr)] string comment);

		void GetComment(
			[MarshalAs(UnmanagedType.LPWStr)] out string comment);

		void SetCreator(
			[In, MarshalAs(UnmanagedType.LPWStr)] string creator);

		void GetCreator(
			[MarshalAs(UnmanagedType.LPWStr)] out string creator);

		/// <summary>
		/// SizeParamIndex = 0 makes the marshaller take the native array length from bytes, so
		/// bytes has to equal data.Length for the whole array to be passed.
		/// </summary>
		void SetWorkItemData(
			[In, MarshalAs(UnmanagedType.U2)] short bytes,
			[In, MarshalAs(UnmanagedType.LPArray, ArraySubType=UnmanagedType.U1, SizeParamIndex=0)] byte[] data);

		/// <summary>
		/// The data comes back as a raw pointer to bytes bytes, which the caller copies out itself,
		/// for example with Marshal.Copy.
		/// </summary>
		void GetWorkItemData(
			[MarshalAs(UnmanagedType.U2)] out short bytes,
			out IntPtr data);

		void SetErrorRetryCount(
			[In , MarshalAs(UnmanagedType.U2)] short retryCount);

		void GetErrorRetryCount(
			[ MarshalAs(UnmanagedType.U2)] out short retryCount);

		void SetErrorRetryInterval(
			[In , MarshalAs(UnmanagedType.U2)] short retryInterval);

		void GetErrorRetryInterval(
			[ MarshalAs(UnmanagedType.U2)] out short retryInterval);

		void SetFlags( [In, MarshalAs(UnmanagedType.U4)] TaskFlags flags);
		void GetFlags( [MarshalAs(UnmanagedType.U4)] out TaskFlags flags);

		void SetAccountInformation(
			[In, MarshalAs(UnmanagedType.LPWStr)] string accountName,
			[In, MarshalAs(UnmanagedType.LPWStr)] string password);

		void GetAccountInformation(
			[MarshalAs(UnmanagedType.LPWStr)] out string accountName);
	}

	/// <summary>
	/// Declared without C# inheritance: redeclaring all of IScheduledWorkItem's methods first lines
	/// up their slots with the native vtable. The members after GetAccountInformation must also
	/// keep their order.
	/// </summary>
	[Guid("148BD524-A2AB-11CE-B11F-00AA00530503")]
	[InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	public interface ITask
	{
		
		void CreateTrigger(
			[MarshalAs(UnmanagedType.U2)] out short newTrigger,
			[MarshalAs(UnmanagedType.Interface)] out ITaskTrigger trigger);

		void DeleteTrigger([In, MarshalAs(UnmanagedType.U2)] short trigger);

		void GetTriggerCount([MarshalAs(UnmanagedType.U2)] out short count);

		void GetTrigger(
			[In , MarshalAs(UnmanagedType.U2)] short trigger,
			[MarshalAs(UnmanagedType.Interface)] out ITaskTrigger taskTrigger);

		void GetTriggerString([In, MarshalAs(UnmanagedType.U2)] short trigger,
			[MarshalAs(UnmanagedType.LPWStr)] out string triggerString);

		/// <summary>
		/// Same contract as IScheduledWorkItem.GetRunTimes: count travels both ways and taskTimes
		/// is left as a raw pointer for the caller to read.
		/// </summary>
		void GetRunTimes(
			[In, MarshalAs(UnmanagedType.Struct)] SystemTime begin,
			[In, MarshalAs(UnmanagedType.Struct)] SystemTime end,
			[In, Out, MarshalAs(UnmanagedType.U2)]ref short count,
			out IntPtr taskTimes);

		void GetNextRunTime([In, Out, MarshalAs(UnmanagedType.Struct)] ref SystemTime nextRun);

		void SetIdleWait(
			[In , MarshalAs(UnmanagedType.U2)]  short idleMinutes,
			[In , MarshalAs(UnmanagedType.U2)]  short deadlineMinutes);

		void GetIdleWait(
			[MarshalAs(UnmanagedType.U2)]  out short idleMinutes,
			[MarshalAs(UnmanagedType.U2)]  out short deadlineMinutes);

		void Run();
		void Terminate();

		void EditWorkItem(
			[In, MarshalAs(UnmanagedType.U4)]  int parent,
			[In, MarshalAs(UnmanagedType.U4)]  int reserved);

		void GetMostRecentRunTime(
			[In, Out, MarshalAs(UnmanagedType.Struct)]  
			ref SystemTime lastRun);

		void GetStatus([MarshalAs(UnmanagedType.Error)] out int status);
		void GetExitCode( [MarshalAs(UnmanagedType.U4)] out int exitCode);

		void SetComment([In , MarshalAs(UnmanagedType.LPWStr)] string comment);
		void GetComment([MarshalAs(UnmanagedType.LPWStr)] out string comment);

		void SetCreator([In, MarshalAs(UnmanagedType.LPWStr)] string creator);
		void GetCreator([MarshalAs(UnmanagedType.LPWStr)] out string creator);

		void SetWorkItemData(
			[In, MarshalAs(UnmanagedType.U2)] short bytes,
			[In, MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.U1, SizeParamIndex = 0)] byte[] data);

		void GetWorkItemData(
			[MarshalAs(UnmanagedType.U2)] out short bytes,
			out IntPtr data);

		void SetErrorRetryCount([In, MarshalAs(UnmanagedType.U2)] short retryCount);
		void GetErrorRetryCount([MarshalAs(UnmanagedType.U2)] out short retryCount);

		void SetErrorRetryInterval([In, MarshalAs(UnmanagedType.U2)] short retryInterval);
		void GetErrorRetryInterval([MarshalAs(UnmanagedType.U2)] out short retryInterval);

		void SetFlags([In, MarshalAs(UnmanagedType.U4)]TaskFlags flags);
		void GetFlags([MarshalAs(UnmanagedType.U4)] out TaskFlags flags);

		void SetAccountInformation(
			[In, MarshalAs(UnmanagedType.LPWStr)] string accountName,
			[In, MarshalAs(UnmanagedType.LPWStr)] string password);

		void GetAccountInformation([MarshalAs(UnmanagedType.LPWStr)] out string accountName);

		void SetApplicationName ([In, MarshalAs(UnmanagedType.LPWStr)] string applicationName);
		void GetApplicationName([MarshalAs(UnmanagedType.LPWStr)] out string applicationName);

		void SetParameters([In, MarshalAs(UnmanagedType.LPWStr)] string parameters);
		void GetParameters([MarshalAs(UnmanagedType.LPWStr)] out string parameters);

		void SetWorkingDirectory([In, MarshalAs(UnmanagedType.LPWStr)] string workingDirectory);
		void GetWorkingDirectory([MarshalAs(UnmanagedType.LPWStr)] out string workingDirectory);

		void SetPriority([In, MarshalAs(UnmanagedType.U4)] TaskPriority priority);
		void GetPriority([MarshalAs(UnmanagedType.U4)] out TaskPriority priority);

		void SetTaskFlags([In, MarshalAs(UnmanagedType.U4)] int flags);
		void GetTaskFlags([MarshalAs(UnmanagedType.U4)] out int flags);

		/// <summary>
		/// The native value is unsigned 32-bit but lands in an int, so anything above int.MaxValue
		/// reads back negative.
		/// </summary>
		void SetMaxRunTime([In, MarshalAs(UnmanagedType.U4)] int maxRunTime);
		void GetMaxRunTime([MarshalAs(UnmanagedType.U4)] out int maxRunTime);
	}
}
