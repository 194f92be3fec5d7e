using System;

namespace Brareza.LogViewer.Framework
{
	/// <summary>
	/// An exception thrown when a blocking operation is cancelled because the application is being shutdown.
	/// </summary>
	public class ProfilingShutdownException: ApplicationException
	{
		/// <summary>
		/// Initialize an instance of the <see cref="ProfilingShutdownException"/>.
		/// </summary>
		public ProfilingShutdownException()
			: base( "Application shutdown" )
		{
		}
		/// <summary>
		/// Initialize an instance of the <see cref="ProfilingShutdownException"/> and <c>inner</c> exception.
		/// </summary>
		public ProfilingShutdownException( Exception inner )
			: base( "Application shutdown", inner )
		{
		}
	}
}
