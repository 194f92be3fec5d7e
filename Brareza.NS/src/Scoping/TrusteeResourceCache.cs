using System;
using System.Data.SqlClient;
using Brareza.Common;
using Brareza.Common.Collections.Generic;
using Brareza.Database;
using Brareza.Profiling;
using Brareza.Profiling.CodeProfiling;

namespace Brareza.NS.Scoping
{
	/// <summary>
	/// One process-wide cache that maps each trustee Guid to many resource Guids, shared by every
	/// caller.
	/// </summary>
	public static class TrusteeResourceCache
	{
		private static object m_syncRoot = new object();
		private static CompressedMultiDictionary<Guid, Guid> m_cache = new Common.Collections.Generic.CompressedMultiDictionary<Guid, Guid>();

		/// <summary>
		/// Flushes out entire cache
		/// </summary>
		public static void Invalidate()
		{
			lock ( m_syncRoot )
			{
				m_cache.Clear();
			}
		}

		/// <summary>
		/// Removes given trustee items from cache
		/// </summary>
		/// <param name="trusteeGuid">Item Guid</param>
		public static void Invalidate( Guid trusteeGuid )
		{
			lock ( m_syncRoot )
			{
				m_cache.Remove( trusteeGuid );
			}
		}

		/// <summary>
		/// Retrieves list of scoped items associated with given trustee
		/// </summary>
		/// <param name="trusteeGuid">Trustee Guid</param>
		/// <returns>list of Guids</returns>
		public static ISet<Guid> GetResources( Guid trusteeGuid )
		{
			// The profiling scope encloses the lock, so the recorded time includes any wait for
			// m_syncRoot.
			using ( CodeProfiler.StartProfiling( "TrusteeResourceCache", "GetResources" ) )
			{
				// locking to prevent update while we are iterating over Set
				lock ( m_syncRoot )
				{
					ISet<Guid> result;
					// When the trustee has no entry, TryGetValue leaves result null, so callers
					// get null rather than an empty set.
					m_cache.TryGetValue( trusteeGuid, out result );

					return result;
				}
			}
		}
	}
}
