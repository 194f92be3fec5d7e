using System;
using System.Runtime.Serialization;

namespace Brareza.NS.Exceptions
{
	[Serializable]
	public class DeleteChildItemException : BrireRenException
	{
		public DeleteChildItemException() : base() { }

		public DeleteChildItemException(string message) : base(message) { }

		public DeleteChildItemException(string message, Exception inner) : base(message, inner) { }

		protected DeleteChildItemException(SerializationInfo info, StreamingContext context) : base(info, context) { }
	}
}
