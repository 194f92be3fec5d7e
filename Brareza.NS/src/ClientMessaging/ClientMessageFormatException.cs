using System;
using System.Runtime.Serialization;
using Brareza.NS.Exceptions;

namespace Brareza.NS.ClientMessaging
{
	/// <summary>
	/// An exception indicating an unrecoverable failure to deliver an Brireren message. The sent message is formatted incorrectly, or not formatted at all.
	/// </summary>
	[Serializable]
	internal class ClientMessageFormatException : UnrecoverableMessageException
	{
		/// <summary>
		/// Deriving from UnrecoverableMessageException lets callers catch every non-retryable
		/// delivery failure with a single catch.
		/// </summary>
		public ClientMessageFormatException(string message) : base(message)
		{
		}

		public ClientMessageFormatException(string message, Exception inner) : base(message, inner)
		{
		}

		/// <summary>
		/// Required for deserialization. Without this constructor, [Serializable] alone cannot
		/// rebuild the exception and deserializing it fails.
		/// </summary>
		protected ClientMessageFormatException(SerializationInfo info, StreamingContext context) : base(info, context)
		{
		}
	}

}
