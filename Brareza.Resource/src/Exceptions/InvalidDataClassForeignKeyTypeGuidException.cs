using System;
using Brareza.NS.Exceptions;

namespace Brareza.Resource.Exceptions
{
	/// <summary>
	/// Thrown for a guid that names no data class foreign key of the expected type.
	/// </summary>
	[Serializable]
	public class InvalidDataClassForeignKeyTypeGuidException : BrireRenException
	{
		public InvalidDataClassForeignKeyTypeGuidException()
		{
		}
	}
}
