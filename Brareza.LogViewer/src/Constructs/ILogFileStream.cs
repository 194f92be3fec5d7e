namespace Brareza.LogViewer.Constructs
{
	/// <summary>
	/// Readable log source with a settable Position and a separate PositionSeed offset.
	/// </summary>
	public interface ILogFileStream
	{
		long			Position	{get; set;}
		int				Read();
		long			PositionSeed{get;}		// Position offset in log's file data stream
		int				Year		{get;}
	}
}
