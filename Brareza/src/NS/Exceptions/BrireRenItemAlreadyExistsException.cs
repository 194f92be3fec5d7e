using System;

namespace Brareza.NS.Exceptions
{
	[Serializable]
	public class BrireRenItemAlreadyExistsException : BrireRenException
	{
		public BrireRenItemAlreadyExistsException(string message) : base(message) { }
	}
}
