using System;
using System.Runtime.Serialization;

namespace Brareza.NS.Exceptions
{
	/// <summary>
	/// Base of the exceptions an item throws to a web service caller with its own message.
	/// </summary>
	[Serializable]
	public class BrireRenCustomSoapException : BrireRenException
	{
		public BrireRenCustomSoapException()
		{
		}

		public BrireRenCustomSoapException(string message) : base(message)
		{
		}

		protected BrireRenCustomSoapException(SerializationInfo info, StreamingContext context) : base(info, context)
		{
		}
	}
}
