namespace Brareza.NS.Serialization
{
	using System;
	using System.Collections;

	/// <summary>
	/// The SerializationContext Class provides information
	/// that is needed in the process of serialization.
	/// </summary>
	public class SerializationContext
		: IDisposable
	{
		static private readonly SerializationContext Context = new SerializationContext();

		[ThreadStatic]
		private static SerializationContext _current;

		private readonly SerializationContext _outer;
		private readonly bool _pushed;
		private readonly SerializationScope _scope;
		private readonly System.Collections.Generic.Dictionary<string, object> _state = new System.Collections.Generic.Dictionary<string, object>();
		private bool _importing;

		private SerializationContext()
		{
			_scope = SerializationScope.Database;
		}

		private SerializationContext(SerializationScope scope, bool push)
		{
			_scope = scope;
			if (push)
			{
				_outer = _current;
				_current = this;
				_pushed = true;
			}
		}

		/// <summary>
		/// Ends a context that SetContext opened; the one outside it applies again.
		/// </summary>
		public void Dispose()
		{
			if (_pushed && _current == this)
				_current = _outer;
		}

		/// <summary>
		/// Serializes in the given scope on this thread until the returned context is disposed.
		/// </summary>
		public static SerializationContext SetContext(SerializationScope scope)
		{
			return new SerializationContext(scope, true);
		}

		/// <summary>
		/// As SetContext, but only when no context is open; inside one the open context stays.
		/// </summary>
		public static SerializationContext SetContextDefault(SerializationScope scope)
		{
			return new SerializationContext(scope, _current == null);
		}

		public SerializationScope Scope
		{
			get { return _scope; }
		}

		public static bool IsScope(params SerializationScope[] scopes)
		{
			return Array.IndexOf(scopes, GetContext().Scope) >= 0;
		}

		public static bool IsMode(params SerializationMode[] modes)
		{
			return Array.IndexOf(modes, GetContext().Mode) >= 0;
		}

		public static bool IsInstallOrUpgrade()
		{
			return IsMode(SerializationMode.Install, SerializationMode.Upgrade);
		}

		/// <summary>
		/// Keeps a value under the key for the current context (null removes it), e.g. a property kept across an import.
		/// </summary>
		public static void SaveState(string key, object value)
		{
			var state = GetContext()._state;
			if (value == null)
				state.Remove(key);
			else
				state[key] = value;
		}

		public static object RestoreState(string key)
		{
			object value;
			return GetContext()._state.TryGetValue(key, out value) ? value : null;
		}

		/// <summary>
		/// True while an item is being read from XML on this thread.
		/// </summary>
		public static bool IsImporting()
		{
			return GetContext()._importing;
		}

		/// <summary>
		/// Marks the current context as importing until the returned object is disposed.
		/// </summary>
		public static IDisposable EnterImport()
		{
			// Without an open context one is opened for this thread, so the shared default is never marked.
			return _current == null ? new ImportScope(new SerializationContext(SerializationScope.Database, true), true) : new ImportScope(_current, false);
		}

		private sealed class ImportScope : IDisposable
		{
			private readonly SerializationContext _context;
			private readonly bool _was, _ownsContext;

			public ImportScope(SerializationContext context, bool ownsContext)
			{
				_context = context;
				_ownsContext = ownsContext;
				_was = context._importing;
				context._importing = true;
			}

			public void Dispose()
			{
				_context._importing = _was;
				if (_ownsContext)
					_context.Dispose();
			}
		}

		/// <summary> dummy full import check </summary>
		public static bool IsFullImport()
		{
		    return true;
		}

		[ThreadStatic]
		private static int _hashingDepth;

		/// <summary>
		/// True while an item's state is being serialized to compute its hash on this thread.
		/// </summary>
		public static bool IsHashing()
		{
			return _hashingDepth > 0;
		}

		/// <summary>
		/// Marks this thread as hashing until the returned object is disposed.
		/// </summary>
		public static IDisposable EnterHashing()
		{
			_hashingDepth++;
			return new HashingScope();
		}

		private sealed class HashingScope : IDisposable
		{
			private bool _disposed;

			public void Dispose()
			{
				if (!_disposed)
				{
					_disposed = true;
					_hashingDepth--;
				}
			}
		}

        public static SerializationContext GetContext()
        {
            return _current ?? Context;
        }

		/// <summary> Dummy mode</summary>
		public SerializationMode Mode
		{
			get
			{
				return SerializationMode.Install;
			}
		}

		/// <summary>
		/// This property allows for persisting custom information during serialization.
		/// </summary>
		public Hashtable Parameters
		{
			get
			{
				// A context SetContextDefault opened inside another one shares the open one's parameters.
				return (!_pushed && _current != null ? _current : this)._parameters;
			}
		}

		private readonly Hashtable _parameters = new Hashtable()
                           {
                               {"SqlObjectResetConnectionSettings", true}
                           };

		// Sets a parameter that replication of the items serialized in this context reads.
		public void SetReplicationParameter(string name, object value)
		{
			Parameters[name] = value;
		}
	}
}
