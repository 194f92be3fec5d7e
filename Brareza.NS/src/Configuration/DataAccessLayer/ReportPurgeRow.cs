using System;
using Brareza.Database.DataAccessLayer.Attributes;

namespace Brareza.NS.Configuration.DataAccessLayer
{
	/// <summary>
	/// The purge settings of a report's results.
	/// </summary>
	[Serializable]
	public class ReportPurgeRow
	{
		[ColumnNumber(0)] public Guid ReportGuid;
		[ColumnNumber(1)] public bool PurgeData;
		[ColumnNumber(2)] public int PurgeKeepDays;
		[ColumnNumber(3)] public int PurgeMaxRows;
	}
}
