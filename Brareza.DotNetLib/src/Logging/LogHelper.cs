/*
 * Holds per-category logging verbosity levels read from a registry key and refreshes them on a
 * 30-second timer. The static constructor loads once right away and then starts the timer. Each
 * successful load replaces the whole name-to-level dictionary and recomputes the cached integers
 * for the well-known categories, which fall back to 0 when a name is missing or nothing was
 * loaded. LoggingLevel reads any category from the dictionary, while IsLoggingEnabled answers from
 * the cached fields for well-known names and from the dictionary for the rest. A load that throws
 * keeps the previous values.
 */
using System;
using System.Collections.Generic;
using System.Threading;

namespace Brareza.DotNetLib.Logging
{
	public static class LogHelper
	{
		/// <summary>
		/// Registry path passed to RegistryHelper.GetValues on every reload.
		/// </summary>
		internal const string LoggingRegistryKey = @"SOFTWARE\Brareza\TaskManagement\Logging";

		/// <summary>
		/// Serves both as the timer period and as the age after which ShouldReload reports the
		/// values as stale.
		/// </summary>
		private static readonly TimeSpan DefaultReloadTime = TimeSpan.FromSeconds(30);

		/// <summary>
		/// Replaced as a whole on each reload rather than edited, so a reader always holds one
		/// complete dictionary; volatile makes the new reference visible to other threads. It is
		/// null until a load completes, and again whenever a load returns null.
		/// </summary>
		private static volatile IDictionary<string, int> _verbosityLevels;

// ReSharper disable InconsistentNaming
		private static DateTime _lastReloadTime = DateTime.MinValue;
// ReSharper restore InconsistentNaming

		private static readonly Timer ReloadTimer;

		#region Initialization & Loading _verbosityLevel

		/// <summary>
		/// Loads synchronously first so the cached levels are filled before any member of the class
		/// is used. The finally creates the timer even if that first load throws, and the outer
		/// catch keeps any failure from surfacing as a type initializer exception.
		/// </summary>
		static LogHelper()
		{
			try
			{
				try
				{
					ReloadTimerCallback(null);
				}
				finally
				{
					// First tick after 30 seconds, then one every 30 seconds; the static field
					// keeps the timer referenced.
					ReloadTimer = new Timer(ReloadTimerCallback, null, DefaultReloadTime, DefaultReloadTime);
				}
			}
			catch
			{
			}
		}

		#endregion

		#region Well-known categories shorthands

// ReSharper disable InconsistentNaming
		private static volatile int _general = 0;
		/// <summary>
		/// Each cached level is written only by UpdateWellKnownValues and read through its getter;
		/// a value of 0 or less means the category is off in IsLoggingEnabled.
		/// </summary>
		public static int General { get { return _general; } }

		private static volatile int _tokens = 0;
		public static int Tokens { get { return _tokens; } }

		private static volatile int _clientRegistration = 0;             
		internal static int ClientRegistration { get { return _clientRegistration; } }

		private static volatile int _taskExecution = 0;                  
		public static int TaskExecution { get { return _taskExecution; } }

		private static volatile int _threadPooling = 0;                  
		public static int ThreadPooling { get { return _threadPooling; } }

		private static volatile int _taskStatusReporting = 0;            
		internal static int TaskStatusReporting { get { return _taskStatusReporting; } }

		private static volatile int _remoteClientTaskManager = 0;        
		internal static int RemoteClientTaskManager { get { return _remoteClientTaskManager; } }

		private static volatile int _remoteClientTaskQueue = 0;          
		internal static int RemoteClientTaskQueue { get { return _remoteClientTaskQueue; } }

		private static volatile int _baseClientTaskReporting = 0;
		internal static int BaseClientTaskReporting { get { return _baseClientTaskReporting; } }

		/// <summary>
		/// Filled from the registry value named PerformanceMonitor, not PerfCounterHelper.
		/// </summary>
		private static volatile int _perfCounterHelper = 0;              
		internal static int PerfCounterHelper { get { return _perfCounterHelper; } }

		private static volatile int _innerProcessRemoting = 0;           
		internal static int InnerProcessRemoting { get { return _innerProcessRemoting; } }

		private static volatile int _caching = 0;                        
		public static int Caching { get { return _caching; } }

		private static volatile int _socketWatchThread = 0;              
		internal static int SocketWatchThread { get { return _socketWatchThread; } }

		private static volatile int _garbageCollect = 0;                 
		internal static int GarbageCollect { get { return _garbageCollect; } }

		private static volatile int _clientTaskServer = 0;               
		public static int ClientTaskServer { get { return _clientTaskServer; } }

		private static volatile int _statistics = 0;                     
		internal static int Statistics { get { return _statistics; } }

		/// <summary>
		/// Loaded like the others, but IsLoggingEnabled has no case for it and falls back to the
		/// dictionary.
		/// </summary>
		private static volatile int _tickle = 0;                         
		internal static int Tickle { get { return _tickle; } }
// ReSharper restore InconsistentNaming

		#endregion

		private static bool ShouldReload(DateTime now)
		{
			// Stale once at least 30 seconds have passed since _lastReloadTime; with its initial
			// MinValue the result is true.
			return now - _lastReloadTime >= DefaultReloadTime;
		}

		private static void ReloadTimerCallback(object state)
		{
			try
			{
				IDictionary<string, int> verbosityLevels;

				try
				{
					verbosityLevels = RegistryHelper.GetValues<int>(LoggingRegistryKey, true, true);
				}
				catch (Exception ex)
				{
					// On a read exception the previous dictionary, levels and reload time all stay
					// as they were; the message is reported only when SellarixLog.IsTrace is set.
					if (SellarixLog.IsTrace) SellarixLog.ReportProfile(SellarixLog.ExceptionMessage(string.Format("Failed to reload logging verbosity from: {0}", LoggingRegistryKey), ex));
					return;
				}

				_verbosityLevels = verbosityLevels;

				// on error reload provide interval additional 50% to support retrial
				DateTime now = verbosityLevels != null ? DateTime.UtcNow : DateTime.UtcNow.AddSeconds(-DefaultReloadTime.TotalSeconds/2);

				// When the load returned null, the stored time is set 15 seconds in the past, half
				// of DefaultReloadTime. For example, a null result at t = 100 s stores 85 s, so
				// ShouldReload turns true at 115 s instead of 130 s.
				_lastReloadTime = now;

				// With null levels, every well-known field is reset to 0.
				UpdateWellKnownValues(verbosityLevels);

				// Runs after every completed load; any exception it throws is swallowed by the
				// catch below.
				Threading.TmMonitoringStartups.DoHouseKeeping();
			}
			catch
			{
				// ignore
			}
		}

		internal static int LoggingLevel(string moduleName, int def)
		{
			// Null or empty names, and names missing from the dictionary, yield def. For example,
			// with {"Caching": 3} loaded, LoggingLevel("Caching", 0) returns 3 and
			// LoggingLevel("Other", 2) returns 2.
			return string.IsNullOrEmpty(moduleName) ? def : GetValue(_verbosityLevels, moduleName, def);
		}

		private static int GetValue(IDictionary<string, int> levels, string name, int def)
		{
			int ret;
			// Also returns def when no dictionary has been loaded.
			return levels != null && levels.TryGetValue(name, out ret) ? ret : def;
		}

		private static void UpdateWellKnownValues(IDictionary<string, int> levels)	// levels can be null here
		{
			_general                 = GetValue(levels, "General",                           0);

			_clientRegistration      = GetValue(levels, "ClientRegistration",                0);
			_taskExecution           = GetValue(levels, "TaskExecution",                     0);
			_threadPooling           = GetValue(levels, "ThreadPooling",                     0);
			_tokens                  = GetValue(levels, "Tokens",                            0);

			_taskStatusReporting      = GetValue(levels, "TaskStatusReporting",              0);

			_remoteClientTaskManager = GetValue(levels, "RemoteClientTaskManager",           0);
			_remoteClientTaskQueue   = GetValue(levels, "RemoteClientTaskQueue",             0);
			_baseClientTaskReporting = GetValue(levels, "BaseClientTaskReporting",           0);

			_perfCounterHelper       = GetValue(levels, "PerformanceMonitor",                0);
			_caching                 = GetValue(levels, "Caching",                           0);
			_socketWatchThread       = GetValue(levels, "SocketWatchThread",                 0);
			_garbageCollect          = GetValue(levels, "GarbageCollect",                    0);
			_clientTaskServer        = GetValue(levels, "ClientTaskServer",                  0);
			_innerProcessRemoting    = GetValue(levels, "InnerProcessRemoting",              0);
			_statistics              = GetValue(levels, "Statistics",                        0);
			_tickle                  = GetValue(levels, "Tickle",                            0);
		}

		/// <summary>
		/// Determine whether logging for a specified category is enabled at all.
		/// </summary>
		/// <param name="moduleName"></param>
		/// <returns>true if a logging of moduleName is useful (even if verbosity level 0), false if this logging category is not of an interest.</returns>
		internal static bool IsLoggingEnabled(string moduleName)
		{
			// Enabled means a level above 0; null or empty names are never enabled.
			if (string.IsNullOrEmpty(moduleName))
				return false;

			// Well-known names are answered from the cached fields without a dictionary lookup.
			switch (moduleName)
			{
				case "General":
					return General > 0;
				case "TaskExecution":
					return TaskExecution > 0;
				case "ClientTaskServer":
					return ClientTaskServer > 0;
				case "ClientRegistration":
					return ClientRegistration > 0;
				case "ThreadPooling":
					return ThreadPooling > 0;
				case "Caching":
					return Caching > 0;
				case "TaskStatusReporting":
					return TaskStatusReporting > 0;
				case "BaseClientTaskReporting":
					return BaseClientTaskReporting > 0;
				case "Tokens":
					return Tokens > 0;
				case "RemoteClientTaskManager":
					return RemoteClientTaskManager > 0;
				case "RemoteClientTaskQueue":
					return RemoteClientTaskQueue > 0;
				case "PerformanceMonitor":
					return PerfCounterHelper > 0;
				case "SocketWatchThread":
					return SocketWatchThread > 0;
				case "GarbageCollect":
					return GarbageCollect > 0;
				case "InnerProcessRemoting":
					return InnerProcessRemoting > 0;
				case "Statistics":
					return Statistics > 0;
			}
			// Any other name, including Tickle, is looked up in the current dictionary with 0 as
			// the default.
			return LoggingLevel(moduleName, 0) > 0;
		}
	}
}
