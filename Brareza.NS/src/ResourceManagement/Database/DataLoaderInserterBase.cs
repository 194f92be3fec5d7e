using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using Brareza.NS.ResourceManagement.Database.DataAccessLayer;

namespace Brareza.NS.ResourceManagement.Database
{
	// Base of the data loader inserters: the table schema, column ordinals, per-column value
	// parsers, the columns with database defaults, and the row cycle (SetColumn..., AddRow).
	public abstract class DataLoaderInserterBase : IDataLoaderInserter2
	{
		// Parses the text value of a column and adds it to the current row.
		protected delegate void ColumnParser(DataLoaderInserterBase inserter, DataColumn column, int ordinal, string value);

		private readonly string _tableName;
		private DateTime? _defaultEventTime;

		protected DataLoaderInserterBase(string tableName, bool isEventTable, int estimatedRowCount, bool ignoreMissingColumns)
		{
			if (string.IsNullOrEmpty(tableName))
				throw new ArgumentException("The table name is missing.", "tableName");
			_tableName = tableName;
			FullTableName = ResourceManagementCache.IsTempTableName(tableName) ? tableName : ResourceManagementCache.UnifyTableName(tableName);
			IsEventTable = isEventTable;
			EstimatedRowCount = estimatedRowCount;
			IgnoreMissingColumns = ignoreMissingColumns;
			ColumnsAddedForRow = new Dictionary<string, bool>(StringComparer.OrdinalIgnoreCase);
			ColumnsWithDefaultValues = new Dictionary<string, Func<object>>(StringComparer.OrdinalIgnoreCase);
			IdentityColumns = new Dictionary<string, bool>(StringComparer.OrdinalIgnoreCase);
			Ordinals = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
			EventTimeOrdinal = -1;
			ForwardOrdinal = -1;
		}

		protected DataTable SchemaTable { get; set; }

		// The table as [db].[name], brackets escaped; temp tables (#, @) as given.
		protected string FullTableName { get; private set; }

		protected bool IsEventTable { get; private set; }

		protected int EstimatedRowCount { get; private set; }

		protected bool IgnoreMissingColumns { get; private set; }

		protected Dictionary<string, bool> ColumnsAddedForRow { get; private set; }

		// Columns the database fills when the row leaves them out.
		protected Dictionary<string, Func<object>> ColumnsWithDefaultValues { get; private set; }

		// Identity (auto-increment) columns, which rows never set.
		protected Dictionary<string, bool> IdentityColumns { get; private set; }

		protected Dictionary<string, int> Ordinals { get; private set; }

		protected ColumnParser[] Parsers { get; private set; }

		protected int EventTimeOrdinal { get; private set; }

		protected int ForwardOrdinal { get; private set; }

		// The table has an _eventTime column that rows not setting it get filled with.
		protected bool RequiresEventTime { get; set; }

		protected bool IsEventTimeSet { get; set; }

		// The event time given to the rows of one batch that set none.
		protected DateTime DefaultEventTime
		{
			get { return (_defaultEventTime ?? (_defaultEventTime = DateTime.UtcNow)).Value; }
		}

		protected void ResetDefaultEventTime()
		{
			_defaultEventTime = null;
		}

		protected void InitializeOrdinals()
		{
			Ordinals.Clear();
			IdentityColumns.Clear();
			for (int i = 0; i < SchemaTable.Columns.Count; i++)
			{
				DataColumn column = SchemaTable.Columns[i];
				Ordinals[column.ColumnName] = i;
				if (column.AutoIncrement)
					IdentityColumns[column.ColumnName] = true;
			}
			EventTimeOrdinal = SchemaTable.Columns.IndexOf("_eventTime");
			ForwardOrdinal = SchemaTable.Columns.IndexOf("_forward");
		}

		protected void InitializeParsers()
		{
			Parsers = new ColumnParser[SchemaTable.Columns.Count];
			for (int i = 0; i < Parsers.Length; i++)
				Parsers[i] = GetParser(SchemaTable.Columns[i].DataType);
		}

		// Registers the columns that have a database default.
		protected void InitializeDefaults()
		{
			foreach (DefaultColumnValue column in ResourceManagementCache.GetDefaultColumnValuesForTable(_tableName))
			{
				if (!ColumnsWithDefaultValues.ContainsKey(column.ColumnName))
					ColumnsWithDefaultValues[column.ColumnName] = DefaultGetters.GetNothing;
			}
		}

		private static ColumnParser GetParser(Type type)
		{
			if (type == typeof(string))
				return (inserter, column, ordinal, value) => inserter.AddValue(column, ordinal, value, DataLoaderInserterColumnValue.Value, true);
			if (type == typeof(Guid))
				return (inserter, column, ordinal, value) => inserter.AddValue(column, ordinal, new Guid(value), DataLoaderInserterColumnValue.Value, true);
			if (type == typeof(bool))
				return (inserter, column, ordinal, value) => inserter.AddValue(column, ordinal, ParseBool(value), DataLoaderInserterColumnValue.Value, false);
			if (type == typeof(DateTime))
				return (inserter, column, ordinal, value) => inserter.AddValue(column, ordinal,
					DateTime.Parse(value, CultureInfo.InvariantCulture, DateTimeStyles.AllowWhiteSpaces), DataLoaderInserterColumnValue.Value, true);
			if (type == typeof(byte[]))
				return (inserter, column, ordinal, value) => inserter.AddValue(column, ordinal, ParseBytes(value), DataLoaderInserterColumnValue.Value, false);
			return (inserter, column, ordinal, value) => inserter.AddValue(column, ordinal,
				Convert.ChangeType(value, type, CultureInfo.InvariantCulture), DataLoaderInserterColumnValue.Value, false);
		}

		private static bool ParseBool(string value)
		{
			value = value.Trim();
			if (value == "1")
				return true;
			if (value == "0")
				return false;
			return bool.Parse(value);
		}

		// "0x..." is hex, anything else base64.
		private static byte[] ParseBytes(string value)
		{
			if (!value.StartsWith("0x", StringComparison.OrdinalIgnoreCase))
				return Convert.FromBase64String(value);
			var bytes = new byte[(value.Length - 2) / 2];
			for (int i = 0; i < bytes.Length; i++)
				bytes[i] = byte.Parse(value.Substring(2 + i * 2, 2), NumberStyles.HexNumber, CultureInfo.InvariantCulture);
			return bytes;
		}

		#region Row cycle

		protected abstract void NewRow();

		protected abstract void AppendRow();

		protected abstract void AddValue(DataColumn col, int ord, object v, DataLoaderInserterColumnValue vtype, bool quoted);

		// Completes the row before it is appended; false drops it.
		protected virtual bool SanitizeRow()
		{
			return true;
		}

		// Fills a missing event time, appends the current row and starts the next one.
		public virtual void AddRow()
		{
			if (RequiresEventTime && !IsEventTimeSet && EventTimeOrdinal >= 0)
			{
				AddValue(SchemaTable.Columns[EventTimeOrdinal], EventTimeOrdinal, DefaultEventTime, DataLoaderInserterColumnValue.Value, true);
				IsEventTimeSet = true;
			}
			if (SanitizeRow())
				AppendRow();
			NewRow();
		}

		#endregion

		public abstract void SetColumn(string name, string value);

		public abstract void SetColumn(string name, Guid value);

		public abstract void SetColumn(string name, bool value);

		public abstract void SetColumn(string name, int value);

		public abstract void SetColumn(string name, DateTime value);

		public abstract void SetColumns(IDictionary<string, string> columns);

		public abstract void CommitBatch();

		public abstract void Close();

		public abstract void Dispose();
	}
}
