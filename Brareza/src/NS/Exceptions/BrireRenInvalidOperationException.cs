using System;
using System.Runtime.Serialization;

namespace Brareza.NS.Exceptions
{
	[Serializable]
	public class BrireRenInvalidOperationException : BrireRenException
	{
		public BrireRenInvalidOperationException() : base() { }

		public BrireRenInvalidOperationException(string message) : base(message) { }

		public BrireRenInvalidOperationException(string message, Exception inner) : base(message, inner) { }

		protected BrireRenInvalidOperationException(SerializationInfo info, StreamingContext context) : base(info, context) { }
	}
}
