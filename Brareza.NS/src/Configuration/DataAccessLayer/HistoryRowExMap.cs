using System;
using System.Collections.Generic;

namespace Brareza.NS.Configuration.DataAccessLayer
{
	/// <summary>
	/// History rows by data class guid; Add keeps the row under its guid.
	/// </summary>
	[Serializable]
	public class HistoryRowExMap<T> : Dictionary<Guid, T> where T : HistoryRow
	{
		public HistoryRowExMap()
		{
		}

		public HistoryRowExMap(int capacity)
			: base(capacity)
		{
		}

		public void Add(T row)
		{
			this[row.Guid] = row;
		}
	}
}
