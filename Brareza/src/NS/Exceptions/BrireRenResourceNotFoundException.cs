using System;

namespace Brareza.NS.Exceptions
{
	[Serializable]
	public class BrireRenResourceNotFoundException : BrireRenException
	{
		public BrireRenResourceNotFoundException() : base() { }
	}
}
