using System;
using Brareza.NS.Exceptions;

namespace Brareza.Resource.Exceptions
{
	/// <summary>
	/// Thrown for a guid that names no resource type, or a resource of the wrong type.
	/// </summary>
	[Serializable]
	public class InvalidResourceTypeGuidException : BrireRenException
	{
		public InvalidResourceTypeGuidException()
		{
		}
	}
}
