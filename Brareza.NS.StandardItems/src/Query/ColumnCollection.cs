using System;
using System.Collections.ObjectModel;

namespace Brareza.NS.StandardItems.Query
{
	/// <summary>
	/// Zero-based result column numbers (-1 stands for all columns).
	/// </summary>
	[Obsolete("6.0 reporting will be removed at some future date.")]
	[Serializable]
	public class ColumnCollection : Collection<int>
	{
		public void Add(ColumnCollection columns)
		{
			foreach (int column in columns)
				Add(column);
		}
	}
}
