using System;

namespace Brareza.TaskManagement.ClientTask.Platforms
{
	/// <summary>
	/// This exception is thrown when some part of the platform cannot be validated because of some configuration. It can be used
	/// to report errors in the configuration.
	/// </summary>
	[Serializable]
	public class PlatformValidationException : ApplicationException
	{
		/// <summary>
		/// Without a message, the base class supplies its default text.
		/// </summary>
		public PlatformValidationException() {}
		public PlatformValidationException(string message) : base (message) {}
		/// <summary>
		/// Wrap the underlying failure as InnerException so the configuration error keeps its
		/// original cause.
		/// </summary>
		public PlatformValidationException(string message, Exception inner) : base (message, inner) {}
	}
}
