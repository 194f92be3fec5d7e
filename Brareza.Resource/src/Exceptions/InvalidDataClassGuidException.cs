using System;
using Brareza.NS.Exceptions;

namespace Brareza.Resource.Exceptions
{
	/// <summary>
	/// Thrown for a guid that names no resource data class.
	/// </summary>
	[Serializable]
	public class InvalidDataClassGuidException : BrireRenException
	{
		public InvalidDataClassGuidException()
		{
		}
	}
}
