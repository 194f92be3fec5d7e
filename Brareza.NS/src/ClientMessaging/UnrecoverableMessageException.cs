using System;
using System.Runtime.Serialization;
using Brareza.NS.Exceptions;

namespace Brareza.NS.ClientMessaging
{
	/// <summary>
	/// An exception indicating an unrecoverable failure to deliver an Brireren message. Something is fundamentally wrong with the message, the route
	/// to the receiver, or the receiving endpoint itself.
	/// </summary>
	[Serializable]
	internal class UnrecoverableMessageException : BrireRenException
	{
		public UnrecoverableMessageException(string message) : base(message)
		{
		}

		/// <summary>
		/// Keeps the underlying failure as the inner exception, so callers can still see the
		/// original cause.
		/// </summary>
		public UnrecoverableMessageException(string message, Exception inner) : base(message, inner)
		{
		}

		/// <summary>
		/// Rebuilds the exception from serialized data. Every subclass chains to this constructor,
		/// so removing it would stop the derived types from crossing serialization boundaries.
		/// </summary>
		protected UnrecoverableMessageException(SerializationInfo info, StreamingContext context) : base(info, context)
		{
		}
	}

}
