using System;

namespace Brareza.NS.Threading
{
	/// <summary>
	/// How an NsThreadRunner treats its work; DefaultIdleRunner is the usual set.
	/// </summary>
	[Flags]
	public enum EThreadRunnerOptions
	{
		None = 0,
		/// <summary>Work runs one pass at a time.</summary>
		Serialized = 0x01,
		/// <summary>Wake-ups that arrive while work runs fold into one further pass.</summary>
		DropQueuedEvents = 0x02,
		AllowNestedQueues = 0x04,
		SingleThreadPerEngine = 0x08,
		/// <summary>No work is started once the process is shutting down.</summary>
		ThrottlingPauseIfShutdsowning = 0x10,
		/// <summary>A failed pass is logged with its exception.</summary>
		ExceptionTracking = 0x20,
		DefaultIdleRunner = Serialized | SingleThreadPerEngine | ExceptionTracking
	}
}
