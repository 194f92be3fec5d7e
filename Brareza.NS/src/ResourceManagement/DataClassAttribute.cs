using System;

namespace Brareza.NS.ResourceManagement
{
	// One column of a data class: its display name, its short (table column) name and SQL type.
	[Serializable]
	public class DataClassAttribute
	{
		public string columnName;
		public string shortName;
		public string sqlType;
		public bool isKey;
		public bool isNullable;

		public int Length { get; set; }

		public bool IsString
		{
			get
			{
				string type = (sqlType ?? string.Empty).ToLowerInvariant();
				return type.Contains("char") || type.Contains("text");
			}
		}
	}
}
