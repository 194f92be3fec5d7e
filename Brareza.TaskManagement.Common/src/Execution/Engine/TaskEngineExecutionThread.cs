/*
 * Runs one task handler call on a dedicated background thread and turns its outcome into an
 * ExecutionResult. Execute resets a completion event, starts a worker thread on OnExecute, then
 * polls DoExecuteLoop about once a second until the event is set, the object is disposed or the
 * process is shutting down. The worker stores either m_executionResult or m_exceptionExecute and
 * then sets the event in a finally block; the polling side reads those fields only after seeing
 * that signal. Stop calls the handler again with the current request on the caller's thread and
 * waits up to StopTimeoutSec. If the worker is still running after that, Stop aborts it; a task
 * that is sleeping normally is restarted with a Wakeup request. Dispose sets the event, shuts the
 * thread down and then disposes the event, in that order.
 */
using Brareza.DotNetLib;
using Brareza.DotNetLib.Logging;
using Brareza.DotNetLib.Collections;
using Brareza.TaskManagement.Common.Execution.Exceptions;
using Brareza.TaskManagement.Common.Data;
using System;
using System.Threading;
using Brareza.DotNetLib.Threading;


namespace Brareza.TaskManagement.Common.Execution.Engine {
	public class TaskEngineExecutionThread : IDisposable, ITsResourceMergeHandler {
		[Obsolete("Not in use since 7.5. Please use the lock object \"ThreadRequestLocker\" instead.")]
        public Mutex m_accessThreadRequestObject = null;
		internal readonly string LoggingSource;
		protected ITaskExecutionEngine m_engine = null;
		protected IBaseTaskExecutionInstance m_instance = null;
		protected ITaskExecutionEngineInstanceHandler m_handler = null;
		protected TaskInstanceRequest m_request = null;
		protected ExecutionResult m_executionResult = null;
		protected Exception m_exceptionExecute = null;
		protected Thread m_execThread = null;

		/// <summary>
		/// Volatile so that polling loops and IsExecuting on other threads see a Dispose without
		/// extra locking.
		/// </summary>
		private volatile bool _disposed;
		internal bool FinalResultProcessed = false;
		/// <summary>
		/// Incremented with Interlocked once per worker thread start, so it counts runs including
		/// Wakeup restarts.
		/// </summary>
		private int _executeCount;

        public object ThreadRequestLocker = new object();
        /// <summary>
        /// Created signaled, so IsExecuting is false until the first Execute resets it. The
        /// worker's finally block or Dispose sets it again.
        /// </summary>
        protected ManualResetEvent m_eventExecuteComplete = new ManualResetEvent(true);

        internal bool IsDisposed {
			get { return _disposed; }
		}

		public ITaskExecutionEngine Engine {
			get { return m_engine; }
		}

		public IBaseTaskExecutionInstance Instance {
			get { return m_instance; }
		}

		public ITaskExecutionEngineInstanceHandler Handler {
			get { return m_handler; }
		}

		public TaskInstanceRequest Request {
			get { return m_request; }
			set { m_request = value; }
		}

		/// <summary>
		/// Stop and KillExecution multiply this by 1000 for WaitOne, so the default waits 60000 ms
		/// before aborting the thread.
		/// </summary>
		protected virtual int StopTimeoutSec {
			get { return 60; }
		}

		internal readonly object FinalResultProcessingLocker = new object();

		public virtual bool IsExecuting {
			get {
				// Reads the field once so the null check and WaitOne use the same object.
				// WaitOne(0) only tests the event without blocking; an unsignaled event means a
				// worker is still running.
				ManualResetEvent eventComplete = m_eventExecuteComplete;
				return !_disposed && eventComplete != null && !eventComplete.WaitOne(0, false);
			}
		}

		internal int ExecuteCount { get { return _executeCount; } }

		internal ThreadState ThreadState {
			get {
				// Local copy, because the worker clears m_execThread in its finally block at any
				// moment.
				var thread = m_execThread;
				return thread == null ? ThreadState.Unstarted : thread.ThreadState;
			}
		}

		public TaskEngineExecutionThread(
			IBaseTaskExecutionInstance instance,
			ITaskExecutionEngineInstanceHandler handler,
			ITaskExecutionEngine engine,
			TaskInstanceRequest request) {
			m_handler = handler;
			m_instance = instance;
			m_engine = engine;
			m_request = request;
			LoggingSource = this.GetType().Name;
		}

		/// <summary>
		/// Blocks the caller until the worker finishes. It returns null only when disposal or
		/// shutdown ends the wait first.
		/// </summary>
		public virtual ExecutionResult Execute() {

			if(_disposed)
				throw new TaskStoppedException();

			// Reset before starting the thread so the loop cannot mistake the previous run's
			// signal for this one.
			SafeOps.Reset(m_eventExecuteComplete);
			var execThread = new Thread(OnExecute) {
				Name = "TmExec_" + Instance.TaskInstanceGuid,
				IsBackground = true,
			};
			m_execThread = execThread;
			execThread.Start(m_eventExecuteComplete);

			DateTime startTime = DateTime.Now;
			// Each pass waits at most one second, so disposal or shutdown is noticed within about
			// a second.
			while(!_disposed && !SellarixPerformance.IsShuttingDown) {
				var result = DoExecuteLoop(startTime, m_eventExecuteComplete);
				if(result != null)
					return result;
			}

			return null;
		}

		protected virtual void OnTaskStarted() {
			if(LogHelper.TaskExecution > 2 && SellarixLog.IsTrace) {
				var sb = StringBuilderCache.Get(256);
				sb.Append("(");
				sb.Append(Request.Operation.ToString());
				sb.Append(") ");
				sb.Append(Request.Operation == TaskInstanceOperation.Start ? "starting " : "resuming ");
				sb.Append(this.NameHandlerTypeAbstract());
				sb.Append(" instance ");
				sb.Append(this.NameInstanceGuid());
				sb.Append(", thread=");
				sb.Append(this.HashId());
				SellarixLog.ReportTraceWithSource(LoggingSource, sb.ToString());
			}
		}

		/// <summary>
		/// Returning null means keep waiting. Otherwise the result is chosen in order: the
		/// handler's result, an ordinary failure, the stop request's Reason, and finally a timeout
		/// or stop exception.
		/// </summary>
		protected virtual ExecutionResult DoExecuteLoop(DateTime startTime, ManualResetEvent eventComplete) {

			if(!SafeOps.WaitOne(eventComplete, 1000, false))
				return null;

			// check result
			if(m_exceptionExecute == null) {
				if(m_executionResult != null)
					return m_executionResult;

				// A handler that returns null without throwing makes Execute throw rather than
				// report success.
				string msg = "The " + m_instance.NameHandlerTypeAbstract() + " instance " + m_instance.NameInstanceVersionGuid() + " is completed, but no execution result provided.";
				SellarixLog.ReportErrorWithSource(LoggingSource, msg);
				throw new Exception(msg);
			}

			// Exact type comparison: a subclass of TaskStoppedException is reported like any other
			// failure, under its own type name.
			if(m_exceptionExecute.GetType() != typeof(TaskStoppedException))
				return GetExceptionResult(m_exceptionExecute);

			if(m_request.Reason != null)
				return GetExceptionResult(m_request.Reason);

			return GetExceptionResult(this.IsTaskTimedOut()
				? this.GetExceptionInstance(BaseTaskExecutionInstanceExtensions.KnownExceptionType.KilledByTimeout)
				: this.GetExceptionInstance(BaseTaskExecutionInstanceExtensions.KnownExceptionType.Stopped,
					Instance.NameHandlerTypeAbstract(false) + " " + Instance.TaskInstanceGuid + " was stopped",
					m_exceptionExecute));
		}

		/// <summary>
		/// Every failure becomes a Completed result with return value -1 and false. Its output
		/// properties carry the exception's short type name and its full ToString text.
		/// </summary>
		protected virtual ExecutionResult GetExceptionResult(Exception e) {
			ParameterValueCollection outputProperties = new ParameterValueCollection();
			outputProperties.Add(OutputPropertyConstants.ExceptionType, e.GetType().Name);
			outputProperties.Add(OutputPropertyConstants.Exception, e.ToString());

			return ExecutionResult.Completed(-1, false, outputProperties);
		}

		internal DelegateOnExecuteTaskHandler CallbackOnExecuteTaskHandler {
			get { return _callbackOnExecuteTaskHandler; }
			// The first non-null delegate stored stays; later assignments are ignored.
			set { if(_callbackOnExecuteTaskHandler == null) _callbackOnExecuteTaskHandler = value; }
		}

		/// <summary>
		/// Runs on the worker thread. Its catch handles failures outside ExecuteTaskHandler, such
		/// as in the callback or in logging, because that method catches its own.
		/// </summary>
		protected void OnExecute(object eventComplete) {
			var thread = Thread.CurrentThread;
			try {
				Interlocked.Increment(ref _executeCount);
				LastThreadId = thread.ManagedThreadId;
				// Stored with Interlocked so ToString's Interlocked.Read never sees a torn 64-bit
				// value.
				Interlocked.Exchange(ref LastActivityTime, DateTime.UtcNow.Ticks);
				Thread.CurrentThread.Priority = ThreadPriority.BelowNormal;

				OnTaskStarted();

				if(CallbackOnExecuteTaskHandler != null)
					CallbackOnExecuteTaskHandler(m_request, this);

				ExecuteTaskHandler();
			}
			catch(Exception exc) {
				m_exceptionExecute = exc;
				SellarixLog.ReportExceptionWithSource(LoggingSource, exc, "Critical error while executing " + this.NameHandlerTypeAbstract() + " instance: " + this.NameInstanceVersionGuid() + ", thread=" + this.HashId());
			}
			finally {

				// Runs even when the thread is aborted, so a waiting Execute or Stop is always
				// released.
				SafeOps.Set(eventComplete as ManualResetEvent);
				// Clears the field only if it still holds this thread, so a newer worker started
				// by a later Execute is not lost.
				Interlocked.CompareExchange(ref m_execThread, null, thread);

			}
		}

		internal delegate void DelegateOnExecuteTaskHandler(TaskInstanceRequest request, TaskEngineExecutionThread thread);
		private DelegateOnExecuteTaskHandler _callbackOnExecuteTaskHandler;
		internal long LastActivityTime;

		protected virtual void ExecuteTaskHandler() {
			try {
				if(LogHelper.TaskExecution > 1 && SellarixLog.IsProfile) {
					SellarixLog.ReportProfileWithSource(LoggingSource
						, "(" + m_request.Operation + ") handler execute for "
							+ this.NameHandlerTypeAbstract() + " instance "
							+ this.NameInstanceGuid() + " on resource " + m_instance.ResourceGuid + ", thread=" + this.HashId());
				}
				// Written before the finally in OnExecute sets the event, which is when
				// DoExecuteLoop reads it.
				m_executionResult = m_handler.Execute(m_engine, m_instance, m_request);
			}
			catch(Exception exc) {
				m_exceptionExecute = exc;
				// Stop exceptions are expected during shutdown of a task, so they are logged at
				// trace level and other exceptions at warning level.
				SellarixLog.ReportExceptionWithSource(exc.IsTaskStoppedException() ? SellarixLog.SeverityTrace : SellarixLog.SeverityWarning
					, LoggingSource
					, exc
					, "Failed to execute " + Instance.NameHandlerTypeAbstract(true) + " handler: " + Instance.NameInstanceVersionGuid());
			}
			finally {
				if(LogHelper.TaskExecution > 2 && SellarixLog.IsProfile) {
					SellarixLog.ReportProfileWithSource(LoggingSource
						, "(" + m_request.Operation + ") handler executed for "
							+ this.NameHandlerTypeAbstract() + " instance "
							+ this.NameInstanceGuid() + " on resource " + m_instance.ResourceGuid
							+ ", status=" + (m_executionResult == null ? "<null>" : m_executionResult.Status.ToString())
							+ ", result=" + (m_executionResult == null ? -1 : m_executionResult.ReturnValue)
							+ ", thread=" + this.HashId());
				}
			}
		}

		/// <summary>
		/// The dead flag is passed through each step. Once any step marks the task dead, later
		/// steps kill the thread instead of waiting, and StopResult returns a failure.
		/// </summary>
		public virtual ExecutionResult Stop() {
			ExecutionResult result = null;
			try {
				bool dead = _disposed;
				if(!dead)
					OnStop();
				// Runs the handler synchronously on the caller's thread with m_request. Any
				// exception marks the task dead and becomes the result.
				dead = StopHandler(dead, ref result);
				dead = WaitKill(dead, ref result);
				result = StopResult(dead, result);
			}
			catch(System.Threading.ThreadAbortException) {
				// Rethrown so an abort of the calling thread is not turned into an
				// ExecutionResult.
				throw;
			}
			catch(TaskStoppedException tse) {
				if(LogHelper.TaskExecution > 0 && SellarixLog.IsTrace)
					SellarixLog.ReportTraceWithSource(LoggingSource,
						SellarixLog.ExceptionMessage("Failed to stop execution thread for " + this.NameHandlerTypeAbstract() + " instance " + this.NameInstanceGuid() + ", thread=" + this.HashId(), tse));
				result = GetExceptionResult(tse);
			}
			catch(Exception exc) {
				SellarixLog.ReportExceptionWithSource(LoggingSource, exc, "Failed to stop execution thread " + this.HashId());
				result = GetExceptionResult(exc);
			}
			return result;
		}

		/// <summary>
		/// If dead, the first recorded failure is kept, or the request's ResultException is used.
		/// If the worker ended with a Sleeping result, a Wakeup request replaces m_request and
		/// Execute runs again, blocking the caller. Otherwise null is returned when the worker
		/// produced an outcome.
		/// </summary>
		private ExecutionResult StopResult(bool dead, ExecutionResult result) {
			if(dead)
				return result ?? GetExceptionResult(m_request.ResultException());

			// processing still is/can be healthy
			if(InHealthySleep) {
				// The Wakeup request has no reason and is not marked as coming from the database.
				m_request = CreateTaskInstanceRequest(m_instance.TaskInstanceGuid, m_instance.ResourceGuid, TaskInstanceOperation.Wakeup, null, false);
				return Execute();
			}

			return m_exceptionExecute == null && m_executionResult == null
				? GetExceptionResult(m_request.ResultException())
				: null;
		}

		protected internal virtual TaskInstanceRequest CreateTaskInstanceRequest(TaskInstanceGuid instanceGuid, BrarezaResourceGuid resourceGuid, TaskInstanceOperation operation, Exception reason, bool databaseSource) {
			var request = new TaskInstanceRequest(instanceGuid, operation, databaseSource);
			if(reason != null)
				request.Reason = reason;
			return request;
		}

		private bool WaitKill(bool dead, ref ExecutionResult result) {
			try {
				// A dead task is killed at once. Otherwise the wait happens only while the worker
				// still runs, for up to StopTimeoutSec seconds.
				if(dead || (IsExecuting && !SafeOps.WaitOne(m_eventExecuteComplete, StopTimeoutSec * 1000, false))) {
					Kill();
					return true;
				}
			}
			catch(TaskStoppedException tse) {
				result = GetExceptionResult(tse);
				return true;
			}
			catch(Exception exc) {
				SellarixLog.ReportExceptionWithSource(LoggingSource, exc, ("Failed to wait-kill execution thread for " + this.NameHandlerTypeAbstract() + " instance " + this.NameInstanceGuid() + ", thread=" + this.HashId()));
				result = GetExceptionResult(exc);
			}
			// A finished wait, or an exception that was logged here, leaves dead unchanged.
			return dead;
		}

		private bool StopHandler(bool dead, ref ExecutionResult result) {
			try {
				m_handler.Execute(m_engine, m_instance, m_request);
			}
			catch(TaskStoppedException tse) {
				result = GetExceptionResult(tse);
				return true;
			}
			catch(Exception exc) {
				SellarixLog.ReportExceptionWithSource(LoggingSource, exc, ("Failed to execute handler for " + this.NameHandlerTypeAbstract() + " instance " + this.NameInstanceGuid() + ", thread=" + this.HashId()));
				result = GetExceptionResult(exc);
				return true;
			}
			return dead;
		}

		protected virtual void OnStop() {
		}

		/// <summary>
		/// Unlike Stop, handler exceptions here reach the caller. When it returns, the result
		/// always describes a failure: the request's Reason, or a Killed exception.
		/// </summary>
		internal virtual ExecutionResult KillExecution() {
			if(LogHelper.TaskExecution > 0 && SellarixLog.IsTrace)
				SellarixLog.ReportTraceWithSource(LoggingSource, "Killing " + this.NameHandlerTypeAbstract() + " instance " + this.NameInstanceGuid() + ", thread=" + this.HashId());
			OnStop();
			m_handler.Execute(m_engine, m_instance, m_request);
			if(IsExecuting && !SafeOps.WaitOne(m_eventExecuteComplete, StopTimeoutSec * 1000, false))
				Kill();
			return GetExceptionResult(m_request.Reason ?? this.GetExceptionInstance(BaseTaskExecutionInstanceExtensions.KnownExceptionType.Killed));
		}

		protected virtual void Kill() {
			try {
				var thread = m_execThread;
				// Thread.Abort is not supported on .NET Core and later runtimes. There the
				// exception falls into the general catch and is only traced.
				if(thread != null && thread.IsAlive)
					thread.Abort();
			}
			catch(System.Threading.ThreadAbortException) {
				throw;
			}
			catch(Exception exc) {
				if(SellarixLog.IsTrace)
					SellarixLog.ReportTraceWithSource(LoggingSource
						, SellarixLog.ExceptionMessage("Failed to kill execution thread for " + this.NameHandlerTypeAbstract() + " instance " + this.NameInstanceGuid() + ", thread=" + this.HashId(), exc));
			}
		}

		/// <summary>
		/// Returns 0 when no worker thread is currently assigned.
		/// </summary>
		internal int ManagedThreadId {
			get {
				var thread = m_execThread;
				return thread == null ? 0 : thread.ManagedThreadId;
			}
		}

		/// <summary>
		/// Set by the worker and kept after m_execThread is cleared, so the last thread stays
		/// identifiable.
		/// </summary>
		internal int LastThreadId { get; set; }

		/// <summary>
		/// Dispose backend objects.
		/// </summary>
		/// <param name="disposing"></param>
		protected virtual void Dispose(bool disposing) {
			// Repeated calls do nothing. The flag is set first so polling loops and IsExecuting
			// stop at once.
			if(_disposed) return;
			_disposed = true;
			// Set before disposal so any thread blocked in DoExecuteLoop or WaitKill wakes up
			// instead of waiting on a disposed handle.
			SafeOps.Set(m_eventExecuteComplete);
			SafeOps.Shutdown(ref m_execThread, 0);
			SafeOps.SafeDispose(ref m_eventExecuteComplete);
		}

		/// <summary>
		/// Dispose object.
		/// </summary>
		public void Dispose() {
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Finalize, in case it wasn't disposed yet...
		/// </summary>
		~TaskEngineExecutionThread() { Dispose(false); }

		/// <summary>
		/// Returns <c>true</c> if the task is running but is sleeping. It may immediately restart.
		/// </summary>
		internal bool InHealthySleep {
			// True only when the worker finished without an exception and its result reports
			// Sleeping.
			get { return !_disposed && m_exceptionExecute == null && m_executionResult != null && m_executionResult.Status == ExecutionStatus.Sleeping; }
		}

		public override string ToString() {
			var instance = Instance;
			return string.Concat((instance == null ? "<no instance>" : (instance + ", "))
				, "handler=", ToString(Handler)
				, ", last activity=", new DateTime(Interlocked.Read(ref LastActivityTime)).ToLocalTime()
				, IsExecuting ? ", executing" : null
				, InHealthySleep ? ", sleeping" : null
				, ", ", this.InstanceStatus()
			);
		}

		static string ToString(ITaskExecutionEngineInstanceHandler handler, string def = "<null>") {
			return handler == null ? def : handler.ToString();
		}

		#region ITsResourceMergeHandler Members
		public void OnMerge(ITsResourceMergeRequest req) {
			// Passes the merge request to the shared helper together with this thread's task
			// instance.
			TsResourceMergeHelper.TryOnMerge(req, Instance, "task execution instance", this.LoggingSource, LogHelper.ClientTaskServer);
		}
		#endregion
	}
}
