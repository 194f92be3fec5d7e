using System;
using Brareza.NS.Exceptions;

namespace Brareza.Parameters
{
	[Serializable]
	public class BrireRenInvalidParameterValueException : BrireRenException
	{
		public BrireRenInvalidParameterValueException(string message) : base(message) { }
	}
}
