using System;
using System.Collections;
using System.Collections.Generic;

namespace Brareza.DataSource
{
	/// <summary>
	/// The snapshots of an item's data source; none are kept for it here.
	/// </summary>
	public class DataSnapshotCollection : IDataSnapshotCollection
	{
		private readonly IDataSourceManagementItem m_item;
		private readonly List<IDataSnapshot> m_snapshots = new List<IDataSnapshot>();

		public DataSnapshotCollection(IDataSourceManagementItem item)
		{
			m_item = item;
		}

		public IEnumerator<IDataSnapshot> GetEnumerator()
		{
			return m_snapshots.GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}
	}
}
