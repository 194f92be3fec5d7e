using System;
using System.Runtime.Serialization;

namespace Brareza.NS.Exceptions
{
	[Serializable]
	public class BrireRenUnauthorizedAccessException : BrireRenException
	{
		public BrireRenUnauthorizedAccessException() : base() { }

		public BrireRenUnauthorizedAccessException(string message) : base(message) { }

		public BrireRenUnauthorizedAccessException(string message, Exception inner) : base(message, inner) { }

		protected BrireRenUnauthorizedAccessException(SerializationInfo info, StreamingContext context) : base(info, context) { }
	}
}
