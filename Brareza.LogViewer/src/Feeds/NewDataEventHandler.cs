/*
 * Callback carrying raw bytes from a log feed, with the remote host and a position offset.
 */
namespace Brareza.LogViewer.Feeds
{
	public delegate void NewDataEventHandler(LogFeed sender, byte[] data, string remoteHost, long positionSeed);
}
