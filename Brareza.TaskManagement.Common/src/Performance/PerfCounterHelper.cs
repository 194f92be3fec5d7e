/*
 * Keeps Windows performance counter categories in step with integer switches read from a registry
 * key, and caches counter instances so callers can update them. The static constructor hooks
 * shutdown events, gathers counter descriptors by reflection, runs one reload at once and then
 * starts a timer that repeats it every 60 seconds. Each reload looks at the current process name
 * to pick which switches apply. Turning a switch on deletes and recreates its category, and
 * turning it off deletes the category and drops its cached instances. The update and read methods
 * create instances lazily and return 0 or do nothing when a counter is unavailable, so callers
 * never see an exception.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Threading;
using Brareza.DotNetLib;
using Brareza.DotNetLib.Logging;
using Brareza.DotNetLib.Threading;
using PerformanceCounter = System.Diagnostics.PerformanceCounter;

namespace Brareza.TaskManagement.Common.Performance
{
	/// <summary>
	/// All shared state is static, and every category or cache change runs while the Counters lock
	/// is held.
	/// </summary>
	internal static class PerfCounterHelper
	{
		#region Constants
		private const string LogCategory = "PerfCounterHelper";
		/// <summary>
		/// Registry value names below are mapped to the category names through EnableCounters and
		/// DisableCounters, so adding a category means extending both switches.
		/// </summary>
		private const string RegValCategoryNsWebCalls = "NsWebCalls";
		private const string RegValCategoryCtsWebCalls = "CtsWebCalls";
		private const string RegValCategoryCtDataLoadReporting = "CtDataLoadReporting";
		private const string NameCategoryNsWebCalls = "Task Server [NS]- Web Calls";
		private const string NameCategoryCtsWebCalls = "Task Server [SellarixHost] - Client Task Server Web Calls";
		private const string NameCategoryCtDataLoadReporting = "Task Server [CTDataLoad] - Reporting";
		#endregion

		#region Private constant definitions
		/// <summary>
		/// Each integer value under this key is a switch, where a value above zero means the
		/// matching category is enabled.
		/// </summary>
		internal static readonly string CountersRegKey = "SOFTWARE\\Brareza\\TaskManagement\\Settings\\PerformanceCounters";
		#endregion

		#region Private ReadOnly fields
		/// <summary>
		/// Filled in the static constructor and left null if reflection fails, in which case
		/// CreateCounters returns false and that category stays disabled.
		/// </summary>
		private static readonly ICollection<PerfCounterDescriptor> DescrsNsWebCalls;
		private static readonly ICollection<PerfCounterDescriptor> DescrsCtsWebCalls;
		private static readonly ICollection<PerfCounterDescriptor> DescrsCtDataLoadReporting;
		/// <summary>
		/// Cache of live counter instances, which also serves as the lock object for every instance
		/// and category operation.
		/// </summary>
		private static readonly Dictionary<PerfCounterDescriptor, PerformanceCounter> Counters = new Dictionary<PerfCounterDescriptor, PerformanceCounter>();
		#endregion

		#region Private fields
		private static readonly TimeSpan DefaultReloadTime = TimeSpan.FromSeconds(60);
		private static Timer ReloadTimer;
		/// <summary>
		/// Volatile because these flags are written on the timer thread and read by callers through
		/// the properties without a lock.
		/// </summary>
		private static volatile bool _nsWebCallsEnabled;
		private static volatile bool _ctsWebCallsEnabled;
		private static volatile bool _ctDataLoadReportingEnabled;
		/// <summary>
		/// Null until CurrentProcessType is first read, then holds the cached result.
		/// </summary>
		private static ProcessType? _currentProcType;
		#endregion

		/// <summary>
		/// Has an empty body, so calling it only forces the static constructor to run.
		/// </summary>
		internal static void Initialize() { }
		/// <summary>
		/// Every step is wrapped in try so a failure here can never make the type unusable.
		/// </summary>
		static PerfCounterHelper()
		{
			try
			{
				try
				{
					// Both events lead to Stop, so the timer and the cached instances are disposed
					// on process exit or on app domain unload, whichever comes first.
					AppDomain.CurrentDomain.ProcessExit += OnShutdown;
					AppDomain.CurrentDomain.DomainUnload += OnShutdown;
				}
				catch { }
				try
				{
					DescrsNsWebCalls = GetTypeMembers<PerfCounterDescriptor>(typeof(PerfCounterDescrsNsWebCalls));
					DescrsCtsWebCalls = GetTypeMembers<PerfCounterDescriptor>(typeof(PerfCounterDescrsCtsWebCalls));
					DescrsCtDataLoadReporting = GetTypeMembers<PerfCounterDescriptor>(typeof(PerfCounterDescrsCtDataLoadReporting));
				}
				catch (Exception ex)
				{
					if (SellarixLog.IsTrace) SellarixLog.ReportTraceWithSource(LogCategory, SellarixLog.ExceptionMessage("Failed to get counter descriptors.", ex));
				}
				try
				{
					// The first reload runs synchronously so the flags are set before any caller
					// reads them, and the finally block starts the timer even if this reload
					// throws.
					ReloadTimerCallback(null);
				}
				finally
				{
					// Due time and period are both 60 seconds, so the next reload runs one minute
					// after the direct call above.
					ReloadTimer = new Timer(ReloadTimerCallback, null, DefaultReloadTime, DefaultReloadTime);
				}
			}
			catch { }
		}
		private static void OnShutdown(object sender, EventArgs eventArgs) { Stop(); }
		public static void Stop()
		{
			// The timer is disposed before the cache is emptied.
			SafeOps.SafeDispose(ref ReloadTimer);
			try
			{
				Dictionary<PerfCounterDescriptor, PerformanceCounter> countersCopy;
				// Entries are copied out and cleared under the lock, then disposed after it is
				// released, so disposal does not hold up other counter calls.
				lock (Counters)
				{
					if (Counters.Count <= 0) return;
					countersCopy = new Dictionary<PerfCounterDescriptor, PerformanceCounter>(Counters.Count);
					foreach (KeyValuePair<PerfCounterDescriptor, PerformanceCounter> kv in Counters)
						countersCopy.Add(kv.Key, kv.Value);
					Counters.Clear();
				}

				foreach (KeyValuePair<PerfCounterDescriptor, PerformanceCounter> kv in countersCopy)
				{
					SafeOps.Dispose(kv.Value);
					if (SellarixLog.IsTrace && LogHelper.PerfCounterHelper > 0)
						SellarixLog.ReportTraceWithSource(LogCategory, "Deleted cached performance counter instances [category: " + kv.Key.CategoryName + "; counter name: " + kv.Key.CounterName + "; instance name: " + (kv.Key.InstanceName ?? "<no name>") + "]" + SellarixPerformance.ShutdownSuffix);
				}
			}
			catch { }
		}

		#region ReloadTimerCallback
		/// <summary>
		/// Every exception is swallowed so none escapes onto the timer thread.
		/// </summary>
		private static void ReloadTimerCallback(object state)
		{
			try
			{
				IDictionary<string, int> values;
				try
				{
					values = RegistryHelper.GetValues<int>(CountersRegKey, true, true);
				}
				catch (Exception ex)
				{
					// If the registry cannot be read, the method returns without changing any
					// flag, so the previous on or off state is kept until a later tick.
					if (SellarixLog.IsTrace) SellarixLog.ReportProfile(SellarixLog.ExceptionMessage("Failed to get enabled/disabled counters from: " + CountersRegKey, ex)); 
					return;
				}
				ProcessCounters(values);
			}
			catch { }
		}
		/// <summary>
		/// Returns def when the dictionary is null or the name is absent, and otherwise true only
		/// for a positive value. For example, {"NsWebCalls": 1} gives true, while {"NsWebCalls": 0}
		/// or a missing entry gives false here.
		/// </summary>
		private static bool GetValue(IDictionary<string, int> values, string name, bool def)
		{ int value; return (values != null && values.TryGetValue(name, out value)) ? value > 0 : def; }
		#endregion

		#region W3Wp counters
		internal static bool NsWebCallsEnabled { get { return _nsWebCallsEnabled; } }
		/// <summary>
		/// In w3wp only the flag changes and no category is created or deleted, so counters there
		/// work only if another process has already created the category.
		/// </summary>
		private static void ProcessW3WpCounters(IDictionary<string, int> values)
		{ 
			bool nsWebCalls = GetValue(values, RegValCategoryNsWebCalls, false);
			if (_nsWebCallsEnabled && !nsWebCalls) _nsWebCallsEnabled = false;
			else if (!_nsWebCallsEnabled && nsWebCalls) _nsWebCallsEnabled = true;
		}
		#endregion

		#region SellarixHost counters
		internal static bool CtsWebCallsEnabled { get { return _ctsWebCallsEnabled; } }
		/// <summary>
		/// A failed EnableCounters leaves the flag false, so a later tick tries again. On disable,
		/// the flag is cleared before the category is deleted.
		/// </summary>
		private static void ProcessSellarixHostCounters(IDictionary<string, int> values)
		{
			bool ctsWebCalls = GetValue(values, RegValCategoryCtsWebCalls, false);
			if (_ctsWebCallsEnabled && !ctsWebCalls)
			{
				_ctsWebCallsEnabled = false;
				DisableCounters(RegValCategoryCtsWebCalls);
			}
			else if (!_ctsWebCallsEnabled && ctsWebCalls) _ctsWebCallsEnabled = EnableCounters(RegValCategoryCtsWebCalls);

			// The NS category is also created and deleted from SellarixHost, which is what makes
			// it available to w3wp.
			bool nsCalls = GetValue(values, RegValCategoryNsWebCalls, false);
			if (_nsWebCallsEnabled && !nsCalls)
			{
				_nsWebCallsEnabled = false;
				DisableCounters(RegValCategoryNsWebCalls);
			}
			else if (!_nsWebCallsEnabled && nsCalls) _nsWebCallsEnabled = EnableCounters(RegValCategoryNsWebCalls);
		}
		#endregion

		#region CtDataLoad counters
		internal static bool CTDataLoadReportingEnabled { get { return _ctDataLoadReportingEnabled; } }
		/// <summary>
		/// Follows the same enable and disable pattern as the SellarixHost handler.
		/// </summary>
		private static void ProcessCtDataLoadCounters(IDictionary<string, int> values)
		{
			bool ctDataLoadReporting = GetValue(values, RegValCategoryCtDataLoadReporting, false);
			if (_ctDataLoadReportingEnabled && !ctDataLoadReporting)
			{
				_ctDataLoadReportingEnabled = false;
				DisableCounters(RegValCategoryCtDataLoadReporting);
			}
			else if (!_ctDataLoadReportingEnabled && ctDataLoadReporting) _ctDataLoadReportingEnabled = EnableCounters(RegValCategoryCtDataLoadReporting);
		}
		#endregion

		#region CounterProcess
		private enum ProcessType
		{
			w3wp,
			SellarixHost,
			CTDataLoad,
			Unknown
		}
		/// <summary>
		/// Reads the process name only once. Unknown is stored before the lookup, so a failed
		/// lookup or an unmatched name stays Unknown for the life of the process.
		/// </summary>
		private static ProcessType CurrentProcessType
		{
			get
			{
				// Reads here are not locked, so concurrent first calls may each compute the same
				// value.
				if (_currentProcType != null) return _currentProcType.Value;
				_currentProcType = ProcessType.Unknown;
				try
				{
					switch (Process.GetCurrentProcess().ProcessName)
					{
						case "w3wp": _currentProcType = ProcessType.w3wp; break;
						case "SellarixHost": _currentProcType = ProcessType.SellarixHost; break;
						case "CTDataLoad": _currentProcType = ProcessType.CTDataLoad; break;
					}
				}
				catch (Exception ex)
				{
					if (SellarixLog.IsTrace) SellarixLog.ReportProfileWithSource(LogCategory, SellarixLog.ExceptionMessage("Failed to get current process name.", ex));
				}
				return _currentProcType.Value;
			}
		}

		/// <summary>
		/// Applies the SellarixHost and CTDataLoad rules whatever the current process is. This lets one
		/// caller manage every category from a single place.
		/// </summary>
		internal static void ProcessCountersAll(IDictionary<string, int> values)
		{
			ProcessSellarixHostCounters(values);
			ProcessCtDataLoadCounters(values);
		}
		/// <summary>
		/// For an Unknown process no switch is applied and every flag stays false.
		/// </summary>
		private static void ProcessCounters(IDictionary<string, int> values)
		{
			switch (CurrentProcessType)
			{
				case ProcessType.w3wp: ProcessW3WpCounters(values); break;
				case ProcessType.SellarixHost: ProcessSellarixHostCounters(values); break;
				case ProcessType.CTDataLoad: ProcessCtDataLoadCounters(values); break;
			}
		}
		#endregion

		#region DeleteCounters
		/// <summary>
		/// Returns quietly if the category does not exist. Otherwise it deletes the system category
		/// and removes the matching cached entries under the lock, then disposes the removed
		/// instances.
		/// </summary>
		private static void DeleteCounters(string categoryName, bool throwIfError)
		{
			bool trace = SellarixLog.IsTrace && LogHelper.PerfCounterHelper > 0;
			ICollection<KeyValuePair<PerfCounterDescriptor, PerformanceCounter>> list;
			try
			{
				if (!PerformanceCounterCategory.Exists(categoryName)) return;

				lock (Counters)
				{
					PerformanceCounterCategory.Delete(categoryName);
					if (trace) SellarixLog.ReportTraceWithSource(LogCategory, "Deleted performance counters [category: " + categoryName + "]");

					if (Counters.Count <= 0) return;
					list = Counters.Where(kv => string.Compare(kv.Key.CategoryName, categoryName, StringComparison.Ordinal) != -1).ToList();
					if (list.Count <= 0) return;
					foreach (KeyValuePair<PerfCounterDescriptor, PerformanceCounter> kv in list)
						Counters.Remove(kv.Key);
				}
				// Disposal happens after the lock is released, using the list captured inside it.
				foreach (KeyValuePair<PerfCounterDescriptor, PerformanceCounter> kv in list) { PerformanceCounter counter = kv.Value; SafeOps.SafeDispose(ref counter); }
				if (trace) SellarixLog.ReportTraceWithSource(LogCategory, "Deleted performance counter instances [category: " + categoryName + "; deleted count: " + list.Count + "]");
			}
			catch (Exception ex)
			{
				string message = "Failed to delete counters [category: " + categoryName + "]";
				// CreateCounters passes true so a failed delete aborts creation, while
				// DisableCounters passes false so the failure is only traced.
				if (throwIfError) throw new Exception(message, ex);
				else if (trace) SellarixLog.ReportTraceWithSource(LogCategory, message, ex);
			}
		}
		#endregion

		#region Helpers
		/// <summary>
		/// Reads static non-public fields and keeps values whose runtime type is exactly T, so
		/// subclasses of T and public fields are not collected.
		/// </summary>
		internal static ICollection<T> GetTypeMembers<T>(IReflect type)
		{
			FieldInfo[] reflectionFields = type.GetFields(BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.GetField);
			ICollection<T> list = new List<T>(reflectionFields.Length);
			foreach (FieldInfo fieldInfo in reflectionFields)
			{
				object fieldValue = fieldInfo.GetValue(null);
				if (fieldValue.GetType() != typeof(T)) continue;
				list.Add((T)fieldValue);
			}
			return list;
		}
		/// <summary>
		/// Groups by counter name so descriptors that differ only by instance name give one
		/// creation entry, typed from the first in each group. For example, Calls/A, Calls/B and
		/// Errors give two entries.
		/// </summary>
		private static CounterCreationDataCollection PrepearCountersData(IEnumerable<PerfCounterDescriptor> descriptors)
		{
			IEnumerable<IGrouping<string, PerfCounterDescriptor>> groups = descriptors.GroupBy(descriptor => descriptor.CounterName);
			CounterCreationDataCollection coll = new CounterCreationDataCollection();
			foreach (IGrouping<string, PerfCounterDescriptor> group in groups)
			{
				PerfCounterDescriptor descr = group.First();
				coll.Add(new CounterCreationData(descr.CounterName, descr.CounterName, descr.CounterType));
			}
			return coll;
		}
		#endregion

		#region EnableCounters
		/// <summary>
		/// Returns false for empty input or an empty name. Otherwise it deletes any existing
		/// category first so each enable rebuilds it from the current descriptors, taking the
		/// category name, help text and type from the first descriptor.
		/// </summary>
		private static bool CreateCounters(ICollection<PerfCounterDescriptor> descriptors, string categoryName)
		{
			if (descriptors == null || descriptors.Count <= 0 || string.IsNullOrEmpty(categoryName)) return false;
			bool trace = SellarixLog.IsTrace && LogHelper.PerfCounterHelper > 0;

			if (trace) SellarixLog.ReportTraceWithSource(LogCategory, "Started performance counters creation [category: " + categoryName + "]");

			try
			{
				DeleteCounters(categoryName, true);
				if (descriptors.Any(dd => string.Compare(dd.CategoryName, categoryName, StringComparison.Ordinal) == -1))
				{
					if (trace) SellarixLog.ReportTraceWithSource(LogCategory, "No performance counters created [category: " + categoryName + "]. Found different category counters.");
					return false;
				}
				CounterCreationDataCollection coll = PrepearCountersData(descriptors);
				PerfCounterDescriptor first = descriptors.First();
				PerformanceCounterCategory.Create(first.CategoryName, first.CategoryName, first.CategoryType, coll);

				if (trace)
				{
					// The builder is sized at 60 characters per counter name.
					using (ICachedStringBuilder builder = StringBuilderCache.Get(60 * coll.Count))
					{
						for (int i = 0; i < coll.Count; i++) builder.AppendLine("  " + i + ") " + coll[i].CounterName);
						SellarixLog.ReportTraceWithSource(LogCategory, "Created performance counters [category: " + categoryName + "]: \r\n" + builder);
					}
				}
				return true;
			}
			catch (Exception ex)
			{
				if (trace) SellarixLog.ReportTraceWithSource(LogCategory, SellarixLog.ExceptionMessage("Failed to create performance counters [category: " + categoryName + "]", ex));
				return false;
			}
		}
		/// <summary>
		/// An unknown registry value name gives false, and shared resources are closed only after a
		/// successful creation.
		/// </summary>
		private static bool EnableCounters(string regValue)
		{
			if (string.IsNullOrEmpty(regValue)) return false;
			bool success = false;
			switch (regValue)
			{
				case RegValCategoryNsWebCalls: success = CreateCounters(DescrsNsWebCalls, NameCategoryNsWebCalls); break;
				case RegValCategoryCtsWebCalls: success = CreateCounters(DescrsCtsWebCalls, NameCategoryCtsWebCalls); break;
				case RegValCategoryCtDataLoadReporting: success = CreateCounters(DescrsCtDataLoadReporting, NameCategoryCtDataLoadReporting); break;
			}
			if (!success) return false;
			PerformanceCounter.CloseSharedResources();
			return true;
		}
		#endregion

		#region DisableCounters
		/// <summary>
		/// Unknown names are ignored, and deletion errors are traced rather than thrown.
		/// </summary>
		private static void DisableCounters(string regValue)
		{
			if (string.IsNullOrEmpty(regValue)) return;
			switch (regValue)
			{
				case RegValCategoryNsWebCalls: DeleteCounters(NameCategoryNsWebCalls, false); break;
				case RegValCategoryCtsWebCalls: DeleteCounters(NameCategoryCtsWebCalls, false); break;
				case RegValCategoryCtDataLoadReporting: DeleteCounters(NameCategoryCtDataLoadReporting, false); break;
			}
		}
		#endregion

		#region Perf counters
		/// <summary>
		/// Counts cached entries whose instance is non-null, read under the lock.
		/// </summary>
		internal static int CounterInstancesCount
		{
			get 
			{
				lock (Counters)
				{
					return Counters.Count(c => c.Value != null);
				}
			}
		}
		private static PerformanceCounter CreateCounterInstance(PerfCounterDescriptor descriptor)
		{
			// Only multi-instance categories use the instance name, and the read-only mode comes
			// from the descriptor.
			PerformanceCounter counter = descriptor.CategoryType == PerformanceCounterCategoryType.MultiInstance
				? new PerformanceCounter(descriptor.CategoryName, descriptor.CounterName, descriptor.InstanceName, descriptor.ReadOnly)
				: new PerformanceCounter(descriptor.CategoryName, descriptor.CounterName, descriptor.ReadOnly);
			if (SellarixLog.IsTrace && LogHelper.PerfCounterHelper > 0) SellarixLog.ReportTraceWithSource(LogCategory, "Created  performance counter instance [category: " + descriptor.CategoryName + "; counter name: " + descriptor.CounterName + "; instance name: " + (descriptor.InstanceName ?? "<no name>") + "]");
			return counter;
		}
		/// <summary>
		/// Takes no lock itself, because every caller already holds the Counters lock.
		/// </summary>
		private static void DeleteCounterInstance(PerfCounterDescriptor descriptor)
		{
			PerformanceCounter counter;
			if (!Counters.TryGetValue(descriptor, out counter)) return;
			Counters.Remove(descriptor);
			SafeOps.SafeDispose(ref counter);
			if (SellarixLog.IsTrace && LogHelper.PerfCounterHelper > 0) SellarixLog.ReportTraceWithSource(LogCategory, "Deleted cached performance counter instances [category: " + descriptor.CategoryName + "; counter name: " + descriptor.CounterName + "; instance name: " + (descriptor.InstanceName ?? "<no name>") + "]");
		}
		/// <summary>
		/// Also relies on the caller's lock. Returns null during shutdown or when the category is
		/// missing, and caches nothing then, so each later call checks again. Constructor
		/// exceptions reach the caller's catch.
		/// </summary>
		private static PerformanceCounter GetCounterInstance(PerfCounterDescriptor descriptor)
		{
			if (SellarixPerformance.IsShuttingDown) return null;
			PerformanceCounter counter;
			if (Counters.TryGetValue(descriptor, out counter)) return counter;
			if (!PerformanceCounterCategory.Exists(descriptor.CategoryName)) return null;
			counter = CreateCounterInstance(descriptor); Counters.Add(descriptor, counter);
			return counter;
		}
		/// <summary>
		/// Returns the counter's new value. It returns 0 for a null descriptor, during shutdown,
		/// for a missing category or after any failure.
		/// </summary>
		internal static long Increment(PerfCounterDescriptor descriptor)
		{
			if (descriptor == null) return 0;
			lock (Counters)
			{
				PerformanceCounter counter;
				try
				{
					counter = GetCounterInstance(descriptor);
					try { return counter == null ? 0 : counter.Increment(); }
					catch
					{
						// The failing instance is dropped from the cache before rethrowing, so the
						// next call builds a fresh one.
						DeleteCounterInstance(descriptor);
						throw;
					}
				}
				catch (Exception ex) { OnException(ex, "Failed to increment performance counter instance value.", descriptor); }
				return 0;
			}
		}
		/// <summary>
		/// The shutdown check is made once for the whole batch, and each descriptor has its own try
		/// so one failure does not stop the rest.
		/// </summary>
		internal static void Increment(ICollection<PerfCounterDescriptor> descriptors)
		{
			if (descriptors == null || descriptors.Count <= 0) return;
			lock (Counters)
			{
				if (SellarixPerformance.IsShuttingDown) return;
				foreach (PerfCounterDescriptor descriptor in descriptors)
				{
					try
					{
						PerformanceCounter counter = GetCounterInstance(descriptor);
						if (counter == null) continue;
						try { counter.Increment(); }
						catch
						{
							DeleteCounterInstance(descriptor);
							throw;
						}
					}
					catch (Exception ex) { OnException(ex, "Failed to increment performance counter instance by value.", descriptor); }
				}
			}
		}
		/// <summary>
		/// Follows the same pattern as Increment, adding value instead of one.
		/// </summary>
		internal static long IncrementBy(long value, PerfCounterDescriptor descriptor)
		{
			if (descriptor == null) return 0;
			lock (Counters)
			{
				PerformanceCounter counter;
				try
				{
					counter = GetCounterInstance(descriptor);
					try { return counter == null ? 0 : counter.IncrementBy(value); }
					catch
					{
						DeleteCounterInstance(descriptor);
						throw;
					}
				}
				catch (Exception ex) { OnException(ex, "Failed to increment performance counter instance by value.", descriptor); }
				return 0;
			}
		}
		/// <summary>
		/// Follows the same pattern as Increment, subtracting one.
		/// </summary>
		internal static long Decrement(PerfCounterDescriptor descriptor)
		{
			if (descriptor == null) return 0;
			lock (Counters)
			{
				PerformanceCounter counter;
				try
				{
					counter = GetCounterInstance(descriptor);
					try { return counter == null ? 0 : counter.Decrement(); }
					catch
					{
						DeleteCounterInstance(descriptor);
						throw;
					}
				}
				catch (Exception ex) { OnException(ex, "Failed to decrement performance counter instance value.", descriptor); }
				return 0;
			}
		}
		/// <summary>
		/// Returns nothing, so a missing category or a failure goes unnoticed by the caller.
		/// </summary>
		internal static void SetRawValue(long value, PerfCounterDescriptor descriptor)
		{
			if (descriptor == null) return;
			lock (Counters)
			{
				try
				{
					PerformanceCounter counter = GetCounterInstance(descriptor);
					if (counter == null) return;
					try { counter.RawValue = value; }
					catch
					{
						DeleteCounterInstance(descriptor);
						throw;
					}
				}
				catch (Exception ex) { OnException(ex, "Failed to set performance counter instance raw value.", descriptor); }
			}
		}
		/// <summary>
		/// A 0 result may be a real zero or a counter that could not be read.
		/// </summary>
		internal static long GetRawValue(PerfCounterDescriptor descriptor)
		{
			if (descriptor == null) return 0;
			lock (Counters)
			{
				PerformanceCounter counter;
				try
				{
					counter = GetCounterInstance(descriptor);
					try { return counter == null ? 0 : counter.RawValue; }
					catch
					{
						DeleteCounterInstance(descriptor);
						throw;
					}
				}
				catch (Exception ex) { OnException(ex, "Failed to get performance counter instance raw value.", descriptor); }
				return 0;
			}
		}
		/// <summary>
		/// Logs only when tracing is on and LogHelper.PerfCounterHelper is above 1, a stricter
		/// level than the above-zero check used elsewhere. The instance name is appended only when
		/// it is non-empty.
		/// </summary>
		private static void OnException(Exception ex, string description, PerfCounterDescriptor descriptor)
		{
			if (!SellarixLog.IsTrace || LogHelper.PerfCounterHelper <= 1) return;
			if (descriptor != null)
			{
				string info = description + " Counter info: " + descriptor.CategoryName + ", " + descriptor.CounterName + (string.IsNullOrEmpty(descriptor.InstanceName) ? string.Empty : ", " + descriptor.InstanceName);
				SellarixLog.ReportTraceWithSource(LogCategory, SellarixLog.ExceptionMessage(info, ex));
			}
			else SellarixLog.ReportTraceWithSource(LogCategory, SellarixLog.ExceptionMessage(description, ex));
		}
		#endregion
	}
}
