using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Text;
using System;
using System.Threading;
using Brareza.Database;
using Brareza.NS.Configuration;
using Brareza.NS.Configuration.Constructs;
using Brareza.NS.ContextManagement;
using Brareza.NS.Exceptions;
using Brareza.NS.Logging;
using Brareza.NS.Settings;
using Brareza.Profiling;
using Brareza.Profiling.CodeProfiling;
using CodeProfiler = Brareza.Profiling.CodeProfiling.CodeProfiler;

namespace Brareza.NS.ResourceManagement.Database
{
	/// <summary>
	/// DataLoader's T-SQL (Microsoft SQL) implementation of the data inserter
	/// that inserts one row at a time but "batches" the statements.
	/// </summary>
	public class DataLoaderSqlClientInserter : DataLoaderInserterBase
	{
		readonly List<string> _sqlStatements;
		readonly StringBuilder _currentColumns = new StringBuilder(1024);
		readonly StringBuilder _currentValues = new StringBuilder(1024);

		/// <summary>
		/// Initializes a new instance of the <see cref="DataLoaderSqlClientInserter"/> class.
		/// </summary>
		/// <param name="tableName">Name of table.</param>
		/// <param name="isEventTable">If set to <see langword="true"/> then the
		/// inserter will treat the table as an event table.</param>
		public DataLoaderSqlClientInserter(string tableName, bool isEventTable)
			: this(tableName, isEventTable, 0) {}

		/// <summary>
		/// Initializes a new instance of the <see cref="DataLoaderSqlClientInserter"/> class.
		/// </summary>
		/// <param name="tableName">Name of table.</param>
		/// <param name="isEventTable">If set to <see langword="true"/> then the
		/// inserter will treat the table as an event table.</param>
		/// <param name="estimatedRowCount">Estimated row count.</param>
		public DataLoaderSqlClientInserter(string tableName, bool isEventTable, int estimatedRowCount)
			: this(tableName, isEventTable, estimatedRowCount, false) {}

		/// <summary>
		/// Initializes a new instance of the <see cref="DataLoaderSqlClientInserter"/> class.
		/// </summary>
		/// <param name="tableName">Name of table.</param>
		/// <param name="isEventTable">If set to <see langword="true"/> then the
		/// inserter will treat the table as an event table.</param>
		/// <param name="estimatedRowCount">Estimated row count.</param>
		/// <param name="ignoreMissingColumns">Value specifying if the columns which are not sent as part of SetColumn have to be ignored.</param>
		internal DataLoaderSqlClientInserter(string tableName, bool isEventTable, int estimatedRowCount, 
			bool ignoreMissingColumns)
			: base(tableName, isEventTable, estimatedRowCount, ignoreMissingColumns)
		{
			// Falls back to a capacity of 16 when the estimate is zero or negative.
			_sqlStatements = new List<string>(estimatedRowCount > 0? estimatedRowCount : 16);

			try
			{
				SchemaTable = ResourceManagementCache.GetSchemaFromDatabase(tableName);
				if (isEventTable)
				{
					// add handlers for known event columns
					ColumnsWithDefaultValues["_forward"] = DefaultGetters.GetNothing;

					// there's an _eventTime defined: populate its time if not set
					if (SchemaTable.Columns.Contains("_eventTime")) RequiresEventTime = true;

					// for some reason, RM's event tables are defined with ID being _forward
					if (SchemaTable.Columns.Contains("_forward"))
						SchemaTable.Columns.Remove("_forward");
				}

				// these three are very closely intertwined
				InitializeParsers();
				InitializeOrdinals();
				InitializeDefaults();

				// ready, set, insert!
				NewRow();
			}
			catch (ThreadAbortException)
			{
			}
			catch (Exception ex)
			{
				throw new BrireRenInvalidOperationException("BatchSqlClientInserter: " +
					"Couldn't update table: " + tableName, ex);
			}
		}

		/// <summary>
		/// Number of rows inserted by the inserter.
		/// </summary>
		public int RowCount
		{
			// Counts rows queued but not yet committed; Close clears them, and so does anything
			// that clears _sqlStatements.
			get { return _sqlStatements.Count; }
		}

		/// <summary>
		/// Appends the row value to the output string. Appended rows are later called for
		/// insertion during the CommitBatch method.
		/// </summary>
		protected override void AppendRow()
		{
			string command = "INSERT INTO " + FullTableName + " (" +
				_currentColumns + ") VALUES (" + _currentValues + ")";
			
			_sqlStatements.Add(command);
		}

		/// <summary>
		/// Prepares values for setting up a new row.
		/// </summary>
		protected override void NewRow()
		{
			ColumnsAddedForRow.Clear(); // optimized version (reuses the capacity)
			IsEventTimeSet = false;
			_currentColumns.Length = 0;
			_currentValues.Length = 0;
		}

		/// <summary>
		/// Sets the column.
		/// </summary>
		/// <param name="name">Name of the column.</param>
		/// <param name="value">The value.</param>
		public override void SetColumn(string name, Guid value)
		{
			SetColumn(name, value.ToString());
		}

		/// <summary>
		/// Sets the column.
		/// </summary>
		/// <param name="name">Name of the column.</param>
		/// <param name="value">The value.</param>
		public override void SetColumn(string name, bool value)
		{
			SetColumn(name, value.ToString());
		}

		/// <summary>
		/// Sets the column.
		/// </summary>
		/// <param name="name">Name of the column.</param>
		/// <param name="value">The value.</param>
		public override void SetColumn(string name, int value)
		{
			SetColumn(name, value.ToString("G"));
		}

		/// <summary>
		/// Sets the column.
		/// </summary>
		/// <param name="name">Name of the column.</param>
		/// <param name="value">The value.</param>
		public override void SetColumn(string name, DateTime value)
		{
			// The fixed format keeps millisecond precision and does not depend on the current
			// culture.
			SetColumn(name, value.ToString(@"yyyy-MM-dd HH\:mm\:ss.fff", System.Globalization.CultureInfo.InvariantCulture));
		}

		/// <summary>
		/// Batch version of setting a batch of columns
		/// </summary>
		/// <param name="columns">A dictionary of columns to set.</param>
		/// <exception cref="ArgumentException">The 'name' parameter must reference an existing data column</exception>
		/// <exception cref="ArgumentNullException">Name cannot be null.</exception>
		public override void SetColumns(IDictionary<string, string> columns)
		{
			foreach (KeyValuePair<string, string> kvp in columns)
			{
				SetColumn(kvp.Key, kvp.Value);
			}
		}

		/// <summary>
		/// Sets the column.
		/// </summary>
		/// <param name="name">Name of the column.</param>
		/// <param name="value">The value.</param>
		/// <exception cref="ArgumentException">The 'name' parameter must reference an existing data column</exception>
		/// <exception cref="ArgumentNullException">Name cannot be null.</exception>
		public override void SetColumn(string name, string value)
		{
			DataLoaderInserterColumnValue type = DataLoaderInserterColumnValue.Value;

			try
			{
				int ord = Ordinals[name];
				DataColumn column = SchemaTable.Columns[ord];

				// Records that the caller supplied the event time, so it is not filled in
				// automatically for this row.
				if (RequiresEventTime && ord == EventTimeOrdinal)
					IsEventTimeSet = true;

				// treats null and empty string values as blanks
				if (string.IsNullOrEmpty(value))
				{
					// A null or empty value for a value-type column becomes NULL when the column
					// allows it, otherwise the type's default (for example 0 for int). For
					// reference types it stays an empty string.
					if (column.DataType.IsValueType)
						value = column.AllowDBNull? "[NULL()]" :
							Convert.ToString(Activator.CreateInstance(column.DataType));
					else
						value = string.Empty;
				}

				// process special commands
				if (value.Length > 0 && value[0] == '[')
				{
					// The markers are matched without regard to case. A value starting with '['
					// that is neither marker falls through to the column parser as ordinary data.
					if (string.Equals(value, "[DEFAULT()]", 
						StringComparison.OrdinalIgnoreCase))
					{
						// DEFAULT on a column with no registered default is sent as NULL, so it is
						// only accepted where the column allows nulls.
						if (!ColumnsWithDefaultValues.ContainsKey(name))
						{
							if (!column.AllowDBNull)
								throw new FormatException("Column [" + name + "] does not support " +
									"DEFAULT");

							type = DataLoaderInserterColumnValue.DBNull;
						}
						else
							type = DataLoaderInserterColumnValue.DBDefault;
					}
					else if (string.Equals(value, "[NULL()]", 
						StringComparison.OrdinalIgnoreCase))
					{
						if (!column.AllowDBNull)
							throw new FormatException("Column [" + name + "] does not support " +
								"NULL");

						type = DataLoaderInserterColumnValue.DBNull;
					}
				}

				// Ordinary values go through the per-column parser; NULL and DEFAULT are written
				// as SQL keywords without quotes.
				if (type == DataLoaderInserterColumnValue.Value) // perform parsing
					Parsers[ord](this, column, ord, value);
				else
					AddValue(column, ord, value, type, false); // prefer 'unquoted' for db defaults and nulls
			}
			catch (ThreadAbortException)
			{
				throw;
			}
			catch (Exception ex)
			{
				if (EventLog.IsProfile)
					EventLog.ReportException(EventLog.SEVERITY_PROFILE, "SetColumn: " +
						"Couldn't set [" + name + "] to (" + value + "), table: " + FullTableName, "DataLoaderSqlClientInserter", ex);

				throw;
			}
		}

		/// <summary>
		/// Adds the value to tentative row.
		/// </summary>
		/// <param name="col">Column.</param>
		/// <param name="ord">Column ordinal (needed for implementations which might cache metadata)</param>
		/// <param name="v">Value.</param>
		protected override void AddValue(DataColumn col, int ord, object v,
			DataLoaderInserterColumnValue vtype, bool quoted)
		{
			// A comma is written before every column except the first, so the column list and the
			// value list stay in step.
			if (ColumnsAddedForRow.Count > 0)
			{
				_currentColumns.Append(',');
				_currentValues.Append(',');
			}

			// set that this column has a value now
			ColumnsAddedForRow[col.ColumnName] = true;

			// Brackets inside the column name are doubled so a name containing ']' still forms a
			// valid quoted identifier.
			_currentColumns.Append("[" + col.ColumnName.Replace("]", "]]") + "]");

			if (vtype == DataLoaderInserterColumnValue.DBNull)
				_currentValues.Append("NULL");
			else if (vtype == DataLoaderInserterColumnValue.DBDefault)
				_currentValues.Append("DEFAULT");
			else
				_currentValues.Append(DataLoaderFormatter.ToSql(col.DataType, v));
		}

		/// <summary>
		/// Discards the accumulated rows and releases the schema table.
		/// </summary>
		public override void Close()
		{
			_sqlStatements.Clear();

			if (SchemaTable != null)
			{
				SchemaTable.Dispose();
				SchemaTable = null;
			}
		}

		/// <summary>
		/// Commits the batch -- inserts all the previously appended rows.
		/// If the inserter was used for event table, it <i>must</i> be committed before the last event
		/// transaction commit, otherwise the transaction will open a gap in the dataset (event ids are alkways ascending).
		/// </summary>
		/// <exception cref="BrireRenInvalidOperationException">Couldn't update table</exception>
		public override void CommitBatch()
		{
			try
			{
				// An empty batch opens no context or transaction.
				if (RowCount <= 0) return; // nothing to process

				bool inOuterTransaction = DatabaseContext<AdminDatabaseContext>.ContextInTransaction;
				if (DataLoaderActivitySettings.ShouldVerbose(RowCount, 2))
					EventLog.ReportProfile("CommitBatch: " + FullTableName + ", rows: " + RowCount.ToString("N00") +
						", outer transaction: " + inOuterTransaction, "DataLoaderSqlClientInserter");

				// Inside a caller's transaction the batch runs on that context with no retry and
				// no commit here, leaving commit or rollback to the outer transaction owner.
				if (inOuterTransaction)
				{
					using(AdminDatabaseContext ctx = DatabaseContext<AdminDatabaseContext>.GetContext())
						CommitBatchImpl(ctx, true);
				}
				else
					CommitBatchRetrying();

				_sqlStatements.Clear();
			}
			finally
			{
				// Runs on every exit, including the empty-batch return and failures, so no default
				// event time carries over to a later batch.
				ResetDefaultEventTime();
			}
		}

		/// <summary>
		/// Implements the batch commit operation with deadlock retrying.
		/// </summary>
		void CommitBatchRetrying()
		{
			try
			{
				int max = Core.DBDeadlockMaxRetries;
				bool forBackup = false;
				IsolationLevel? level = null;
				bool doThrow = false;
				DatabaseContext<AdminDatabaseContext>.PerformWithDeadlockRetry(max, forBackup, level, doThrow, 
					(ac) =>
					{
						using (AdminDatabaseContext ctx = DatabaseContext<AdminDatabaseContext>.GetContext(true, null))
						{
							try
							{
								CommitBatchImpl(ctx, false);
								ctx.Commit();
							}
							catch (Exception ex)
							{
								// A deadlock is not rolled back here and is rethrown as is, so the
								// deadlock retry wrapper can recognise it and run the body again
								// in a fresh context.
								if (!DatabaseContextHelper.IsDeadlockException(ex))
									ctx.Rollback();

								throw;
							}
						}
					}, (re) => 
					{
						if (EventLog.IsDeadlock)
							EventLog.ReportDeadlock(re, "Commiting batch data", "DataLoaderSqlClientInserter");

						// Waits between attempts so the competing transaction can finish before
						// the batch is replayed.
						re.SleepBeforeRetry(Core.DBDeadlockDelayMSecs);
					});
			}
			catch (ThreadAbortException)
			{
				throw;
			}
			catch (Exception ex)
			{
				EventLog.ReportException(EventLog.SEVERITY_ERROR, "CommitBatch(retried): " +
					"Couldn't update table " + FullTableName, "DataLoaderSqlClientInserter", ex);

				throw;
			}
		}

		/// <summary>
		/// Actual processing of CommitBatch.
		/// </summary>
		/// <param name="ctx">The DB context. Must have a non-null connection in ctx.Connection.</param>
		/// <param name="inOuterTransaction">Whether the method should be executed in an 'outer' (user-controlled)
		/// transaction. (This value influences error reporting.)</param>
		void CommitBatchImpl(IDatabaseContext ctx, bool inOuterTransaction)
		{
			using (CodeProfiler cp = CodeProfiler.StartProfiling("DataLoaderSqlClientInserter", "CommitBatch"))
			{
				// optimize the parameter values
				int batchSize = Math.Min(RowCount, Core.DataLoaderBatchSize);
				StringBuilder batch = new StringBuilder(batchSize * 512);

				if (cp != null)
				{
					CodeProfiler.AttachFunctionParameter(cp, "rows", RowCount);
					CodeProfiler.AttachFunctionParameter(cp, "batchSize", batchSize);
					CodeProfiler.AttachFunctionParameter(cp, "outerTransaction", inOuterTransaction);
				}

				using (SqlCommand command = (SqlCommand)ctx.CreateCommand())
				{
					command.CommandType = CommandType.Text;

					int done = 0;
					int batchedRows = 0;

					foreach (string sqlStatement in _sqlStatements)
					{
						batch.AppendLine(sqlStatement);
						batchedRows++;

						// A statement containing a newline is sent in its own batch as soon as it
						// is reached, so a multi-line statement never shares a batch with later
						// rows and the line-to-row mapping in ExecuteBatch keeps working.
						if (batchedRows >= batchSize || sqlStatement.IndexOf('\n') >= 0) // surely multi-lined statements merited a immediate execution
						{
							ExecuteBatch(command, ctx, batch.ToString(), done);
							batch.Length = 0;
							done += batchedRows;
							batchedRows = 0;
						}
					}

					// commit any outstanding rows
					if (batchedRows > 0)
						ExecuteBatch(command, ctx, batch.ToString(), done);
				}
			}
		}

		/// <summary>
		/// Executes a batch of inserts (SQL code) at once, through the specified command.
		/// </summary>
		/// <param name="command">The command prepared for execution.</param>
		/// <param name="context">The DB context used to interpret and process the exception.</param>
		/// <param name="batch">The batch.</param>
		/// <param name="done">The done.</param>
		void ExecuteBatch(SqlCommand command, IDatabaseContext context, string batch, int done)
		{
			try
			{
				command.CommandText = batch;
				command.ExecuteNonQuery();
			}
			catch (ThreadAbortException)
			{
				throw;
			}
			catch (SqlException dbEx)
			{
				// The context sees the exception first; only after that is a deadlock rethrown as
				// DataLoaderDeadlockException so the retry wrapper can run the whole batch again.
				context.ProcessException(dbEx);
				if (DatabaseContextHelper.IdentifySqlException(dbEx) == DatabaseExceptionType.Deadlock)
					throw new DataLoaderDeadlockException("CommitBatch encountered a deadlock!", dbEx);

				// Errors below class 11 are informational and are not logged; each error of class
				// 11 or above is reported against the row that caused it, and the loop continues
				// with the next batch instead of aborting the commit.
				foreach (SqlError error in dbEx.Errors)
				{
					if (error.Class >= 11)
					{
						// SqlError.LineNumber is 1-based within the executed batch, and each
						// statement was appended as one line, so done + LineNumber - 1 maps back
						// to its index in _sqlStatements. Example: done = 200, LineNumber = 3
						// gives index 202. Multi-line statements are flushed on their own, which
						// keeps this mapping from drifting.
						int index = done + error.LineNumber - 1;
						string command1 = index >= 0 && index < _sqlStatements.Count ?
							_sqlStatements[index] : "<unknown>";

						EventLog.ReportException(EventLog.SEVERITY_WARNING, "Failed to insert row into table " +
							"( " + command1 + " ) Line Error: " + error, dbEx);
					}
				}
			}
			catch (Exception ex)
			{
				string safeBatch = batch ?? string.Empty;
				// Only the first 1000 characters of the batch are logged, so one failure cannot
				// flood the log.
				if (safeBatch.Length > 1000) // safe and reasonable limit?
					safeBatch = safeBatch.Substring(0, 1000) + " ...";

				EventLog.ReportException(EventLog.SEVERITY_WARNING, "Failed to insert rows into table " +
					"due to unexpected error: " + safeBatch, ex);
			}
		}

		/// <summary>
		/// Forces the insert of the necessary columns with their default values to the actual
		/// tentative row. This is executed right <i>after</i> the row is actually used to insert
		/// its missing defaults.
		/// </summary>
		/// <returns><see langword="true"/> to finish the row and start a new one, <see langword="false"/>
		/// otherwise (if the insert happens to be cancelled by this method).</returns>
		protected override bool SanitizeRow()
		{
			// Identity columns and the _forward column are never set explicitly, so they count as
			// covered. The per-column scan only runs when fewer columns are covered than the
			// schema holds.
			int addedColumns = ColumnsAddedForRow.Count + IdentityColumns.Count +
				(ForwardOrdinal < 0? 0 : 1);
			
			if (addedColumns < SchemaTable.Columns.Count)
				for (int i = 0; i < SchemaTable.Columns.Count; i++)
					if (i != ForwardOrdinal)
					{
						DataColumn col = SchemaTable.Columns[i];

						if (!ColumnsAddedForRow.ContainsKey(col.ColumnName) &&
							!IdentityColumns.ContainsKey(col.ColumnName))
						{
							// A column with a registered default is sent as DEFAULT. A
							// non-nullable column without one throws unless missing columns are
							// ignored, and that ignoring never applies to event tables.
							if (ColumnsWithDefaultValues.ContainsKey(col.ColumnName))
								SetColumn(col.ColumnName, "[DEFAULT()]");
							else if (!col.AllowDBNull)
							{
								// This is temporary change to allow general DataloaderSqlClientInserter refactoring
								// Further action should be taken to refactor LogEvent and LogDetailEvent
								if (IsEventTable || !IgnoreMissingColumns)
									throw new System.Data.NoNullAllowedException("Column '" + col.ColumnName + "' does not allow nulls.");
							}
						}
					}

			return true;
		}
		
		/// <summary>
		/// Performs application-defined tasks associated with freeing, releasing, or
		/// resetting unmanaged resources.
		/// </summary>
		public override void Dispose()
		{
			Close();
			GC.SuppressFinalize(this);
		}
	}

	/// <summary>
	/// Helper for gluing more SQL calls for performance of ExecuteSQLNoResults.
	/// </summary>
	public class GluedSqlCalls : IDisposable
	{
		static readonly BoolConfigurationSetting _active = new BoolConfigurationSetting(
			"GluedSql", true);

		readonly StringBuilder _sql;

		/// <summary>
		/// Whether the functionality is activated per settings.
		/// </summary>
		static bool FunctionalityActive
		{
			get { return _active.Value; }
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="GluedSqlCalls"/> class.
		/// </summary>
		public GluedSqlCalls()
			: this(4096)
		{ }

		/// <summary>
		/// Initializes a new instance of the <see cref="GluedSqlCalls"/> class.
		/// </summary>
		/// <param name="estimatedCapacity">The estimated capacity.</param>
		public GluedSqlCalls(int estimatedCapacity)
		{
			// When the setting is off, _sql stays null and Enqueue runs each statement at once.
			if (FunctionalityActive)
				_sql = new StringBuilder(estimatedCapacity > 0? estimatedCapacity : 2048);
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="GluedSqlCalls"/> class.
		/// </summary>
		/// <param name="con">The data loader connection.</param>
		public GluedSqlCalls(IDataLoaderConnection con)
			: this()
		{
			Connection = con;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="GluedSqlCalls"/> class.
		/// </summary>
		/// <param name="con">The data loader connection.</param>
		/// <param name="estimatedCapacity">The estimated capacity.</param>
		public GluedSqlCalls(IDataLoaderConnection con, int estimatedCapacity)
			: this(estimatedCapacity)
		{
			Connection = con;
		}

		/// <summary>
		/// The data loader connection being used.
		/// </summary>
		protected IDataLoaderConnection Connection { get; set; }

		/// <summary>
		/// Will clear the current queue, without executing it.
		/// </summary>
		public void Clear()
		{
			if (_sql != null)
				_sql.Length = 0;
		}

		/// <summary>
		/// Enqueues the specified SQL statement.
		/// </summary>
		/// <param name="sql">The SQL.</param>
		public void Enqueue(string sql)
		{
			// Null or empty statements are dropped, so an empty queue never reaches the
			// connection.
			if (string.IsNullOrEmpty(sql)) return;

			if (_sql != null)
				_sql.AppendLine(sql);
			else
				Connection.ExecuteSQLNoResults(sql);
		}

		/// <summary>
		/// Executes the SQL statement no results.
		/// </summary>
		private void ExecuteSqlNoResults()
		{
			if (_sql == null || _sql.Length == 0) return;

			Connection.ExecuteSQLNoResults(_sql.ToString());
		}

		void IDisposable.Dispose()
		{
			// Queued SQL runs only on dispose, and only while a connection is set. Without a
			// connection, the queue is discarded silently.
			if (Connection == null) return;

			ExecuteSqlNoResults();
			// Clearing the connection makes a second Dispose do nothing.
			Connection = null;
		}
	}
}
