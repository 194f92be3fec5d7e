using System;
using System.Runtime.Serialization;

using Brareza.NS.Exceptions;

namespace Brareza.NS.StandardItems.Collection
{
	/// <summary>
	/// Thrown when updating the membership of a collection fails and is rolled back.
	/// </summary>
	[Serializable]
	public class BrireRenCollectionUpdateFailedException : BrireRenException
	{
		public BrireRenCollectionUpdateFailedException(string message, Exception inner) : base(message, inner)
		{
		}

		protected BrireRenCollectionUpdateFailedException(SerializationInfo info, StreamingContext context) : base(info, context)
		{
		}
	}
}
