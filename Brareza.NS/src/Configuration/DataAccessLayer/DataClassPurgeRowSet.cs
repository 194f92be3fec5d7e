using System;
using Brareza.Database.DataAccessLayer.Attributes;

namespace Brareza.NS.Configuration.DataAccessLayer
{
	/// <summary>
	/// Purge settings to store for a data class.
	/// </summary>
	[Serializable]
	public class DataClassPurgeRowSet
	{
		[ColumnNumber(0)] public Guid DataClassGuid;
		[ColumnNumber(1)] public bool PurgeData;
		[ColumnNumber(2)] public int PurgeKeepDays;
		[ColumnNumber(3)] public int PurgeMaxRows;
	}
}
