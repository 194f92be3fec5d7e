using System;
using System.Runtime.Serialization;

namespace Brareza.NS.Exceptions
{
	[Serializable]
	public class BrireRenItemNotFoundException : BrireRenException
	{
		public BrireRenItemNotFoundException() : base() { }

		public BrireRenItemNotFoundException(string message) : base(message) { }

		public BrireRenItemNotFoundException(string message, Exception inner) : base(message, inner) { }

		protected BrireRenItemNotFoundException(SerializationInfo info, StreamingContext context) : base(info, context) { }
	}
}
