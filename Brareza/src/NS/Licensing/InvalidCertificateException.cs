/*
 * Signals an invalid certificate and adds nothing to its base exception; each constructor forwards
 * to the matching base constructor.
 */
using System;
using Brareza.NS.Exceptions;

namespace Brareza.NS.Licensing
{
	/// <summary>
	/// Summary description for InvalidCertificateException.
	/// </summary>
	[Serializable()]
	public class InvalidCertificateException : BrireRenException
	{
		public InvalidCertificateException()
		{
		}

		public InvalidCertificateException(string message)
			: base(message)
		{
		}

		public InvalidCertificateException(string message, Exception ex)
			: base(message, ex)
		{
		}

		/// <summary>
		/// Used when a serialized copy of the exception is read back.
		/// </summary>
		protected InvalidCertificateException(
			System.Runtime.Serialization.SerializationInfo info,
			System.Runtime.Serialization.StreamingContext context)
			: base(info, context)
		{
		}
	}
}
