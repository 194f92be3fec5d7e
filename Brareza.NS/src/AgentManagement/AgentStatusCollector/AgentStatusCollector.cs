using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Threading;
using System.Web;
using Brareza.Common;
using Brareza.Common.Collections.Generic;
using Brareza.Common.Singletons;
using Brareza.NS.Configuration;
using Brareza.NS.ItemManagement;
using Brareza.NS.Logging;
using Brareza.NS.ResourceManagement;
using Brareza.NS.Threading;
using Brareza.Profiling.CodeProfiling;
using Brareza.Profiling.Support;
using Brareza.Diagnostics.Utility;

namespace Brareza.NS.AgentManagement.AgentStatusCollector
{
	/// <summary>
	/// This is business logic which will be consumed by the webservice handler for agent check-in.
	/// When agent check in information is received, via WS, it is queued up in a cache, which is
	/// kept in sync with the database(s) persisted data, via a background runner.
	/// </summary>
	static internal class AgentStatusCollector
	{
		private const int kInvalidConnectionStatus = -1;
		private const int kInvalidTZBias = 65535;
		private static readonly DateTime kInvalidTimeStatus = DateTime.MaxValue;

		internal const string kBasicInventoryUpdate = "X-SMA-BasicInvUpdate";
		internal const string kPolicyUpdate = "X-SMA-PolicyUpdate";
		internal const string kPolicyRequest = "X-SMA-PolicyRequest";

		internal const string kResourceID = "X-SMA-ID";


		internal const string kNSConnection = "X-SMA-NSConnection";
		internal const string kTSConnection = "X-SMA-TSConnection";
		internal const string kTimeZoneBias = "X-SMA-TimeZoneBias";

		
		/// <summary>
		/// We have a predefined dataclass that can be used to store our information.
		/// </summary>
		private static readonly Guid AgentClientStatusDataClassGuid = new Guid("64B3C8AE-C9C2-48A4-8DED-486EB6BDFED3");

		public static bool RegisterAgentStatusUpdate(HttpContext context)
		{
			if (context == null)
				throw new ArgumentNullException("context");
			return RegisterAgentStatusUpdate(context.Request.Headers);
		}

		/// <summary>
		/// Adds an agent check-in time to the collected data for update later.
		/// If the agent has previous data queued we will update it.
		/// </summary>
		/// <param name="headers"></param>
		// 477499 - Retrieve all headers in one method invocation to improve code profiling results.
		internal static bool RegisterAgentStatusUpdate(NameValueCollection headers)
		{
			using(var cp = CodeProfiler.StartProfiling(8, "AgentStatusCollector", "RegisterAgentStatusUpdate"))
			{
				var resourceGuid = Guid.Empty;
				try
				{
					var strGuid = headers[kResourceID];
					if (string.IsNullOrEmpty(strGuid))
						return false;
					var strLastBasicInventoryUpdateTime = headers[kBasicInventoryUpdate];
					var strLastPolicyUpdateTime = headers[kPolicyUpdate];
					var strLastPolicyRequestTime = headers[kPolicyRequest];
					var strNsConnectionState = headers[kNSConnection];
					var strTsConnectionState = headers[kTSConnection];
					var strTimeZoneBias = headers[kTimeZoneBias];

					// A malformed id throws FormatException and is reported while resourceGuid is
					// still empty.
					resourceGuid = new Guid(strGuid);
					if (cp != null)
						CodeProfiler.Attach(cp, "resourceGuid", resourceGuid);

					// 477499 - Don't call any method while holding the lock on AgentStatusCache to minimize contention time (and Monitor deadlocks).
					var lockWasTaken = false;

					try
					{
						// Only field copies run under the lock; header reads and parsing happen
						// before it, so contention stays short.
						Monitor.Enter(AgentStatusCache, ref lockWasTaken);

						var item = AgentStatusCache[resourceGuid];
						// First report from this agent since the last flush creates the entry;
						// later reports before a flush merge into it.
						if (item == null)
						{
							item = new AgentStatusCollectorItem(resourceGuid);
							AgentStatusCache[resourceGuid] = item;
						}

						// An absent or unparsable value keeps what is already queued rather than
						// clearing it.
						item.LastBasicInvUpdateTime = ToSafeDateTime(strLastBasicInventoryUpdateTime, item.LastBasicInvUpdateTime);
						item.LastPolicyUpdateTime = ToSafeDateTime(strLastPolicyUpdateTime, item.LastPolicyUpdateTime);
						item.LastPolicyRequestTime = ToSafeDateTime(strLastPolicyRequestTime, item.LastPolicyRequestTime);
						if (!string.IsNullOrEmpty(strNsConnectionState))
							item.NsConnectionState = Convert.ToInt32(strNsConnectionState);
						if (!string.IsNullOrEmpty(strTsConnectionState))
							item.TsConnectionState = Convert.ToInt32(strTsConnectionState);
						if(!string.IsNullOrEmpty(strTimeZoneBias))
							item.TimeZoneBias = Convert.ToInt32(strTimeZoneBias);
					}
					finally
					{
						if (lockWasTaken)
							Monitor.Exit(AgentStatusCache);
					}
					return true;
				}
				catch (Exception e) // don't propagate error
				{
					EventLog.ReportException("Failed to process status report from resource: " + resourceGuid, e);
					return false;
				}
				finally
				{
					// Runs on success and on failure, so queued data still gets flushed after a
					// bad report.
					Runner.Value.Run();
				}
			}
		}

		private static DateTime? ToSafeDateTime(string value, DateTime? def)
		{
			if (string.IsNullOrEmpty(value))
				return def;
			try
			{
				// Parsed with the current culture; any failure falls back to the previous value.
				var dvalue = Convert.ToDateTime(value);
				return dvalue;
			}
			catch
			{
				return def;
			}
		}

		/// <summary>
		/// Runner is created lazily on first access.
		/// </summary>
		private static readonly Singleton<AgentStatusRuner> Runner = new Singleton<AgentStatusRuner>(true, () => new AgentStatusRuner());

		/// <summary>
		/// The cache of collected agent status, keyed by agent resource guid.
		/// </summary>
		private static readonly NullableDictionary<Guid, AgentStatusCollectorItem> AgentStatusCache = new NullableDictionary<Guid, AgentStatusCollectorItem>(128);

		private sealed class AgentStatusRuner : NsThreadRunner
		{
			static readonly Guid EngineGuid = new Guid("{491E67DB-0011-423F-A1B3-ABE968E83AD0}");

			volatile EventWaitHandle _flushDone;

			public EventWaitHandle FlushEvt
			{
				get { return _flushDone; }
			}

			public AgentStatusRuner()
				: base("AgentStatusRuner", EngineGuid)
			{
				// Set idle thread runner defaults, then overridde for specifics.
				Options = EThreadRunnerOptions.DefaultIdleRunner;

				// and remove the per engine lock and serialization, and add perform work
				// done, this way we can police agent checkins, asynchronously.

				Options &= ~EThreadRunnerOptions.Serialized;
				// Extra run requests while one is pending are dropped, so many check-ins collapse
				// into one flush.
				Options |= EThreadRunnerOptions.DropQueuedEvents;
				Options |= EThreadRunnerOptions.AllowNestedQueues;
				// Without Serialized and SingleThreadPerEngine, flushes are not held to one per
				// engine.
				Options &= ~EThreadRunnerOptions.SingleThreadPerEngine;

				// Configured in seconds; the runner takes milliseconds, e.g. 60 becomes 60000.
				WaitTimeout = Core.AgentStatusFlushTimeoutSecs*1000;
			}


			protected override void PerformWork()
			{
				// Once we have a queue of data, we want to persist it.
				FlushStatusUpdate();
			}


			protected override void PerformWorkDone()
			{
				base.PerformWorkDone();
				// Copied to a local because SetUnitTestMode can close and null the field
				// concurrently.
				var evt = _flushDone;
				if(evt != null)
					evt.Set();
			}

			public void SetUnitTestMode(bool on)
			{
				try
				{
					lock (typeof(AgentStatusRuner))
					{
						if (on)
						{
							// Hooking the event run has the side effect of activating the queue processor.
							if (_flushDone == null)
								_flushDone = new EventWaitHandle(false, EventResetMode.AutoReset);
						}
						else
							_flushDone = SafeOps.Close(_flushDone);
					}
				}
				finally
				{
					// Needed to wake up idle thread runner.
					if (on)
						Runner.Value.Run();
				}
			}
		}

		private sealed class AgentStatusCollectorItem
		{
			public readonly Guid ResourceGuid;
			public DateTime? LastBasicInvUpdateTime;
			public DateTime? LastPolicyUpdateTime;
			public DateTime? LastPolicyRequestTime;
			public int? NsConnectionState;
			public int? TsConnectionState;
			public int? TimeZoneBias;
			public AgentStatusCollectorItem(Guid resourceGuid)
			{
				ResourceGuid = resourceGuid;
			}
		}

		/// <summary>
		/// Here we will push all the data there is in the collection.
		/// </summary>
		/// <returns></returns>
		private static bool FlushStatusUpdate()
		{
			// Just a quick optimization to not take the lock if there is no data to flush.
			if(AgentStatusCache.Count <= 0 )
				return false;

			using(var cp = CodeProfiler.StartProfiling(8, "AgentStatusCollector", "FlushStatusUpdate"))
			{
				try
				{
					// 477499 - Don't call any method while holding the lock on AgentStatusCache to minimize contention time (and Monitor deadlocks).
					var lockWasTaken = false;

					List<AgentStatusCollectorItem> lstFlush;

					try
					{
						Monitor.Enter(AgentStatusCache, ref lockWasTaken);
						// Snapshot and clear together under the lock, so reports arriving during
						// the database write go into a fresh batch.
						lstFlush = AgentStatusCache.Values.ToList();
						AgentStatusCache.Clear();
					}
					finally
					{
						if (lockWasTaken)
							Monitor.Exit(AgentStatusCache);
					}
					
					var nToFlush = lstFlush.Count;
					if(nToFlush <= 0)
						return false;
					if (cp != null)
						CodeProfiler.AttachCount(cp, "flushed_entries", lstFlush);
					var dataclassRows = new DataClassRows(false);
					foreach (AgentStatusCollectorItem item in lstFlush)
					{
						if (item == null) continue;
						// Merge with only non-null columns set leaves other stored columns
						// untouched.
						var drRow = new DataClassRow { ResourceGuid = item.ResourceGuid, RowAction = DataClassRow.Action.Merge };
						// This should cause a saving of only the changed items.
						if (item.LastBasicInvUpdateTime != null)
							drRow.SetColumn("LastBasicInventoryUpdate", ((DateTime)item.LastBasicInvUpdateTime).ToUniversalTime());
						if (item.LastPolicyUpdateTime != null)
							drRow.SetColumn("LastPolicyUpdate", ((DateTime)item.LastPolicyUpdateTime).ToUniversalTime());
						if (item.LastPolicyRequestTime != null)
							drRow.SetColumn("LastPolicyRequest", ((DateTime)item.LastPolicyRequestTime).ToUniversalTime());
						if (item.NsConnectionState != null)
							drRow.SetColumn("NSConnectionState", (int)item.NsConnectionState);
						if (item.TsConnectionState != null)
							drRow.SetColumn("TSConnectionState", (int)item.TsConnectionState);
						if (item.TimeZoneBias != null)
							drRow.SetColumn("TimeZoneBias", (int)item.TimeZoneBias);

						// Stamped with the flush time, not the time the agent reported.
						drRow.SetColumn("TickTime", DateTime.UtcNow);
						dataclassRows.Add(drRow);
					}

					// Can't call TestItem because this is a data item, which also is Downloadable permission
					// based, but we don't want our insert to re check the permission set state, every time we
					// update or add a row. Hence the call to GetItem that does not do security.
					var dataClass = Item.GetItem<DataClass>(AgentClientStatusDataClassGuid, null, ItemLoadFlags.IgnoreSecurity);
					// If this fails, the snapshot is already removed from the cache and is not
					// retried.
					DataClassRowCollection.LoadData(dataClass, dataclassRows, true, null);
					return true;
				}
				catch (ThreadAbortException)
				{
					// Be cooperative with caller, don't log exception info about Thread Abort purposes.
					throw;
				}
				catch(Exception e)
				{
					EventLog.ReportException("Failed to flush agent status information to database.", e);
					// there is a chance that the data flushed has at least been accepted.
					return false;
				}
			}
		}
		/// <summary>
		/// 2 modes: flush now and wait for another way, flush on signal.
		/// </summary>
		/// <param name="on"></param>
		/// <param name="maxWait"></param>
		/// <returns></returns>
		internal static bool SetUnitTestMode(bool on, int maxWait = 0)
		{
			var runner = Runner.Value;
			runner.SetUnitTestMode(on);
			// Wake the runner so it sees the new mode immediately.
			runner.WakeUp();
			if (!on)
				return true;
			// A negative maxWait waits forever; 0 only polls the event.
			return runner.FlushEvt.WaitOne(maxWait >= 0 ? maxWait : Timeout.Infinite);
		}

		internal static bool TriggerFlush(int maxWait = 0)
		{
			var idle = Runner.Value;
			// Sets a pending event by queueing to unqueue it.
			idle.Run();
			// Unqueue it causing a call to performwork
			idle.FlushEvt.WaitOne(1);
			// Wake up idle thread runner to give us a chance to shut down the runner
			// even before it checks the tasks, so below we are waiting for the Done event.
			idle.WakeUp();
			// Wait for completation.
			return idle.FlushEvt.WaitOne(maxWait >= 0 ? maxWait : Timeout.Infinite);
		}
	}
}
