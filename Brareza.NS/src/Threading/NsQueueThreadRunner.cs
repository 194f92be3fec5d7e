using System;
using System.Collections.Concurrent;
using System.Threading;

namespace Brareza.NS.Threading
{
	/// <summary>
	/// Runs PerformWork for each queued request, in order, on one thread of its own; requests wait while IsPaused.
	/// </summary>
	public abstract class NsQueueThreadRunner<T>
	{
		private readonly BlockingCollection<T> _queue = new BlockingCollection<T>();
		private readonly object _sync = new object();
		private readonly string _name;
		private readonly Guid _engineGuid;
		private Thread _thread;

		protected NsQueueThreadRunner(string name, Guid engineGuid)
		{
			_name = name;
			_engineGuid = engineGuid;
		}

		public string Name
		{
			get { return _name; }
		}

		public Guid EngineGuid
		{
			get { return _engineGuid; }
		}

		public virtual bool IsPaused
		{
			get { return false; }
		}

		protected abstract void PerformWork(T request);

		/// <summary>
		/// Starts the worker thread unless it runs already; a background thread does not keep the process alive.
		/// </summary>
		public void Run(bool background)
		{
			lock (_sync)
			{
				if (_thread != null)
					return;
				_thread = new Thread(WorkLoop) { Name = _name, IsBackground = background };
				_thread.Start();
			}
		}

		/// <summary>
		/// Queues the request, waiting up to timeoutMs for room; false when it could not be queued.
		/// </summary>
		public bool Enqueue(T request, int timeoutMs)
		{
			return _queue.TryAdd(request, timeoutMs);
		}

		private void WorkLoop()
		{
			foreach (T request in _queue.GetConsumingEnumerable())
			{
				while (IsPaused)
					Thread.Sleep(1000);
				PerformWork(request);
			}
		}
	}
}
