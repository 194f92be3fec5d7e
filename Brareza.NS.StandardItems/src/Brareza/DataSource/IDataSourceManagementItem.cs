using System;

namespace Brareza.DataSource
{
	/// <summary>
	/// An item whose content is a data source, such as a report or a query-based collection.
	/// </summary>
	public interface IDataSourceManagementItem
	{
		IDataSource DataSource { get; }
		IDataSnapshotCollection DataSnapshots { get; }

		void PurgeSnapshot(IDataSnapshot snapshot, bool GlobalOnly, DateTime fromDate, DateTime toDate);
		void PurgeSnapshots(bool GlobalOnly, DateTime fromDate, DateTime toDate);
	}
}
