using System;
using System.Runtime.Serialization;
using Brareza.NS.Exceptions;

namespace Brareza.NS.Licensing
{
	// Signals that a licence is not valid yet: its start date lies ahead.
	[Serializable]
	public class LicenseStartsInFutureException : BrireRenException
	{
		public LicenseStartsInFutureException(string message)
			: base(message)
		{
		}

		protected LicenseStartsInFutureException(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
		}
	}
}
