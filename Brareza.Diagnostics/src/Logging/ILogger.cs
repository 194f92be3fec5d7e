namespace Brareza.Diagnostics.Logging
{
	/// <summary>
	/// A logger that takes over every report of EventLog once it is set as EventLog.Logger.
	/// </summary>
	public interface ILogger
	{
		int ReportEvent(int severity, string source, string message);
	}
}
