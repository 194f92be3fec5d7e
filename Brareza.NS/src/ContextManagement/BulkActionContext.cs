using System;
using System.Collections.Generic;

namespace Brareza.NS.ContextManagement
{
	// Groups the actions of one bulk operation on the current thread: nested uses share the context, and the actions queued with RunOnceLater run once each when the outermost use ends.
	public sealed class BulkActionContext : IDisposable
	{
		[ThreadStatic]
		private static BulkActionContext t_current;

		private readonly List<KeyValuePair<string, ActionCallback>> _actions = new List<KeyValuePair<string, ActionCallback>>();
		private int _references;

		public string Action { get; private set; }

		// Opens a context for the action, or joins the one already open on this thread.
		public static BulkActionContext Start(string action)
		{
			BulkActionContext context = t_current;
			if (context == null)
				t_current = context = new BulkActionContext { Action = action };
			context._references++;
			return context;
		}

		public static BulkActionContext Use(string action)
		{
			return Start(action);
		}

		// Queues the callback to run when the context ends; a second callback under the same key is dropped.
		public void RunOnceLater(string key, ActionCallback callback)
		{
			foreach (KeyValuePair<string, ActionCallback> queued in _actions)
				if (queued.Key == key)
					return;
			_actions.Add(new KeyValuePair<string, ActionCallback>(key, callback));
		}

		public void Dispose()
		{
			if (--_references > 0)
				return;
			t_current = null;
			foreach (KeyValuePair<string, ActionCallback> queued in _actions)
				queued.Value();
		}
	}
}
