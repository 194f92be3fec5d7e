using System;

namespace Brareza.NS.ContextManagement
{
	/// <summary>
	/// A context of one kind that lives on the current thread for the span of an operation. The
	/// first GetContext of a thread that may create one opens it; nested calls share it, and it
	/// closes when the last of them is disposed.
	/// </summary>
	public abstract class CurrentOperationContext<T> : IDisposable where T : CurrentOperationContext<T>, new()
	{
		[ThreadStatic]
		private static T t_current;

		private int _references;

		public string Operation { get; private set; }

		/// <summary>
		/// The operation of this thread's context, or null when there is none.
		/// </summary>
		protected static string CurrentOperation
		{
			get { return t_current == null ? null : t_current.Operation; }
		}

		/// <summary>
		/// Returns this thread's context; where there is none, a new one for the operation, or null
		/// when only an existing context is asked for.
		/// </summary>
		protected static T GetContext(string operation, bool existingOnly)
		{
			T context = t_current;
			if (context == null)
			{
				if (existingOnly)
				{
					return null;
				}
				context = new T();
				context.Operation = operation;
				t_current = context;
			}
			context._references++;
			return context;
		}

		public void Dispose()
		{
			if (--_references == 0 && ReferenceEquals(t_current, this))
			{
				t_current = null;
			}
		}
	}
}
