using System;
using Brareza.Database.DataAccessLayer;
using Brareza.Database.DataAccessLayer.Attributes;

namespace Brareza.NS.Scheduling.DataAccessLayer
{
	/// <summary>
	/// Manages the data rows for a data set
	/// </summary>
	public class GuidDataSetRow
	{
		/// <summary>
		/// The Guid is read from column 0 of the result row.
		/// </summary>
		[ColumnNumber(0)] public Guid Guid;
	}
}
