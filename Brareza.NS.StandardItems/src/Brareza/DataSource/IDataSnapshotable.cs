using System;

namespace Brareza.DataSource
{
	/// <summary>
	/// Marks a data source whose results may be kept as snapshots.
	/// </summary>
	public interface IDataSnapshotable
	{
	}
}
