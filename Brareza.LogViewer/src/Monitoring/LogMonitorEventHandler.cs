/*
 * Callback that receives a log monitor event argument object.
 */
namespace Brareza.LogViewer.Monitoring
{
	public delegate void LogMonitorEventHandler(LogMonitorEventArgs e);
}
