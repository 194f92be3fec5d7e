using System;
using System.Runtime.Serialization;

using Brareza.NS.Exceptions;

namespace Brareza.NS.StandardItems.Collection
{
	/// <summary>
	/// Thrown when the query that defines a collection returns a first column that is no GUID.
	/// </summary>
	[Serializable]
	public class BrireRenInvalidColumnInCollectionQueryException : BrireRenInvalidCollectionQueryException
	{
		public BrireRenInvalidColumnInCollectionQueryException(string message, Exception inner) : base(message, inner)
		{
		}

		protected BrireRenInvalidColumnInCollectionQueryException(SerializationInfo info, StreamingContext context) : base(info, context)
		{
		}
	}
}
