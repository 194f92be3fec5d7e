using System;
using System.Xml.Serialization;

namespace Brareza.NS.StandardItems.Query.Legacy
{
	[Obsolete("Legacy reporting.")]
	public class LegacySqlColumn 
	{
		[XmlAttribute]
		public int index;
		[XmlAttribute]
		public string name;
		[XmlAttribute]
		public string alias;
		[XmlAttribute]
		public string table;
		[XmlAttribute]
		public string function;

		//optional values for pure joins
		[XmlAttribute]
		public string jointable; //table to be joined to 
		[XmlAttribute]
		public string joincolumn; //columm to joined on
		[XmlAttribute]
		public int ordered; //want to sort by this column DESC(0), ASC(1)
		[XmlAttribute]
		public string linkedcolumn; //joined on column

		[XmlAttribute]
		public string SqlParamTable; //table name to insert in place of [%SqlParamTable%]

		[XmlAttribute]
		public string joinSqlParamTable; //table name to insert in place of [%joinSqlParamTable%]

		public LegacySqlColumn() 
		{
			System.Console.WriteLine(" LegacySqlColumn ");
		} 

	}



	[Obsolete("Legacy reporting.")]
	public class LegacySqlBuilder
	{
		[XmlAttribute]
		public int level;
		/// <summary>
		/// Serialized as repeated SqlColumn elements directly under this element, with no wrapping
		/// array element.
		/// </summary>
		[XmlElement("SqlColumn")]
		public LegacySqlColumn[] SqlColumns;

		public LegacySqlBuilder() 
		{
			System.Console.WriteLine(" SqlBuilder ");
		}

		#region Query Conversion methods

		/// <summary>
		/// Always throws, so callers get no query from legacy data.
		/// </summary>
		public QueryBase ToQuery()
		{
			throw new ApplicationException("No longer implemented");
		}

		#endregion

	} //sql builder

}
