/*
 * Queues client task status events in memory by type, and a background thread writes them to the
 * database in blocks through an inserter. Status XML strings taken from the inherited StatusList
 * are parsed into events and sorted into four typed lists. WorkingThreadProc waits for a shutdown,
 * terminate or new-data signal, then calls SendPendingEvents, which drains the lists at up to 1024
 * events per pass through GetNextEventBlockPerProcess and SendPendingEventsBlock. Failed inserts
 * come back through OnStatusEventsInsertFailure into a retry list, which is merged back into the
 * typed lists at the start of every pass. Once started or completed events are inserted, their
 * parent task instances are woken in ServerTaskManager. The inserter callbacks are registered in
 * WorkingThreadProc before any block is sent.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Xml;
using Brareza.Diagnostics.Logging;
using Brareza.DotNetLib.Data;
using Brareza.DotNetLib.Logging;
using Brareza.DotNetLib.Threading;
using Brareza.DotNetLib.Xml;
using Brareza.NS.ContextManagement;
using Brareza.NS.Utilities;
using Brareza.Profiling.CodeProfiling;
using Brareza.Profiling.Threading;
using Brareza.TaskManagement.ClientTask.Data;
using Brareza.TaskManagement.Common;
using Brareza.TaskManagement.Common.ClientTask.Events;
using Brareza.TaskManagement.Common.ClientTask.Interfaces.Data;
using Brareza.TaskManagement.Common.Data;
using Brareza.TaskManagement.Performance;
using Brareza.TaskManagement.ServerTasks;
using Brareza.Database;

namespace Brareza.TaskManagement.ClientTask.Data
{
	public class LocalClientTaskReporting : BaseLocalClientTaskReporting, IClientTaskStatusReporting
	{
		#region Private data

		/// <summary>
		/// Caps the combined number of events taken from all typed lists in one block. The
		/// parameterless constructor also uses it as the inserter's per-transaction maximum.
		/// </summary>
		private const int MaxEventsPerProcess = 1024;

		private readonly IClientTaskStatusInserterV2 _inserter;
		private readonly LocalClientTaskReportingSettings _settings;

		/// <summary>
		/// Pending events of one type each. GetNextEventBlock replaces these references with the
		/// leftover part, which is why they are not readonly.
		/// </summary>
		private List<BrarezaServerStatusEvent> _listStartedEvents = new List<BrarezaServerStatusEvent>();
		private List<BrarezaServerStatusEvent> _listIntermediateEvents = new List<BrarezaServerStatusEvent>();
		private List<BrarezaServerStatusEvent> _listCompletedEvents = new List<BrarezaServerStatusEvent>();
		private List<BrarezaServerStatusEvent> _listRunEvents = new List<BrarezaServerStatusEvent>();
		/// <summary>
		/// Holds events whose insert failed, or whose block could not get a database context, until
		/// AddEventsFromRetryList moves them back into the typed lists.
		/// </summary>
		private List<BrarezaServerStatusEvent> _listRetryEvents = new List<BrarezaServerStatusEvent>();

		#endregion

		#region events
		[Obsolete("Obsoleted in 8.0. Will be removed in a future release. Please use the event handler 'OnStatusEventsDiscarded' instead.")]
		public event StatusEventDiscardedDelegate OnEventDiscarded;

		public event StatusEventsDiscardedDelegate OnStatusEventsDiscarded;
		#endregion

		#region Constructors

		/// <summary>
		/// Uses the default inserter with a per-transaction limit equal to the per-pass block size
		/// of 1024.
		/// </summary>
		public LocalClientTaskReporting()
		{
			_inserter = new DefaultTaskStatusInserter();
			_settings = new LocalClientTaskReportingSettings
			{
				MaximumEventsPerTransaction = MaxEventsPerProcess
			};
		}

		/// <summary>
		/// Kept only so callers still compile; every call throws.
		/// </summary>
		[Obsolete("Obsoleted in 8.0. Please use the constructor having the parameter 'inserter' of the type IClientTaskStatusInserterV2.")]
		public LocalClientTaskReporting(IClientTaskStatusInserter inserter, LocalClientTaskReportingSettings settings)
		{
			throw new NotSupportedException("Obsoleted in 8.0. Please use the constructor having the parameter 'inserter' of the type IClientTaskStatusInserterV2.");
		}

		/// <summary>
		/// A null inserter is rejected, while null settings fall back to a default
		/// LocalClientTaskReportingSettings.
		/// </summary>
		public LocalClientTaskReporting(IClientTaskStatusInserterV2 inserter, LocalClientTaskReportingSettings settings)
		{
			if (inserter == null)
			{
				throw new ArgumentNullException("inserter");
			}
			if (settings == null)
			{
				settings = new LocalClientTaskReportingSettings();
			}
			this._inserter = inserter;
			this._settings = settings;
		}
		#endregion

		#region Internal events handlers

		/// <summary>
		/// Inserter callback after a list is written, where nTicks is the insert duration that
		/// feeds the average-insert-time statistics. Empty or null lists are ignored.
		/// </summary>
		private void OnStatusListInserted(List<BrarezaServerStatusEvent> list, BrarezaServerStatusListType type, long nTicks)
		{
			if (list == null || list.Count <= 0)
			{
				return;
			}
			// Only started and completed lists trigger a wakeup, and only when a ServerTaskManager
			// instance exists.
			if (ServerTaskManager.Instance != null && (type == BrarezaServerStatusListType.BrarezaServerClientTaskStartedEvent || type == BrarezaServerStatusListType.BrarezaServerClientTaskCompletedEvent))
			{
				try
				{
					List<BrarezaServerStatusEvent> skippedEvents = null;
					List<TaskInstanceGuid> instanceGuids = new List<TaskInstanceGuid>(list.Count);
					foreach (BrarezaServerStatusEvent item in list)
					{
						Type eventType = item.GetType();
						if (eventType == typeof(BrarezaServerClientTaskStartedEvent))
						{
							instanceGuids.Add((item as BrarezaServerClientTaskStartedEvent).ParentTaskInstanceGuid);
						}
						else if (eventType == typeof(BrarezaServerClientTaskCompletedEvent))
						{
							instanceGuids.Add((item as BrarezaServerClientTaskCompletedEvent).ParentTaskInstanceGuid);
						}
						else
						{
							// Allocated only when an event of another type shows up, so the common
							// case allocates nothing.
							if (skippedEvents == null)
							{
								skippedEvents = new List<BrarezaServerStatusEvent>(16);
							}
							skippedEvents.Add(item);
						}
					}
					// Several events can share one parent instance; for example, two started
					// events under the same parent produce a single guid to wake.
					List<TaskInstanceGuid> distinctGuids = instanceGuids.Distinct().ToList();
					int forcedCount = ServerTaskManager.Instance.WakeupInstancesNowOverMap(distinctGuids);
					if (EventLog.IsProfile && LogHelper.TaskStatusReporting > 0)
					{
						// Used only in the log text; when no manager is available, the message
						// falls back to a fixed description.
						DateTime? nextCheckTime = (ServerTaskManager.Instance == null) ? (DateTime?)null : new DateTime(ServerTaskManager.Instance.NextCheckWorkUtcTimeInTicks, DateTimeKind.Utc).ToLocalTime();
						EventLog.ReportProfile(string.Concat("Forced wakeup of task instances caused by events, will be processed by engine soon (", nextCheckTime.HasValue ? nextCheckTime.Value.ToString(CultureInfo.InvariantCulture) : "in about 30 sec by default", "): total instances= ", distinctGuids.Count, ", forced instances=", forcedCount, ", total events=", list.Count, (skippedEvents == null) ? string.Empty : (", skipped ivalid events=" + skippedEvents.Count)), LogCategory);
					}
				}
				catch (ThreadAbortException)
				{
					// Rethrown so a thread abort is not swallowed by the general handler below.
					throw;
				}
				catch (Exception ex)
				{
					// A failed wakeup is only logged at profile level and does not block the
					// statistics update that follows.
					if (EventLog.IsProfile)
					{
						EventLog.ReportException(EventLog.SEVERITY_PROFILE, "Unable to force the wakeup of task instances caused by events [" + list.Count + "]", LogCategory, ex);
					}
				}
			}
			// Run and completed lists share the completed average, and anything else that reaches
			// here (started) updates the started average.
			switch (type)
			{
				case BrarezaServerStatusListType.BrarezaServerClientTaskRunEvent:
					UpdateAvgInsertTimeCompleted(list.Count, nTicks);
					break;
				case BrarezaServerStatusListType.BrarezaServerClientTaskCompletedEvent:
					UpdateAvgInsertTimeCompleted(list.Count, nTicks);
					break;
				case BrarezaServerStatusListType.ClientTaskIntermediateEvent:
					UpdateAvgInsertTimeIntermediate(list.Count, nTicks);
					break;
				default:
					UpdateAvgInsertTimeStarted(list.Count, nTicks);
					break;
			}
		}

		#endregion

		#region Private methods

		/// <summary>
		/// Body of the reporting thread. It runs until shutdown or terminate is signalled and sends
		/// pending events after each wakeup or timeout.
		/// </summary>
		protected override void WorkingThreadProc()
		{
			if (EventLog.IsProfile)
			{
				EventLog.ReportProfile("Task Status Reporting thread is started", LogCategory);
			}
			try
			{
				try
				{
					EventLog.ReportInfo("Task Status Reporting is started", LogCategory);
					// Registered before LoadQueueFromDisk and before any send, so insert failures
					// and insert notifications reach this instance from the first block on.
					_inserter.SetEventDelegates(OnStatusEventsInsertFailure, OnStatusListInserted);
					_inserter.MaximumEventsPerTransaction = _settings.MaximumEventsPerTransaction;
					LoadQueueFromDisk();

					// The order matters: WaitAny returns the array index, 0 and 1 mean exit, and 2
					// means new data.
					var waitHandles = new WaitHandle[]
					{
						ProfilingPerformance.ShutdownEvent,
						EventTerminate,
						NewDataEvent,
					};

					using (Impersonate.ImpersonateAsSvc())
					{
						while (!ProfilingPerformance.IsShuttingDown)
						{
							try
							{
								// Zero-timeout check, so when data is already signalled the wait
								// is skipped and the pass goes straight to sending as index 2.
								bool hasData = NewDataEvent.WaitOne(0, false);

								if (!hasData && LogHelper.TaskStatusReporting > 1 && EventLog.IsProfile)
								{
									EventLog.ReportProfile("Waiting up to " + _settings.ThreadProcessTimeoutSec + " seconds...",
																LogCategory);
								}

								// A timeout returns WaitHandle.WaitTimeout (258), which also falls
								// to the default branch, so events are sent at least every
								// ThreadProcessTimeoutSec seconds; for example, 30 gives a 30000
								// ms wait.
								int eventHandleIndex = hasData ? 2 : WaitHandle.WaitAny(waitHandles, _settings.ThreadProcessTimeoutSec*1000,
																						  true);

								switch (eventHandleIndex)
								{
									case 0: //ShutdownEvent
									case 1: //EventTerminate
										return;

									default:
										SendPendingEvents();
										break;
								}
							}
							catch (ThreadAbortException)
							{
								throw;
							}
							catch (Exception ex)
							{
								// A failure in one pass is logged and the loop goes on with the
								// next wait.
								EventLog.ReportException(EventLog.SEVERITY_ERROR, "Error while processing events" + SellarixPerformance.ShutdownSuffix, LogCategory, ex);
							}
						}
					}
				}
				catch (ThreadAbortException)
				{
					// ResetAbort cancels the pending abort so it is not raised again at the end of
					// this catch; the thread then ends through the finally block.
					Thread.ResetAbort();
				}
				catch (Exception ex)
				{
					EventLog.ReportException(EventLog.SEVERITY_ERROR, "Task Status Reporting thread failed" + SellarixPerformance.ShutdownSuffix, LogCategory, ex);
				}
			}
			finally
			{
				// Runs on every exit path, including shutdown, terminate and an abort.
				base.OnFinalPostStatus();
				if (EventLog.IsProfile)
				{
					EventLog.ReportProfile("Task Status Reporting thread is stopped" + SellarixPerformance.ShutdownSuffix, LogCategory);
				}
			}
		}

		/// <summary>
		/// Sorts each event into its typed list by runtime type under that list's lock. The checks
		/// run in the order started, intermediate, run, completed, and the first match wins. Events
		/// of any other type are counted, logged once as an error and not kept.
		/// </summary>
		private void AddEvents(IEnumerable<BrarezaServerStatusEvent> listEvents, bool bSetNewDataEvent)
		{
			int unknownCount = 0;
			foreach (BrarezaServerStatusEvent item in listEvents)
			{
				if (item is BrarezaServerClientTaskStartedEvent)
				{
					lock (_listStartedEvents)
					{
						_listStartedEvents.Add(item);
					}
					continue;
				}
				if (item is ClientTaskIntermediateEvent)
				{
					lock (_listIntermediateEvents)
					{
						_listIntermediateEvents.Add(item);
					}
					continue;
				}
				if (item is BrarezaServerClientTaskRunEvent)
				{
					lock (_listRunEvents)
					{
						_listRunEvents.Add(item);
					}
					continue;
				}
				if (item is BrarezaServerClientTaskCompletedEvent)
				{
					lock (_listCompletedEvents)
					{
						_listCompletedEvents.Add(item);
					}
					continue;
				}
				unknownCount++;
			}
			if (unknownCount > 0)
			{
				EventLog.BrireRenReportEvent(EventLog.SEVERITY_ERROR, LogCategory, "AddEvents: " + unknownCount + " events of unknown type.");
			}
		}

		/// <summary>
		/// Splits baseList in two. It returns the first nMaxEntries items and replaces baseList
		/// with a new list of the rest. Example: 1500 items with a maximum of 1024 returns 1024 and
		/// leaves 476; 300 items returns all 300 and leaves a new empty list.
		/// </summary>
		private static List<BrarezaServerStatusEvent> GetNextEventBlock(int nMaxEntries, ref List<BrarezaServerStatusEvent> baseList)
		{
			int blockSize = Math.Min(nMaxEntries, baseList.Count);
			List<BrarezaServerStatusEvent> block = new List<BrarezaServerStatusEvent>(blockSize);
			List<BrarezaServerStatusEvent> rest = new List<BrarezaServerStatusEvent>(Math.Max(0, baseList.Count - blockSize));
			if (baseList.Count <= nMaxEntries)
			{
				block.AddRange(baseList);
			}
			else
			{
				for (int i = 0; i < nMaxEntries; i++)
				{
					block.Add(baseList[i]);
				}
				for (int i = nMaxEntries; i < baseList.Count; i++)
				{
					rest.Add(baseList[i]);
				}
			}
			baseList = rest;
			return block;
		}

		/// <summary>
		/// Fills one block of at most MaxEventsPerProcess in the order started, intermediate, run,
		/// completed. Lists not reached stay null. Example: 1000 started and 50 intermediate gives
		/// 1000 started and 24 intermediate, which uses up the budget, so listRun and listCompleted
		/// stay null and the rest waits for later passes.
		/// </summary>
		private void GetNextEventBlockPerProcess(out List<BrarezaServerStatusEvent> listStarted, out List<BrarezaServerStatusEvent> listIntermediate, out List<BrarezaServerStatusEvent> listRun, out List<BrarezaServerStatusEvent> listCompleted)
		{
			listRun = null;
			listIntermediate = null;
			listCompleted = null;
			int remaining = MaxEventsPerProcess;
			lock (_listStartedEvents)
			{
				listStarted = GetNextEventBlock(remaining, ref _listStartedEvents);
			}
			remaining -= listStarted.Count;
			if (remaining > 0)
			{
				lock (_listIntermediateEvents)
				{
					listIntermediate = GetNextEventBlock(remaining, ref _listIntermediateEvents);
				}
				remaining -= listIntermediate.Count;
			}
			if (remaining > 0)
			{
				lock (_listRunEvents)
				{
					listRun = GetNextEventBlock(remaining, ref _listRunEvents);
				}
				remaining -= listRun.Count;
			}
			if (remaining <= 0)
			{
				return;
			}
			lock (_listCompletedEvents)
			{
				listCompleted = GetNextEventBlock(remaining, ref _listCompletedEvents);
			}
		}

		/// <summary>
		/// Adds up the sizes and skips null lists, so (1000, 24, null, null) gives 1024.
		/// </summary>
		private static int Count(params ICollection<BrarezaServerStatusEvent>[] args)
		{
			return Enumerable.Sum<ICollection<BrarezaServerStatusEvent>>(Enumerable.Where<ICollection<BrarezaServerStatusEvent>>(args,li => li != null), li => li.Count);
		}

		private static bool IsNotEmpty(ICollection<BrarezaServerStatusEvent> li)
		{
			return li != null && li.Count > 0;
		}

		/// <summary>
		/// Returns the admin database context, which the caller disposes with using. The lists
		/// passed in have already been removed from the typed lists, so they are put back through
		/// the retry list before the exception propagates.
		/// </summary>
		private IDisposable OpenContextOrRequeue(params List<BrarezaServerStatusEvent>[] lists)
		{
			try
			{
				return AdminDatabaseContext.GetContext();
			}
			catch
			{
				// The taken block goes back through the retry list so it is queued again.
				foreach (List<BrarezaServerStatusEvent> li in lists)
				{
					if (li != null)
					{
						_listRetryEvents.AddRange(li);
					}
				}
				throw;
			}
		}

		/// <summary>
		/// Takes one block and inserts each non-empty typed list. It returns the number of events
		/// taken, not inserted. The out counts report inserted events, and the inserted started and
		/// completed lists are set only when the inserter reports more than zero inserted for them.
		/// </summary>
		private int SendPendingEventsBlock(out int insertedTotalCount, out int insertedStartedCompletedCount, out List<BrarezaServerStatusEvent> insertedEventsStarted, out List<BrarezaServerStatusEvent> insertedEventsCompleted)
		{
			DateTime utcNow = ProfilingPerformance.UtcNow;
			insertedTotalCount = 0;
			insertedStartedCompletedCount = 0;
			insertedEventsStarted = null;
			insertedEventsCompleted = null;
			using (CodeProfiler codeProfiler = CodeProfiler.StartProfiling(LogCategory, "SendPendingEvents"))
			{
				GetNextEventBlockPerProcess(out var listStarted, out var listIntermediate, out var listRun, out var listCompleted);
				int total = Count(listStarted, listIntermediate, listRun, listCompleted);
				if (total > 0)
				{
					if (codeProfiler != null)
					{
						CodeProfiler.Attach(codeProfiler, "total", total);
						CodeProfiler.AttachCount(codeProfiler, "started", listStarted);
						CodeProfiler.AttachCount(codeProfiler, "intermediate", listIntermediate);
						CodeProfiler.AttachCount(codeProfiler, "run", listRun);
						CodeProfiler.AttachCount(codeProfiler, "completed", listCompleted);
					}
					// The detailed per-block log is built only at verbose reporting level 2 or
					// above with profiling on.
					StringBuilder stringBuilder = (LogHelper.TaskStatusReporting > 1 && EventLog.IsProfile) ? new StringBuilder(512) : null;
					int startedCount = 0;
					int intermediateCount = 0;
					int runCount = 0;
					int completedCount = 0;
					int insertedStarted = 0;
					int insertedIntermediate = 0;
					int insertedRun = 0;
					int insertedCompleted = 0;
					using (OpenContextOrRequeue(listStarted, listIntermediate, listRun, listCompleted))
					{
						stringBuilder?.Append("Processed events block: total=" + total);
						if (IsNotEmpty(listStarted))
						{
							startedCount = listStarted.Count;
							stringBuilder?.Append(", started=" + startedCount);
							// processedEvents is the inserter's list of events it actually
							// handled, kept so their parent instances can be woken later.
							if ((insertedStarted += _inserter.ProcessEventList(listStarted, BrarezaServerStatusListType.BrarezaServerClientTaskStartedEvent, out var processedEvents)) > 0)
							{
								insertedEventsStarted = processedEvents;
							}
						}
						if (IsNotEmpty(listIntermediate))
						{
							intermediateCount = listIntermediate.Count;
							stringBuilder?.Append(", intermediate=" + intermediateCount);
							insertedIntermediate += _inserter.ProcessEventList(listIntermediate, BrarezaServerStatusListType.ClientTaskIntermediateEvent, out _);
						}
						if (IsNotEmpty(listRun))
						{
							runCount = listRun.Count;
							stringBuilder?.Append(", run=" + runCount);
							insertedRun += _inserter.ProcessEventList(listRun, BrarezaServerStatusListType.BrarezaServerClientTaskRunEvent, out _);
						}
						if (IsNotEmpty(listCompleted))
						{
							completedCount = listCompleted.Count;
							stringBuilder?.Append(", completed=" + completedCount);
							if ((insertedCompleted += _inserter.ProcessEventList(listCompleted, BrarezaServerStatusListType.BrarezaServerClientTaskCompletedEvent, out var processedEvents2)) > 0)
							{
								insertedEventsCompleted = processedEvents2;
							}
						}
						// Run events are counted together with completed events in the status
						// performance counters.
						UpdateStatusPerfCounters(startedCount, intermediateCount, completedCount + runCount);
					}
					// Started plus completed inserts decide whether SendPendingEvents collects
					// instances to wake.
					insertedStartedCompletedCount = insertedStarted + insertedCompleted;
					insertedTotalCount = insertedStartedCompletedCount + insertedIntermediate + insertedRun;
					if (stringBuilder != null)
					{
						stringBuilder.Append(", total time=" + (ProfilingPerformance.UtcNow - utcNow) + ", inserted count=" + insertedTotalCount);
						EventLog.ReportProfile(stringBuilder.ToString(), LogCategory);
					}
				}
				return total;
			}
		}

		/// <summary>
		/// Loops until both the typed lists and the inherited StatusList are empty. Each pass first
		/// merges the retry list. If nothing is pending, it parses one queued XML status string
		/// into the typed lists and loops again; otherwise it sends one block and collects the
		/// parent instances of inserted started and completed events. After the loop, it may wake
		/// those instances.
		/// </summary>
		private void SendPendingEvents()
		{
			DateTime startTime = DateTime.UtcNow;
			int dispatchedCount = 0;
			int insertedCount = 0;
			List<TaskInstanceGuid> instanceGuids = null;
			while (true)
			{
				try
				{
					AddEventsFromRetryList();
					int startedCount = _listStartedEvents.Count;
					int intermediateCount = _listIntermediateEvents.Count;
					int completedCount = _listCompletedEvents.Count;
					int runCount = _listRunEvents.Count;
					int pendingCount = startedCount + intermediateCount + completedCount + runCount;
					// Run events are not passed to the queue-length counters, only started,
					// intermediate and completed.
					UpdateQueueLengthPerfCounters(startedCount, intermediateCount, completedCount);
					if (pendingCount <= 0)
					{
						ClientTaskEventString clientTaskEventString = null;
						if (base.StatusList.Count > 0)
						{
							lock (StatusList)
							{
								// Checked again inside the lock, because the count seen outside
								// may have changed before the lock was taken.
								clientTaskEventString = ((base.StatusList.Count > 0) ? base.StatusList.Dequeue() : null);
							}
						}
						if (clientTaskEventString == null)
						{
							break;
						}
						ParseClientTaskStatus(clientTaskEventString.StatusXml);
						// Marks the queued string as handled once its events sit in the typed
						// lists.
						clientTaskEventString.Processed();
						continue;
					}
					// dispatchedCount counts events taken into blocks, while insertedCount counts
					// what the inserter reported as written.
					dispatchedCount += SendPendingEventsBlock(out var insertedTotalCount, out var insertedStartedCompletedCount, out var insertedEventsStarted, out var insertedEventsCompleted);
					insertedCount += insertedTotalCount;
					ServerTaskManager instance = ServerTaskManager.Instance;
					if (instance == null || insertedStartedCompletedCount <= 0)
					{
						continue;
					}
					if (instanceGuids == null)
					{
						instanceGuids = new List<TaskInstanceGuid>(((insertedEventsStarted != null) ? insertedEventsStarted.Count : 0) + ((insertedEventsCompleted != null) ? insertedEventsCompleted.Count : 0));
					}
					if (insertedEventsStarted != null && insertedEventsStarted.Count > 0)
					{
						foreach (BrarezaServerStatusEvent item in insertedEventsStarted)
						{
							instanceGuids.Add((item as BrarezaServerClientTaskStartedEvent).ParentTaskInstanceGuid);
						}
					}
					// Moves on to the next pass when no completed events were inserted in this
					// block.
					if (insertedEventsCompleted == null || insertedEventsCompleted.Count <= 0)
					{
						continue;
					}
					foreach (BrarezaServerStatusEvent item2 in insertedEventsCompleted)
					{
						instanceGuids.Add((item2 as BrarezaServerClientTaskCompletedEvent).ParentTaskInstanceGuid);
					}
				}
				catch (Exception ex2)
				{
					// After an error the loop pauses for five seconds and then tries again. A
					// block whose context could not be opened is already back in the retry list.
					EventLog.ReportException("Error in processing loop", LogCategory, ex2);
					ProfilingPerformance.Sleep(5000, true);
				}
			}
			DateTime endTime = DateTime.UtcNow;
			TimeSpan elapsed = endTime - startTime;
			if (dispatchedCount > 0 && LogHelper.TaskStatusReporting > 0 && EventLog.IsProfile)
			{
				EventLog.ReportProfile("Pending events dispatched: count=" + dispatchedCount + ", inserted count=" + insertedCount + ", total time=" + elapsed, LogCategory);
			}
			ServerTaskManager manager = ServerTaskManager.Instance;
			if (manager == null)
			{
				return;
			}
			// Wakes instances right away only if the whole drain took at most 10 seconds and the
			// next scheduled check is at least twice that far away. Example: 2 s elapsed with the
			// next check 25 s away means 25 ≥ 4, so wake now; with the next check 3 s away, the
			// scheduled check handles them.
			if (instanceGuids != null && instanceGuids.Count > 0)
			{
				instanceGuids = instanceGuids.Distinct().ToList();
				double totalSeconds = elapsed.TotalSeconds;
				long nextCheckWorkUtcTimeInTicks = manager.NextCheckWorkUtcTimeInTicks;
				TimeSpan untilNextCheck = TimeSpan.FromTicks(manager.NextCheckWorkUtcTimeInTicks - endTime.Ticks);
				if (totalSeconds <= 10.0 && untilNextCheck.Ticks >= TimeSpan.FromSeconds(totalSeconds * 2.0).Ticks)
				{
					int wokenCount = manager.WakeupInstancesNow(instanceGuids);
					if (LogHelper.TaskStatusReporting > 0 && EventLog.IsProfile)
					{
						ICachedStringBuilder cachedStringBuilder = StringBuilderCache.Get(256);
						cachedStringBuilder.Append("Forced the wakeup of instances caused by events: total events=" + dispatchedCount);
						cachedStringBuilder.Append(", events processing time=" + elapsed);
						cachedStringBuilder.Append(", inserted events count=" + insertedCount);
						cachedStringBuilder.Append(", total instances= " + instanceGuids.Count);
						cachedStringBuilder.Append(", events processing time=" + elapsed);
						cachedStringBuilder.Append(", processed isntances= " + wokenCount);
						cachedStringBuilder.Append(", next wakeup map check time=" + untilNextCheck);
						cachedStringBuilder.Append(" (" + new DateTime(nextCheckWorkUtcTimeInTicks, DateTimeKind.Utc).ToLocalTime() + ")");
						EventLog.ReportProfile(cachedStringBuilder.ToString(), LogCategory);
					}
				}
			}
		}

		private void AddEventsFromRetryList()
		{
			// The retry list is emptied only after its events have been copied into the typed
			// lists.
			AddEvents(_listRetryEvents, bSetNewDataEvent: false);
			_listRetryEvents.Clear();
		}

		/// <summary>
		/// Inserter callback for a failed insert. Deadlock failures only notify the deadlock
		/// counter and leave retry counts unchanged, so all of those events are queued again. For
		/// other failures each event's InsertRetries grows by one, and an event is dropped once it
		/// exceeds StatusInsertRetries; with a limit of 3, the fourth failure gives 4 &gt; 3 and
		/// drops it.
		/// </summary>
		private void OnStatusEventsInsertFailure(EventsInsertException ex, List<BrarezaServerStatusEvent> failedEvents)
		{
			if (ex == null || failedEvents == null || failedEvents.Count <= 0)
			{
				return;
			}
			List<BrarezaServerStatusEvent> droppedEvents = null;
			if (!DbHelper.IsDeadlockException(ex.InnerException))
			{
				foreach (BrarezaServerStatusEvent failedEvent in failedEvents)
				{
					if ((failedEvent.InsertRetries += 1) > _settings.StatusInsertRetries)
					{
						if (droppedEvents == null)
						{
							droppedEvents = new List<BrarezaServerStatusEvent>(16);
						}
						droppedEvents.Add(failedEvent);
					}
				}
			}
			else
			{
				DeadlockPerformanceCounter.OnDeadlock();
			}
			if (droppedEvents != null)
			{
				ICachedStringBuilder cachedStringBuilder = StringBuilderCache.Get(failedEvents.Count);
				cachedStringBuilder.AppendLine("Events [" + failedEvents.Count + "] dropped because of failed insert into database " + _settings.StatusInsertRetries + " times:");
				foreach (BrarezaServerStatusEvent item in droppedEvents)
				{
					// Dropped events are removed from the caller's failedEvents list itself, so
					// only retryable events remain in it.
					failedEvents.Remove(item);
					cachedStringBuilder.AppendLine(item + ";");
				}
				EventLog.ReportException(EventLog.SEVERITY_ERROR, cachedStringBuilder.ToString(), LogCategory, ex);
				try
				{
					// A throwing subscriber is logged as a warning, so the remaining events are
					// still queued for retry below.
					if (OnStatusEventsDiscarded != null)
					{
						OnStatusEventsDiscarded(ex, droppedEvents);
					}
				}
				catch (Exception ex2)
				{
					EventLog.ReportException(EventLog.SEVERITY_WARNING, "Failed notify event subscribers about discarded task status events [" + droppedEvents.Count + "]", LogCategory, ex2);
				}
			}
			_listRetryEvents.AddRange(failedEvents);
		}

		protected override void OnStart(string configPath)
		{
			// The deadlock counter's lifetime follows the reporter's start and stop.
			DeadlockPerformanceCounter.Start();
		}

		protected override void OnStop()
		{
			DeadlockPerformanceCounter.Stop();
		}

		/// <summary>
		/// Reads a status XML string whose root element must be "status". An empty root element
		/// adds nothing, and each child node becomes one event through
		/// BrarezaServerStatusEvent.FromXml. XmlResolver is set to null so no external resources
		/// are resolved. All parsed events are routed together by AddEvents.
		/// </summary>
		private void ParseClientTaskStatus(string eventList)
		{
			XmlTextReader xmlTextReader = new XmlTextReader(new StringReader(eventList));
			xmlTextReader.XmlResolver = null;
			XmlTextReaderHelper.MoveToExpectedNode(xmlTextReader, "status");
			if (!xmlTextReader.IsEmptyElement)
			{
				BrarezaServerStatusEventCollection brarezaServerStatusEventCollection = new BrarezaServerStatusEventCollection();
				XmlNodeSetReader xmlNodeSetReader = new XmlNodeSetReader(xmlTextReader);
				while (xmlNodeSetReader.Next())
				{
					brarezaServerStatusEventCollection.Add(BrarezaServerStatusEvent.FromXml(xmlTextReader));
				}
				AddEvents(brarezaServerStatusEventCollection, bSetNewDataEvent: true);
			}
		}

		/// <summary>
		/// Has no body; calling it does nothing.
		/// </summary>
		[Obsolete("This method is not used anymore in version 7.5, but was present in 7.1 SP2. Do not use it anymore", error: false)]
		public void SignalSendPendingEvents()
		{

		}
		#endregion

		#region interface IClientTaskStatusReporting members

		/// <summary>
		/// The explicit interface members pass straight through to the Start and ProcessTaskStatus
		/// methods available to this class.
		/// </summary>
		void IClientTaskStatusReporting.Start(string configPath)
		{
			Start(configPath);
		}

		void IClientTaskStatusReporting.ProcessTaskStatus(BrarezaServerStatusEventCollection eventList)
		{
			ProcessTaskStatus(eventList);
		}

		void IClientTaskStatusReporting.ProcessTaskStatus(string eventList)
		{
			ProcessTaskStatus(eventList);
		}
		#endregion
	}
}
