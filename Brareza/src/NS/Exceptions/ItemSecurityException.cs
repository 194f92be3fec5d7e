using System;

namespace Brareza.NS.Exceptions
{
	/// <summary>
	/// Access to an item is denied to the caller.
	/// </summary>
	[Serializable]
	public class ItemSecurityException : BrireRenSecurityException
	{
		public ItemSecurityException(string message) : base(message) { }
	}
}
