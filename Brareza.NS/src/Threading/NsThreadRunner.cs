using System;
using System.Threading;
using Brareza.NS.Logging;
using Brareza.Profiling.Threading;

namespace Brareza.NS.Threading
{
	/// <summary>
	/// A worker thread of its own that waits on its events (by default the shutdown event and WakeEvent) and runs PerformWork
	/// each time one is signalled or WaitTimeout passes; the first terminatingEvents handles end it. Run starts it and wakes it.
	/// </summary>
	public abstract class NsThreadRunner : IDisposable
	{
		private readonly object _sync = new object();
		private readonly AutoResetEvent _wake = new AutoResetEvent(false);
		private readonly ManualResetEvent _stop = new ManualResetEvent(false);
		private Thread _thread;
		private volatile bool _running;
		private bool _disposed;

		protected NsThreadRunner(string name, Guid engineGuid)
		{
			Name = name;
			EngineGuid = engineGuid;
			Options = EThreadRunnerOptions.DefaultIdleRunner;
			WaitTimeout = Timeout.Infinite;
		}

		public string Name { get; private set; }

		public Guid EngineGuid { get; private set; }

		public EThreadRunnerOptions Options { get; set; }

		/// <summary>
		/// Milliseconds to wait for an event before a pass runs anyway.
		/// </summary>
		public int WaitTimeout { get; set; }

		/// <summary>
		/// The index of the handle that ended the last wait, or WaitHandle.WaitTimeout.
		/// </summary>
		public int WaitResult { get; private set; }

		protected WaitHandle WakeEvent
		{
			get { return _wake; }
		}

		public bool IsRunning
		{
			get { return _running; }
		}

		/// <summary>
		/// True once Stop was asked; the runner then does no more work.
		/// </summary>
		public bool IsDisabled
		{
			get { return _stop.WaitOne(0); }
		}

		public virtual bool IsPaused
		{
			get { return false; }
		}

		public void Run()
		{
			Run(true);
		}

		/// <summary>
		/// Starts the thread unless it runs already (a background thread does not keep the process alive) and wakes it.
		/// </summary>
		public void Run(bool background)
		{
			lock (_sync)
			{
				if (_thread == null || !_thread.IsAlive)
				{
					_stop.Reset();
					_thread = new Thread(WorkLoop) { Name = Name, IsBackground = background };
					_running = true;
					_thread.Start();
				}
			}
			_wake.Set();
		}

		/// <summary>
		/// Has the running thread do a pass now.
		/// </summary>
		public void WakeUp()
		{
			_wake.Set();
		}

		/// <summary>
		/// Asks the thread to end and waits up to the timeout for it; with dispose the runner's resources are freed too.
		/// </summary>
		public bool Stop(int timeoutMs, bool dispose)
		{
			Thread thread;
			lock (_sync)
				thread = _thread;
			_stop.Set();
			bool ended = thread == null || thread.Join(timeoutMs);
			if (dispose)
				Dispose();
			return ended;
		}

		/// <summary>
		/// The handles the thread waits on; the first terminatingEvents of them end it.
		/// </summary>
		protected virtual WaitHandle[] BuildWaiters(out int terminatingEvents)
		{
			terminatingEvents = 1;
			return new WaitHandle[] { ProfilingPerformance.ShutdownEvent, _wake };
		}

		protected virtual void HandleStart() { }

		protected abstract void PerformWork();

		protected virtual void PerformWorkDone() { }

		protected virtual void HandleExit() { }

		private void WorkLoop()
		{
			try
			{
				try
				{
					HandleStart();
				}
				catch (Exception ex)
				{
					ReportFailure("start", ex);
				}
				int terminating;
				WaitHandle[] waiters = BuildWaiters(out terminating);
				var handles = new WaitHandle[waiters.Length + 1];
				handles[0] = _stop;
				Array.Copy(waiters, 0, handles, 1, waiters.Length);
				while (true)
				{
					int index = WaitHandle.WaitAny(handles, WaitTimeout);
					if (index == 0)
						break;
					WaitResult = index == WaitHandle.WaitTimeout ? WaitHandle.WaitTimeout : index - 1;
					if (WaitResult != WaitHandle.WaitTimeout && WaitResult < terminating)
						break;
					if (IsPaused || ((Options & EThreadRunnerOptions.ThrottlingPauseIfShutdsowning) != 0 && ProfilingPerformance.IsShuttingDown))
						continue;
					try
					{
						PerformWork();
					}
					catch (Exception ex)
					{
						ReportFailure("a pass", ex);
					}
					finally
					{
						PerformWorkDone();
					}
				}
			}
			finally
			{
				_running = false;
				HandleExit();
			}
		}

		private void ReportFailure(string step, Exception ex)
		{
			if ((Options & EThreadRunnerOptions.ExceptionTracking) != 0)
				EventLog.ReportException(Name + " failed " + step + ".", "NsThreadRunner", ex);
			else
				EventLog.ReportWarning(Name + " failed " + step + ": " + ex.Message, "NsThreadRunner");
		}

		public void Dispose()
		{
			if (_disposed)
				return;
			_disposed = true;
			Dispose(true);
		}

		protected virtual void Dispose(bool disposing)
		{
		}
	}
}
