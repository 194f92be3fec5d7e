using System;
using System.Collections.Generic;
using System.Text;
using Brareza.NS.DataAccessLayer;
using Brareza.NS.ItemManagement;
using Brareza.NS.ResourceManagement.Database;

namespace Brareza.NS.ResourceManagement
{
	// Gathers rows of one data class, resource by resource, and loads them into the data class
	// table through a data loader connection. A full load replaces the rows each resource has;
	// a partial load changes only the columns given.
	public class DataClassRowCollection : IDisposable
	{
		private const string ResourceGuidColumn = "_ResourceGuid";

		private readonly DataClass m_dataClass;
		private readonly DataClassRows m_rows = new DataClassRows(16);
		private bool m_partialUpdate;
		private DataClassRow m_current;

		public DataClassRowCollection(DataClass dataClass)
		{
			if (dataClass == null)
				throw new ArgumentNullException("dataClass");
			m_dataClass = dataClass;
		}

		public int RowCount
		{
			get { return m_rows.Count; }
		}

		// Starts the rows of a resource; partialUpdate applies to the whole collection once set.
		public void AddResource(Guid resourceGuid, bool partialUpdate)
		{
			m_partialUpdate |= partialUpdate;
			m_current = new DataClassRow { ResourceGuid = resourceGuid };
		}

		public void SetColumn(string columnName, string value)
		{
			if (m_current == null)
				throw new InvalidOperationException("AddResource must be called before SetColumn.");
			m_current.SetColumn(columnName, value);
		}

		public void AddRow()
		{
			AddRow(DataClassRow.Action.Insert);
		}

		// Ends the current row; the next row is for the same resource.
		public void AddRow(DataClassRow.Action action)
		{
			if (m_current == null)
				throw new InvalidOperationException("AddResource must be called before AddRow.");
			m_current.RowAction = action;
			m_rows.Add(m_current);
			m_current = new DataClassRow { ResourceGuid = m_current.ResourceGuid };
		}

		// Drops the rows not yet committed.
		public void Dispose()
		{
			m_rows.Clear();
			m_current = null;
		}

		public void CommitData(IDataLoaderConnection connection)
		{
			LoadData(m_dataClass, m_rows, m_partialUpdate, connection);
			m_rows.Clear();
		}

		public static void LoadData(DataClass dataClass, DataClassRows rows)
		{
			LoadData(dataClass, rows, false, null);
		}

		// With no connection, one of the loader's own is opened for the call.
		public static void LoadData(DataClass dataClass, DataClassRows rows, bool partialUpdate, IDataLoaderConnection connection)
		{
			if (rows == null || rows.Count == 0)
				return;
			bool own = connection == null;
			if (own)
				connection = new DataLoaderSqlClientConnection();
			try
			{
				connection.Open();
				var inserts = new List<DataClassRow>(rows.Count);
				if (!partialUpdate)
				{
					var cleared = new HashSet<Guid>();
					foreach (DataClassRow row in rows)
					{
						if (row.IgnoreRow)
							continue;
						if (cleared.Add(row.ResourceGuid))
							DatabaseAbilities.ExecuteNonQuery("delete from " + dataClass.DataTableNameQualifiedEscaped +
								" where [" + ResourceGuidColumn + "] = @resourceGuid", "@resourceGuid", row.ResourceGuid);
						if (row.RowAction != DataClassRow.Action.Delete)
							inserts.Add(row);
					}
				}
				else
				{
					foreach (DataClassRow row in rows)
					{
						if (row.IgnoreRow)
							continue;
						if (row.RowAction == DataClassRow.Action.Delete)
							Execute(dataClass, row, false);
						else if (row.RowAction == DataClassRow.Action.Insert || Execute(dataClass, row, true) == 0)
							inserts.Add(row);
					}
				}
				Insert(connection, dataClass.DataTableName, dataClass, inserts, false);
			}
			finally
			{
				if (own)
					connection.Dispose();
			}
		}

		// Loads rows into an event data class: every row is added, none replaced.
		public static void LoadEvents(Guid dataClassGuid, DataClassRows rows)
		{
			if (rows == null || rows.Count == 0)
				return;
			DataClass dataClass = Item.GetItem<DataClass>(dataClassGuid, ItemLoadFlags.IgnoreSecurity);
			using (var connection = new DataLoaderSqlClientConnection())
			{
				connection.Open();
				Insert(connection, dataClass.DataTableName, dataClass, rows, true);
			}
		}

		private static void Insert(IDataLoaderConnection connection, string tableName, DataClass dataClass, IList<DataClassRow> rows, bool isEventTable)
		{
			if (rows.Count == 0)
				return;
			IDataLoaderInserter inserter;
			var connection2 = connection as IDataLoaderConnection2;
			if (connection2 != null)
				inserter = connection2.CreateInserter(tableName, isEventTable, rows.Count);
			else
				connection.OpenInserter(tableName, out inserter, isEventTable);
			using (inserter)
			{
				foreach (DataClassRow row in rows)
				{
					if (row.IgnoreRow)
						continue;
					if (row.ResourceGuid != Guid.Empty)
						inserter.SetColumn(ResourceGuidColumn, row.ResourceGuid.ToString());
					foreach (DataClassColumn column in row)
						inserter.SetColumn(ColumnName(dataClass, column.Name), column.Value);
					inserter.AddRow();
				}
				inserter.CommitBatch();
				inserter.Close();
			}
		}

		// Updates (or deletes) the resource's rows that match the row's key columns (all its
		// columns for a delete); returns the count of rows changed.
		private static int Execute(DataClass dataClass, DataClassRow row, bool update)
		{
			var parameters = new List<object> { "@resourceGuid", row.ResourceGuid };
			var set = new StringBuilder();
			var where = new StringBuilder("[" + ResourceGuidColumn + "] = @resourceGuid");
			foreach (DataClassColumn column in row)
			{
				string name = ColumnName(dataClass, column.Name);
				DataClassAttribute attribute = dataClass.Attributes.GetAttribute(name);
				string parameter = "@p" + parameters.Count / 2;
				parameters.Add(parameter);
				parameters.Add(column.Value);
				string assignment = "[" + name.Replace("]", "]]") + "] = " + parameter;
				if (!update || (attribute != null && attribute.isKey))
					where.Append(" and ").Append(assignment);
				else
					set.Append(set.Length == 0 ? "" : ", ").Append(assignment);
			}
			if (update && set.Length == 0)
				return 0;
			string sql = update
				? "update " + dataClass.DataTableNameQualifiedEscaped + " set " + set + " where " + where
				: "delete from " + dataClass.DataTableNameQualifiedEscaped + " where " + where;
			return DatabaseAbilities.ExecuteNonQuery(sql, parameters.ToArray());
		}

		// Rows may name a column by its display name or its short name; the table uses the short name.
		private static string ColumnName(DataClass dataClass, string name)
		{
			DataClassAttribute attribute = dataClass.Attributes.GetAttribute(name);
			return attribute == null || string.IsNullOrEmpty(attribute.shortName) ? name : attribute.shortName;
		}
	}
}
