using System;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Xml;

using Brareza.NS.ContextManagement;
using Brareza.NS.Installation;

namespace Brareza.NS.StandardItems.Query
{
	/// <summary>
	/// Report metadata of one table or view: its display name, description, category and columns,
	/// stored in the MetaObject and MetaObjectColumn tables under the object's SQL ids.
	/// </summary>
	[Serializable]
	[Obsolete("6.0 reporting will be removed at some future date.")]
	public class MetaObject
	{
		internal int mObjectId = -1;
		internal int mDatabaseId = -1;
		internal MetaObjectColumnList mColumns = new MetaObjectColumnList();

		private string mObjectName;
		private string mDisplayName;
		private string mDescription = string.Empty;
		private string mDatabaseName;
		private string mServerName;
		private string mAlias;
		private Guid mCategory = Guid.Empty;
		private bool mAutoAddColumns;

		public MetaObject(string name)
		{
			mObjectName = name;
			mDisplayName = name;
		}

		public string ObjectName { get { return mObjectName; } set { mObjectName = value; } }
		public string DisplayName { get { return mDisplayName; } set { mDisplayName = value; } }
		public string Description { get { return mDescription; } set { mDescription = value; } }
		public string DatabaseName { get { return mDatabaseName; } set { mDatabaseName = value; } }

		/// <summary>
		/// The linked server holding the object; null or empty for this server.
		/// </summary>
		public string ServerName
		{
			get { return mServerName; }
			set
			{
				mServerName = value;
				mColumns.mServerName = value;
			}
		}

		/// <summary>
		/// The table alias a query builder gives the object.
		/// </summary>
		public string Alias
		{
			get { return mAlias; }
			set
			{
				mAlias = value;
				mColumns.mParentAlias = value;
			}
		}

		public Guid Category { get { return mCategory; } set { mCategory = value; } }
		public bool AutoAddColumns { get { return mAutoAddColumns; } set { mAutoAddColumns = value; } }
		public bool LocalServer { get { return string.IsNullOrEmpty(mServerName); } }
		public MetaObjectColumnList Columns { get { return mColumns; } }

		/// <summary>
		/// Fills the object from the rows of one object, one row a column (ColumnId is null for an
		/// object without columns).
		/// </summary>
		public void FromDataTable(DataTable table)
		{
			if (table.Rows.Count == 0)
				return;
			DataRow first = table.Rows[0];
			mDatabaseId = Convert.ToInt32(first["DatabaseId"]);
			mObjectId = Convert.ToInt32(first["ObjectId"]);
			mDatabaseName = Text(first, "DatabaseName");
			ServerName = Text(first, "ServerName");
			mObjectName = Text(first, "ObjectName");
			mDisplayName = Text(first, "ObjectDisplayName") ?? mObjectName;
			mDescription = Text(first, "ObjectDescription") ?? string.Empty;
			string category = Text(first, "ObjectCategory");
			mCategory = string.IsNullOrEmpty(category) ? Guid.Empty : new Guid(category);

			mColumns.Clear();
			mColumns.mObjectId = mObjectId;
			mColumns.mDatabaseId = mDatabaseId;
			bool hasName = table.Columns.Contains("ColumnName");
			foreach (DataRow row in table.Rows)
			{
				if (row["ColumnId"] == DBNull.Value)
					continue;
				string displayName = Text(row, "ColumnDisplayName");
				MetaObjectColumn column = mColumns.Add(hasName ? Text(row, "ColumnName") : displayName);
				column.mColumnId = Convert.ToInt32(row["ColumnId"]);
				column.DisplayName = displayName ?? column.ColumnName;
				string keyType = Text(row, "ColumnKeyType");
				column.KeyType = string.IsNullOrEmpty(keyType) ? Guid.Empty : new Guid(keyType);
			}
		}

		private static string Text(DataRow row, string column)
		{
			if (!row.Table.Columns.Contains(column) || row[column] == DBNull.Value)
				return null;
			return row[column].ToString();
		}

		#region Xml

		/// <summary>
		/// Reads a metaObject element, e.g. from installation xml.
		/// </summary>
		public static MetaObject FromXml(XmlNode node)
		{
			MetaObject metaObject = new MetaObject(Attribute(node, "name", string.Empty));
			metaObject.Read(node);
			return metaObject;
		}

		public void FromXml(string xml)
		{
			XmlDocument doc = new XmlDocument();
			doc.LoadXml(xml);
			mObjectName = Attribute(doc.DocumentElement, "name", string.Empty);
			Read(doc.DocumentElement);
		}

		private void Read(XmlNode node)
		{
			mDisplayName = Attribute(node, "displayName", mObjectName);
			mDescription = Attribute(node, "description", string.Empty);
			mDatabaseName = Attribute(node, "database", null);
			ServerName = Attribute(node, "server", null);
			Alias = Attribute(node, "alias", null);
			string category = Attribute(node, "category", null);
			mCategory = string.IsNullOrEmpty(category) ? Guid.Empty : new Guid(category);
			mAutoAddColumns = Attribute(node, "autoAddColumns", "false") == "true";
			mColumns.Clear();
			foreach (XmlNode columnNode in node.SelectNodes("columns/column"))
			{
				MetaObjectColumn column = mColumns.Add(Attribute(columnNode, "name", string.Empty));
				column.DisplayName = Attribute(columnNode, "displayName", column.ColumnName);
				string keyType = Attribute(columnNode, "keyType", null);
				column.KeyType = string.IsNullOrEmpty(keyType) ? Guid.Empty : new Guid(keyType);
			}
		}

		internal static string Attribute(XmlNode node, string name, string defaultValue)
		{
			XmlAttribute attribute = node.Attributes[name];
			return attribute == null ? defaultValue : attribute.Value;
		}

		public string ToXml()
		{
			StringWriter text = new StringWriter();
			using (XmlTextWriter writer = new XmlTextWriter(text))
			{
				writer.WriteStartElement("metaObject");
				writer.WriteAttributeString("name", mObjectName);
				writer.WriteAttributeString("displayName", mDisplayName);
				writer.WriteAttributeString("description", mDescription ?? string.Empty);
				if (mDatabaseName != null)
					writer.WriteAttributeString("database", mDatabaseName);
				if (!LocalServer)
					writer.WriteAttributeString("server", mServerName);
				if (mAlias != null)
					writer.WriteAttributeString("alias", mAlias);
				if (mCategory != Guid.Empty)
					writer.WriteAttributeString("category", mCategory.ToString("B"));
				writer.WriteAttributeString("autoAddColumns", mAutoAddColumns ? "true" : "false");
				writer.WriteStartElement("columns");
				foreach (MetaObjectColumn column in mColumns)
				{
					writer.WriteStartElement("column");
					writer.WriteAttributeString("name", column.ColumnName);
					writer.WriteAttributeString("displayName", column.DisplayName);
					if (column.KeyType != Guid.Empty)
						writer.WriteAttributeString("keyType", column.KeyType.ToString("B"));
					writer.WriteEndElement();
				}
				writer.WriteEndElement();
				writer.WriteEndElement();
			}
			return text.ToString();
		}

		#endregion

		#region Persistence

		private static string Bracket(string name)
		{
			return "[" + name.Replace("]", "]]") + "].";
		}

		private string Prefix
		{
			get { return (LocalServer ? string.Empty : Bracket(mServerName)) + Bracket(string.IsNullOrEmpty(mDatabaseName) ? DbConfiguration.Catalog : mDatabaseName) + "dbo."; }
		}

		/// <summary>
		/// Looks up the SQL ids of the object and of its columns from their names.
		/// </summary>
		private void ResolveIds(DatabaseContext context)
		{
			SqlCommand cmd = (SqlCommand)context.CreateCommand();
			if (mDatabaseId < 0)
			{
				cmd.CommandText = "SELECT dbid FROM " + (LocalServer ? string.Empty : Bracket(mServerName)) + "master.dbo.sysdatabases WHERE name = @name";
				cmd.Parameters.AddWithValue("@name", string.IsNullOrEmpty(mDatabaseName) ? DbConfiguration.Catalog : mDatabaseName);
				mDatabaseId = Convert.ToInt32(cmd.ExecuteScalar());
				cmd.Parameters.Clear();
			}
			if (mObjectId < 0)
			{
				cmd.CommandText = "SELECT id FROM " + Prefix + "sysobjects WHERE name = @name";
				cmd.Parameters.AddWithValue("@name", mObjectName);
				mObjectId = Convert.ToInt32(cmd.ExecuteScalar());
				cmd.Parameters.Clear();
			}
			foreach (MetaObjectColumn column in mColumns)
			{
				if (column.mColumnId >= 0)
					continue;
				cmd.CommandText = "SELECT colid FROM " + Prefix + "syscolumns WHERE id = @id AND name = @name";
				cmd.Parameters.AddWithValue("@id", mObjectId);
				cmd.Parameters.AddWithValue("@name", column.ColumnName);
				column.mColumnId = Convert.ToInt32(cmd.ExecuteScalar());
				cmd.Parameters.Clear();
			}
		}

		private SqlCommand KeyedCommand(DatabaseContext context, string sql)
		{
			SqlCommand cmd = (SqlCommand)context.CreateCommand();
			cmd.CommandText = sql + (LocalServer ? " AND SysSrvName IS NULL" : " AND SysSrvName = @servername");
			cmd.Parameters.AddWithValue("@objectid", mObjectId);
			cmd.Parameters.AddWithValue("@databaseid", mDatabaseId);
			if (!LocalServer)
				cmd.Parameters.AddWithValue("@servername", mServerName);
			return cmd;
		}

		/// <summary>
		/// Writes the object row and replaces its column rows.
		/// </summary>
		public void Save()
		{
			using (DatabaseContext context = DatabaseContext.GetContext())
			{
				ResolveIds(context);
				KeyedCommand(context, "DELETE FROM MetaObject WHERE SysObjectId = @objectid AND SysDbId = @databaseid").ExecuteNonQuery();
				SqlCommand cmd = (SqlCommand)context.CreateCommand();
				cmd.CommandText = "INSERT INTO MetaObject (SysObjectId, SysDbId, SysSrvName, DisplayName, Description, Category) VALUES (@objectid, @databaseid, @servername, @displayname, @description, @category)";
				cmd.Parameters.AddWithValue("@objectid", mObjectId);
				cmd.Parameters.AddWithValue("@databaseid", mDatabaseId);
				cmd.Parameters.AddWithValue("@servername", LocalServer ? (object)DBNull.Value : mServerName);
				cmd.Parameters.AddWithValue("@displayname", mDisplayName ?? mObjectName);
				cmd.Parameters.AddWithValue("@description", mDescription ?? string.Empty);
				cmd.Parameters.AddWithValue("@category", mCategory == Guid.Empty ? (object)DBNull.Value : mCategory);
				cmd.ExecuteNonQuery();
				mColumns.Save(mObjectId, mDatabaseId, LocalServer ? null : mServerName);
			}
		}

		public void Delete()
		{
			using (DatabaseContext context = DatabaseContext.GetContext())
			{
				ResolveIds(context);
				mColumns.Flush(mObjectId, mDatabaseId, LocalServer ? null : mServerName);
				KeyedCommand(context, "DELETE FROM MetaObject WHERE SysObjectId = @objectid AND SysDbId = @databaseid").ExecuteNonQuery();
			}
		}

		public bool Exists()
		{
			using (DatabaseContext context = DatabaseContext.GetContext())
			{
				ResolveIds(context);
				return Convert.ToInt32(KeyedCommand(context, "SELECT COUNT(*) FROM MetaObject WHERE SysObjectId = @objectid AND SysDbId = @databaseid").ExecuteScalar()) > 0;
			}
		}

		#endregion
	}
}
