using System;
using System.Runtime.InteropServices;
using System.Runtime.Serialization;

namespace Brareza.NS.Exceptions
{
	/// <summary>
	/// A failure reported by the server with one of its ErrorCode values.
	/// </summary>
	[Serializable]
	public class NSComException : COMException
	{
		public NSComException(string message, int errorCode) : base(message, errorCode) { }

		public NSComException(string message, int errorCode, Exception inner) : base(message, inner)
		{
			HResult = errorCode;
		}

		protected NSComException(SerializationInfo info, StreamingContext context) : base(info, context) { }
	}
}
