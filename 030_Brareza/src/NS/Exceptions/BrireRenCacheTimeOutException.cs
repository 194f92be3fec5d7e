using System;
using System.Runtime.Serialization;

namespace Brareza.NS.Exceptions
{
	[Serializable]
	public class BrireRenCacheTimeOutException : BrireRenException
	{
		public enum E_CACHE_TYPE
		{
			BRIREREN_CACHE_GENERAL,
			Global,
			E_REPORT_CACHE_TIMEOUT,
		}

		private E_CACHE_TYPE m_cacheType = E_CACHE_TYPE.BRIREREN_CACHE_GENERAL;

		public BrireRenCacheTimeOutException() : base() { }

		public BrireRenCacheTimeOutException(E_CACHE_TYPE cacheType, string message) : base(message) { m_cacheType = cacheType; }

		protected BrireRenCacheTimeOutException(SerializationInfo info, StreamingContext context) : base(info, context) { }

		public E_CACHE_TYPE CacheType
		{
			get { return m_cacheType; }
		}
	}
}
