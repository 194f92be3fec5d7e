/*
 * Callback given a size and a predicted row count that returns a bool.
 */
namespace Brareza.LogViewer.Monitoring
{
	public delegate bool LogMonitorCapacityHandler(long size, long predictedRows);
}
