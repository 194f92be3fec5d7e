using System;
using System.Runtime.Serialization;
using Brareza.NS.Exceptions;

namespace Brareza.NS.StandardItems.ItemActions
{
	/// <summary>
	/// Thrown when an item action's URL, with the item guids appended, is too long to use.
	/// </summary>
	[Serializable]
	public class UrlMaxLengthExceededException : BrireRenException
	{
		public UrlMaxLengthExceededException(string message) : base(message)
		{
		}

		protected UrlMaxLengthExceededException(SerializationInfo info, StreamingContext context) : base(info, context)
		{
		}
	}
}
