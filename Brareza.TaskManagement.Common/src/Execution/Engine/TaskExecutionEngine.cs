/*
 * Runs a background engine that collects task-instance requests from callers, timers and a named
 * event, and dispatches each one to a per-instance execution thread on a worker pool chosen by its
 * operation. A main thread waits on stop, cleanup and check-for-work events; each check-for-work
 * signal queues due wakeups, queries the database for merge, emergency and normal requests, and
 * flushes deferred request deletions. Requests flow from the pending list through the
 * pending-request thread into the main pool, then into the terminating, client or server pool,
 * while requests that cannot run yet go to a skipped list retried every five seconds. A wakeup map
 * of local times drives periodic Wakeup requests, and a process-wide merge map redirects resource
 * GUIDs after merges. Start must run before queued requests are dispatched, and Stop or Dispose
 * signals every thread and stops the pools.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Text;
using System.Threading;
using System.Xml;
using System.Runtime;
using Microsoft.Win32;
using Brareza.DotNetLib;
using Brareza.DotNetLib.Collections;
using Brareza.DotNetLib.Constructs;
using Brareza.DotNetLib.Logging;
using Brareza.DotNetLib.Profiling;
using Brareza.DotNetLib.Threading;
using Brareza.DotNetLib.Xml;
using Brareza.TaskManagement.Common.Data;
using Brareza.TaskManagement.Common.Execution.Exceptions;
using StringBuilderCache = Brareza.DotNetLib.Threading.StringBuilderCache;

namespace Brareza.TaskManagement.Common.Execution.Engine
{
	/// <summary>
	/// Abstract engine base; subclasses supply database access, task handlers, execution threads,
	/// the instance cache, the shared event name and the pause flag, while this class owns queuing,
	/// threading, wakeups and statistics.
	/// </summary>
	public abstract class TaskExecutionEngine : ITaskExecutionEngine, ISellarixStoppable, IDisposable
	{
		#region Constants and Readonly
		/// <summary>
		/// Default gap before the next Wakeup of a running instance; Wakeup handling takes the
		/// earlier of now plus this span and the task's expiration.
		/// </summary>
		private static readonly TimeSpan DefTaskSleepTimeInMin = TimeSpan.FromMinutes(5);
		/// <summary>
		/// 20 000 ms pause between main-loop cycles, also used as the wait while pending-request
		/// processing is paused.
		/// </summary>
		internal const Int32 EngineLoopGap             = 20 * 1000; // ms
		/// <summary>
		/// Stop and Kill wait up to 2 * 1000 ms for the per-thread request lock and then proceed
		/// without it.
		/// </summary>
		const int CriticalOperationProcessingDelayInSec = 2;  // sec
		const int DefaultContainerSize = 256;
		/// <summary>
		/// Set from the runtime type name in the constructor; also used in thread names and the
		/// registry key path.
		/// </summary>
		internal readonly string LoggingSource;		// Logging source to use
		internal string LoggingSourceFullName;
		#endregion // Constants and Readonly

		/// <summary>
		/// Shared settings for ProduceStatistics: tab-indented XML fragment without an XML
		/// declaration.
		/// </summary>
		internal static readonly XmlWriterSettings StatisticsSerializationSettings = new XmlWriterSettings { Indent=true, IndentChars="\t", OmitXmlDeclaration = true };

		#region Parameters
		// Keep track of delete instance requests
		[Obsolete("Will be removed in a future release.")]
		protected List<TaskInstanceGuid> m_deleteTaskInstanceRequests = new List<TaskInstanceGuid>();
		/// <summary>
		/// GUIDs of database-sourced Delete requests awaiting removal from the database; the list
		/// is its own lock and is drained by DeletePendingTaskInstanceRequests during OnProcess.
		/// </summary>
		protected List<Guid> m_taskInstanceRequestsToDelete = new List<Guid>();

		[Obsolete("Not in use since 7.5. Please use the lock object \"m_taskInstanceRequestsToDelete\" instead.")]
		protected Mutex m_accessDeleteTaskInstanceRequests;

		/// <summary>
		/// Requests waiting for the pending-request thread; the list is its own lock, filled by
		/// AddWorkToDoListEnum and swapped out by ProcessPendingRequestList.
		/// </summary>
		protected List<TaskInstanceRequest> m_pendingRequestList = new List<TaskInstanceRequest>(DefaultContainerSize);
		/// <summary>
		/// Requests deferred because their instance was busy or their processing failed; the list
		/// is its own lock and is retried by ProcessSkippedRequests every five seconds.
		/// </summary>
		protected List<TaskInstanceRequest> m_skippedRequestList = new List<TaskInstanceRequest>(DefaultContainerSize);
		/// <summary>
		/// One execution thread per task instance, created in ProcessTaskExecuteOperation and
		/// removed in RemoveTaskExecutionThread; the dictionary is its own lock.
		/// </summary>
		protected Dictionary<TaskInstanceGuid, TaskEngineExecutionThread> m_executingTaskThreads = new Dictionary<TaskInstanceGuid, TaskEngineExecutionThread>(DefaultContainerSize);

		// Synchronization and threading
		[Obsolete("Not in use since 7.5. Please use the lock object \"m_executingTaskThreads\" instead.")]
		protected Mutex m_accessExecutingThreads;
		[Obsolete("Not in use since 7.5. Please use the lock object \"m_pendingRequestList\" instead.")]
		protected Mutex m_accessPendingRequestList;
		[Obsolete("Not in use since 7.5. Please use the lock object \"m_skippedRequestList\" instead.")]
		protected Mutex m_accessSkippedRequestList;

		/// <summary>
		/// Runs TaskExecutionEngineMain: start-up retries followed by the event loop.
		/// </summary>
		protected Thread          m_threadMain;
		/// <summary>
		/// Manual-reset, so once set it stays signalled for every thread that checks it.
		/// </summary>
		protected ManualResetEvent m_eventStop         = new ManualResetEvent(false);
		/// <summary>
		/// Named cross-process event from TryCreateCheckForWorkEvent, or a local auto-reset event
		/// if that fails; auto-reset, so one Set yields one OnProcess call.
		/// </summary>
		protected EventWaitHandle  m_eventCheckWork;
		/// <summary>
		/// Set by the cleanup timer; auto-reset so each tick yields one OnCleanup.
		/// </summary>
		protected AutoResetEvent   m_eventCleanup       = new AutoResetEvent(false);
		/// <summary>
		/// Fires every CheckForWorkIntervalSec and sets m_eventCheckWork.
		/// </summary>
		protected Timer           m_timerCheckWork;
		/// <summary>
		/// UTC ticks of the expected next check-work tick, written with Interlocked by
		/// OnCheckWorkTimer; zero until the first tick.
		/// </summary>
		private long _nextCheckWorkUtcTimeInTicks = 0;
		/// <summary>
		/// Check-work period in ticks, set in OnTaskExecutionEngineStart before the timer is
		/// created so the first tick sees it.
		/// </summary>
		private long _checkWorkTimePeriodInTicks;

		internal long NextCheckWorkUtcTimeInTicks
		{
			get { return Interlocked.Read(ref _nextCheckWorkUtcTimeInTicks); }
		}

		protected Timer           m_timerCleanup;

		/// <summary>
		/// Auto-reset event set whenever AddWorkToDoListEnum leaves the pending list non-empty,
		/// waking the pending-request thread.
		/// </summary>
		protected AutoResetEvent   m_eventNewPendingRequests = new AutoResetEvent(false);

		/// <summary>
		/// Main pool: receives every request from the pending list, one work item each, and runs
		/// ProcessWorkToDoObject for it.
		/// </summary>
		private TaskExecutionEngineThreadPool _threadPool = null;

		/// <summary>
		/// Runs Delete, Stop and Kill operations so they are not queued behind long executions.
		/// </summary>
		private SellarixThreadPoolEx _threadPoolTerminatingTask = null;
		/// <summary>
		/// Runs Start, Wakeup and other execute operations for non-server task types.
		/// </summary>
		private SellarixThreadPoolEx _threadPoolClientTask = null;
		/// <summary>
		/// Runs execute operations for threads that report IsServerTypeTask.
		/// </summary>
		private SellarixThreadPoolEx _threadPoolServerTask = null;

		/// <summary>
		/// Drains the pending list into the main pool.
		/// </summary>
		protected Thread          m_threadProcessPendingRequests;
		/// <summary>
		/// Moves skipped requests back into the pending list every five seconds.
		/// </summary>
		protected Thread          m_threadProcessSkippedRequests;

		/// <summary>
		/// Retry limit used both for discardable skipped requests and for failed requests in
		/// OnRequestException.
		/// </summary>
		protected int m_nMaximumRetriesForInstances = 5;
		/// <summary>
		/// Taken only by GetInstanceAndWorkToDoCount when summing the two queue sizes.
		/// </summary>
		protected object SumLocker = new Object();

		/// <summary>
		/// Instance GUID to local time of its next Wakeup; the dictionary is its own lock; entries
		/// are written by RecordTaskWakeup and read by ProcessSleepingTasks.
		/// </summary>
		protected readonly Dictionary<TaskInstanceGuid, DateTime> m_taskWakeupMap = new Dictionary<TaskInstanceGuid, DateTime>(16);

		// Caching
		protected BaseTaskInstanceCache m_instanceCache = null;

		/// <summary>
		/// Receives per-operation timings and sleep and completion notices; disposed by Stop.
		/// </summary>
		internal TaskExecutionEnginePerformanceMonitor m_perfMon = new TaskExecutionEnginePerformanceMonitor();
		#endregion // Parameters

		#region Properties

		[Obsolete("Not used since 7.5.SP1, use static helpers of PerformanceCounter class")]
		protected PerformanceCounter m_pc = new PerformanceCounter();

		/// <summary>
		/// Replaced by the configuration passed to the constructor; only that constructor
		/// subscribes to its change notifications.
		/// </summary>
		protected TaskExecutionEngineConfiguration m_configuration = new TaskExecutionEngineConfiguration();

		public TaskExecutionEngineConfiguration Configuration
		{
			get { return m_configuration; }
			set { m_configuration = value; }
		}

		protected abstract string TaskOperationPerformanceCategory
		{
			get;
		}

		protected abstract string TaskEnginePerformanceCategory
		{
			get;
		}

		protected abstract string TaskPerformanceCategory
		{
			get;
		}

		public abstract BrarezaResourceGuid ResourceGuid
		{
			get;
		}

		// An instance should override this to indicate the name of the event to share with TSManager
		// Calling this event will cause the TaskExecutionEngine to check for new work to be performed.
		// If event creation fails (due to insufficient access rights), then a local event is used instead.
		protected abstract string CheckForWorkEventName
		{
			get;
		}

		/// <summary>
		/// While true, ProcessPendingRequestList and ProcessWorkToDo do no work, and the registry
		/// reports activities as paused.
		/// </summary>
		protected abstract bool PauseActivities
		{
			get;
		}

		#endregion // Properties

		#region Abstract Members
		/// <summary>
		/// Receives the GUIDs collected from database-sourced Delete requests; a throw makes the
		/// caller re-add them for the next OnProcess.
		/// </summary>
		protected abstract void DeleteTaskInstanceRequests(List<Guid> taskInstanceGuids);

		[Obsolete("Will be removed in a future release. Please use method DeleteTaskInstanceRequests.")]
		protected abstract void DeleteTaskInstanceRequestsByGroups(List< List<TaskInstanceGuid> > groups);

		protected abstract bool CanProcessMoreDatabaseWork();
		/// <summary>
		/// The out value is the number of free slots ProcessWorkToDo asks for in the normal section
		/// of its query.
		/// </summary>
		protected abstract bool CanProcessMoreDatabaseWork(out int freeSlots);
		protected abstract List<TaskInstanceRequest> GetDatabaseWorkToDo();
		protected abstract List<TaskInstanceRequest> GetDatabaseWorkToDo(Int32 maxRequests);
		protected abstract List<TaskInstanceRequest> GetEmergencyDatabaseWorkToDo(Int32 maxRequests);
		/// <summary>
		/// Receives the XML query built in ProcessWorkToDo and returns sections keyed "merge",
		/// "emergency", "normal" and "mergeId".
		/// </summary>
		protected abstract Hashtable GetDatabaseWorkToDo(string requestXml);
		protected abstract ITaskExecutionEngineInstanceHandler GetTaskHandler(IBaseTaskExecutionInstance instance);
		protected abstract void RecordExecutionOperationResults(IBaseTaskExecutionInstance instance, ExecutionResult res);
		protected abstract TaskEngineExecutionThread CreateExecutionThread(ITaskExecutionEngineInstanceHandler handler, IBaseTaskExecutionInstance instance, TaskInstanceRequest request);
		protected abstract BaseTaskInstanceCache CreateInstanceCache();
		#endregion // Abstract Members

		/// <summary>
		/// Built with trace severity and a five-minute TimeSpan, reporting informational messages
		/// under the given source; used when pending-request processing is paused.
		/// </summary>
		internal readonly ThrottledLogAction<string, string> PausedPendingRequestProcessingMessage = new ThrottledLogAction<string, string>((c, m) => EThrottleSeverity.Trace, TimeSpan.FromMinutes(5), (logCategory, message, errorCode, severity) => SellarixLog.ReportInformationalWithSource(logCategory, message));

		/// <summary>
		/// Counterpart used when database polling in ProcessWorkToDo is skipped because activities
		/// are paused.
		/// </summary>
		internal readonly ThrottledLogAction<string, string> PausedPendingWorkProcessingMessage = new ThrottledLogAction<string, string>((c, m) => EThrottleSeverity.Trace, TimeSpan.FromMinutes(5), (logCategory, message, errorCode, severity) => SellarixLog.ReportInformationalWithSource(logCategory, message));

		/// <summary>
		/// UTC construction time, used for the uptime attribute and the registry summary.
		/// </summary>
		internal readonly DateTime StartTime = DateTime.UtcNow;
		/// <summary>
		/// Counters read through their Total field with Interlocked.Read in SucceededInstances and
		/// FailedInstances.
		/// </summary>
		private readonly SamplingSpeedCalc _succeededInstances = new SamplingSpeedCalc();
		private readonly SamplingSpeedCalc _failedInstances = new SamplingSpeedCalc();
		/// <summary>
		/// Per-operation request counters; the dictionary is its own lock, and entries are added on
		/// first use in CountStatistics.
		/// </summary>
		internal readonly IDictionary<TaskInstanceOperation, SamplingSpeedCalc> OperationStatistics = new Dictionary<TaskInstanceOperation, SamplingSpeedCalc>(4);

		protected TaskExecutionEngine()
		{
			// The logging source is the concrete subclass name, so each engine type logs and
			// writes its registry key separately.
			LoggingSource = GetType().Name;
			LoggingSourceFullName = LoggingSource;
		}

		/// <summary>
		/// Rejects a null configuration and subscribes OnSettingsChanged so interval, cache and
		/// pool-size changes apply at run time.
		/// </summary>
		protected TaskExecutionEngine(TaskExecutionEngineConfiguration config)
			: this()
		{
			if( config == null )
			{
				throw new ArgumentNullException("config");
			}
			this.m_configuration = config;
			this.m_configuration.OnLoadSettingsChanged += OnSettingsChanged;
		}

		/// <summary>
		/// Always false here; subclasses may override.
		/// </summary>
		protected virtual Boolean UseSleepingTasksCount
		{
			get { return false; }
		}

		/// <summary>
		/// Only sets the stop event; Stop calls it first so every waiting loop can exit before
		/// threads are joined.
		/// </summary>
		protected internal virtual void OnStop()
		{
			SafeOps.Set(m_eventStop);
		}

		/// <summary>
		/// Order matters: signal stop, dispose timers so no more events are set, join the two
		/// request threads, dispose the performance monitor, then join the main thread, whose own
		/// finally stops the pools.
		/// </summary>
		public virtual void Stop()
		{
			try
			{
				OnStop();

				// Stop timer first to avoid calling delegates after shutdown has been signalled
				SafeOps.SafeDispose(ref m_timerCleanup);
				SafeOps.SafeDispose(ref m_timerCheckWork);

				// Each request thread gets up to 5000 ms; both check the stop event at least every
				// few seconds.
				SafeOps.Shutdown(ref m_threadProcessPendingRequests, 5000);
				SafeOps.Shutdown(ref m_threadProcessSkippedRequests, 5000);
				
				SafeOps.SafeDispose(ref m_perfMon);
				
				// Joined last so its OnTaskExecutionEngineStop runs after the request threads have
				// stopped feeding the pools.
				SafeOps.Shutdown(ref m_threadMain, 5 * 1000);
			}
			finally
			{
				// Runs even if shutdown throws, so the registry reflects the stopped state.
				UpdateRegistry();
			}
		}

		/// <summary>
		/// Starts the engine: the check-for-work event, the main thread (which retries start-up)
		/// and the pending and skipped request threads. The settings come from the constructor.
		/// </summary>
		public virtual void Start(string configPath)
		{
			// The event is created before any thread starts because WaitForEvents includes it
			// among its wait handles; configPath is not used here.
			CreateCheckForWorkEvent();
			m_threadMain = new Thread(TaskExecutionEngineMain) { Name = LoggingSource + "Main", IsBackground = true };
			m_threadProcessPendingRequests = new Thread(ProcessPendingRequestsThreadProc) { Name = LoggingSource + "PendingRequests", IsBackground = true };
			m_threadProcessSkippedRequests = new Thread(ProcessSkippedRequestsThreadProc) { Name = LoggingSource + "SkippedRequests", IsBackground = true };
			// All three threads are background threads, so they do not keep the process alive on
			// their own.
			m_threadMain.Start();
			m_threadProcessPendingRequests.Start();
			m_threadProcessSkippedRequests.Start();
		}

		/// <summary>Signals the engine to check for work now.</summary>
		public virtual void CheckForNewTasks()
		{
			// The stack trace is logged only when the event was set and TaskExecution verbosity is
			// above 2 with profiling enabled.
			if(SafeOps.Set(m_eventCheckWork) )
			{
				if(LogHelper.TaskExecution > 2 && SellarixLog.IsProfile)
				{
					SellarixLog.ReportProfileWithSource(LoggingSource,
						"Enforcing engine processing\n{0}", Environment.StackTrace );
				}
			}
		}

		/// <summary>
		/// True only while an execution thread is registered, from creation until
		/// RemoveTaskExecutionThread runs after completion.
		/// </summary>
		public virtual bool IsActiveTask( TaskInstanceGuid taskInstanceGuid )
		{
			bool exists;
			lock(m_executingTaskThreads)
			{
				exists = m_executingTaskThreads.ContainsKey(taskInstanceGuid);
			}
			return exists;
		}

		protected virtual void CreateCheckForWorkEvent()
		{
			try
			{
				SellarixLog.ReportInformationalWithSource(LoggingSource, "Creating work event: {0}", CheckForWorkEventName );
				// Up to 25 attempts 100 ms apart; the loop ends early if the process is shutting
				// down, and the 25th failure is rethrown to the outer handler.
				for(int i = 1; i <= 25 && !SellarixPerformance.IsShuttingDown; i++)
				{
					try
					{
						TryCreateCheckForWorkEvent();
						break;
					}
					catch(ThreadAbortException)
					{
						throw;
					}
					catch(Exception ex)
					{
						SellarixLog.ReportProfileWithSource(LoggingSource,
							SellarixLog.ExceptionMessage( String.Format("[{0}/{1}] Failed to create event: {2}", i, 25, CheckForWorkEventName), ex));
						if(i >= 25)
						{
							throw;
						}
						SellarixPerformance.Sleep(100);
					}
				}
			}
			catch(ThreadAbortException)
			{
				throw;
			}
			catch(Exception exc)
			{
				// Shutdown-related exceptions propagate; any other failure falls back to a local
				// event.
				if(exc.IsShutdownException())
				{
					throw;
				}
				// Gracefull degradation, may cause conflicts if more than one instance is running, but its preferable
				// to termination.
				SellarixLog.ReportExceptionWithSource(LoggingSource, exc, "Failed to create named event, creating local event.");
				// Local fallback: only the timer and CheckForNewTasks in this process can signal
				// it, so a second engine with the same name no longer shares it.
				m_eventCheckWork = new AutoResetEvent(false);
			}
		}

		private void TryCreateCheckForWorkEvent()
		{
			// allow us to access/modify our event, and allow everybody to signal our event
			SecurityIdentifier sidEveryone = new SecurityIdentifier("S-1-1-0");
			// The ACL grants the translated group Modify and Synchronize, denies it
			// ChangePermissions, and gives the current user full control.
			NTAccount acctEveryone = (NTAccount) sidEveryone.Translate(typeof(NTAccount));
			EventWaitHandleSecurity sec = new EventWaitHandleSecurity();
			sec.AddAccessRule(new EventWaitHandleAccessRule(acctEveryone, EventWaitHandleRights.Modify | EventWaitHandleRights.Synchronize, AccessControlType.Allow));
			sec.AddAccessRule(new EventWaitHandleAccessRule(acctEveryone, EventWaitHandleRights.ChangePermissions, AccessControlType.Deny));
			// allow us to do everything!
			sec.AddAccessRule(new EventWaitHandleAccessRule(WindowsIdentity.GetCurrent().User, EventWaitHandleRights.FullControl, AccessControlType.Allow));
		
			bool  createdNew;
			// Opens the event if another process already created it, so both share one auto-reset
			// handle; createdNew tells which case occurred.
			m_eventCheckWork = new EventWaitHandle(false, EventResetMode.AutoReset, CheckForWorkEventName, out createdNew, sec);
			if (createdNew)
			{
				SellarixLog.ReportInformationalWithSource(LoggingSource, "Successfully created event: {0}", CheckForWorkEventName);
			}
			else
			{
				SellarixLog.ReportInformationalWithSource(LoggingSource, "Using existing event: {0}", CheckForWorkEventName);
			}
		}

		/// <summary>
		/// Retries OnTaskExecutionEngineStart every 30 s until it succeeds or a stop or shutdown
		/// arrives, then runs the event loop; the finally always stops pools and timers and updates
		/// the registry.
		/// </summary>
		protected virtual void TaskExecutionEngineMain()
		{
			try
			{
				while(true)
				{
					try
					{
						SellarixLog.ReportInformationalWithSource(LoggingSource, "Task Execution Engine main loop started.");
						OnTaskExecutionEngineStart();
						break;
					}
					catch(ThreadAbortException)
					{
						throw;
					}
					catch(Exception exc)
					{
						SellarixLog.ReportWarningWithSource(LoggingSource, SellarixLog.ExceptionMessage("Task execution engine failed", exc));
					}
					SellarixLog.ReportInformationalWithSource(LoggingSource, "Sleeping for 30 seconds until next startup retry.");
					// Returns from start-up when the process is shutting down or the stop event is
					// set within 30 000 ms.
					if(SellarixPerformance.IsShuttingDown || m_eventStop.WaitOne(30 * 1000, true) )
					{
						SellarixLog.ReportInformationalWithSource(LoggingSource, "Engine received stop event, exiting startup.");
						return;
					}
				}

				RunTaskExecutionEngineLoop();
			}
			catch(ThreadAbortException )
			{
				// Cancels the pending abort so the finally can stop pools and write the registry
				// and the thread ends normally.
				Thread.ResetAbort();
			}
			catch(Exception exc)
			{
				SellarixLog.ReportExceptionWithSource(LoggingSource, exc, "Task Execution Engine main loop failed" + SellarixPerformance.ShutdownSuffix);
			}
			finally
			{
				try
				{
					OnTaskExecutionEngineStop();
				}
				finally
				{
					UpdateRegistry();
					SellarixLog.ReportInformationalWithSource(LoggingSource, "Task Execution Engine thread stopped" + SellarixPerformance.ShutdownSuffix);
				}
			}
		}

		/// <summary>
		/// Keeps cycling while neither the shutdown nor the stop handle reports signalled on a
		/// zero-timeout check; each cycle handles one event or a timeout, then pauses 20 s.
		/// </summary>
		protected virtual void RunTaskExecutionEngineLoop()
		{
			var waitHandles = new WaitHandle[] {
				SellarixPerformance.ShutdownEvent,
				m_eventStop
			};
			while (SellarixPerformance.IsShuttingDown == false && SellarixPerformance.WaitOne(waitHandles, 0) == false)
			{
				try
				{
					WaitForEvents();
				}
				catch(ThreadAbortException)
				{
					throw;
				}
				catch(Exception exc)
				{
					SellarixLog.ReportWarningWithSource(LoggingSource, SellarixLog.ExceptionMessage("Task Execution Engine inner loop cycle failed.", exc));
				}
				// Events set during the pause stay signalled because they are not consumed until
				// the next WaitForEvents.
				PerformEngineLoopGap(waitHandles);
			}
		}

		/// <summary>
		/// Returns false when a stopper is signalled within EngineLoopGap, otherwise true unless
		/// shutting down; the caller relies on its own loop condition.
		/// </summary>
		protected virtual bool PerformEngineLoopGap(WaitHandle[] stoppers)
		{
			if(stoppers != null && SellarixPerformance.WaitOne(stoppers, EngineLoopGap))
			{
				return false;
			}
			return !SellarixPerformance.IsShuttingDown;
		}

		protected virtual void WaitForEvents()
		{
			// WaitAny returns the lowest signalled index, so shutdown and stop win over cleanup,
			// and cleanup over check-work; after 300 000 ms it returns WaitHandle.WaitTimeout and
			// the default branch only refreshes the registry.
			Int32 iEvent = WaitHandle.WaitAny(new WaitHandle[] {
					SellarixPerformance.ShutdownEvent,
					m_eventStop,
					m_eventCleanup,
					m_eventCheckWork
				}, 300 * 1000, true);

			switch(iEvent)
			{
			case 0:
				SellarixLog.ReportInformationalWithSource(LoggingSource, "Task Execution Engine stopping (shutdown)...");
				break;
			case 1:
				SellarixLog.ReportInformationalWithSource(LoggingSource, "Task Execution Engine 'Stop' event received...");
				break;
			case 2:
				if(LogHelper.TaskExecution > 0 && SellarixLog.IsProfile)
				{
					SellarixLog.ReportProfileWithSource(LoggingSource, "Task Execution Engine 'Cleanup' event received...");
				}
				OnCleanup();
				break;
			case 3:
				if(LogHelper.TaskExecution > 0 && SellarixLog.IsProfile)
				{
					SellarixLog.ReportProfileWithSource(LoggingSource, "Task Execution Engine 'Process' event received...");
				}
				OnProcess();
				break;
			default:
				if(LogHelper.TaskExecution > 0 && SellarixLog.IsProfile)
				{
					SellarixLog.ReportProfileWithSource(LoggingSource, "Task Execution Engine 'Idle' event received...");
				}
				UpdateRegistry();
				break;
			}
		}

		/// <summary>
		/// Every 5000 ms until stop, moves skipped requests back into the pending list; per-cycle
		/// failures are logged and the loop continues.
		/// </summary>
		private void ProcessSkippedRequestsThreadProc()
		{
			try
			{
				SellarixLog.ReportTraceWithSource(LoggingSource, "Skipped request thread started.");
				while( !m_eventStop.WaitOne(5000, true) )
				{
					try
					{
						ProcessSkippedRequests();
					}
					catch(ThreadAbortException)
					{
						// Not good, but allow the thread to be killed
						throw;
					}
					catch(Exception exc)
					{
						SellarixLog.ReportExceptionWithSource(LoggingSource, exc, "Failed to process skipped requests" + SellarixPerformance.ShutdownSuffix );
					}
				}
			}
			catch(ThreadAbortException )
			{
				// Ignore errors that may cause user confusion
				Thread.ResetAbort();
			}
			catch(Exception exc)
			{
				SellarixLog.ReportExceptionWithSource(LoggingSource, exc, "Skipped request thread failed" + SellarixPerformance.ShutdownSuffix );
			}
			finally
			{
				SellarixLog.ReportTraceWithSource(LoggingSource, "Skipped request thread stopped" + SellarixPerformance.ShutdownSuffix );
			}
		}

		/// <summary>
		/// Each cycle first waits up to 5 s for stop, then up to 60 s for new pending requests;
		/// both a signal and a timeout lead to ProcessPendingRequestList, so the list is drained at
		/// least about once a minute.
		/// </summary>
		private void ProcessPendingRequestsThreadProc()
		{
			try
			{
				SellarixLog.ReportTraceWithSource(LoggingSource, "Pending request thread started.");
				WaitHandle[] handles = new WaitHandle[]{ m_eventStop, m_eventNewPendingRequests };

				while( !m_eventStop.WaitOne(5000, true) )
				{
					try
					{
						Int32 result = WaitHandle.WaitAny(handles, 60000, true);
						// Index 0 is the stop event; index 1 or WaitTimeout both continue to
						// processing.
						if(result == 0)
						{
							SellarixLog.ReportProfileWithSource(LoggingSource, "Pending request thread received stop event.");
							break;
						}
						ProcessPendingRequestList();
					}
					catch(ThreadAbortException)
					{
						// Not good, but allow the thread to be killed
						throw;
					}
					catch(Exception exc)
					{
						SellarixLog.ReportWarningWithSource(LoggingSource,
							SellarixLog.ExceptionMessage("Failed to process pending requests" + SellarixPerformance.ShutdownSuffix, exc));
					}
				}
			}
			catch(ThreadAbortException )
			{
				// Ignore errors that may cause user confusion
				Thread.ResetAbort();
			}
			catch(Exception exc)
			{
				SellarixLog.ReportExceptionWithSource(LoggingSource, exc,
					"Pending request thread failed" + SellarixPerformance.ShutdownSuffix );
			}
			finally
			{
				SellarixLog.ReportTraceWithSource(LoggingSource, "Pending request thread stopped" + SellarixPerformance.ShutdownSuffix);
			}
		}

		protected virtual void ProcessSkippedRequests()
		{
			// Unlocked count as a cheap early exit; the real copy happens under the lock.
			if(m_skippedRequestList.Count <= 0)
			{
				return;
			}

			List<TaskInstanceRequest> stillSkipped = null;
			lock( m_skippedRequestList )
			{
				foreach( TaskInstanceRequest req in m_skippedRequestList )
				{
					// Each pass increments Retries only for discardable requests; once Retries
					// exceeds m_nMaximumRetriesForInstances (5) the request is dropped, while
					// non-discardable requests stay and are re-queued every pass.
					if (req.IsDiscardable && (++req.Retries) > m_nMaximumRetriesForInstances)
					{
						SellarixLog.ReportWarningWithSource(LoggingSource, "Dropping request: " + req.TaskInstanceGuid + " because of too many retries (max: " + m_nMaximumRetriesForInstances + ")");
						continue;
					}
					if( stillSkipped == null )
					{
						stillSkipped = new List<TaskInstanceRequest>(m_skippedRequestList.Count);
					}
					stillSkipped.Add(req);
				}
				// The whole list is cleared; survivors are re-queued outside the lock so the
				// skipped-list lock is not held while taking the pending-list lock.
				m_skippedRequestList.Clear();
			}
			if( stillSkipped != null && stillSkipped.Count > 0)
			{
				if( LogHelper.TaskExecution > 0 )
				{
					SellarixLog.ReportTraceWithSource(LoggingSource, "(Retry) task instance requests will be retried: " + stillSkipped.Count);
				}
				// Goes through AddWorkToDoListEnum, which signals the pending-request thread.
				AddWorkToDoList(stillSkipped);
			}
		}

		protected virtual void AddSkippedTaskInstanceRequest(TaskInstanceRequest req)
		{
			lock( m_skippedRequestList )
			{
				m_skippedRequestList.Add(req);
			}
		}

		/// <summary>
		/// A cache cleanup failure is logged and garbage collection still runs.
		/// </summary>
		protected virtual void OnCleanup()
		{
			try
			{
				m_instanceCache.CleanupOldInstances();
			}
			catch(ThreadAbortException)
			{
				throw;
			}
			catch(Exception exc)
			{
				SellarixLog.ReportException(exc, "Cleanup failed.");
			}
			OnGarbageCollect();
		}

		protected virtual void OnGarbageCollect()
		{
			SellarixPerformance.PerformGarbageCollect(LoggingSource);
		}

		/// <summary>
		/// Queues due wakeups first, then fetches database work, then flushes Delete requests
		/// collected by earlier completions.
		/// </summary>
		protected virtual void OnProcess()
		{
			using(SellarixCodeProfiler.StartProfilingTopCategory(LoggingSource, "PerformTaskMaintenance"))
			{
				ProcessSleepingTasks();
				ProcessWorkToDo();
				DeletePendingTaskInstanceRequests();
			}
		}

		/// <summary>
		/// Swaps the pending list out under its lock and hands the copy to the main pool, so
		/// producers are blocked only for the copy.
		/// </summary>
		protected virtual void ProcessPendingRequestList()
		{
			if(!PauseActivities)
			{
				if( m_pendingRequestList.Count <= 0)
				{
					return;
				}
				List<TaskInstanceRequest> work = new List<TaskInstanceRequest>(m_pendingRequestList.Count);

				lock( m_pendingRequestList )
				{
					work.AddRange(m_pendingRequestList);
					m_pendingRequestList.Clear();
				}
				if( LogHelper.TaskExecution > 1 && SellarixLog.IsTrace )
				{
					SellarixLog.ReportTraceWithSource( LoggingSource,
						"Queueing pending requests: " + work.Count);
				}
				// Each request becomes its own work item in the main pool.
				AddWorkToDoListInternal(work);
				return;
			}
			PausedPendingRequestProcessingMessage.Execute(LoggingSource, "Pending request processing skipped because of paused activities");
			// While paused, blocks the pending-request thread up to 20 s or until stop, which
			// throttles the paused loop.
			m_eventStop.WaitOne(EngineLoopGap, true);
		}

		/// <summary>
		/// Raises a MaxThreads below 4 to 4 for construction, e.g. 2 becomes 4;
		/// OnTaskExecutionEngineStart then assigns MaximumThreadCount from the configuration
		/// directly.
		/// </summary>
		protected virtual TaskExecutionEngineThreadPool CreateThreadPool()
		{
			int maxTthreads = Configuration.MaxThreads;
			if( maxTthreads < 4)
			{
				SellarixLog.ReportWarningWithSource(LoggingSource, "Thread limit is too low: " + maxTthreads + ", using 4 by default.");
				maxTthreads = 4;
			}

			// Starts with 1 thread up to the limit, at below-normal priority.
			var pool = new TaskExecutionEngineThreadPool(1, maxTthreads, ThreadPriority.BelowNormal) { Name = GetType().Name };

			return pool;
		}

		/// <summary>
		/// Same floor rule as CreateThreadPool, used for the terminating, client and server pools.
		/// </summary>
		private SellarixThreadPoolEx CreateDefaultThreadPool()
		{
			int maxTthreads = Configuration.MaxThreads;
			if( maxTthreads < 4)
			{
				SellarixLog.ReportWarningWithSource(LoggingSource, "Thread limit is too low: " + maxTthreads + ", using 4 by default.");
				maxTthreads = 4;
			}

			var pool = new SellarixThreadPoolEx(1, maxTthreads, ThreadPriority.BelowNormal) { Name = GetType().Name };

			return pool;
		}

		/// <summary>
		/// Runs on the main thread and may be repeated after a failure; existing cache and pools
		/// are reused, each pool gets its configured limit and name and is started, and timers are
		/// created last.
		/// </summary>
		protected virtual void OnTaskExecutionEngineStart()
		{
			SellarixLog.ReportInformational("Starting task execution engine: " + this);
			Thread.CurrentThread.Priority = ThreadPriority.BelowNormal;

			// Created once; a retry keeps the cache from the earlier attempt.
			if(this.m_instanceCache== null)
			{
				this.m_instanceCache = CreateInstanceCache();
			}

			if(_threadPool == null)
			{
				_threadPool = CreateThreadPool();
			}
			_threadPool.MaximumThreadCount = m_configuration.MaxThreads;
			_threadPool.Name = GetType().Name + "_Main";
			_threadPool.Start();

			if(_threadPoolTerminatingTask == null)
			{
				_threadPoolTerminatingTask = CreateDefaultThreadPool();
			}
			_threadPoolTerminatingTask.MaximumThreadCount = m_configuration.MaxTerminatingTaskThreads;
			_threadPoolTerminatingTask.Name = GetType().Name + "_TerminatingTasks";
			_threadPoolTerminatingTask.Start();

			if(_threadPoolClientTask == null)
			{
				_threadPoolClientTask = CreateDefaultThreadPool();
			}
			_threadPoolClientTask.MaximumThreadCount = m_configuration.MaxClientTaskThreads;
			_threadPoolClientTask.Name = GetType().Name + "_ClientTasks";
			_threadPoolClientTask.Start();

			if(_threadPoolServerTask == null)
			{
				_threadPoolServerTask = CreateDefaultThreadPool();
			}
			_threadPoolServerTask.MaximumThreadCount = m_configuration.MaxServerTaskThreads;
			_threadPoolServerTask.Name = GetType().Name + "_ServerTasks";
			_threadPoolServerTask.Start();

			// Create and start the timers which drive this engine:
			TimeSpan wrk = TimeSpan.FromSeconds(Configuration.CheckForWorkIntervalSec);
			_checkWorkTimePeriodInTicks = wrk.Ticks;
			// First event occurs exactly when the period elapses
			m_timerCheckWork = new Timer(OnCheckWorkTimer, null, wrk, wrk);

			TimeSpan cln = TimeSpan.FromSeconds( Configuration.CleanupIntervalSec );
			// Cleanup ticks follow the same due-equals-period rule with CleanupIntervalSec.
			m_timerCleanup = new Timer(OnCleanupTimer, null, cln, cln);
		}

		/// <summary>
		/// Ignores notices from any object other than the current configuration; each flag in
		/// settingsType applies one setting, and failures are swallowed per setting so the others
		/// still apply.
		/// </summary>
		private void OnSettingsChanged(object sender, TaskExecutionEngineConfiguration.ChangedSettingsType settingsType)
		{
			if((sender == null) || (ReferenceEquals(sender, m_configuration) == false))
				return;

			if((settingsType & TaskExecutionEngineConfiguration.ChangedSettingsType.CleanupIntervalSec) == TaskExecutionEngineConfiguration.ChangedSettingsType.CleanupIntervalSec)
			{
				if( m_timerCleanup != null )
				{
					try
					{
						int newCleanupIntervalSec = m_configuration.CleanupIntervalSec;
						// Change restarts the timer, so the next tick comes one full new interval
						// from now.
						m_timerCleanup.Change(TimeSpan.FromSeconds(newCleanupIntervalSec), TimeSpan.FromSeconds(newCleanupIntervalSec));
						SellarixLog.ReportInformationalWithSource(LoggingSource, "The new interval for old task instances cleanup has been applied: " + newCleanupIntervalSec + " seconds");
					}
					catch { }
				}
			}

			if((settingsType & TaskExecutionEngineConfiguration.ChangedSettingsType.CheckForWorkIntervalSec) == TaskExecutionEngineConfiguration.ChangedSettingsType.CheckForWorkIntervalSec)
			{
				if( m_timerCheckWork != null )
				{
					try
					{
						int newCheckForWorkIntervalSec = m_configuration.CheckForWorkIntervalSec;
						m_timerCheckWork.Change(TimeSpan.FromSeconds(newCheckForWorkIntervalSec), TimeSpan.FromSeconds(newCheckForWorkIntervalSec));
						SellarixLog.ReportInformationalWithSource(LoggingSource, "The new interval for check work in database has been applied: " + newCheckForWorkIntervalSec + " seconds");
					}
					catch { }
				}
			}

			if((settingsType & TaskExecutionEngineConfiguration.ChangedSettingsType.CacheReleaseSec) == TaskExecutionEngineConfiguration.ChangedSettingsType.CacheReleaseSec)
			{
				if( m_instanceCache != null )
				{
					try
					{
						int newCacheReleaseIntervalSec = m_configuration.CacheReleaseSec;
						TimeSpan newCacheRelease = TimeSpan.FromSeconds(newCacheReleaseIntervalSec);
						// New release span for cache entries.
						m_instanceCache.EntryRelease = newCacheRelease;
						SellarixLog.ReportInformationalWithSource(LoggingSource, "The new interval for internal cache cleanup has been applied: " + newCacheReleaseIntervalSec + " seconds ");
					}
					catch { }
				}
			}

			if((settingsType & TaskExecutionEngineConfiguration.ChangedSettingsType.MaxThreads) == TaskExecutionEngineConfiguration.ChangedSettingsType.MaxThreads)
			{
				if( _threadPool != null )
				{
					try
					{
						int newMaxThreads = m_configuration.MaxThreads;
						// Changes the limit of the already running pool without restarting it.
						_threadPool.MaximumThreadCount = newMaxThreads;
						SellarixLog.ReportInformationalWithSource(LoggingSource, "The new maximum number of threads for base handling of task in Task Server thread pool has been applied: " + newMaxThreads);
					}
					catch { }
				}
			}

			if((settingsType & TaskExecutionEngineConfiguration.ChangedSettingsType.MaxTerminatingTaskThreads) == TaskExecutionEngineConfiguration.ChangedSettingsType.MaxTerminatingTaskThreads)
			{
				if( _threadPoolTerminatingTask != null )
				{
					try
					{
						int newMaxTerminatingTaskThreads = m_configuration.MaxTerminatingTaskThreads;
						_threadPoolTerminatingTask.MaximumThreadCount = newMaxTerminatingTaskThreads;
						SellarixLog.ReportInformationalWithSource(LoggingSource, "The new maximum number of threads for task stop operation processing in Task Server thread pool has been applied: " + newMaxTerminatingTaskThreads);
					}
					catch { }
				}
			}

			if((settingsType & TaskExecutionEngineConfiguration.ChangedSettingsType.MaxServerTaskThreads) == TaskExecutionEngineConfiguration.ChangedSettingsType.MaxServerTaskThreads)
			{
				if( _threadPoolServerTask != null )
				{
					try
					{
						int newMaxServerTaskThreads = m_configuration.MaxServerTaskThreads;
						_threadPoolServerTask.MaximumThreadCount = newMaxServerTaskThreads;
						SellarixLog.ReportInformationalWithSource(LoggingSource, "The new maximum number of threads for server task processing in Task Server thread pool has been applied: " + newMaxServerTaskThreads);
					}
					catch { }
				}
			}

			if((settingsType & TaskExecutionEngineConfiguration.ChangedSettingsType.MaxClientTaskThreads) == TaskExecutionEngineConfiguration.ChangedSettingsType.MaxClientTaskThreads)
			{
				if( _threadPoolClientTask != null )
				{
					try
					{
						int newMaxClientTaskThreads = m_configuration.MaxClientTaskThreads;
						_threadPoolClientTask.MaximumThreadCount = newMaxClientTaskThreads;
						SellarixLog.ReportInformationalWithSource(LoggingSource, "The new maximum number of threads for client task processing in Task Server thread pool has been applied: " + newMaxClientTaskThreads);
					}                    
					catch { }
				}
			}

			// Only logged; ProcessWorkToDo reads the value on its next query.
			if((settingsType & TaskExecutionEngineConfiguration.ChangedSettingsType.MaxTaskInstanceRequests) == TaskExecutionEngineConfiguration.ChangedSettingsType.MaxTaskInstanceRequests)
			{
				try
				{
					SellarixLog.ReportInformationalWithSource(LoggingSource, "The new maximum number of task execution instances on Task Server has been applied: " + m_configuration.MaxTaskInstanceRequests);
				}
				catch { }
			}

			if((settingsType & TaskExecutionEngineConfiguration.ChangedSettingsType.MaxTaskInstanceRequestQuery) == TaskExecutionEngineConfiguration.ChangedSettingsType.MaxTaskInstanceRequestQuery)
			{
				try
				{
					SellarixLog.ReportInformationalWithSource(LoggingSource, "The new limit number of simultaneous DB queries from Task Server has been applied: " + m_configuration.MaxTaskInstanceRequestQuery);
				}
				catch { }
			}
		}

		/// <summary>
		/// Stops all four pools, logging per-pool failures, then disposes both timers even if a
		/// stop threw.
		/// </summary>
		protected virtual void OnTaskExecutionEngineStop()
		{
			try
			{
				SellarixLog.ReportInformational("Stopping task execution engine: " + this);

				// Null entries are skipped, e.g. when start-up never succeeded.
				foreach(SellarixThreadPoolEx pool in new SellarixThreadPoolEx[] {_threadPool,  _threadPoolTerminatingTask, _threadPoolClientTask, _threadPoolServerTask})
				{
					try
					{
						if(pool != null)
						{
							if(SellarixLog.IsProfile)
							{
								SellarixLog.ReportProfileWithSource(LoggingSource, "Stopping thread pool: " + pool.Name);
							}
							pool.Stop();
						}
					}
					catch(ThreadAbortException)
					{
						// A thread abort still propagates after the timers are disposed by the
						// finally.
						throw;
					}
					catch(Exception exc)
					{
						SellarixLog.ReportException(exc, "Failed to stop thread pool.");
					}
				}
			}
			finally
			{
				SafeOps.SafeDispose(ref m_timerCheckWork);
				SafeOps.SafeDispose(ref m_timerCleanup);
			}
		}

		/// <summary>
		/// Publishes when the next tick is expected, e.g. now plus 30 s in ticks for a 30 s
		/// interval, then signals the main loop.
		/// </summary>
		protected virtual void OnCheckWorkTimer(object unused)
		{
			long newNextCheckWorkUtcTimeInTicks = (DateTime.UtcNow.Ticks + _checkWorkTimePeriodInTicks);
			Interlocked.Exchange(ref _nextCheckWorkUtcTimeInTicks, newNextCheckWorkUtcTimeInTicks);

			SafeOps.Set(m_eventCheckWork);
		}

		protected virtual void OnCleanupTimer(object unused)
		{
			SafeOps.Set(m_eventCleanup);
		}

		#region Task Instance Request Queuing

		protected virtual void AddWorkToDoList(List<TaskInstanceRequest> work)
		{
			AddWorkToDoListEnum(work);
		}

		/// <summary>
		/// Null input is ignored; the event is set whenever the list is non-empty afterwards, even
		/// if nothing was added, and the count is read after the lock is released.
		/// </summary>
		protected virtual void AddWorkToDoListEnum(IEnumerable<TaskInstanceRequest> work)
		{
			if(work == null)
			{
				return;
			}

			int originalCount;
			lock (m_pendingRequestList)
			{
				originalCount = m_pendingRequestList.Count;
				m_pendingRequestList.AddRange(work);
				originalCount = m_pendingRequestList.Count - originalCount;
			}
			if(m_pendingRequestList.Count > 0)
			{
				m_eventNewPendingRequests.Set();
			}
		}

		/// <summary>
		/// Each request is queued on the main pool as a separate work item handled by
		/// ProcessWorkToDoObject.
		/// </summary>
		protected virtual void AddWorkToDoListInternal(List<TaskInstanceRequest> work)
		{
			_threadPool.QueueWorkItems(this.ProcessWorkToDoObject, work);
		}

		/// <summary>
		/// Work items queued in the main pool plus requests still in the pending list, e.g. 3
		/// queued and 2 pending give 5.
		/// </summary>
		protected virtual int GetInstanceAndWorkToDoCount()
		{
			lock (SumLocker)
			{
				return _threadPool.QueuedWorkItemCount + m_pendingRequestList.Count;
			}
		}

		internal Int32 GetWorkitemCount() 
		{
			return GetInstanceAndWorkToDoCount();
		}
		internal Int32 GetSleepingTasksCount()
		{
			return GetSleepingTasksCountInternal();
		}

		#endregion

		/// <summary>
		/// Entry point for a task instance request; the request is added to the list of pending requests.
		/// </summary>
		/// <param name="req"></param>
		public virtual void AddTaskInstanceRequest( TaskInstanceRequest req )
		{
			// Wraps one request in an array and queues it through the pending list.
			AddWorkToDoListEnum(new TaskInstanceRequest[] { req });
		}

		public virtual void AddTaskInstanceRequestsRange(IEnumerable<TaskInstanceRequest> reqs)
		{
			AddWorkToDoListEnum(reqs);
		}

		/// <summary>
		/// Skips all work during shutdown; otherwise times the request and reports its duration per
		/// operation even when processing throws, then logs any exception.
		/// </summary>
		protected virtual void ProcessWorkToDoObject(object nextWork)
		{
			if( SellarixPerformance.IsShuttingDown )
			{
				return;
			}

			try
			{
				TaskInstanceRequest request = (TaskInstanceRequest) nextWork;
				long ticks = PerformanceCounter.GetTicks();
				try
				{
					ProcessTaskInstanceRequest(request);
				}
				finally
				{
					m_perfMon.OnWorkitemComplete(request.Operation, PerformanceCounter.GetTicks() - ticks);
				}
			}
			catch(Exception exc)
			{
				SellarixLog.ReportException(exc, "Failed to process pending work.");
			}
		}

		/// <summary>
		/// OnRequestComplete runs whether or not processing succeeded, so database-sourced Delete
		/// requests are always queued for database removal.
		/// </summary>
		public virtual void ProcessTaskInstanceRequest(TaskInstanceRequest request)
		{
			try
			{
				ProcessTaskExecuteOperation(request);
			}
			finally
			{
				OnRequestComplete(request);
			}
		}

		/// <summary>
		/// Failed completion with return value -1, carrying the exception type name and full text
		/// as output parameters.
		/// </summary>
		private static ExecutionResult GetExceptionResult(Exception e)
		{
			ParameterValueCollection outputParms = new ParameterValueCollection {
				{ OutputPropertyConstants.ExceptionType, e.GetType().Name }, 
				{ OutputPropertyConstants.Exception, e.ToString() }};
			return ExecutionResult.Completed(-1, false, outputParms);
		}

		/// <summary>
		/// Only a discardable Wakeup may be dropped when skipped; any other skipped request goes
		/// back through the skipped list.
		/// </summary>
		protected virtual bool CanDropSkippedTaskInstanceRequest( TaskInstanceRequest request )
		{
			return request.IsDiscardable && TaskInstanceOperation.Wakeup == request.Operation;
		}

		/// <summary>
		/// Builds a request with an optional reason; resourceGuid is not used here.
		/// </summary>
		internal protected virtual TaskInstanceRequest CreateTaskInstanceRequest(TaskInstanceGuid instanceGuid, BrarezaResourceGuid resourceGuid, TaskInstanceOperation operation, Exception reason, bool databaseSource)
		{
			TaskInstanceRequest instRequest = new TaskInstanceRequest(instanceGuid, operation, databaseSource);
			if (reason != null)
				instRequest.Reason = reason;

			return instRequest;
		}

		#region Process Operations
		/// <summary>
		/// Routes one request: Delete goes directly to the terminating pool; otherwise the instance
		/// and its execution thread are looked up or created, the operation is dispatched, and busy
		/// requests are deferred; errors go to OnRequestException and statistics are counted in
		/// every case.
		/// </summary>
		protected virtual void ProcessTaskExecuteOperation(TaskInstanceRequest request)
		{


			bool skipRequest = false;
			try
			{

				if (TaskInstanceOperation.Delete == request.Operation)
				{
					// Delete is dispatched with no thread; ProcessDeleteOperation looks the thread
					// up itself later.
					EnqueueTaskExecuteOperation(request, null);
					return;
				}

				bool tracing = LogHelper.TaskExecution > 0 && SellarixLog.IsTrace;

				// A failing lookup throws into OnRequestException, which retries or drops the
				// request.
				IBaseTaskExecutionInstance baseTaskExecutionInstance = m_instanceCache.GetTaskInstance(request.TaskInstanceGuid);

				if (tracing && LogHelper.TaskExecution > 1)
				{
					SellarixLog.ReportTraceWithSource(LoggingSource, "(" + request.Operation + ") request: for " + baseTaskExecutionInstance.NameHandlerTypeAbstract() + " instance: "
						+ baseTaskExecutionInstance.NameInstanceGuid());
				}

				TaskEngineExecutionThread thread;
				Boolean cacheHit;
				lock (m_executingTaskThreads)
				{
					cacheHit = m_executingTaskThreads.TryGetValue(request.TaskInstanceGuid, out thread);
					// With no thread and an instance already succeeded or failed, the request is
					// dropped; the finally still counts it.
					if (!cacheHit )
					{
						if (!baseTaskExecutionInstance.IsSucceededOrFailed())
						{
							ITaskExecutionEngineInstanceHandler handler = GetTaskHandler(baseTaskExecutionInstance);
							if (handler == null)
							{
								throw new InvalidOperationException(
									"Unable to create handler for task instance: " + baseTaskExecutionInstance.NameInstanceVersionGuid());
							}

							thread = CreateExecutionThread(handler, baseTaskExecutionInstance, request);
							// On the instance's first Start, records a wakeup five minutes ahead
							// so the wakeup map tracks it even when no other wakeup exists.
							thread.CallbackOnExecuteTaskHandler =
								new TaskEngineExecutionThread.DelegateOnExecuteTaskHandler((r, t) =>
								{					// record wakeup event for new instance being executed; if an instance is created using engine (not server process) it is the only wakeup event
									if (r.Operation != TaskInstanceOperation.Start)
									{
										return;
									}
									var nextWakeup = DateTime.Now.Add(DefTaskSleepTimeInMin);
									RecordTaskWakeup(t.Instance, nextWakeup);
									if (tracing)
									{
										SellarixLog.ReportTraceWithSource(LoggingSource, "(" + r.Operation + ") " + t.NameHandlerTypeAbstract(true) + " instance " + t.NameInstanceVersionGuid() + " next wakeup=" + nextWakeup + ", expiration=" + t.TaskExpirationDate());
									}
								});
							// Registering under the same lock as the lookup makes concurrent
							// requests for one instance share a single thread.
							m_executingTaskThreads[request.TaskInstanceGuid] = thread;
						}
						else
						{
							return;
						}
					}
					else if (thread.CanSkip(request.Operation))
					{
						// The thread reports it is busy with work this operation can wait for; the
						// request may be deferred below.
						skipRequest = true;
					}
				}

				TraceProcessTaskExecute(request, cacheHit, skipRequest, thread, baseTaskExecutionInstance);

				switch (request.Operation)
				{
				// Stop, Kill and Delete are dispatched even when the skip flag is set, and return
				// before the deferral step.
				case TaskInstanceOperation.Stop:
				case TaskInstanceOperation.Delete:
				case TaskInstanceOperation.Kill:
					EnqueueTaskExecuteOperation(request, thread);
					return;
				case TaskInstanceOperation.Start:
					if (!skipRequest)
					{
						EnqueueTaskExecuteOperation(request, thread);
					}
					return;

				case TaskInstanceOperation.Wakeup:
					// A timed-out thread with a discardable Wakeup is turned into a Stop with a
					// KilledByTimeout reason instead of being woken.
					if (thread.IsTaskTimedOut() && request.IsDiscardable)
					{
						var reason = thread.GetExceptionInstance(BaseTaskExecutionInstanceExtensions.KnownExceptionType.KilledByTimeout);
						var stopReq = CreateTaskInstanceRequest(request.TaskInstanceGuid, baseTaskExecutionInstance.ResourceGuid, TaskInstanceOperation.Stop, reason, false);
						EnqueueTaskExecuteOperation(stopReq, thread);
						return;
					}
					else
					{
						DateTime expirDate = thread.TaskExpirationDate();

						DateTime now = DateTime.Now;

						DateTime nextWakeup1 = now.Add(DefTaskSleepTimeInMin);
						// The earlier of now plus five minutes and the expiration, e.g. now 10:00
						// with expiration 10:03 gives 10:03, with expiration 11:00 gives 10:05;
						// RecordTaskWakeup then clamps the value.
						DateTime nextWakeup = nextWakeup1 < expirDate ? nextWakeup1 : expirDate;

						RecordTaskWakeup(thread.Instance, nextWakeup);

						if (tracing)
						{
							SellarixLog.ReportTraceWithSource(LoggingSource, "(" + request.Operation + ") " + thread.NameHandlerTypeAbstract(true) + " instance " + thread.NameInstanceVersionGuid() + " next wakeup=" + nextWakeup + ", expiration=" + expirDate);
						} 

						if (!skipRequest)
						{
							EnqueueTaskExecuteOperation(request, thread);
						}
					}
					break;

				default:
					// Unknown operations are only logged and are not deferred unless the skip flag
					// is set.
					SellarixLog.ReportWarningWithSource(LoggingSource, "(" + request.Operation + ") unknown request: "
						+ " for " + baseTaskExecutionInstance.NameHandlerTypeAbstract()
						+ " instance " + baseTaskExecutionInstance.NameInstanceGuid() + " is skipped.");
					break;
				}

				// Only skipped Start and Wakeup requests reach here; discardable Wakeups are
				// dropped, others go to the skipped list.
				if (skipRequest && !CanDropSkippedTaskInstanceRequest(request))
				{
					AddSkippedTaskInstanceRequest(request);
					if (tracing)
					{
						SellarixLog.ReportTraceWithSource(LoggingSource, "(" + request.Operation + ") request: "
							+ " for " + baseTaskExecutionInstance.NameHandlerTypeAbstract()
							+ " instance " + baseTaskExecutionInstance.NameInstanceGuid() + " is added to skipped requests");
					}
				}
			}
			catch (ThreadAbortException)
			{
				throw;
			}
			catch (Exception exc)
			{
				// Retries or drops the request according to its retry count and whether the
				// exception is fatal.
				OnRequestException(exc, request);
			}
			finally
			{
				// Counted for every request, including early returns for completed instances.
				CountStatistics(request);
			}
		}

		/// <summary>
		/// Logging only: reports new, cached, skipped or waiting threads depending on cacheHit and
		/// skip and the TaskExecution or Caching verbosity.
		/// </summary>
		private void TraceProcessTaskExecute(TaskInstanceRequest request, bool cacheHit, bool skip, TaskEngineExecutionThread thread, IBaseTaskExecutionInstance instance)
		{
			if(!cacheHit)
			{
				if( !skip )
				{
					if(LogHelper.TaskExecution > 1)
					{
						SellarixLog.ReportTraceWithSource(LoggingSource, "(" + request.Operation + ") request: new thread created for " + instance.NameHandlerTypeAbstract() + " instance: "
							+ instance.NameInstanceGuid() + ", thread=" + thread.HashId() + ", state=" + thread.ThreadState);
					}
				}
				else if(LogHelper.TaskExecution > 0)
				{
					SellarixLog.ReportTraceWithSource(LoggingSource, "(" + request.Operation + ") request: dropping as already completed for " + instance.NameHandlerTypeAbstract() + " instance: "
						+ instance.NameInstanceGuid() + ", thread=" + thread.HashId());
				}
			}
			else
			{
				if( LogHelper.Caching > 1 )
				{
					SellarixLog.ReportTraceWithSource(LoggingSource, "(" + request.Operation + ") request: found cached thread for " + instance.NameHandlerTypeAbstract() + " instance: "
						+ instance.NameInstanceGuid() + ", thread=" + thread.HashId() + ", state=" + thread.ThreadState);
				}
				if( LogHelper.TaskExecution > 1 )
				{
					if( skip )
					{
						SellarixLog.ReportTraceWithSource(LoggingSource, "(" + request.Operation + ") request: skipped as thread is already executing for " + instance.NameHandlerTypeAbstract() + " instance: "
							+ instance.NameInstanceGuid() + ", thread=" + thread.HashId());
					}
					else
					{
						SellarixLog.ReportTraceWithSource(LoggingSource, "(" + request.Operation + ") request: waiting while previous request for " + instance.NameHandlerTypeAbstract() + " instance "
							+ instance.NameInstanceGuid() + " will be processed, thread=" + thread.HashId());
					}
				}
			}
		}

		/// <summary>
		/// Delete passes only the request; Stop, Kill and execute operations pass an object array
		/// of request and thread, which the private wrappers unpack in that order.
		/// </summary>
		protected internal virtual void EnqueueTaskExecuteOperation(TaskInstanceRequest request, TaskEngineExecutionThread thread)
		{
			switch (request.Operation)
			{
			case TaskInstanceOperation.Delete:
				_threadPoolTerminatingTask.QueueWorkItem(request, ProcessTaskDeleteOperation);
				break;
			case TaskInstanceOperation.Stop:
				_threadPoolTerminatingTask.QueueWorkItem(new object[] { request, thread }, ProcessTaskStopOperation);
				break;
			case TaskInstanceOperation.Kill:
				_threadPoolTerminatingTask.QueueWorkItem(new object[] { request, thread }, ProcessTaskKillOperation);
				break;
			default:
				// Server-type tasks run on the server pool, all others on the client pool, so each
				// kind has its own thread limit.
				if (thread.IsServerTypeTask())
				{
					_threadPoolServerTask.QueueWorkItem(new object[] { request, thread }, ProcessTaskExecuteOperation);
				}
				else
				{
					_threadPoolClientTask.QueueWorkItem(new object[] { request, thread }, ProcessTaskExecuteOperation);
				}
				break;
			}	
		}

		/// <summary>
		/// Returns string literals for the five known operations so no string is built per call;
		/// other operations are concatenated with the enum name, e.g. "RequestTaskInstance.X".
		/// </summary>
		internal protected static string ProfilingSubCategory(TaskInstanceRequest request, bool isExecute = false)
		{
			if (request.Operation == TaskInstanceOperation.Start) // String interning
			{
				return isExecute ? "ExecuteTaskInstance.Start" : "RequestTaskInstance.Start";
			}
			if (request.Operation == TaskInstanceOperation.Stop)
			{
				return isExecute ? "ExecuteTaskInstance.Stop" : "RequestTaskInstance.Stop";
			}
			if (request.Operation == TaskInstanceOperation.Wakeup)
			{
				return isExecute ? "ExecuteTaskInstance.Wakeup" : "RequestTaskInstance.Wakeup";
			}
			if (request.Operation == TaskInstanceOperation.Delete)
			{
				return isExecute ? "ExecuteTaskInstance.Delete" : "RequestTaskInstance.Delete";
			}
			if (request.Operation == TaskInstanceOperation.Kill)
			{
				return isExecute ? "ExecuteTaskInstance.Kill" : "RequestTaskInstance.Kill";
			}
			return (isExecute ? "ExecuteTaskInstance." : "RequestTaskInstance.") + request.Operation; // Other operatations or extensions

		}

		/// <summary>
		/// Pool callback for Delete; failures are logged and not rethrown into the pool.
		/// </summary>
		private void ProcessTaskDeleteOperation(object obj)
		{
			try
			{
				var req = (TaskInstanceRequest) obj;
				ProcessDeleteOperation(req);
			}
			catch(Exception exc)
			{
				SellarixLog.ReportException(exc, "Failed to process request.");
			}
		}

		/// <summary>
		/// If the instance has a thread, the Delete request is stored on it and the stop path runs;
		/// failures are logged only at profile level, and the cached instance is always released.
		/// </summary>
		protected virtual void ProcessDeleteOperation(TaskInstanceRequest request)
		{
			try            
			{
				TaskEngineExecutionThread thread;
				lock( m_executingTaskThreads )
				{
					m_executingTaskThreads.TryGetValue(request.TaskInstanceGuid, out thread);
				}
				if(thread != null)
				{
					thread.Request = request; // Set the instance state to Deleted
					ProcessTaskStopOperation(request, thread);        // stop the thread using the instance as if someone issued a stop command
				}
			}
			catch( Exception exc)
			{
				if(SellarixLog.IsProfile)
				{
					SellarixLog.ReportProfileWithSource(LoggingSource, SellarixLog.ExceptionMessage("Delete operation processing failed.", exc));
				}
			}
			finally
			{
				m_instanceCache.ReleaseTaskInstance( request.TaskInstanceGuid ); // Release the reference to this instance that we may have obtained
			}
		}

		/// <summary>
		/// Pool callback for Stop; unpacks request and thread in the order
		/// EnqueueTaskExecuteOperation packed them.
		/// </summary>
		private void ProcessTaskStopOperation(object obj)
		{
			try
			{
				object[] parms = (object[]) obj;
				TaskInstanceRequest request = (TaskInstanceRequest) parms[0];
				TaskEngineExecutionThread thread = (TaskEngineExecutionThread) parms[1];
				ProcessTaskStopOperation(request, thread);
			}
			catch(Exception exc)
			{
				SellarixLog.ReportException(exc, "Failed to process request.");
			}
		}

		/// <summary>
		/// Waits up to 2 s for the per-thread request lock and continues without it if an execute
		/// still holds it, so a long execution cannot block a Stop indefinitely; the lock is
		/// released only if it was taken.
		/// </summary>
		protected virtual void ProcessTaskStopOperation(TaskInstanceRequest request, TaskEngineExecutionThread thread)
		{
			bool tracing = LogHelper.TaskExecution > 0 && SellarixLog.IsTrace;
			bool lockTaken = false;
			Monitor.TryEnter(thread.ThreadRequestLocker, CriticalOperationProcessingDelayInSec * 1000, ref lockTaken);

			try
			{
				if(!ShouldProcessCriticalOperation(request, thread, !lockTaken, tracing))
				{
					return;
				}

				if(tracing)
				{
					SellarixLog.ReportTraceWithSource(LoggingSource, "(" + request.Operation + ") request: set thread " + thread.HashId() + " for " + thread.NameHandlerTypeAbstract() + " instance "
						+ thread.NameInstanceGuid());
				}

				thread.Request = request;

				ExecutionResult res = null;
				try
				{
					// Allow the thread to be called back in an exception context to perform any required processing.
					// Send the message down through the stack
					res = thread.Stop();
				}
				catch(TaskStoppedException)
				{
					if(thread.FinalResultProcessed)
					{
						return;
					}
				}

				// A request reason takes precedence over whatever Stop returned; with neither, a
				// Stopped exception result is used.
				if(request.Reason != null)
				{
					res = GetExceptionResult(request.Reason);
				}
				else if(res == null)
				{
					res = GetExceptionResult(thread.GetExceptionInstance(BaseTaskExecutionInstanceExtensions.KnownExceptionType.Stopped));
				}

				if(tracing)
				{
					SellarixLog.ReportTraceWithSource(LoggingSource, "(" + request.Operation + ") request: " + thread.NameHandlerTypeAbstract(false) + " instance "
						+ thread.NameInstanceGuid() + " is stopped, thread=" + thread.HashId() + ", status=" + res.Status + ", result=" + res.ReturnValue);
				}

				// The result must be Completed or Sleeping, otherwise the throw is handled by
				// OnRequestException.
				ProcessExecutionOperationResults(thread, res);
			}
			catch(Exception exc)
			{
				SellarixLog.ReportException(exc, "(" + request.Operation + ") request:  failed for " + thread.NameHandlerTypeAbstract() + " instance " + thread.NameInstanceGuid() + ", thread=" + thread.HashId());
				OnRequestException(exc, request);
			}
			finally
			{
				if(lockTaken)
					Monitor.Exit(thread.ThreadRequestLocker);
			}
		}

		private void ProcessTaskKillOperation(object obj)
		{
			try
			{
				object[] parms = (object[]) obj;
				TaskInstanceRequest request = (TaskInstanceRequest) parms[0];
				TaskEngineExecutionThread thread = (TaskEngineExecutionThread) parms[1];
				ProcessTaskKillOperation(request, thread);
			}
			catch(Exception exc)
			{
				SellarixLog.ReportException(exc, "Failed to process request.");
			}
		}

		/// <summary>
		/// Same locking and flow as Stop, but the result precedence differs: the kill result first,
		/// then a result from the request reason, then a Killed exception result.
		/// </summary>
		protected virtual void ProcessTaskKillOperation(TaskInstanceRequest request, TaskEngineExecutionThread thread)
		{
			bool tracing = LogHelper.TaskExecution > 0 && SellarixLog.IsTrace;
			bool lockTaken = false;
			Monitor.TryEnter(thread.ThreadRequestLocker, CriticalOperationProcessingDelayInSec * 1000, ref lockTaken);

			try
			{
				if(!ShouldProcessCriticalOperation(request, thread, !lockTaken, tracing))
				{
					return;
				}

				if(tracing)
				{
					SellarixLog.ReportTraceWithSource(LoggingSource, "(" + request.Operation + ") request: set thread " + thread.HashId() + " for " + thread.NameHandlerTypeAbstract() + " instance: "
						+ thread.NameInstanceGuid());
				}

				thread.Request = request;

				ExecutionResult res = null;
				try
				{
					// Allow the thread to be called back in an exception context to perform any required processing.
					// Send the message down through the stack
					res = thread.KillExecution();
				}
				catch(TaskStoppedException)
				{
					if(thread.FinalResultProcessed)
					{
						return;
					}
				}

				// Forward the results to the execution instance.
				ExecutionResult resultFinal = res ?? GetExceptionResult(request.Reason ?? thread.GetExceptionInstance(BaseTaskExecutionInstanceExtensions.KnownExceptionType.Killed));
				res = resultFinal;

				if(tracing)
				{
					String strReason = request.Reason != null ? ", reason=" + request.Reason.GetType().Name : null;
					SellarixLog.ReportTraceWithSource(LoggingSource, "(" + request.Operation + ") request: " + thread.NameHandlerTypeAbstract(false) + " instance "
						+ thread.NameInstanceGuid() + " is killed, thread=" + thread.HashId() + ", status=" + res.Status + ", result=" + res.ReturnValue + strReason);
				}

				ProcessExecutionOperationResults(thread, res);
			}
			catch(Exception exc)
			{
				SellarixLog.ReportException(exc, "(" + request.Operation + ") request:  failed for " + thread.NameHandlerTypeAbstract() + "instance " + thread.NameInstanceGuid() + ", thread=" + thread.HashId());
				OnRequestException(exc, request);
			}
			finally
			{
				if(lockTaken)
					Monitor.Exit(thread.ThreadRequestLocker);
			}
		}

		/// <summary>
		/// Lock not obtained: only logs and returns true, so the critical operation still runs;
		/// lock obtained and instance completed or failed: returns false; otherwise true.
		/// </summary>
		private bool ShouldProcessCriticalOperation(TaskInstanceRequest request, TaskEngineExecutionThread thread, bool anotherOperationInProcess, bool trace)
		{
			if(anotherOperationInProcess)
			{
				if(trace)
				{
					SellarixLog.ReportTraceWithSource(LoggingSource, "(" + request.Operation + ") request: currently another request " + thread.Request.Operation + " is in process for " + thread.NameHandlerTypeAbstract() + ": instance=" + 
						thread.NameInstanceGuid() +", thread=" + thread.HashId() + "; completing operation " + request.Operation + "...");
				}
			}
			else if(thread.IsCompletedOrFailed())
			{
				if(LogHelper.TaskExecution > 0 && SellarixLog.IsTrace)
				{
					SellarixLog.ReportTraceWithSource(LoggingSource, "(" + request.Operation + ") request: skipped for " + thread.NameHandlerTypeAbstract() + " instance " + thread.NameInstanceGuid() + 
						" because it is '" + thread.InstanceStatus() + "', thread=" + thread.HashId());
				}
				return false;
			}
			return true;
		}

		/// <summary>
		/// Pool callback for execute operations; unpacks request and thread and logs any failure.
		/// </summary>
		private void ProcessTaskExecuteOperation(object obj)
		{
			try
			{
				object[] parms = (object[]) obj;
				TaskInstanceRequest request = (TaskInstanceRequest) parms[0];
				TaskEngineExecutionThread thread = (TaskEngineExecutionThread) parms[1];
				ProcessTaskExecuteOperation(request, thread);
			}
			catch(Exception exc)
			{
				SellarixLog.ReportException(exc, "Failed to process request.");
			}
		}

		/// <summary>
		/// Blocks on the per-thread request lock without a timeout, so operations for one instance
		/// run one at a time; a completed or failed instance is skipped, and any exception
		/// completes the instance as failed.
		/// </summary>
		protected virtual void ProcessTaskExecuteOperation(TaskInstanceRequest request, TaskEngineExecutionThread thread)
		{
			ExecutionResult res;
			bool lockTaken = false;
			Monitor.Enter(thread.ThreadRequestLocker, ref lockTaken);
			try
			{
				try
				{
					if(thread.IsCompletedOrFailed())
					{
						if(LogHelper.TaskExecution > 0 && SellarixLog.IsTrace)
						{
							SellarixLog.ReportTraceWithSource(LoggingSource, "(" + request.Operation + ") request: skipped for " + thread.NameHandlerTypeAbstract() + " instance " + thread.NameInstanceGuid() + 
								" because it is '" + thread.InstanceStatus() + "', thread=" + thread.HashId());
						}
						return;
					}

					if( LogHelper.TaskExecution > 1 && SellarixLog.IsTrace)
					{
						SellarixLog.ReportTraceWithSource(LoggingSource, "(" + request.Operation + ") request: executing " + thread.NameHandlerTypeAbstract() + " instance " + thread.NameInstanceGuid() + 
							", thread=" + thread.HashId());
					}

					// The current request is stored before Execute so the thread reports the right
					// operation.
					thread.Request = request; // Set the instance state for logging purposes
					res = thread.Execute(); // Process the instance

					if(LogHelper.TaskExecution > 1 && SellarixLog.IsTrace)
					{
						SellarixLog.ReportTraceWithSource(LoggingSource, "(" + request.Operation + ") request: completed for " + thread.NameHandlerTypeAbstract() + " instance " + thread.NameInstanceGuid() + ", thread=" 
							+ thread.HashId() + ", status=" + res.Status + ", result=" + res.ReturnValue);
					}

					ProcessExecutionOperationResults(thread, res);
				}
				catch(Exception exc)
				{
					OnExecuteOperationException(exc, request, thread);
				}
				finally
				{
					// Counted even for skipped or failed executions.
					CountStatistics(request);
				}
			}
			finally
			{
				if(lockTaken)
					Monitor.Exit(thread.ThreadRequestLocker);
			}
		}
		#endregion // Process Operations

		#region Task Instance Execution Status Processing

		/// <summary>
		/// Only Completed and Sleeping are valid here; any other status throws to the caller's
		/// handler.
		/// </summary>
		protected virtual void ProcessExecutionOperationResults(TaskEngineExecutionThread thread, ExecutionResult res)
		{
			switch(res.Status)
			{
			case ExecutionStatus.Completed:
				OnTaskExecutionComplete(thread, res);
				break;
			case ExecutionStatus.Sleeping:
				OnTaskExecutionSleep(thread, res);
				break;
			default:
				throw new Exception(thread.Instance.NameHandlerTypeAbstract(false) +  " instance "
					+ thread.Instance.NameInstanceGuid() + " result '" + res.Status + "' is not a valid execution result in this context.");
			}
		}

		/// <summary>
		/// Skipped during shutdown; otherwise records the requested wakeup, calls the sleep hook
		/// and counts the sleep; errors are logged.
		/// </summary>
		protected virtual void OnTaskExecutionSleep(TaskEngineExecutionThread thread, ExecutionResult res)
		{
			if(SellarixPerformance.IsShuttingDown)
			{
				return;
			}
			try
			{
				if( LogHelper.TaskExecution > 2 && SellarixLog.IsProfile )
				{
					SellarixLog.ReportProfileWithSource(LoggingSource, "(Sleep) " + thread.NameHandlerTypeAbstract(false) + " instance " + thread.NameInstanceVersionGuid()
						+ " is being put to sleep until " + res.NextWakeup);
				}
				RecordTaskWakeup(thread.Instance, res.NextWakeup);
				OnTaskThreadSleep(thread);
				if( m_perfMon != null )
				{
					m_perfMon.OnTaskSleep();
				}
			}
			catch(ThreadAbortException)
			{
				// all right, no problems here
			}
			catch(Exception exc)
			{
				SellarixLog.ReportExceptionWithSource(LoggingSource, exc, "Task execution sleep failed.");
			}
		} 

		protected virtual void OnTaskThreadSleep(TaskEngineExecutionThread thread)
		{
			// Do nothing by default
		}

		/// <summary>
		/// Finishes an instance at most once: the flag is checked before and after taking the
		/// per-thread completion lock, and is set in finally even if completion fails.
		/// </summary>
		protected virtual void OnTaskExecutionComplete(TaskEngineExecutionThread thread, ExecutionResult res)
		{
			if(SellarixPerformance.IsShuttingDown)
			{
				return;
			}

			if(thread.FinalResultProcessed)
			{
				return;
			}

			lock(thread.FinalResultProcessingLocker)
			{

				if(thread.FinalResultProcessed)
					return;

				try
				{
					TaskInstanceGuid guid = thread.Instance.TaskInstanceGuid;
					try
					{
						try
						{
							// Handler errors are logged so results are still recorded and the
							// instance still removed.
							thread.Handler.ExecutionComplete(this, thread.Instance);
						}
						catch(Exception exc)
						{
							SellarixLog.ReportExceptionWithSource(LoggingSource, exc, "Error in Complete handler for " + thread.NameHandlerTypeAbstract() + " instance: " 
								+ thread.NameInstanceVersionGuid() + ", thread=" + thread.HashId());
						}

						RecordExecutionOperationResults(thread.Instance, res);
						m_perfMon.OnTaskComplete(res);
					}
					finally
					{
						// Removal runs even if recording results throws.
						RemoveTaskExecutionInstance(guid);
					}
				}
				catch(ThreadAbortException)
				{
					throw;
				}
				catch(Exception exc)
				{
					SellarixLog.ReportExceptionWithSource(LoggingSource, exc, "Failed to complete task instance execution.");
				}
				finally
				{
					thread.FinalResultProcessed = true;
				}
			}
		}

		/// <summary>
		/// Proceeds only if the instance was still in the cache, so a repeated call does nothing;
		/// then clears the handler, wakeup entry and thread, and disposes the instance if it is
		/// IDisposable.
		/// </summary>
		protected virtual void RemoveTaskExecutionInstance(TaskInstanceGuid taskInstanceGuid)
		{
			IBaseTaskExecutionInstance instance;

			if(!m_instanceCache.TryRemoveValue(taskInstanceGuid, out instance))
				return;
									
			// A using block on a null reference skips Dispose, so instances that are not
			// IDisposable pass through.
			using(instance as IDisposable)
			{				
				RemoveTaskExecutionHandler(taskInstanceGuid);
				RemoveTaskFromWakeupMap(taskInstanceGuid);
				RemoveTaskExecutionThread(taskInstanceGuid);

				if( LogHelper.Caching > 1 && SellarixLog.IsProfile )
				{
					SellarixLog.ReportProfileWithSource(LoggingSource, "(Cleanup) removed " + instance.NameHandlerTypeAbstract()
						+ " instance entry " + instance.NameInstanceGuid() + " from cache; status=" + instance.InstanceStatus + ", result=" 
						+ instance.ReturnCode + ", cache size=" + m_instanceCache.Count);
				}
			}
		}

		protected virtual void RemoveTaskExecutionHandler(TaskInstanceGuid taskInstanceGuid)
		{
			// Nothing to be removed by default
		}

		/// <summary>
		/// Removes the wakeup entry under its lock and logs the new map size only when something
		/// was removed.
		/// </summary>
		protected internal void RemoveTaskFromWakeupMap(TaskInstanceGuid taskInstanceGuid)
		{
			bool removed = false;
			int cacheSize = 0;
			lock(m_taskWakeupMap)
			{
				if( this.m_taskWakeupMap.ContainsKey( taskInstanceGuid ) )
				{
					this.m_taskWakeupMap.Remove( taskInstanceGuid );
					removed = true;
					cacheSize = m_taskWakeupMap.Count;
				}
			}
			if( removed && LogHelper.Caching > 1 && SellarixLog.IsProfile )
			{
				SellarixLog.ReportProfileWithSource(LoggingSource, "(Cleanup) removed wakeup entry for instance '"
					+ taskInstanceGuid + "' from cache; cache size=" + cacheSize);
			}
		}

		/// <summary>
		/// Abort and stop exceptions are replaced by the request reason or a Killed exception
		/// wrapping the original, then the instance completes as failed with return value -1.
		/// </summary>
		protected virtual void OnExecuteOperationException(Exception e, TaskInstanceRequest request, TaskEngineExecutionThread thread)
		{
			if( e is ThreadAbortException || e is TaskStoppedException )
			{
				e = request.Reason ?? thread.GetExceptionInstance(BaseTaskExecutionInstanceExtensions.KnownExceptionType.Killed, thread.Instance.NameHandlerTypeAbstract(false) + " " + thread.Instance.TaskInstanceGuid + " was killed", e);
			}
			ParameterValueCollection outputParamValues = new ParameterValueCollection { { OutputPropertyConstants.Exception, e.ToString() }, { OutputPropertyConstants.ExceptionType, e.GetType().Name } };
			ExecutionResult res = ExecutionResult.Completed(-1, false, outputParamValues);
			OnTaskExecutionComplete(thread, res);
		}

		/// <summary>
		/// Removes the thread under the dictionary lock but disposes it outside, so other lookups
		/// are not held up by disposal.
		/// </summary>
		protected virtual void RemoveTaskExecutionThread(TaskInstanceGuid taskInstanceGuid)
		{
			TaskEngineExecutionThread thread;
			lock( m_executingTaskThreads )
			{
				if(!m_executingTaskThreads.TryGetValue(taskInstanceGuid, out thread))
					return;

				m_executingTaskThreads.Remove(taskInstanceGuid);
			}
			using(thread)
			{
				if(LogHelper.Caching > 1 && SellarixLog.IsProfile)
				{
					SellarixLog.ReportProfileWithSource(LoggingSource, "-thread for instance " + taskInstanceGuid + ", thread=" + thread.HashId());
				}
			}
		}

		#endregion

		#region notriggers mode
		/// <summary>
		/// Fatal exceptions drop the request at once; others increment Retries and drop it once
		/// past the limit, e.g. Retries going from 5 to 6 exceeds 5; a dropped request also loses
		/// its wakeup entry, while a kept one goes to the skipped list.
		/// </summary>
		protected virtual void OnRequestException(Exception e, TaskInstanceRequest request)
		{
			string errMsg = "Operation '" + request.Operation + "' failed for instance: " + request.TaskInstanceGuid;
			bool fatalException = e is IFatalTaskManagementException;
			// Severity 1 for fatal exceptions and 2 for the rest.
			SellarixLog.Report(fatalException ? 1 : 2, LoggingSource, SellarixLog.ExceptionMessage(errMsg, e));

			// Drop request if it's repeatedly really broken
			if(fatalException || (++request.Retries) > m_nMaximumRetriesForInstances)
			{
				RemoveTaskFromWakeupMap(request.TaskInstanceGuid); 
				errMsg = "Operation '" + request.Operation + "' failed " + request.Retries + " times for instance " + request.TaskInstanceGuid + " and will be discarded.";
				SellarixLog.ReportErrorWithSource(LoggingSource, errMsg);
				return;
			}
			AddSkippedTaskInstanceRequest(request);
		}

		/// <summary>
		/// Only requests that came from the database are recorded for database cleanup.
		/// </summary>
		protected virtual void OnRequestComplete(TaskInstanceRequest request)
		{
			if(request.DatabaseSource)
			{
				DeleteDatabaseRequest(request);
			}
		}

		protected virtual int GetSleepingTasksCountInternal()
		{
			return  m_taskWakeupMap.Count;
		}

		/// <summary>
		/// Only Delete operations are collected; other database requests are left to the subclass.
		/// </summary>
		protected virtual void DeleteDatabaseRequest(TaskInstanceRequest request)
		{
			if(TaskInstanceOperation.Delete == request.Operation)
			{
				bool lockTaken = false;
				try
				{
					Monitor.Enter(m_taskInstanceRequestsToDelete, ref lockTaken);
					m_taskInstanceRequestsToDelete.Add(request.TaskInstanceGuid.SafeGuid());
				}
				finally
				{
					if(lockTaken)
						Monitor.Exit(m_taskInstanceRequestsToDelete);
				}
			}
		}

		/// <summary>
		/// Swaps the GUIDs out under the lock and deletes them outside it; if the delete throws,
		/// the GUIDs are added back and retried on the next OnProcess.
		/// </summary>
		protected virtual void DeletePendingTaskInstanceRequests() 
		{
			try
			{
				var count = m_taskInstanceRequestsToDelete.Count;
				if(count <= 0)
				{
					return;
				}

				var tobeDeleted = new List<Guid>(count);
				bool lockTaken = false;
				try
				{
					Monitor.Enter(m_taskInstanceRequestsToDelete, ref lockTaken);
					tobeDeleted.AddRange(m_taskInstanceRequestsToDelete);
					m_taskInstanceRequestsToDelete.Clear();
				}
				finally
				{
					if(lockTaken)
						Monitor.Exit(m_taskInstanceRequestsToDelete);
				}
				try
				{
					DeleteTaskInstanceRequests(tobeDeleted);
				}
				catch(Exception exc)
				{
					SellarixLog.ReportWarningWithSource(LoggingSource, SellarixLog.ExceptionMessage("Failed to delete " + tobeDeleted.Count + " instance requests.", exc));
					bool lockTaken2 = false;
					try
					{
						Monitor.Enter(m_taskInstanceRequestsToDelete, ref lockTaken2);
						m_taskInstanceRequestsToDelete.AddRange(tobeDeleted);
					}
					finally
					{
						if(lockTaken2)
							Monitor.Exit(m_taskInstanceRequestsToDelete);
					}
				}
			}
			catch( ThreadAbortException )
			{
				throw;
			}
			catch( Exception exc )
			{
				SellarixLog.ReportExceptionWithSource(LoggingSource, exc, "Failed to process pending task instance requests.");
			}
		}

		/// <summary>
		/// Collects due entries under the map lock, pushes them 30 minutes ahead so the next check
		/// does not queue them again, then queues Wakeup requests outside the lock; processing
		/// normally replaces that time with a new one.
		/// </summary>
		[Obsolete( "Since 8.0 is virtual.")]
		protected virtual void ProcessSleepingTasks()
		{
			List<TaskInstanceGuid> wakeupTasks = null;
			DateTime nextWakeup;
			DateTime now;
			lock(m_taskWakeupMap)
			{
				// Local time, matching the times written by RecordTaskWakeup.
				now = DateTime.Now;

				foreach(KeyValuePair<TaskInstanceGuid, DateTime> kvp in m_taskWakeupMap)
				{
					if(now >= kvp.Value)
					{
						if(null == wakeupTasks)
						{
							wakeupTasks = new List<TaskInstanceGuid>(16);
						}
						wakeupTasks.Add(kvp.Key);
					}
				}

				if((wakeupTasks == null) || (wakeupTasks.Count <= 0))
					return;

				// every task will be re-processed - a delay is expected!
				nextWakeup = now.Add(TimeSpan.FromMinutes(30.0)); // make sure re-processing is delayed

				foreach(TaskInstanceGuid guid in wakeupTasks)
				{
					m_taskWakeupMap[guid] = nextWakeup;
				}
			}
			// And put the requests in the work queue
			{
				var trace = LogHelper.TaskExecution > 0 && SellarixLog.IsTrace;
				// A buffered log is built only at TaskExecution verbosity above 1; a null buffer
				// makes the using block a no-op.
				using (var buf = trace && LogHelper.TaskExecution > 1 ? BufferedLog.TaskExecution(LoggingSource, "(Wakeup) requests added to the queue: ", wakeupTasks.Count) : null)
				{
					foreach(TaskInstanceGuid guid in wakeupTasks)
					{
						AddTaskInstanceRequest(new TaskInstanceRequest(guid, TaskInstanceOperation.Wakeup, false));
						if(null != buf)
						{
							buf.AppendLine(8, " " + guid);
						}
					}
				}
				if(trace)
				{
					SellarixLog.ReportTraceWithSource(LoggingSource, "(Wakeup) requests added to the queue: " + wakeupTasks.Count + ", next wakeup=" + nextWakeup + ", cache size=" + m_taskWakeupMap.Count);
				}
			}
		}

		/// <summary>
		/// Clamps the time into [now + 1 min, now + 1 h] when out of range: at 12:00 a request for
		/// 14:00 becomes 13:00, one for 11:58 becomes 12:01, and 11:59:30 is kept as is.
		/// </summary>
		[Obsolete( "Since 8.0 is virtual.")]
		protected virtual void RecordTaskWakeup(IBaseTaskExecutionInstance instance, DateTime nextWakeup)
		{
			DateTime now = DateTime.Now;
			DateTime maxTime = now.Add(TimeSpan.FromHours(1));

			if(nextWakeup > maxTime)
			{
				SellarixLog.ReportWarningWithSource(LoggingSource, "(Next) " + instance.NameHandlerTypeAbstract(false) + " instance "
					+ instance.NameInstanceGuid() + " requested a wakeup time of " + nextWakeup + " which is longer than the maximum.");
				nextWakeup = maxTime;
			}
			else if(nextWakeup < now.Subtract(TimeSpan.FromMinutes(1)))
			{
				SellarixLog.ReportWarningWithSource(LoggingSource, "(Next) " + instance.NameHandlerTypeAbstract(false) + " instance "
					+ instance.NameInstanceGuid() + " requested a wakeup time of " + nextWakeup + " which is before the minimum time.");
				nextWakeup = now.AddMinutes(1);
			}
			lock(m_taskWakeupMap)
			{
				m_taskWakeupMap[instance.TaskInstanceGuid] = nextWakeup;
			}
		}

		/// <summary>Gets the next wakeup time of the instance, or DateTime.MinValue if it has none</summary>
		internal DateTime GetNextWakeup(TaskInstanceGuid instanceGuid)
		{
			lock( m_taskWakeupMap )
			{
				DateTime t;
				if( m_taskWakeupMap.TryGetValue(instanceGuid, out t) )
				{
					return t;
				}
			}
			// Absent instances report DateTime.MinValue.
			return DateTime.MinValue;
		}

		/// <summary>Forces processing tasks</summary>
		internal int WakeupInstancesNow(ICollection<TaskInstanceGuid> guids)
		{
			if(guids == null || guids.Count <= 0 )
			{
				return 0;
			}

			try
			{
				List<TaskInstanceRequest> requests = null;
				lock( m_taskWakeupMap )
				{
					foreach(var guid in guids)
					{
						if( m_taskWakeupMap.ContainsKey(guid) )
						{
							if( requests == null)
							{
								requests = new List<TaskInstanceRequest>(guids.Count);
							}
							requests.Add(new TaskInstanceRequest(guid, TaskInstanceOperation.Wakeup, false));
						}
					}
				}

				// A null list, when no GUID matched, is ignored by AddWorkToDoListEnum.
				AddTaskInstanceRequestsRange(requests);

				return requests != null ? requests.Count : 0;
			}
			catch(ThreadAbortException)
			{
				throw;
			}
			catch( Exception exc )
			{
				if( SellarixLog.IsProfile )
				{
					SellarixLog.ReportProfileWithSource(LoggingSource,
						SellarixLog.ExceptionMessage("Unable to process wakeup of task instances [" + guids.Count + "]", exc));
				}
			}
			return 0;
		}

		/// <summary>Forces processing tasks - via updating object in the wakeup map</summary>
		internal int WakeupInstancesNowOverMap(ICollection<TaskInstanceGuid> guids)
		{
			if(guids == null || guids.Count <= 0 )
			{
				return 0;
			}

			try
			{
				DateTime now = DateTime.Now;
				int c = 0;
				lock( m_taskWakeupMap )
				{
					foreach(var guid in guids)
					{
						if( m_taskWakeupMap.ContainsKey(guid) )
						{
							m_taskWakeupMap[guid] = now;
							c++;
						}
					}
				}
				return c;
			}
			catch(ThreadAbortException)
			{
				throw;
			}
			catch( Exception exc )
			{
				if( SellarixLog.IsProfile )
				{
					SellarixLog.ReportProfileWithSource(LoggingSource,
						SellarixLog.ExceptionMessage("Unable to process wakeup of task instances [" + guids.Count + "]", exc));
				}
			}
			return 0;
		}
		#endregion

		[Obsolete("This function has been replaced with RemoveTaskInstanceFromCache")]
		protected virtual void DeleteTaskInstance(TaskInstanceGuid taskInstanceGuid)
		{
			// Always throws.
			throw new Exception("This function is obsolete and should not be called");
		}

		#region Disposable

		/// <summary>
		/// A null GUID returns false without touching the cache.
		/// </summary>
		internal virtual bool Touch(TaskInstanceGuid taskInstanceGuid)
		{
			return taskInstanceGuid != null && m_instanceCache.Touch(taskInstanceGuid);
		}

		/// <summary>
		/// Stops the engine, then disposes the four pools even if Stop throws.
		/// </summary>
		protected virtual void Dispose(Boolean disposing)
		{
			try
			{
				Stop();
			}
			finally
			{
				SafeOps.SafeDispose(ref _threadPoolClientTask);
				SafeOps.SafeDispose(ref _threadPoolServerTask);
				SafeOps.SafeDispose(ref _threadPoolTerminatingTask);
				SafeOps.SafeDispose(ref _threadPool);
			}
		}

		void IDisposable.Dispose()
		{
			Dispose(true);
		}

		#endregion // Disposable

		#region Engine statistics
		internal Int64 SucceededInstances
		{
			get { return Interlocked.Read(ref _succeededInstances.Total); }
		}

		internal Int64 FailedInstances
		{
			get { return Interlocked.Read(ref _failedInstances.Total); }
		}

		/// <summary>
		/// Creates the per-operation counter on first use under the dictionary lock, then
		/// increments it under its own lock; skipped during shutdown, and any error is ignored.
		/// </summary>
		internal virtual void CountStatistics(TaskInstanceRequest request)
		{
			if (request == null || SellarixPerformance.IsShuttingDown)
				return;

			try
			{
				SamplingSpeedCalc calc;
				lock(OperationStatistics)
				{
					if(!OperationStatistics.TryGetValue(request.Operation, out calc))
					{
						calc = new SamplingSpeedCalc();
						OperationStatistics[request.Operation] = calc;
					}
				}
				lock (calc)
					calc.Next(1, DateTime.UtcNow.Ticks);
			}
			catch { }
		}

		internal virtual void CountStatistics(ExecutionResult res)
		{
			if (res == null || SellarixPerformance.IsShuttingDown)
				return;

			try
			{
				// Picks the success or failure counter from the result.
				var calc = res.Success ? _succeededInstances : _failedInstances;
				lock (calc)
					calc.Next(1, DateTime.UtcNow.Ticks);
			}
			catch { }
		}

		/// <summary>
		/// Writes an executions element with succeeded and failed totals and an operations element
		/// with one attribute per operation name, e.g. Start='12', read under the statistics lock.
		/// </summary>
		internal virtual void ProduceStatistics(XmlWriter writer)
		{
			using (new ElementWriter(writer, "executions"))
			{
				writer.WriteAttributeString("succeeded", SucceededInstances.ToString(CultureInfo.InvariantCulture));
				writer.WriteAttributeString("failed", FailedInstances.ToString(CultureInfo.InvariantCulture));
			}
			using (new ElementWriter(writer, "operations"))
			{
				lock(OperationStatistics)
				{
					foreach (var kvp in OperationStatistics)
					{
						writer.WriteAttributeString(kvp.Key.ToString(), Interlocked.Read(ref kvp.Value.Total).ToString(CultureInfo.InvariantCulture));
					}
				}
			}
		}

		/// <summary>
		/// Wraps the statistics in an engine element with the type GUID and uptime in ticks, e.g.
		/// one minute gives 600000000; returns null on failure.
		/// </summary>
		internal string ProduceStatistics()
		{
			try
			{
				return StringBuilderCache.ToXml(StatisticsSerializationSettings, xwr =>
				{
					using (new ElementWriter(xwr, "engine"))
					{
						xwr.WriteAttributeString("guid", GetType().GUID.ToString());
						xwr.WriteAttributeString("uptime", (DateTime.UtcNow - StartTime).Ticks.ToString(CultureInfo.InvariantCulture));
						ProduceStatistics(xwr);
					}
				});
			}
			catch (Exception exc)
			{
				SellarixLog.ReportExceptionWithSource(LoggingSource, exc, "Failed to collect engine statistics");
				return null;
			}
		}
		#endregion

		#region TSM merge support
		/// <summary>
		/// -1 until a database result supplies a mergeId; while negative the merge query filters by
		/// MergeCheckTime instead.
		/// </summary>
		protected internal long MergeCheckId
		{
			get { return Interlocked.Read(ref _mergeCheckMinId); }
			set { Interlocked.Exchange(ref _mergeCheckMinId, value); }
		}

		protected internal long MergeCheckTime
		{
			get { return Interlocked.Read(ref _mergeCheckTime); }
			set { Interlocked.Exchange(ref _mergeCheckTime, value); }
		}
		private long _mergeCheckMinId = -1;
		/// <summary>
		/// Starts one hour before construction, so the first merge query by time covers the last
		/// hour.
		/// </summary>
		private long _mergeCheckTime = DateTime.UtcNow.AddHours(-1).Ticks;

/// <summary>
/// Presents merge rows of a DataTable as ITsResourceMergeRequest items; enumeration gathers the
/// non-empty task server GUIDs, and Dispose passes itself to the completion callback.
/// </summary>
internal sealed class TsResourceMergeRequestData : ITsResourceMergeRequestData
{
	/// <summary>
	/// One reusable row view per enumerator; Reset clears the loaded flag so the next Current
	/// reloads from the current DataRow.
	/// </summary>
	private sealed class TsResourceMergeRequestRow : ITsResourceMergeRequest
	{
		public Int64 Id { get; private set; }
		public Guid TargetResource { get; private set; }
		public Guid SourceResource { get; private set; }
		public DateTime MergeDate { get; private set; }
		public Guid TargetClientTaskServer { get; private set; }
		public Guid SourceClientTaskServer { get; private set; }
		public Boolean DbMerged { get; private set; }
		private bool _loaded;

		/// <summary>
		/// Returns its argument, so MoveNext can pass the inner enumerator's result through.
		/// </summary>
		public Boolean Reset(Boolean output = false) { _loaded = false; return output; }

		/// <summary>
		/// Loads the row once per position; a null row returns null and stays unloaded.
		/// </summary>
		public TsResourceMergeRequestRow Current(TsResourceMergeRequestData host, DataRow row)
		{
			if (_loaded)
				return this;

			if (row != null)
			{
				Id = Obj2Long(row["Id"], -1);
				TargetResource = Obj2Guid(row["Resource1Guid"]);
				SourceResource = Obj2Guid(row["Resource2Guid"]);
				MergeDate = Obj2Date(row["MergeDate"]);
				TargetClientTaskServer = Obj2Guid(row["ClientTaskServer1Guid"]);
				if (TargetClientTaskServer != Guid.Empty)
				{
					// Adds to a HashSet, so a server appearing on several rows is recorded once.
					host.RemoteTaskServers.Add(TargetClientTaskServer);
				}
				SourceClientTaskServer = Obj2Guid(row["ClientTaskServer2Guid"]);
				if (SourceClientTaskServer != Guid.Empty)
				{
					host.RemoteTaskServers.Add(SourceClientTaskServer);
				}
				DbMerged = Obj2Bool(row["DbMerged"]);
				// The assignment yields true, so a loaded row always returns this.
				return (this._loaded = true) ? this : null;
			}
			_loaded = false;
			return null;
		}

		/// <summary>
		/// Null or DBNull gives the default; Int64 is unboxed directly; anything else is parsed
		/// from its text, e.g. an Int32 42 becomes 42 and "abc" gives the default.
		/// </summary>
		private static Int64 Obj2Long(Object value, Int64 def)
		{
			if (value == null || value is DBNull)
				return def;

			if (value is Int64)
				return (long)value;

			Int64 rs;
			var s = value.ToString();

			return Int64.TryParse(s, out rs) ? rs : def;
		}

		/// <summary>
		/// Non-DateTime values are parsed from text with current-culture rules; failures and nulls
		/// give DateTime.MinValue.
		/// </summary>
		private static DateTime Obj2Date(Object value)
		{
			if (value == null || value is DBNull)
				return DateTime.MinValue;

			if (value is DateTime)
				return (DateTime)value;

			DateTime rs;
			var s = value.ToString();

			return DateTime.TryParse(s, out rs) ? rs : DateTime.MinValue;
		}

		/// <summary>
		/// Booleans pass through; other values are parsed as Int32 with non-zero meaning true, e.g.
		/// "1" gives true, "0" false, and the text "true" fails the integer parse and gives the
		/// default.
		/// </summary>
		private static Boolean Obj2Bool(Object value, Boolean def = false)
		{
			if (value == null || value is DBNull)
				return def;

			if (value is Boolean)
				return (Boolean)value;

			Int32 rs;
			string s = value.ToString();

			return Int32.TryParse(s, out rs) ? rs != 0 : def;
		}

		/// <summary>
		/// Non-Guid values are parsed from text; nulls and unparsable values give Guid.Empty.
		/// </summary>
		private static Guid Obj2Guid(Object value)
		{
			if (value == null || value is DBNull)
				return Guid.Empty;

			if (value is Guid)
				return (Guid)value;

			Guid rs;
			String s = value.ToString();

			return Guid.TryParse(s, out rs) ? rs : Guid.Empty;
		}
		/// <summary>
		/// Formats as "source (server) =&gt; target (server)", writing "0x0" for an empty server
		/// GUID.
		/// </summary>
		public override string ToString()
		{
			return SourceResource + " (" + (SourceClientTaskServer != Guid.Empty ? SourceClientTaskServer.ToString() : "0x0") + ") => "
				+ TargetResource + " (" + (TargetClientTaskServer != Guid.Empty ? TargetClientTaskServer.ToString() : "0x0") + ")";
		}
	}

	/// <summary>
	/// Every item yielded is the same row object reloaded at each step, so a caller must read its
	/// values before calling MoveNext again.
	/// </summary>
	private sealed class TsResourceMergeRequestDataEnumerator : IEnumerator<ITsResourceMergeRequest>
	{
		private readonly TsResourceMergeRequestData _host;
		private IEnumerator _enum;
		private readonly TsResourceMergeRequestRow _current = new TsResourceMergeRequestRow();

		public TsResourceMergeRequestDataEnumerator(TsResourceMergeRequestData host)
		{
			this._host = host;
			this._enum = host._dt.Rows.GetEnumerator();
		}

		/// <summary>
		/// Dispose goes through SafeOps on the inner rows enumerator.
		/// </summary>
		public void Dispose() { SafeOps.SafeDispose(ref _enum); }

		/// <summary>
		/// Clearing the loaded flag makes the next Current read the new row.
		/// </summary>
		public Boolean MoveNext() { return _current.Reset(_enum.MoveNext()); }

		public void Reset() { _current.Reset(); _enum.Reset(); }

		/// <summary>
		/// Loading happens on the first Current after each MoveNext, which also records task
		/// servers in the host.
		/// </summary>
		public ITsResourceMergeRequest Current { get { return _current.Current(_host, _enum.Current as DataRow); } }

		object IEnumerator.Current { get { return Current; } }
	}

	private readonly DataTable _dt;
	private readonly Action<ITsResourceMergeRequestData> _onComplete;
	/// <summary>
	/// Collected during enumeration and visible to the completion callback.
	/// </summary>
	private readonly HashSet<Guid> _remoteTaskservers = new HashSet<Guid>(); // supporting inter-task server merge

	public TsResourceMergeRequestData(DataTable dt) : this(dt, null) { }
	public TsResourceMergeRequestData(DataTable dt, Action<ITsResourceMergeRequestData> onComplete)
	{
		this._dt = dt;
		this._onComplete = onComplete;
	}
	public ICollection<Guid> RemoteTaskServers { get { return _remoteTaskservers; } }
	/// <summary>
	/// PerformMerges passes OnResourceMergeComplete, so it runs when the using block ends, even
	/// after an exception.
	/// </summary>
	void IDisposable.Dispose() { if (_onComplete != null) _onComplete(this); }
	public IEnumerator<ITsResourceMergeRequest> GetEnumerator() { return new TsResourceMergeRequestDataEnumerator(this); }
	IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
}
		// New facility for automated resource merge
		internal virtual void OnResourceMergeComplete(ITsResourceMergeRequestData data) { /* Do nothing by default */ }

		/// <summary>Queries the database for merge, emergency and regular work and queues it</summary>
		protected virtual void ProcessWorkToDo()
		{
			try
			{
				// While paused no query is made; the finally still refreshes the registry.
				if( PauseActivities )
				{
					PausedPendingWorkProcessingMessage.Execute(LoggingSource, "Pending work processing skipped because of paused activities");
					return;
				}

				var now = DateTime.UtcNow;
				var gatheringPerformed = 0;
				var trace = LogHelper.TaskExecution > 0 && SellarixLog.IsProfile;

				var sb = new StringBuilder(512);

				// E.g. max 100, MergeCheckId 57 and 10 free slots give <q max='100'><merge
				// minId='57'/><emergency/><normal><maxRequests>10</maxRequests></normal></q>; with
				// MergeCheckId -1 the merge element carries minTime in ticks instead.
				sb.Append("<q max='").Append(Configuration.MaxTaskInstanceRequests.ToString(CultureInfo.InvariantCulture)).Append("'><merge");
				if(MergeCheckId >= 0)
				{
					sb.Append(" minId='").Append(MergeCheckId.ToString(CultureInfo.InvariantCulture));
				}
				else
				{
					sb.Append(" minTime='").Append(MergeCheckTime.ToString(CultureInfo.InvariantCulture));
				}
				sb.Append("'/><emergency/>");
				// The normal section is requested only when free slots are reported and above
				// zero.
				if(CanProcessMoreDatabaseWork(out gatheringPerformed) && gatheringPerformed > 0)
				{
					sb.Append("<normal><maxRequests>").Append(gatheringPerformed.ToString(CultureInfo.InvariantCulture)).Append("</maxRequests></normal>");
				}
				sb.Append("</q>");
				
				var result = GetDatabaseWorkToDo(sb.ToString());

				// Sections are read with as-casts, so a missing or differently typed section
				// counts as empty.
				var tobeMerged = result != null ? result["merge"] as DataTable : null;
				var mergeCount = tobeMerged != null ? tobeMerged.Rows.Count : 0;
				if(mergeCount > 0)
				{
					if(trace)
					{
						SellarixLog.ReportProfileWithSource(LoggingSource, "Retrieved " + tobeMerged.Rows.Count + " merge requests");
					}
					// Merges are applied before any request is queued, so later resource lookups
					// see the new mappings.
					PerformMerges(tobeMerged);
				}

				var database = result != null ? result["emergency"] as List<TaskInstanceRequest> : null;
				if(database != null && database.Count > 0)
				{
					if(trace)
					{
						SellarixLog.ReportProfileWithSource(LoggingSource, "Retrieved " + database.Count + " (emergency) instance requests");
					}
					// Emergency and normal requests both go to the pending list, emergency first.
					AddWorkToDoList(database);
				}

				database = result != null ? result["normal"] as List<TaskInstanceRequest> : null;
				if(database != null && database.Count > 0)
				{
					if(trace && LogHelper.TaskExecution > 1)
					{
						SellarixLog.ReportProfileWithSource(LoggingSource, "Retrieved " + database.Count + " instance requests, free slots=" + gatheringPerformed);
					}
					AddWorkToDoList(database);
				}

				// The time marker is the UTC time taken before the query.
				NextMergeMarkers(result, now, mergeCount);
			}
			finally
			{
				UpdateRegistry();
			}
		}

		/// <summary>
		/// Always stores the new time and id; logs only when the id changed or merges were served.
		/// </summary>
		private void NextMergeMarkers(Hashtable result, DateTime nextMergeTime, int servedMerges)
		{
			var oldMergeId = MergeCheckId;
			var newMergeId = NextMergeId(result, oldMergeId);

			MergeCheckTime = nextMergeTime.Ticks;
			MergeCheckId = newMergeId;

			if(oldMergeId != newMergeId || servedMerges > 0)
			{
				if(SellarixLog.IsTrace)
				{
					SellarixLog.ReportTraceWithSource(LoggingSource, "Merge thresholds updated: id=[" + oldMergeId + " => " + newMergeId + "], time=" + nextMergeTime.ToLocalTime() + ", served merges=" + servedMerges);
				}
			}
		}

		/// <summary>
		/// mergeId may be a DataTable whose first row has maxId, or a boxed long; missing, empty or
		/// DBNull keeps the old id, e.g. a row with maxId 120 yields 120.
		/// </summary>
		private static Int64 NextMergeId(Hashtable result, Int64 def)
		{
			var item = result != null ? result["mergeId"] : null;
			if(item == null)
				return def;

			var nextIds = item as DataTable;
			if(nextIds != null)
			{
				item = nextIds.Rows.Count > 0 ? nextIds.Rows[0]["maxId"] : null;
				if(item == null || item == DBNull.Value)
					return def;
				
				return (long) item;
			}

			return item is long ? (long)item : def;
		}

		/// <summary>
		/// Feeds each merge row to PerformMerge inside a profiling scope; an exception is logged
		/// and not rethrown, and timing is logged when ClientTaskServer verbosity is enabled.
		/// </summary>
		protected virtual void PerformMerges(DataTable dt)
		{
			if(dt == null || dt.Rows.Count <= 0)
			{
				return;
			}

			using(var prf = SellarixCodeProfiler.StartProfiling(LoggingSource, "PerformMerges"))
			{
				if(prf != null)
				{
					SellarixCodeProfiler.Attach(prf, "rows", dt.Rows.Count);
				}

				var start = DateTime.UtcNow;
				try
				{
					using (var container = new TsResourceMergeRequestData(dt, OnResourceMergeComplete))
					{
						foreach (var req in container)
						{
							PerformMerge(req);
						}
					}
				}
				catch (Exception exc)
				{
					// Ignore all errors to let the merge continue
					SellarixLog.ReportException(exc, "Failed to perform merge requests.");
				}
				finally
				{
					if( LogHelper.ClientTaskServer > 0 && SellarixLog.IsProfile )
					{
						string s = "Merge requests handled: " + dt.Rows.Count + ", total time=" + ( DateTime.UtcNow - start );
						SellarixLog.ReportProfile(s, LoggingSource );
					}
				}
			}
		}
		#endregion // TSM merge support

		#region Performance counters
		/// <summary>
		/// Writes under a key named after the logging source, with UpdateRegistry(RegistryKey)
		/// filling the values.
		/// </summary>
		protected internal void UpdateRegistry()
		{
			RegistryHelper.ChangeRegistry("SOFTWARE\\Brareza\\TaskManagement\\" + LoggingSource, UpdateRegistry );
		}

		private static Boolean IsAlive(Thread t)
		{
			return t != null && t.IsAlive != false;
		}

		private static Int32 Count<T, TK>( System.Collections.Generic.IDictionary<T, TK> map )
		{
			if(map == null) return 0;
			return map.Count;
		}

		/// <summary>
		/// Stores a pid, start and update summary as the default value plus pause, thread count and
		/// liveness values; during shutdown pause is forced to 1 and the other two to 0.
		/// </summary>
		protected internal virtual void UpdateRegistry(RegistryKey rk)
		{
			bool isShuttingDown = SellarixPerformance.IsShuttingDown;
			CultureInfo inv = CultureInfo.InvariantCulture;
			rk.SetValue(null, "pid=" + SellarixPerformance.ProcessId + ", started=" + StartTime.ToString(inv) + ", updated=" + DateTime.UtcNow.ToString(inv)
				+ (isShuttingDown ? ", shutdown" : null)
				);
			rk.SetValue("PauseActivities"      , isShuttingDown || PauseActivities ? 1 : 0);
			rk.SetValue("ExecutingTaskThreads" , isShuttingDown ? 0 : Count( m_executingTaskThreads ));
			rk.SetValue("IsAlive"              , isShuttingDown || !IsAlive(m_threadMain) ? 0 : 1 );
		}
		#endregion // Performance counters

		#region Mapping of merged requests being processed by TSM

		/// <summary>
		/// Records the merge in a static map, so it affects every engine in the process.
		/// </summary>
		protected internal virtual void PerformMerge(ITsResourceMergeRequest req)
		{
			TsMergeMap.Instance.Add(req);
		}

		/// <summary>
		/// Process-wide merge map: _forward maps a source resource to its final target, _reverse
		/// maps a target to the source most recently merged into it; every access to the maps takes
		/// a lock on this object except the two Count fast paths.
		/// </summary>
		private sealed class TsMergeMap
		{
			public static readonly TsMergeMap Instance = new TsMergeMap();

			private readonly Dictionary<Guid, Guid> _forward = new Dictionary<Guid, Guid>(3); // manual TSM merge can chain items, eg. 'A' > 'B' then 'B' > 'C'
			private readonly Dictionary<Guid, Guid> _reverse = new Dictionary<Guid, Guid>(3);

			/// <summary>
			/// Chains collapse: A→B gives forward {A:B}, reverse {B:A}; then B→C finds A in
			/// reverse, sets forward[A]=C and drops reverse[B], ending with forward {A:C, B:C} and
			/// reverse {C:B}; repeating A→B is ignored.
			/// </summary>
			public void Add(ITsResourceMergeRequest req)
			{
				lock (this)
				{
					Guid original;
					if(_forward.TryGetValue(req.SourceResource, out original))
					{
						if(original == req.TargetResource) // skip duplicates
						{
							return;
						}
						// Re-targeting a source drops the old target's reverse entry, e.g. A→B
						// then A→D leaves no reverse entry for B.
						_reverse.Remove(original);
					}

					Guid up;
					if(_reverse.TryGetValue(req.SourceResource, out original))
					{
						if(_forward.TryGetValue(original, out up))
						{
							_reverse.Remove(up);
						}
						_forward[original] = req.TargetResource;
					}

					_forward[req.SourceResource] = req.TargetResource;
					_reverse[req.TargetResource] = req.SourceResource;
				}
			}

			/// <summary>
			/// One lookup is enough because Add keeps chains collapsed.
			/// </summary>
			public bool TryResolve(Guid resourceGuid, out Guid into)
			{
				lock (this)
				{
					return _forward.TryGetValue(resourceGuid, out into);
				}
			}

			/// <summary>
			/// Calls the action for each GUID under the lock with the GUID, its target or itself,
			/// and whether it was mapped.
			/// </summary>
			public void Resolve(ICollection<Guid> guids, Action<Guid, Guid, Boolean> action)
			{
				lock (this)
				{
					foreach (var guid in guids)
					{
						Guid to;
						var exists = _forward.TryGetValue(guid, out to);
						action(guid, exists ? to : guid, exists);
					}
				}
			}

			public void Resolve(ICollection<Guid> guids, Action<Guid> action)
			{
				lock (this)
				{
					foreach (var guid in guids)
					{
						Guid to;
						var exists = _forward.TryGetValue(guid, out to);
						action(exists ? to : guid);
					}
				}
			}

			/// <summary>
			/// Returns the same list when nothing maps; otherwise a new list from createContainer,
			/// e.g. [X, A, Y] with A→C becomes [X, C, Y], rebuilt from the first mapped index.
			/// </summary>
			public T Resolve<T>(T guids, Func<Int32, T> createContainer) where T : IList<Guid>
			{
				// Count is read before the lock as a cheap exit when no merges are known.
				if (guids == null || guids.Count <= 0 || _forward.Count <= 0)
				{
					return guids;
				}

				lock (this)
				{
					for (int i = 0; i < guids.Count; i++)
					{
						if (_forward.ContainsKey(guids[i]))
						{
							return Rebuild(guids, i, createContainer);
						}
					}
				}
				return guids;
			}

			/// <summary>
			/// Copies the unmapped prefix, then maps each remaining entry.
			/// </summary>
			private T Rebuild<T>(T guids, int i, Func<Int32, T> createContainer) where T : IList<Guid>
			{
				T result = createContainer(guids.Count);
				for (var j = 0; j < i; j++)
				{
					result.Add(guids[j]);
				}
				for (var j = i; j < guids.Count; j++)
				{
					Guid guid;
					if (_forward.TryGetValue(guids[j], out guid))
					{
						result.Add(guid);
						continue;
					}
					result.Add(guids[j]);
				}
				return result;
			}

			/// <summary>
			/// Same rule for unordered collections: the input is returned unless at least one item
			/// maps, and then the whole collection is rebuilt.
			/// </summary>
			public T Resolve<T>(Func<Int32, T> createContainer, T guids) where T : ICollection<Guid>
			{
				if (guids == null || guids.Count <= 0 || _forward.Count <= 0)
				{
					return guids;
				}

				lock (this)
				{
					foreach (var item in guids)
					{
						if (_forward.ContainsKey(item))
						{
							return Rebuild(guids, createContainer);
						}
					}
				}
				return guids;
			}

			private T Rebuild<T>(T guids, Func<Int32, T> createContainer) where T : ICollection<Guid>
			{
				T result = createContainer(guids.Count);
				foreach (var guid in guids)
				{
					Guid mapped;
					if (_forward.TryGetValue(guid, out mapped))
					{
						result.Add(mapped);
						continue;
					}
					result.Add(guid);
				}
				return result;
			}
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		[TargetedPatchingOptOut("Performance critical")]
		public static Guid ResolveMerged(Guid resourceGuid)
		{
			Guid rs;
			return TryResolveMerged(resourceGuid, out rs) ? rs : resourceGuid;
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		[TargetedPatchingOptOut("Performance critical")]
		public static void ResolveMerged(ICollection<Guid> guids, Action<Guid, Guid, Boolean> action)
		{
			TsMergeMap.Instance.Resolve(guids, action);
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		[TargetedPatchingOptOut("Performance critical")]
		public static void ResolveMerged(ICollection<Guid> guids, Action<Guid> action)
		{
			TsMergeMap.Instance.Resolve(guids, action);
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		[TargetedPatchingOptOut("Performance critical")]
		public static bool TryResolveMerged(Guid resourceGuid, out Guid into)
		{
			return TsMergeMap.Instance.TryResolve(resourceGuid, out into);
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		[TargetedPatchingOptOut("Performance critical")]
		public static T ResolveMerged<T>(T guids, Func<Int32, T> createContainer) where T : IList<Guid>
		{
			return TsMergeMap.Instance.Resolve(guids, createContainer);
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		[TargetedPatchingOptOut("Performance critical")]
		public static T ResolveMerged<T>(Func<Int32, T> createContainer, T guids) where T : ICollection<Guid>
		{
			return TsMergeMap.Instance.Resolve(createContainer, guids);
		}
		#endregion // Mapping of merged requests being processed by TSM
	}
}
