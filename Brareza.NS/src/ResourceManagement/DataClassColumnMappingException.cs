using System;
using System.Runtime.Serialization;
using Brareza.NS.Exceptions;

namespace Brareza.NS.ResourceManagement
{
	[Serializable]
	public class DataClassColumnMappingException : BrireRenException
	{
		public DataClassColumnMappingException() : base() { }

		public DataClassColumnMappingException(string message) : base(message) { }

		public DataClassColumnMappingException(string message, Exception inner) : base(message, inner) { }

		protected DataClassColumnMappingException(SerializationInfo info, StreamingContext context) : base(info, context) { }
	}
}
