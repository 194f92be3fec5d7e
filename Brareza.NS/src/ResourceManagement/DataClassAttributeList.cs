using System;
using System.Collections.Generic;

namespace Brareza.NS.ResourceManagement
{
	[Serializable]
	public class DataClassAttributeList : List<DataClassAttribute>
	{
		// The short names in column order, comma separated.
		public string shortNames
		{
			get { return string.Join(",", ConvertAll(a => a.shortName).ToArray()); }
		}

		// The attribute with the display name or short name given, or null.
		public DataClassAttribute GetAttribute(string name)
		{
			return Find(a => string.Equals(a.columnName, name, StringComparison.OrdinalIgnoreCase)
				|| string.Equals(a.shortName, name, StringComparison.OrdinalIgnoreCase));
		}
	}
}
