using System;
using System.Runtime.Serialization;
using Brareza.NS.Exceptions;

namespace Brareza.NS.Licensing
{
	/// <summary>
	/// Signals that every licence of a licensing policy is in use.
	/// </summary>
	[Serializable]
	public class LicenseExceededException : BrireRenException
	{
		public LicenseExceededException(string message)
			: base(message)
		{
		}

		protected LicenseExceededException(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
		}
	}
}
