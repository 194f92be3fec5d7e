using System;

namespace Brareza.NS.Configuration.DataAccessLayer
{
	/// <summary>
	/// A history row as kept in a HistoryRowExMap.
	/// </summary>
	[Serializable]
	public class HistoryRowEx : HistoryRow
	{
	}
}
