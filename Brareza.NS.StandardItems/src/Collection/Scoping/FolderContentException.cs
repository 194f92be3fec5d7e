using System;
using System.Runtime.Serialization;

using Brareza.NS.Exceptions;

namespace Brareza.NS.StandardItems.Collection.Scoping
{
	/// <summary>
	/// Thrown when an organizational view or group is put in a folder that may not hold it.
	/// </summary>
	[Serializable]
	public class FolderContentException : BrireRenException
	{
		public FolderContentException(string message) : base(message)
		{
		}

		protected FolderContentException(SerializationInfo info, StreamingContext context) : base(info, context)
		{
		}
	}
}
