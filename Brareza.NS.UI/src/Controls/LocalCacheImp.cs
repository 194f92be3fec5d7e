using System;
using System.Web;
using System.Web.Caching;

using Brareza.NS.Exceptions;

namespace Brareza.NS.UI.Controls
{
	/// <summary>
	/// The page and session cache kept in this web server's own memory, in place of the hosted global cache.
	/// </summary>
	public class LocalCacheImp : BaseCacheImpNormal
	{
		public LocalCacheImp(string strSessionID) : base(BaseCacheImpWithOutIndexer.SessionGuid, strSessionID)
		{
		}

		public LocalCacheImp(Guid pageGuid, string strSessionID) : base(pageGuid, strSessionID)
		{
		}

		public override void ThrowCacheTimeOutException()
		{
			throw new BrireRenCacheTimeOutException( BrireRenCacheTimeOutException.E_CACHE_TYPE.BRIREREN_CACHE_GENERAL, @"Cache Timed Out");
		}

		private string EntryKey( string strDataKey )
		{
			return SubCacheKey + ":" + strDataKey;
		}

		public void Add( string strDataKey, object data )
		{
			this[strDataKey] = data;
		}

		public bool Remove( string strDataKey )
		{
			return HttpRuntime.Cache.Remove( EntryKey( strDataKey ) ) != null;
		}

		public bool Contains( string strDataKey )
		{
			return HttpRuntime.Cache.Get( EntryKey( strDataKey ) ) != null;
		}

		public override object this[string strDataKey]
		{
			get { return HttpRuntime.Cache.Get( EntryKey( strDataKey ) ); }
			set
			{
				// A null value removes the entry, since the cache holds no nulls.
				if ( value == null )
				{
					Remove( strDataKey );
					return;
				}
				TimeSpan timeout = m_nSessionTimeout > 0 ? TimeSpan.FromMinutes( m_nSessionTimeout ) : Cache.NoSlidingExpiration;
				HttpRuntime.Cache.Insert( EntryKey( strDataKey ), value, null, Cache.NoAbsoluteExpiration, timeout );
			}
		}
	}
}
