using System;

namespace Brareza.Diagnostics.Exceptions
{
	/// <summary>
	/// Base exception of the diagnostics library. A subclass that knows an error text which does
	/// not depend on where it was thrown returns it from IsLocationIndependentError.
	/// </summary>
	[Serializable]
	public class DiagnosticsException : Exception
	{
		public DiagnosticsException(string message) : base(message)
		{
		}

		public DiagnosticsException(string message, Exception innerException) : base(message, innerException)
		{
		}

		public virtual bool IsLocationIndependentError(out string error)
		{
			error = null;
			return false;
		}
	}
}
