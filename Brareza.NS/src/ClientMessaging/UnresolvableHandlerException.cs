using System;
using System.Runtime.Serialization;
using Brareza.NS.Exceptions;

namespace Brareza.NS.ClientMessaging
{
	/// <summary>
	/// An exception indicating an unrecoverable failure to deliver an Brireren message. The name of the handler could not be found in the list of handler names
	/// that are mapped to a URI in the .config file.
	/// </summary>
	[Serializable]
	internal class UnresolvableHandlerException : UnrecoverableMessageException
	{
		public UnresolvableHandlerException(string message) : base(message)
		{
		}

		/// <summary>
		/// Keeps the lookup failure as the inner exception alongside the message that names the
		/// missing handler.
		/// </summary>
		public UnresolvableHandlerException(string message, Exception inner) : base(message, inner)
		{
		}

		/// <summary>
		/// Passes the serialized state to the base class. The type adds no fields of its own, so
		/// nothing more needs restoring.
		/// </summary>
		protected UnresolvableHandlerException(SerializationInfo info, StreamingContext context) : base(info, context)
		{
		}
	}

}
