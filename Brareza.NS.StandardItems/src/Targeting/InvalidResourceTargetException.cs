using System;
using System.Runtime.Serialization;

using Brareza.NS.Exceptions;

namespace Brareza.NS.StandardItems.Targeting
{
	/// <summary>
	/// Thrown when a resource target cannot be built from what it was given.
	/// </summary>
	[Serializable]
	public class InvalidResourceTargetException : BrireRenException
	{
		public InvalidResourceTargetException(string message) : base(message)
		{
		}

		protected InvalidResourceTargetException(SerializationInfo info, StreamingContext context) : base(info, context)
		{
		}
	}
}
