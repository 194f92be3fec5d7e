using System;
using System.Runtime.InteropServices;
using System.Collections;

using Brareza.Common;

namespace Brareza.NS.ItemTaskManagement
{
	/// <summary>
	/// The fixed GUID identifies this contract to COM, so it must stay the same while callers
	/// depend on it.
	/// </summary>
	[Guid("83127549-595F-48f5-9AF6-91D2BB8F49B2")]
	public interface IItemTaskManager
	{
		/// <returns>An Item that this task can use to checkpoint.</returns>
		ItemTaskState GetItemTaskState(Guid itemTaskGuid);

		/// <summary>
		/// The statuses argument is a single enum value, and ItemTaskStatus is not marked Flags, so
		/// this cannot select several statuses at once by OR-ing them.
		/// </summary>
		GuidCollection GetItemTaskGuids(ItemTaskStatus statuses);

		/// <summary>
		/// Returns a Guid separate from the taskID argument, so one task definition can be started
		/// more than once.
		/// </summary>
		Guid Start( Guid taskID, Hashtable taskArguments );

		void Stop( Guid taskID );

		/// <summary>
		/// Kill pairs with the Killed status and Stop with Stopped, so callers can tell a forced
		/// end from a graceful one.
		/// </summary>
		void Kill( Guid taskID );
		
		void StopAll();
	}
	
    /// <summary>
    /// The numeric values are explicit, so stored or serialized statuses keep their meaning if
    /// members are reordered.
    /// </summary>
    [Serializable()]
	public enum ItemTaskStatus
	{
		/// <summary>
		/// Task execution has not started.
		/// </summary>
		NeverStarted = 0,
		/// <summary>
		/// Task is in the process of starting.
		/// </summary>
		StartPending = 1,
		/// <summary>
		/// Task is running on the server.
		/// </summary>
		Running = 2,
		/// <summary>
		/// Task went out of it's Run method. (Best to wait for thread to finish.)
		/// </summary>
		StopPending = 3,
		/// <summary>
		/// Task gracefully stopped by API call.
		/// </summary>
		Stopped = 4,
		/// <summary>
		/// Task brutally stopped by API call.
		/// </summary>
		Killed = 5,
		/// <summary>
		/// Task finished gracefully by itself.
		/// </summary>
		Completed = 6,
		/// <summary>
		/// Task encountered a server error of some sort.
		/// </summary>
		Error = 7
	}
}
