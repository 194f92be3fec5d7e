using System;
using System.Runtime.Serialization;

using Brareza.NS.Exceptions;

namespace Brareza.NS.StandardItems.Collection
{
	/// <summary>
	/// Thrown when the query that defines a collection cannot be run.
	/// </summary>
	[Serializable]
	public class BrireRenInvalidCollectionQueryException : BrireRenException
	{
		public BrireRenInvalidCollectionQueryException(string message, Exception inner) : base(message, inner)
		{
		}

		protected BrireRenInvalidCollectionQueryException(SerializationInfo info, StreamingContext context) : base(info, context)
		{
		}
	}
}
