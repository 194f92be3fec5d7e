using System;
using System.Collections.Generic;

namespace Brareza.NS.ResourceManagement
{
	// Rows to load into one data class. UsingShortNames tells whether the columns are named by
	// their short (column) names rather than their display names.
	[Serializable]
	public class DataClassRows : List<DataClassRow>
	{
		public DataClassRows(int capacity)
			: base(capacity)
		{
		}

		public DataClassRows(bool usingShortNames)
		{
			UsingShortNames = usingShortNames;
		}

		public bool UsingShortNames { get; private set; }
	}
}
