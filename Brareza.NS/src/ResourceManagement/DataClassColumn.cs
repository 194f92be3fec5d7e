using System;

namespace Brareza.NS.ResourceManagement
{
	// One named column value of a data class row, held as text.
	[Serializable]
	public class DataClassColumn
	{
		public DataClassColumn(string name, string value)
		{
			Name = name;
			Value = value;
		}

		public string Name { get; private set; }

		public string Value { get; set; }

		public override string ToString()
		{
			return Name + "=" + Value;
		}
	}
}
