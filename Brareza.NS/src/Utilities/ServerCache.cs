using System;
using System.Collections.Generic;
using System.Linq;

namespace Brareza.NS.Utilities
{
	/// <summary>
	/// The web server's cache of sub-caches (one per session or page), each dropped whole once it
	/// goes unused for longer than the timeout its entries were stored with (a zero timeout never expires).
	/// </summary>
	public class ServerCache
	{
		protected class Entry
		{
			public object Data;
			public DateTime LastUsed;
		}

		protected class SubCache
		{
			public readonly Dictionary<string, Entry> Entries = new Dictionary<string, Entry>();
			public TimeSpan Timeout;
			public DateTime LastUsed;
		}

		private static readonly ServerCache s_instance = new ServerCache();
		protected readonly Dictionary<string, SubCache> m_subCaches = new Dictionary<string, SubCache>();

		public static ServerCache GetInterface
		{
			get { return s_instance; }
		}

		public void Add( string subCacheKey, string dataKey, object data, TimeSpan timeout )
		{
			Add( subCacheKey, dataKey, data, timeout, 0 );
		}

		/// <summary>
		/// Stores an entry; with an item limit above zero the least recently used entries go until the sub-cache holds no more than the limit.
		/// </summary>
		public void Add( string subCacheKey, string dataKey, object data, TimeSpan timeout, int itemLimit )
		{
			lock ( m_subCaches )
			{
				SubCache sub = GetSubCache( subCacheKey, true );
				if ( timeout > sub.Timeout )
					sub.Timeout = timeout;
				sub.Entries[dataKey] = new Entry { Data = data, LastUsed = DateTime.Now };
				while ( itemLimit > 0 && sub.Entries.Count > itemLimit )
					sub.Entries.Remove( sub.Entries.Where( e => e.Key != dataKey ).OrderBy( e => e.Value.LastUsed ).First().Key );
			}
		}

		/// <summary>
		/// Returns the entry, or null; every read renews the sub-cache's expiry, so an empty key only keeps it alive.
		/// </summary>
		public object RetrieveData( string subCacheKey, string dataKey )
		{
			lock ( m_subCaches )
			{
				SubCache sub = GetSubCache( subCacheKey, false );
				Entry entry;
				if ( sub == null || !sub.Entries.TryGetValue( dataKey, out entry ) )
					return null;
				entry.LastUsed = sub.LastUsed;
				return entry.Data;
			}
		}

		public bool Remove( string subCacheKey, string dataKey )
		{
			lock ( m_subCaches )
			{
				SubCache sub = GetSubCache( subCacheKey, false );
				return sub != null && sub.Entries.Remove( dataKey );
			}
		}

		public bool Contains( string subCacheKey )
		{
			lock ( m_subCaches )
				return GetSubCache( subCacheKey, false ) != null;
		}

		public bool Contains( string subCacheKey, string dataKey )
		{
			lock ( m_subCaches )
			{
				SubCache sub = GetSubCache( subCacheKey, false );
				return sub != null && sub.Entries.ContainsKey( dataKey );
			}
		}

		/// <summary>
		/// Finds (or creates) a live sub-cache and marks it used; expired sub-caches are dropped first. Callers hold the lock.
		/// </summary>
		protected SubCache GetSubCache( string subCacheKey, bool create )
		{
			DateTime now = DateTime.Now;
			foreach ( string key in m_subCaches.Where( s => s.Value.Timeout > TimeSpan.Zero && now - s.Value.LastUsed > s.Value.Timeout ).Select( s => s.Key ).ToList() )
				m_subCaches.Remove( key );
			SubCache sub;
			if ( !m_subCaches.TryGetValue( subCacheKey, out sub ) )
			{
				if ( !create )
					return null;
				sub = new SubCache();
				m_subCaches[subCacheKey] = sub;
			}
			sub.LastUsed = now;
			return sub;
		}
	}
}
