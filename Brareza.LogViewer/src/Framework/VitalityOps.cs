using System;
using System.Runtime.CompilerServices;
using System.Threading;
using Brareza.Profiling.Threading;

namespace Brareza.LogViewer.Framework
{
	/// <summary>
	/// Takes care of maintaining the application healthiness by tracking memory and CPU usage.
	/// </summary>
	public static class VitalityOps
	{
		/// <summary>
		/// Tuning limits read by other code; the fields are mutable, so they can be changed at run
		/// time.
		/// </summary>
		public static class VitalitySettings
		{
			public static int MaximumMemory = 1024;
			public static int MaximumCpu = 30; // percents
			public static int VitalityDetectSeconds = 5;
			public static int RestartTimeoutSeconds = 30;
			public static int GarbageCollectTimeoutSeconds = 30;
		}

		/// <summary>
		/// Constantly updated values of process vitality.
		/// </summary>
		public static class VitalityValues
		{
			/// <summary>
			/// Physical memory used by this process.
			/// </summary>
			public volatile static int MemoryUsage;
			/// <summary>
			/// Physical memory used by all processes.
			/// </summary>
			public volatile static int MemoryUsageTotal;
			/// <summary>
			/// Physical memory available for all processes.
			/// </summary>
			public volatile static int MemoryAvailable;
			/// <summary>
			/// Percentage of total physical memory used by this process.
			/// </summary>
			public volatile static int MemoryUsagePct;
			/// <summary>
			/// CPU used by this process.
			/// </summary>
			public volatile static int CpuUsage;
			/// <summary>
			/// CPU used by all processes.
			/// </summary>
			public volatile static int CpuUsageTotal;
			/// <summary>
			/// Last time GC cleanup was invoked.
			/// </summary>
			public static DateTime LastGarbageCollect = DateTime.MinValue;

			/// <summary>
			/// Number of logical processors on the system.
			/// </summary>
			public readonly static int ProcessorCount;

			static VitalityValues()
			{
				ProcessorCount = Environment.ProcessorCount;
			}

			/// <summary>
			/// Total physical memory installed on the computer.
			/// </summary>
			public static long TotalMemory
			{
				get
				{
					return SystemPerformance.TotalPhysicalMemory;
				}
			}

			/// <summary>
			/// Percentage of total physical memory used by this process.
			/// </summary>
			public static int TotalMemoryUsagePct
			{
				get
				{
					// A zero or negative reading reports 0 percent.
					if ( MemoryUsage <= 0 )
					{
						return 0;
					}
					
					// Multiplies before dividing so that small values do not truncate to zero; the
					// long TotalMemory keeps the product from overflowing int. For example, 512 *
					// 100 / 8192 gives 6.
					return (int) (MemoryUsage * 100 / TotalMemory);
				}
			}

			/// <summary>
			/// Physical memory used by this process in KB.
			/// </summary>
			public static long MemoryUsageKb
			{
				get
				{
					return (long) MemoryUsage * 1024;
				}
			}
			/// <summary>
			/// Physical memory used by this process in MB.
			/// </summary>
			public static long MemoryUsageMb
			{
				get
				{
					return MemoryUsageKb / 1024;
				}
			}

			public static string VitalityText;
		}

		static double _scaleFactor;
		static Thread _thread;

		static VitalityOps()
		{
			// Caps the scaling at 4 processors, so an 8-way machine scales the same as a 4-way
			// one.
			_scaleFactor = 1.0 * Math.Min( Environment.ProcessorCount, 4 );
			// The monitoring thread starts as soon as any member of the class is first touched.
			EnsureRunning();
		}

		/// <summary>
		/// Starts the monitoring thread if it hasn't already been started.
		/// </summary>
		public static void EnsureRunning()
		{
			// If job thread exists - there's nothing to do
			if ( _thread != null )
			{
				return;
			}

			// Lock a class to exclude two threads calling this routine simultaneously
			lock ( typeof( VitalityOps ) )
			{
				// If job thread WAS created while we were waiting on a lock - just return
				if ( _thread != null )
				{
					return;
				}

				// Create and start monitoring thread
				Thread thread = new Thread( MonitoringProc );
				thread.IsBackground = true;
				thread.Name = "Vitality";
				// The thread is started before it is published to _thread, so a racing caller
				// either sees null and waits on the lock, or sees a running thread.
				thread.Start( null );

				// Make sure nothing gets reordered
				Thread.MemoryBarrier();

				// Store job thread
				_thread = thread;
			}
		}

		/// <summary>
		/// Raised every time health of the process is checked.
		/// </summary>
		public static event Action OnVitality
		{
			// The handler list is changed under the class lock, while UpdateVitality reads it
			// without the lock.
			add { lock ( typeof( VitalityOps ) ) _onvi += value; }
			remove { lock ( typeof( VitalityOps ) ) _onvi -= value; }
		}

		private static event Action _onvi;

		private static void UpdateVitality()
		{
			try
			{
				TimeSpan total;
				long usage;
				int vitality = ProcessPerformance.Update( out usage, out total );
				// Process memory is kept in MB, which fits an int where byte counts would not.
				VitalityValues.MemoryUsage = (int) ( usage / ( 1024 * 1024 ) );
				VitalityValues.CpuUsage = vitality;

				vitality = SystemPerformance.Update( out usage, out total );
				VitalityValues.MemoryUsageTotal = (int)( usage / ( 1024 * 1024 ) );
				VitalityValues.MemoryAvailable = (int)( SystemPerformance.Memory.availPhys / ( 1024 * 1024 ) );
				VitalityValues.CpuUsageTotal = vitality;
				// Computed last, because it reads the MemoryUsage value stored above.
				VitalityValues.MemoryUsagePct = VitalityValues.TotalMemoryUsagePct;
			}
			finally
			{

				// Call on vitality callback
				if ( _onvi != null )
				{
					// Subscribers are notified on the Vitality thread even when sampling threw.
					_onvi();
				}
			}
		}


		private static void MonitoringProc( object state )
		{
			try
			{
				// Samples once per second until shutdown; a false result from Sleep means the wait
				// ended because of shutdown.
				while ( !ProfilingPerformance.IsShuttingDown )
				{
					// Sleep until next check
					if ( !ProfilingPerformance.Sleep(1000, false) )
					{
						break;
					}

					try
					{
						UpdateVitality();
					}
					catch ( ProfilingShutdownException ) { }
					catch ( ThreadAbortException ) { throw; }
					catch { }
				}
			}
			catch ( ThreadAbortException )
			{
				// Absorbs the abort so the background thread ends quietly.
				Thread.ResetAbort();
			}
			catch { }
		}

		/// <summary>
		/// Sleeps for specified duration, sleep time is adjusted to CPU load.
		/// </summary>
		public static bool Sleep( int ms, bool throwOnShutdown )
		{
			// Stretches the wait in proportion to total CPU load. For example, 100 ms at 50% load
			// with a scale of 4 gives an extra 200, which is then capped to 100.
			double adjustment = ( ms > 0 ) ? ( 1.0 * ( ms <= 0 ? 1 : ms ) * VitalityValues.CpuUsageTotal * _scaleFactor / 100.0 ) : 0.0;
			// The added time never exceeds ms, so the wait is at most doubled.
			return ProfilingPerformance.Sleep( ms + Math.Min( (int)adjustment, ms ), throwOnShutdown );
		}
	}
}
