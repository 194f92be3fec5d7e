using System;
using Brareza.NS.Exceptions;

namespace Brareza.Resource.Exceptions
{
	/// <summary>
	/// Thrown when resource data does not fit its data class.
	/// </summary>
	[Serializable]
	public class DataException : BrireRenException
	{
		public DataException()
		{
		}
	}
}
