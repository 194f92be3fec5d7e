using System;
using System.Runtime.InteropServices;

namespace Brareza.NS.DelayedActivities
{
	/// <summary>
	/// Bit flags combine a thread kind (low bits), an execution type (inside the AllExecutionTypes
	/// mask), and load options (high bits).
	/// </summary>
	[Flags]
	public enum EDelayedCoreActivity
	{
		/// <summary>
		/// Zero means no filter bits are set, which is also the default value of an unset field.
		/// </summary>
		None = 0,

		/// <summary>
		/// only urgent (fast) threads having a wait time of 1 sec
		/// </summary>
		Urgent = 0x0001,

		/// <summary>
		/// only singleton threads
		/// </summary>
		Singleton = 0x0002,

		/// <summary>
		/// Only Persistent threads
		/// </summary>
		Persistent = 0x0004,

		/// <summary>
		/// Only pooled threads
		/// </summary>
		Pooled = 0x0008,

		/// <summary>
		/// Filter only Item Task threads
		/// </summary>
		ItemTask = 0x0010,

		/// <summary>
		/// Filter only item threads or threads who inherit from it like Item Schedule
		/// (You can filter pooled item threads if SQL query filters only item tasks and later on Task factory creation from SQL is being used)
		/// </summary>
		ItemSchedule = 0x0020,

		/// <summary>
		/// The execution-type values 0x0010 to 0x0200 all lie inside AllExecutionTypes (0x3F0); a
		/// new execution type must stay within that mask or masking with it will drop it.
		/// </summary>
		WindowsSchedule = 0x0040,

		/// <summary>
		/// Filter only threads that use EXECUTE OBJECT
		/// </summary>
		ExecuteObject = 0x0080,

		/// <summary>
		/// Filter threads that use EXECUTE ITEM
		/// </summary>
		ExecuteItem = 0x0100,

		/// <summary>
		/// Filter threads that use CORE TASK
		/// </summary>
		CoreTask = 0x0200,

		/// <summary>
		/// Filter mask for thread execution types
		/// </summary>
		AllExecutionTypes = 0x3F0,

		/// <summary>
		/// Threads which argument is raw, used internally in Scheduler.EjectScriptAssemblies
		/// </summary>
		RawArgument = 0x1000,

		/// <summary>
		/// Execution options of a queued activity instance (QueueExecuteInstance).
		/// </summary>
		ExecutionRetry = 0x2000,
		ExecutionDisableAccess = 0x4000,
		ExecutionDisableTask = 0x8000,
		ForceFirstExecution = 0x10000,
		ExecuteOnNewRun = 0x20000,

		/// <summary>
		/// Filter threads which are allowed to use ParamOut parameters, NOT suported by HC
		/// </summary>
		Writeable = 0x100000,

		/// <summary>
		/// Filter threads that by pass class
		/// </summary>
		IgnoreAttributes = 0x200000,

		/// <summary>
		/// Filter threads that dont make a security check
		/// </summary>
		IgnoreSecurity = 0x400000,

		/// <summary>
		/// overrides both attributes and security of loaded target item, grouped
		/// </summary>
		WriteableIgnoreAll = (IgnoreAttributes | IgnoreSecurity | Writeable),

		/// <summary>
		/// if execution fails due to security check (demand failed)
		/// </summary>
		SkipSecurityFailures = 0x800000,

		/// <summary>
		/// Ignore culture (IItemLocalizable)
		/// </summary>
		IgnoreCulture = 0x1000000,

		/// <summary>
		/// Only if activity is alredy cached. Causes scheduler to skip activity
		/// if it's not available in cache, otherwise DA thread continues
		/// </summary>
		OnlyIfCached = 0x2000000
	}
	/// <summary>
	/// IDelayedActivity
	/// </summary>
	[Guid("2AAA75E4-F84F-49b5-9E42-6E54B8B5CC73")]
	public interface IDelayedActivity
	{
		/// <summary>
		/// The state argument is whatever the scheduler passed when it queued the activity.
		/// </summary>
		void ExecuteDelayedActivity(object state);
	}
}
