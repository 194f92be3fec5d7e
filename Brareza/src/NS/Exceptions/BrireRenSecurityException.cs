using System;
using System.Runtime.Serialization;

namespace Brareza.NS.Exceptions
{
	[Serializable]
	public class BrireRenSecurityException : BrireRenException
	{
		public BrireRenSecurityException() : base() { }

		public BrireRenSecurityException(string message) : base(message) { }

		public BrireRenSecurityException(string message, Exception inner) : base(message, inner) { }

		protected BrireRenSecurityException(SerializationInfo info, StreamingContext context) : base(info, context) { }
	}
}
