using System;
using System.Collections.Generic;

namespace Brareza.DataSource
{
	/// <summary>
	/// The snapshots kept for a data source item.
	/// </summary>
	public interface IDataSnapshotCollection : IEnumerable<IDataSnapshot>
	{
	}
}
