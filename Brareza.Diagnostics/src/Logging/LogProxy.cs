using System;
using Brareza.Profiling.CodeProfiling;

namespace Brareza.Diagnostics.Logging
{
	/// <summary>
	/// Routes log reports through the code profiler while profiling is on, so the time spent
	/// logging is measured as its own operation; InnerReportEvent does the actual write.
	/// </summary>
	public static class LogProxy
	{
		public static readonly object SyncRoot = new object();

		public static ReportEventDelegate InnerReportEvent;

		public static int ReportEvent(int severity, string source, string message)
		{
			ReportEventDelegate inner = InnerReportEvent;
			if (inner == null)
				return -1;

			CodeProfiler profiler = CodeProfiler.StartProfiling("Logging", source);
			try
			{
				return inner(severity, source, message);
			}
			finally
			{
				CodeProfiler.StopProfiling(profiler);
			}
		}
	}
}
