using System.Collections;

namespace Brareza.NS.Caching
{
	/// <summary>
	/// Summary description for ICacheStorage.
	/// </summary>
	/// <remarks>The interface is very simliar to that of IDictionary, with the exception that the Add method 
	/// only takes in a key-value pair (there is no removal policy attached, that is the job of the CacheScavengingAlgorithm
	/// algorithm used). All the functions involved do not need to be thread-safe since the calls to them are contained with
	/// thread locking behavior.</remarks>
	[System.Obsolete("This will be removed or made internal to the platform.")]
	public interface ICacheStorage:IEnumerable
	{
		/// <summary>
		/// Implementations do not need locking of their own, since callers hold SyncRoot around
		/// every call.
		/// </summary>
		void Init(int maxCacheItems);
		
		void Add(string key, object data);
		void Remove(string key);
		void Clear();
		
		/// <summary>
		/// Returns a CacheItem wrapper, not the raw object that was passed to Add.
		/// </summary>
		CacheItem Get(string key);
		
		int Count{get;}
		bool Contains(string key);

		/// "Public" wrappers surrounding the classes can access this for thread locking.
		object SyncRoot{
			get;
		}
	}

}
