using System;
using System.Runtime.Serialization;

using Brareza.NS.Exceptions;

namespace Brareza.NS.StandardItems.Query
{
	/// <summary>
	/// Thrown when a parameter that lists values has neither fixed values nor a query for them.
	/// </summary>
	[Serializable]
	public class BrireRenNullQueryException : BrireRenException
	{
		public BrireRenNullQueryException(string message) : base(message)
		{
		}

		protected BrireRenNullQueryException(SerializationInfo info, StreamingContext context) : base(info, context)
		{
		}
	}
}
