using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Globalization;
using Brareza.NS.ContextManagement;
using Brareza.NS.ResourceManagement.Database;

namespace Brareza.NS.ResourceManagement.Interfaces
{
	// Data loader inserter that collects the rows in a table of the destination's schema and
	// writes them with one bulk copy per batch. Columns a row leaves empty get their database
	// defaults.
	public class SqlClientInserter : DataLoaderInserterBase
	{
		private readonly DataTable _rows;
		private DataRow _current;

		public SqlClientInserter(string tableName, bool isEventTable, int estimatedRowCount, bool ignoreMissingColumns)
			: base(tableName, isEventTable, estimatedRowCount, ignoreMissingColumns)
		{
			SchemaTable = ResourceManagementCache.GetSchema(tableName);
			if (isEventTable)
			{
				ColumnsWithDefaultValues["_forward"] = DefaultGetters.GetNothing;
				if (SchemaTable.Columns.Contains("_eventTime"))
					RequiresEventTime = true;
			}

			InitializeParsers();
			InitializeOrdinals();
			InitializeDefaults();

			_rows = SchemaTable.Clone();
			NewRow();
		}

		public int RowCount
		{
			get { return _rows.Rows.Count; }
		}

		protected override void NewRow()
		{
			ColumnsAddedForRow.Clear();
			IsEventTimeSet = false;
			_current = _rows.NewRow();
		}

		protected override void AppendRow()
		{
			_rows.Rows.Add(_current);
		}

		// NULL and DEFAULT leave the value empty; the bulk copy turns empty values into the
		// column defaults.
		protected override void AddValue(DataColumn col, int ord, object v, DataLoaderInserterColumnValue vtype, bool quoted)
		{
			ColumnsAddedForRow[col.ColumnName] = true;
			_current[ord] = vtype == DataLoaderInserterColumnValue.Value ? v : DBNull.Value;
		}

		public override void SetColumn(string name, string value)
		{
			int ord;
			if (name == null)
				throw new ArgumentNullException("name");
			if (!Ordinals.TryGetValue(name, out ord))
				throw new ArgumentException("Column [" + name + "] does not exist in table " + FullTableName + ".", "name");

			DataColumn column = SchemaTable.Columns[ord];
			if (RequiresEventTime && ord == EventTimeOrdinal)
				IsEventTimeSet = true;

			if (string.IsNullOrEmpty(value))
			{
				if (!column.DataType.IsValueType)
					AddValue(column, ord, string.Empty, DataLoaderInserterColumnValue.Value, true);
				else if (column.AllowDBNull)
					AddValue(column, ord, null, DataLoaderInserterColumnValue.DBNull, false);
				else
					AddValue(column, ord, Activator.CreateInstance(column.DataType), DataLoaderInserterColumnValue.Value, false);
				return;
			}

			if (string.Equals(value, "[NULL()]", StringComparison.OrdinalIgnoreCase))
			{
				if (!column.AllowDBNull)
					throw new FormatException("Column [" + name + "] does not support NULL");
				AddValue(column, ord, null, DataLoaderInserterColumnValue.DBNull, false);
			}
			else if (string.Equals(value, "[DEFAULT()]", StringComparison.OrdinalIgnoreCase))
			{
				if (!ColumnsWithDefaultValues.ContainsKey(name) && !column.AllowDBNull)
					throw new FormatException("Column [" + name + "] does not support DEFAULT");
				AddValue(column, ord, null, DataLoaderInserterColumnValue.DBDefault, false);
			}
			else
				Parsers[ord](this, column, ord, value);
		}

		public override void SetColumn(string name, Guid value)
		{
			SetColumn(name, value.ToString());
		}

		public override void SetColumn(string name, bool value)
		{
			SetColumn(name, value.ToString());
		}

		public override void SetColumn(string name, int value)
		{
			SetColumn(name, value.ToString(CultureInfo.InvariantCulture));
		}

		public override void SetColumn(string name, DateTime value)
		{
			SetColumn(name, value.ToString(@"yyyy-MM-dd HH\:mm\:ss.fff", CultureInfo.InvariantCulture));
		}

		public override void SetColumns(IDictionary<string, string> columns)
		{
			foreach (KeyValuePair<string, string> column in columns)
				SetColumn(column.Key, column.Value);
		}

		// A non-nullable column without a default that the row leaves out fails the row, unless
		// missing columns are ignored (never for event tables).
		protected override bool SanitizeRow()
		{
			foreach (DataColumn col in SchemaTable.Columns)
			{
				if (ColumnsAddedForRow.ContainsKey(col.ColumnName) || IdentityColumns.ContainsKey(col.ColumnName) ||
					ColumnsWithDefaultValues.ContainsKey(col.ColumnName) || col.AllowDBNull)
					continue;
				if (IsEventTable || !IgnoreMissingColumns)
					throw new NoNullAllowedException("Column '" + col.ColumnName + "' does not allow nulls.");
			}
			return true;
		}

		// Writes the collected rows to the table on the thread's database context (and its
		// transaction), then starts an empty batch.
		public override void CommitBatch()
		{
			try
			{
				if (_rows.Rows.Count == 0)
					return;

				using (AdminDatabaseContext ctx = AdminDatabaseContext.GetContext())
				using (var copy = new SqlBulkCopy((SqlConnection)ctx.Connection))
				{
					copy.DestinationTableName = FullTableName;
					copy.BulkCopyTimeout = ctx.CommandTimeout;
					foreach (DataColumn col in _rows.Columns)
					{
						if (!IdentityColumns.ContainsKey(col.ColumnName))
							copy.ColumnMappings.Add(col.ColumnName, col.ColumnName);
					}
					copy.WriteToServer(_rows);
				}
				_rows.Clear();
			}
			finally
			{
				ResetDefaultEventTime();
			}
		}

		public override void Close()
		{
			_rows.Clear();
		}

		public override void Dispose()
		{
			Close();
		}
	}
}
