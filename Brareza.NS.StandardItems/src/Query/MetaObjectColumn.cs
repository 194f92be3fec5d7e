using System;
using System.Data.SqlClient;

using Brareza.NS.ContextManagement;

namespace Brareza.NS.StandardItems.Query
{
	/// <summary>
	/// Report metadata of one column: display name and the key type that joins it to other objects.
	/// </summary>
	[Serializable]
	[Obsolete("6.0 reporting will be removed at some future date.")]
	public class MetaObjectColumn
	{
		internal int mObjectId = -1;
		internal int mDatabaseId = -1;
		internal int mColumnId = -1;
		internal string mServerName = "";
		internal string mParentAlias = "";

		private string mColumnName;
		private string mDisplayName;
		private Guid mKeyType = Guid.Empty;

		public MetaObjectColumn(string name)
		{
			mColumnName = name;
			mDisplayName = name;
		}

		public string ColumnName { get { return mColumnName; } }
		public string DisplayName { get { return mDisplayName; } set { mDisplayName = value; } }
		public Guid KeyType { get { return mKeyType; } set { mKeyType = value; } }

		/// <summary>
		/// Inserts the column row; its list deletes the old rows first.
		/// </summary>
		internal void Save()
		{
			using (DatabaseContext context = DatabaseContext.GetContext())
			{
				SqlCommand cmd = (SqlCommand)context.CreateCommand();
				cmd.CommandText = "INSERT INTO MetaObjectColumn (SysObjectId, SysDbId, SysSrvName, SysColumnId, DisplayName, KeyType) VALUES (@objectid, @databaseid, @servername, @columnid, @displayname, @keytype)";
				cmd.Parameters.AddWithValue("@objectid", mObjectId);
				cmd.Parameters.AddWithValue("@databaseid", mDatabaseId);
				cmd.Parameters.AddWithValue("@servername", string.IsNullOrEmpty(mServerName) ? (object)DBNull.Value : mServerName);
				cmd.Parameters.AddWithValue("@columnid", mColumnId);
				cmd.Parameters.AddWithValue("@displayname", mDisplayName ?? mColumnName);
				cmd.Parameters.AddWithValue("@keytype", mKeyType == Guid.Empty ? (object)DBNull.Value : mKeyType);
				cmd.ExecuteNonQuery();
			}
		}
	}
}
