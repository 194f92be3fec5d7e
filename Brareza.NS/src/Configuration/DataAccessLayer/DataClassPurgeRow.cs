using System;
using Brareza.Database.DataAccessLayer.Attributes;

namespace Brareza.NS.Configuration.DataAccessLayer
{
	/// <summary>
	/// The purge settings of a data class.
	/// </summary>
	[Serializable]
	public class DataClassPurgeRow
	{
		[ColumnNumber(0)] public Guid DataClassGuid;
		[ColumnNumber(1)] public bool PurgeData;
		[ColumnNumber(2)] public int PurgeKeepDays;
		[ColumnNumber(3)] public int PurgeMaxRows;
	}
}
