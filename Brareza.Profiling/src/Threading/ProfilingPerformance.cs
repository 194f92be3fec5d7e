using System;
using System.Diagnostics;
using System.Threading;

namespace Brareza.Profiling.Threading
{
	/// <summary>
	/// Process-wide facts and the shutdown signal that long-running loops wait on.
	/// </summary>
	public static class ProfilingPerformance
	{
		private static readonly ManualResetEvent _shutdownEvent = new ManualResetEvent(false);
		private static volatile bool _shuttingDown;
		private static readonly Process Current = Process.GetCurrentProcess();

		static ProfilingPerformance()
		{
			AppDomain.CurrentDomain.ProcessExit += (s, e) => IsShuttingDown = true;
			AppDomain.CurrentDomain.DomainUnload += (s, e) => IsShuttingDown = true;
		}

		public static ManualResetEvent ShutdownEvent
		{
			get { return _shutdownEvent; }
		}

		/// <summary>Setting true signals ShutdownEvent; the event is never reset.</summary>
		public static bool IsShuttingDown
		{
			get { return _shuttingDown; }
			set
			{
				_shuttingDown = value;
				if (value)
					_shutdownEvent.Set();
			}
		}

		public static readonly int ProcessId = Current.Id;

		public static readonly string ProcessName = Current.ProcessName;

		public static int CurrentProcessorCount
		{
			get { return Environment.ProcessorCount; }
		}

		/// <summary>True inside the server's main service process.</summary>
		public static bool InMainService
		{
			get { return ProcessName.IndexOf("aexsvc", StringComparison.OrdinalIgnoreCase) >= 0; }
		}

		public static DateTime UtcNow
		{
			get { return DateTime.UtcNow; }
		}

		/// <summary>
		/// Waits ms milliseconds unless shutdown starts first; then returns false, or throws
		/// ProfilingShutdownException when throwOnShutdown is set. 0 only yields the thread.
		/// </summary>
		public static bool Sleep(int ms, bool throwOnShutdown)
		{
			bool shutdown = ms <= 0 ? _shuttingDown : _shutdownEvent.WaitOne(ms, false);
			if (ms <= 0)
				Thread.Sleep(0);
			if (!shutdown)
				return true;
			if (throwOnShutdown)
				throw new ProfilingShutdownException();
			return false;
		}
	}
}
