using System;

namespace Brareza.NS.ContextManagement
{
	/// <summary>
	/// Where the work running on this thread reports its progress (a percent and a message), e.g. a task the item task
	/// manager runs. Contexts nest; disposing one returns to the outer one.
	/// </summary>
	public sealed class ProgressContext : IDisposable
	{
		[ThreadStatic]
		private static ProgressContext _current;

		private readonly ProgressContext _outer;
		private Progress _progress;
		private bool _disposed;

		public event ProgressEvent ProgressChanged;

		public ProgressContext()
		{
			_outer = _current;
			_current = this;
		}

		public static ProgressContext CurrentContext
		{
			get { return _current; }
		}

		/// <summary>
		/// The thread's context; InvalidOperationException when none is open.
		/// </summary>
		public static ProgressContext GetContext()
		{
			ProgressContext context = _current;
			if (context == null)
				throw new InvalidOperationException("No progress context is open on this thread.");
			return context;
		}

		public Progress Progress
		{
			get { return _progress; }
			set
			{
				_progress = value;
				ProgressChanged?.Invoke(value);
			}
		}

		/// <summary>
		/// Reports to the thread's context, if one is open.
		/// </summary>
		public static void ReportProgress(string message, int percentCompleted)
		{
			ProgressContext context = _current;
			if (context != null)
				context.Progress = new Progress(percentCompleted, message);
		}

		public void Dispose()
		{
			if (_disposed)
				return;
			_disposed = true;
			if (_current == this)
				_current = _outer;
		}
	}
}
