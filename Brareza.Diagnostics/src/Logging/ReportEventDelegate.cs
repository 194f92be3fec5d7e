namespace Brareza.Diagnostics.Logging
{
	/// <summary>
	/// Writes one report to the log; the same shape as EventLog.BrireRenReportEvent.
	/// </summary>
	public delegate int ReportEventDelegate(int severity, string source, string message);
}
