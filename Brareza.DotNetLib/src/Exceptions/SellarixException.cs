using System;
using System.Runtime.Serialization;

namespace Brareza.DotNetLib.Exceptions
{
	[Serializable]
	internal class SellarixException : Exception, ISellarixException
	{
		public SellarixException(string message)
			: base(message)
		{
		}

		public SellarixException(string message, Exception innerException)
			: base(message, innerException)
		{
		}

		protected SellarixException(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
		}

		public bool IsReported { get; set; }
	}
}
