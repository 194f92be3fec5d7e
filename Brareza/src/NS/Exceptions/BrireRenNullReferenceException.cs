using System;
using System.Runtime.Serialization;

namespace Brareza.NS.Exceptions
{
	[Serializable]
	public class BrireRenNullReferenceException : BrireRenException
	{
		public BrireRenNullReferenceException() : base() { }

		public BrireRenNullReferenceException(string message) : base(message) { }

		public BrireRenNullReferenceException(string message, Exception inner) : base(message, inner) { }

		protected BrireRenNullReferenceException(SerializationInfo info, StreamingContext context) : base(info, context) { }
	}
}
