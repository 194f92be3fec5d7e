/*
 * Caches the mapping from inventory class names to data table names, plus each table's column
 * names, behind one shared instance. Refresh reloads the name map from InventoryClass. The column
 * list for a class is read lazily from the database schema the first time GetTableFields or
 * GetFullTableFields asks for it. Every public accessor first calls Refresh when the map has never
 * been loaded.
 */
using System;
using System.Data;
using System.Collections;
using Brareza.NS.ContextManagement;
using Brareza.Common;


namespace Brareza.NS.StandardItems.Query
{
	[Obsolete("6.0 reporting will be removed at some future date.")]
	public sealed class TableSingleton
	{
		private TableSingleton()
		{
		}
		public static readonly TableSingleton Instance = new TableSingleton();

		private static Hashtable tables;
		private class TableField
		{
			public string dataTableName;
			/// <summary>
			/// Column names in schema order, or null until RefreshTableFields fills them.
			/// </summary>
			public string[] fields;
		
			public TableField(string dtn)
			{
				dataTableName = dtn;
			}
			public TableField(string dtn,string[] f)
			{
				dataTableName = dtn;
				fields = f;
			}
		}
		private TableField GetTableField(string name)
		{
			return (TableField)tables[name];
		}
		
		public void Refresh()
		{
			// The new map is built separately and swapped in with a single assignment; replacing
			// it also discards every cached column list.
			Hashtable t = new Hashtable();

			DataSet ds = new DataSet();

			string sql = "SELECT Name, DataTableName from InventoryClass;";

			using (DatabaseContext dc = DatabaseContext.GetContext())
			{
				IDataAdapter a = dc.CreateDataAdapter(sql);
				a.MissingSchemaAction = MissingSchemaAction.AddWithKey;
				a.Fill(ds);
				// An empty InventoryClass table is treated as an error rather than cached as an
				// empty map.
				if(ds.Tables[0].Rows.Count==0)
				{
					throw new System.ApplicationException("No tables returned from, expected at least one:" + sql);
				}
				foreach(DataRow dr in ds.Tables[0].Rows)
				{
					t[(string)dr["Name"]] = new TableField((string)dr["DataTableName"]);
				}
				lock( typeof( TableSingleton ) )
				{
					tables = t;
				}
			}
		}

		private static string QuoteTableName(string tablename)
		{
			if (tablename == null)
				return string.Empty;
			string name = tablename;
			// Strips one enclosing pair of brackets and doubles any inner closing bracket, e.g.
			// "[Inv]" stays "[Inv]" and "a]b" becomes "[a]]b]".
			if (name.Length >= 2 && name.StartsWith("[") && name.EndsWith("]"))
				name = name.Substring(1, name.Length - 2);
			return "[" + name.Replace("]", "]]") + "]";
		}

		public static void SqlGetTableFields(string tablename,ref string[] fields)
		{
			
			DataSet ds = new DataSet();

			using (DatabaseContext dc = DatabaseContext.GetContext())
			{
				IDataAdapter a = dc.CreateDataAdapter("SELECT * FROM " + QuoteTableName(tablename));
				a.MissingSchemaAction = MissingSchemaAction.AddWithKey;
				// FillSchema reads only the column definitions, so no rows are fetched.
				a.FillSchema(ds, SchemaType.Mapped);

				fields = new string[ds.Tables[0].Columns.Count];

				int i = 0;
				foreach(DataColumn dc1 in ds.Tables[0].Columns)
				{
					//Need to make sure fields are enclosed with [] when ready to use
					fields[i] = dc1.ColumnName;
					i++;
				}
			}
		}
		
		public void RefreshTableFields(string tableName)
		{
			string[] fields=null;
			// The class name is translated to its data table before the schema query, but the
			// result is cached under the original class name.
			SqlGetTableFields(GetDataTableName(tableName),ref fields);
			lock( typeof( TableSingleton ) )
			{
				GetTableField(tableName).fields = fields;
			}
		}
		
		public string GetDataTableName(string name)
		{
			if(tables == null)
			{	
				Refresh();
			}
			return GetTableField(name).dataTableName;
		}

        public string[] Tables
        {
            get 
            {
                if (tables == null)
                {
                    Refresh();
                }

                string[] fields=new string[tables.Count];
                int i = 0;
                foreach (DictionaryEntry name in tables)
                {
                    fields[i] = (string)name.Key;
                    i++;
                }
                return fields;
            }
        }
		public string[] GetTableFields(string tableName)
		{
			if(tables == null)
			{	
				Refresh();
			}
			if(GetTableField(tableName).fields == null)
			{
				RefreshTableFields(tableName);
			}

            return GetTableField(tableName).fields;
		}
        public string[] GetFullTableFields(string tableName)
        {
            if (tables == null)
            {
                Refresh();
            }
            if (GetTableField(tableName).fields == null)
            {
                RefreshTableFields(tableName);
            }
            string[] f = GetTableField(tableName).fields;
            
            string[] retFields = new string[f.Length];
            for (int i = 0; i < f.Length; i++)
            {
                // Blank column names map to empty strings; others are qualified with the class
                // name, not the data table name, e.g. class Foo and column Bar give "[Foo].[Bar]".
                if (f[i].Trim().Length == 0)
                    retFields[i] = string.Empty;
                else
                    retFields[i] = "[" + tableName + "].[" + f[i] + "]";
            }

            return retFields;
            
        }

	}
}
