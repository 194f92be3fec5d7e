using System;
using System.Runtime.Serialization;

namespace Brareza.NS.Exceptions
{
	[Serializable]
	public class PrimaryKeyViolationException : BrireRenException
	{
		public PrimaryKeyViolationException() : base() { }

		public PrimaryKeyViolationException(string message) : base(message) { }

		public PrimaryKeyViolationException(string message, Exception inner) : base(message, inner) { }

		protected PrimaryKeyViolationException(SerializationInfo info, StreamingContext context) : base(info, context) { }
	}
}
