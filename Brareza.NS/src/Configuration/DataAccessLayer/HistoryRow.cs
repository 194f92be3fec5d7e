using System;
using Brareza.Database.DataAccessLayer.Attributes;

namespace Brareza.NS.Configuration.DataAccessLayer
{
	/// <summary>
	/// A data class or association that may keep history, and whether it does.
	/// </summary>
	[Serializable]
	public class HistoryRow
	{
		[ColumnNumber(0)] public Guid Guid;
		[ColumnNumber(1)] public string Name;
		[ColumnNumber(2)] public bool KeepHistory;
		[ColumnNumber(3)] public int KeepHistoryDays;
	}
}
