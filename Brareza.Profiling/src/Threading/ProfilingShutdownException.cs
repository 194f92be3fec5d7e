using System;

namespace Brareza.Profiling.Threading
{
	/// <summary>
	/// An exception thrown when a blocking operation is cancelled because the application is being shutdown.
	/// </summary>
	public class ProfilingShutdownException : ApplicationException
	{
		public ProfilingShutdownException()
			: base("Application shutdown")
		{
		}

		public ProfilingShutdownException(Exception inner)
			: base("Application shutdown", inner)
		{
		}
	}
}
