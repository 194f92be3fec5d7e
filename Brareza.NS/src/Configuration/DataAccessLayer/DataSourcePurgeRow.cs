using System;
using Brareza.Database.DataAccessLayer.Attributes;

namespace Brareza.NS.Configuration.DataAccessLayer
{
	/// <summary>
	/// Purge settings to store for a data source.
	/// </summary>
	[Serializable]
	public class DataSourcePurgeRow
	{
		[ColumnNumber(0)] public Guid DataSourceGuid;
		[ColumnNumber(1)] public bool PurgeData;
		[ColumnNumber(2)] public int PurgeKeepDays;
		[ColumnNumber(3)] public int PurgeMaxRows;
	}
}
