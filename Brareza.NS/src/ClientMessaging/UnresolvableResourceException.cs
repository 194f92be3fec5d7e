using System;
using System.Runtime.Serialization;
using Brareza.NS.Exceptions;

namespace Brareza.NS.ClientMessaging
{
	/// <summary>
	/// An exception indicating an unrecoverable failure to deliver an Brireren message. The Message resource could not found at the URI specified in the config file, 
	/// meaning there is nothing to deliver to. 
	/// </summary>
	[Serializable]
	internal class UnresolvableResourceException : UnrecoverableMessageException
	{
		public UnresolvableResourceException(string message) : base(message)
		{
		}

		/// <summary>
		/// Keeps the failed resolution attempt as the inner exception, so its cause stays visible
		/// once retrying stops.
		/// </summary>
		public UnresolvableResourceException(string message, Exception inner) : base(message, inner)
		{
		}

		/// <summary>
		/// Passes the serialized state to the base class. This type adds no fields, so the base
		/// restores everything.
		/// </summary>
		protected UnresolvableResourceException(SerializationInfo info, StreamingContext context) : base(info, context)
		{
		}
	}
}
