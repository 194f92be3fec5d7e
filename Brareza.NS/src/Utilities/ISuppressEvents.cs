namespace Brareza.NS.Utilities
{
	/// <summary>
	/// Summary description for ISuppressEvents.
	/// </summary>
	internal interface ISuppressEvents
	{
		/// <summary>
		/// A settable flag, so callers turn it on and off themselves.
		/// </summary>
		bool EventsSuppressed { get; set;}
	}
}
