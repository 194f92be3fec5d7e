/*
 * Holds one history-setting row read or written by the configuration data access methods, with
 * each field bound to a column by position.
 */
using System;

using Brareza.Database.DataAccessLayer.Attributes;

namespace Brareza.NS.Configuration.DataAccessLayer
{
	public class KeepHistoryInfo
	{
		[ColumnNumber(0)]
		public Guid Guid;
		[ColumnNumber(1)]
		public bool KeepHistory;
		[ColumnNumber(2)]
		public int KeepHistoryDays;
	}
}
