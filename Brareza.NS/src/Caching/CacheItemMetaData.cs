using System;


namespace Brareza.NS.Caching
{
	/// <summary>
	/// Metadata describes attributes associated with a particular cached item (key-data)
	/// </summary>
	[Obsolete("This will be removed or made internal to the platform.")]
	public class CacheItemMetaData
	{
		ICacheItemExpiration m_cacheItemExpiration;
		/// <summary>
		/// The default priority is Low, value 0. LfuScavenger treats a missing metadata entry as
		/// Normal instead.
		/// </summary>
		CachedItemPriority m_itemPriority;

		/// <summary>
		/// Gets or sets the expiration object of the item meta data
		/// </summary>
		/// <returns>ICacheItemExpiration object</returns>
		public ICacheItemExpiration Expiration
		{
			get
			{
				return m_cacheItemExpiration;
			}

			set
			{
				m_cacheItemExpiration = value;
			}
		}
		
		public CachedItemPriority Priority
		{
			get
			{
				return m_itemPriority;
			}
			set
			{
				m_itemPriority = value;
			}
		}

		public CacheItemMetaData()
		{
		}

	}
}
