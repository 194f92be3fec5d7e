using System;

namespace Brareza.NS.ResourceManagement
{
	// Base of the mappings that build a data class column missing from a loaded row.
	[Serializable]
	public abstract class DataClassColumnsMapping : IDataClassColumnsMapping
	{
		public virtual bool IsSupported(DataClassAttribute missingColumn, DataClass dc)
		{
			return missingColumn != null && dc != null;
		}

		public abstract string GetMapping(DataClassAttribute missingColumn, DataClass dc, DataClassRow dataRow, bool shortNames);
	}
}
