using System;

namespace Brareza.DataSource
{
	/// <summary>
	/// The kept results of one run of a data source.
	/// </summary>
	public interface IDataSnapshot
	{
	}
}
