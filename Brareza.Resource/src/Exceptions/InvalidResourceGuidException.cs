using System;
using Brareza.NS.Exceptions;

namespace Brareza.Resource.Exceptions
{
	/// <summary>
	/// Thrown for a resource guid that names no resource.
	/// </summary>
	[Serializable]
	public class InvalidResourceGuidException : BrireRenException
	{
		public InvalidResourceGuidException()
		{
		}
	}
}
