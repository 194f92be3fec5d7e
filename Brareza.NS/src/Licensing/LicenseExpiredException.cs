using System;
using System.Runtime.Serialization;
using Brareza.NS.Exceptions;

namespace Brareza.NS.Licensing
{
	// Signals that a licence has expired.
	[Serializable]
	public class LicenseExpiredException : BrireRenException
	{
		public LicenseExpiredException(string message)
			: base(message)
		{
		}

		protected LicenseExpiredException(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
		}
	}
}
