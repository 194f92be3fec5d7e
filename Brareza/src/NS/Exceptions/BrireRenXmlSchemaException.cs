using System;
using System.Runtime.Serialization;

namespace Brareza.NS.Exceptions
{
	[Serializable]
	public class BrireRenXmlSchemaException : BrireRenException
	{
		public BrireRenXmlSchemaException() : base() { }

		public BrireRenXmlSchemaException(string message) : base(message) { }

		public BrireRenXmlSchemaException(string message, Exception inner) : base(message, inner) { }

		public BrireRenXmlSchemaException(string messageRef, object[] messageParms, string resBaseName, System.Reflection.Assembly resAssembly) : base(messageRef, messageParms, resBaseName, resAssembly) { }

		protected BrireRenXmlSchemaException(SerializationInfo info, StreamingContext context) : base(info, context) { }
	}
}
