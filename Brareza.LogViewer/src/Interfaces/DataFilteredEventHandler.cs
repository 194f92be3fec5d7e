/*
 * Callback raised by a log data store with a version number and an index.
 */
namespace Brareza.LogViewer.Interfaces{
	public delegate void DataFilteredEventHandler(ILogDataStore sender, int ver, int index);
}
