using System;

namespace Brareza.NS.Exceptions
{
	[Serializable]
	public class BrireRenInvalidXmlSchemaException : BrireRenException
	{
		public BrireRenInvalidXmlSchemaException(string message) : base(message) { }

		public BrireRenInvalidXmlSchemaException(string message, Exception inner) : base(message, inner) { }
	}
}
