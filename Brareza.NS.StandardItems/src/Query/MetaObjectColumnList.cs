/*
 * Keeps a list of MetaObjectColumn entries for one database object, stamping each new entry with
 * the list's object, database, server and parent alias values and re-sorting by DisplayName after
 * each add, insert or indexed set. Save first deletes the stored column rows matching the given
 * object, database and server, then restamps and saves each column, so the stored set is replaced
 * wholesale. The list also serves as its own comparer for that sort.
 */
using System;
using System.Collections;
using System.Data;
using System.Data.SqlClient;
using System.Resources;

using Brareza.NS.ContextManagement;
using Brareza.NS.StandardItems.Query;
using Brareza.NS.Utilities;
using Brareza.NS.Exceptions;

#pragma warning disable 0618

namespace Brareza.NS.StandardItems.Query
{
	[Serializable]
	[System.Obsolete("6.0 reporting will be removed at some future date.")]
	public class MetaObjectColumnList : IEnumerable, IComparer
	{
        /// <summary>
        /// Not serialized; ResMgr rebuilds it on first use after deserialization.
        /// </summary>
        [NonSerialized]
		BrarezaResourceManager m_resMgr = null;

        internal MetaObjectColumnList() 
		{
			mColumns = new ArrayList();
		}

		#region Collection Methods
		public MetaObjectColumn Add(string name) 
		{
			MetaObjectColumn temp = new MetaObjectColumn(name);
			// New entries receive copies of the list's current values, so changing those fields
			// later does not alter existing entries.
			temp.mDatabaseId = mDatabaseId;
			temp.mObjectId = mObjectId;
			temp.mServerName = mServerName;
			temp.mParentAlias = mParentAlias;

			mColumns.Add(temp);
			// Sorting after each add means the returned column's position depends only on its
			// DisplayName.
			Sort();

			return temp;
		}

		public void Clear() 
		{
			mColumns.Clear();
		}

		public bool Contains(string name) 
		{
			bool retVal = false;

			foreach (MetaObjectColumn column in mColumns) 
			{
				if(column.ColumnName == name) 
				{
					retVal = true;
					break;
				}
			}

			return retVal;
		}

		/// <summary>
		/// Linear scan by ColumnName, which is separate from the DisplayName sort key; returns the
		/// first match or -1.
		/// </summary>
		public int IndexOf(string name) 
		{
			int count = 0;

			for(count = 0; count < mColumns.Count; ++count) 
			{
				if(((MetaObjectColumn)(mColumns[count])).ColumnName == name) 
				{
                    return count;
				}
			}

            return -1;
		}

		public MetaObjectColumn Insert(int index, string name) 
		{
			MetaObjectColumn temp = new MetaObjectColumn(name);
			temp.mDatabaseId = mDatabaseId;
			temp.mObjectId = mObjectId;
			temp.mServerName = mServerName;
			temp.mParentAlias = mParentAlias;

			mColumns.Insert(index, temp);
			// The requested index is not kept, because Sort runs right after and reorders by
			// DisplayName.
			Sort();

			return temp;
		}

		/// <summary>
		/// Removes only the first entry with that name; an unknown name is ignored.
		/// </summary>
		public void Remove(string name) 
		{
			int count = 0;

			for(count = 0; count < mColumns.Count; ++count) 
			{
				if(((MetaObjectColumn)(mColumns[count])).ColumnName == name) 
				{
					mColumns.RemoveAt(count);
					return;
				}
			}
		}

		public void RemoveAt(int index) 
		{
			mColumns.RemoveAt(index);
		}

		public bool IsFixedSize 
		{
			get
			{
				return mColumns.IsFixedSize;
			}
		}

		public bool IsReadOnly 
		{
			get
			{
				return mColumns.IsReadOnly;
			}
		}

		public MetaObjectColumn this[int index]
		{
			get
			{
				return ((MetaObjectColumn)(mColumns[index]));
			}
			set
			{
				mColumns[index] = value;
				// The re-sort can move the value just set away from the index it was assigned to.
				Sort();
			}
		}

		public MetaObjectColumn this[string name]
		{
			get
			{
				foreach (MetaObjectColumn column in mColumns) 
				{
					if (column.ColumnName == name)
					{
						return column;
					}
				}

                // A missing name returns null instead of throwing.
                return null;
			}
		}

		public int Count 
		{
			get
			{
				return mColumns.Count;
			}
		}
		#endregion

		#region IEnumerable methods
		public IEnumerator GetEnumerator() 
		{
			return mColumns.GetEnumerator();
		}
		#endregion

		#region Private Members
		/// <summary>
		/// Held in DisplayName order by every method that adds or replaces entries; removals keep
		/// that order without re-sorting.
		/// </summary>
		internal ArrayList mColumns = null;
		internal int mObjectId = -1;
		internal int mDatabaseId = -1;
        internal string mServerName = "";
		internal string mParentAlias = "";

		#region Persistence Methods
        internal void Save(int ObjectId, int DatabaseId, string ServerName) 
		{
			// Deleting first ensures rows for columns no longer in the list do not survive the
			// save.
			Flush(ObjectId, DatabaseId, ServerName);						//delete existing items

			foreach (MetaObjectColumn column in mColumns) 
			{
				// Restamped so each column is saved under the ids passed here, even if they differ
				// from those it was created with.
				column.mObjectId = ObjectId;
				column.mDatabaseId = DatabaseId;
				column.mServerName = ServerName;
				column.Save();
			}
		}

        internal void Flush(int ObjectId, int DatabaseId, string ServerName) 
		{
			SqlCommand cmd = null;
			SqlParameter param = null;
			
			using (DatabaseContext context = DatabaseContext.GetContext())
			{
				try {
					cmd = (SqlCommand)context.CreateCommand();

                    // A null server name needs IS NULL because SysSrvName = NULL never matches in
                    // SQL; the default empty mServerName is not null and takes the equality
                    // branch.
                    if (ServerName == null)
                        cmd.CommandText = "DELETE FROM MetaObjectColumn WHERE SysObjectId = @objectid AND SysDbId = @databaseid AND SysSrvName IS NULL";
                    else
					    cmd.CommandText = "DELETE FROM MetaObjectColumn WHERE SysObjectId = @objectid AND SysDbId = @databaseid AND SysSrvName = @servername";

					param = new SqlParameter("@objectid", SqlDbType.Int);
					param.Value = ObjectId;
					cmd.Parameters.Add(param);

					// DatabaseId must fit the SmallInt range of -32768 to 32767 for the command to
					// run.
					param = new SqlParameter("@databaseid", SqlDbType.SmallInt);
					param.Value = DatabaseId;
					cmd.Parameters.Add(param);

                    if (ServerName != null)
                    {
                        param = new SqlParameter("@servername", SqlDbType.NVarChar);
                        param.Value = ServerName;
                        cmd.Parameters.Add(param);
                    }
					cmd.ExecuteNonQuery();
				}
		
				catch (Exception e) {

					// Any failure, SQL or otherwise, is wrapped with a resource message and kept
					// as the inner exception.
					throw new BrireRenException(ResMgr.GetString("FailedFlush"), e);
			
				}
			}
		}
		#endregion

		internal void Sort() 
		{
			mColumns.Sort(this);
		}

		#region IComparer methods
		public int Compare(object x, object y) 
		{
			// Non-column objects compare as equal, so their order relative to others is undefined.
			if(!(x is MetaObjectColumn) || !(y is MetaObjectColumn)) return 0;
			MetaObjectColumn col1 = (MetaObjectColumn)x;
			MetaObjectColumn col2 = (MetaObjectColumn)y;

			// String.CompareTo is culture-sensitive, so the order can differ with the current
			// culture.
			return col1.DisplayName.CompareTo(col2.DisplayName);
		}
		#endregion
		#region Private/Internal properties

        BrarezaResourceManager ResMgr
		{
			get
			{
				// The lock keeps concurrent first callers from each creating a manager.
				lock (this)
				{
					if(m_resMgr == null)
					{
						m_resMgr = new BrarezaResourceManager(typeof(MetaObjectResources));
					}
				}

				return m_resMgr;
			}
		}


		#endregion

		#endregion
	}
}

#pragma warning restore 0618
