using System;
using System.Collections.Generic;

namespace Brareza.NS.Installation
{
	/// <summary>
	/// Names the installation operation running on this thread while it is alive, so errors can tell what was being installed.
	/// Contexts nest; disposing one ends it.
	/// </summary>
	public sealed class InstallOperationContext : IDisposable
	{
		[ThreadStatic]
		private static List<InstallOperationContext> _current;

		private readonly string _operation;

		public InstallOperationContext(string operation)
		{
			_operation = operation;
			if (_current == null)
				_current = new List<InstallOperationContext>();
			_current.Add(this);
		}

		public string Operation
		{
			get { return _operation; }
		}

		public void Dispose()
		{
			if (_current != null)
				_current.Remove(this);
		}

		/// <summary>
		/// The operations running on this thread, outermost first, each preceded by the separator; empty when none runs.
		/// </summary>
		public static string CurrentOperations(string separator)
		{
			if (_current == null || _current.Count == 0)
				return string.Empty;
			var sb = new System.Text.StringBuilder();
			foreach (InstallOperationContext context in _current)
				sb.Append(separator).Append(context._operation);
			return sb.ToString();
		}
	}
}
