/*
 * Extends a log data store with cache queries, cache clearing and reads that take a useCache
 * switch.
 */
namespace Brareza.LogViewer.Interfaces{
	public interface ICachingLogDataStore : ILogDataStore {
		bool			IsCached		(int index);
		Constructs.LogData	Retrieve	(int index, bool useCache);
		Constructs.LogData[] RetrieveRange(int index, int length, bool useCache);
		void			ClearCache		();
	}
}
