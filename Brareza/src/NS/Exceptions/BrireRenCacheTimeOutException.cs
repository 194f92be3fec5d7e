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

		public BrireRenCacheTimeOutException() : base() { }

		public BrireRenCacheTimeOutException(E_CACHE_TYPE cacheType, string message) : base(message) { }

		protected BrireRenCacheTimeOutException(SerializationInfo info, StreamingContext context) : base(info, context) { }
	}
}
