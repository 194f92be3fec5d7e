using System;
using System.Runtime.Serialization;

using Brareza.NS.Exceptions;

namespace Brareza.NS.StandardItems.Query
{
	/// <summary>
	/// Thrown when a query needs a data table that does not exist.
	/// </summary>
	[Serializable]
	public class BrireRenMissingDataTableException : BrireRenException
	{
		public BrireRenMissingDataTableException(string tableName, string tableType)
			: base(string.Format("The {1} data table \"{0}\" does not exist.", tableName, tableType))
		{
		}

		protected BrireRenMissingDataTableException(SerializationInfo info, StreamingContext context) : base(info, context)
		{
		}
	}
}
