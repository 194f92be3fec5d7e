using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Data;
using System.Globalization;
using System.Text;

using Brareza.Common;
using Brareza.Profiling.CodeProfiling;

#if !CODE_ANALYSIS
using System.Diagnostics.CodeAnalysis;
#endif
namespace Brareza.Database.BatchInsertion
{
	/// <summary>
	/// Implements IBatchInserter.
	/// </summary>
	public class BatchInserter : IBatchInserter, IDisposable
	{
		private IDatabaseContext context;
		private static readonly int bulkThreshold = 20;

		/// <summary>
		/// Constructor for the BatchInserter.
		/// </summary>
		/// <param name="context">A <see cref="DatabaseContext"/>.</param>
		public BatchInserter(IDatabaseContext context)
		{
			this.context = context;
		}

		/// <summary>
		/// Data < 20 rows uses manual inserts
		/// Data >=20 rows inserted using SqlBulkCopy 
		/// </summary>
		/// <typeparam name="T">The type of data to insert</typeparam>
		/// <param name="name">Name of the table (without a "#")</param>
		/// <param name="columnName">Name of the column (used for both temp and existing tables).</param>
		/// <param name="values">Data to insert into the table.</param>
		public void SimpleBulkTableInsert<T>(string name, string columnName, IEnumerable<T> values)
		{
			if (string.IsNullOrEmpty(name))
				throw new ArgumentNullException("name", "Table name must not be null or empty.");
			if (name.Length > 128)
				throw new ArgumentException("Table name is too long to be a valid table name.");
			if (name.StartsWith("#", StringComparison.Ordinal))
				throw new ArgumentException("Table name must not start with #");
			if (name.StartsWith("@", StringComparison.Ordinal))
				throw new ArgumentException("Table name must not start with @");
			if (string.IsNullOrEmpty(columnName))
				throw new ArgumentNullException("columnName", "Column name must not be null or empty.");
			if (columnName.Length > 128)
				throw new ArgumentException("Column name is too long to be a valid table name.");

			BulkInsertToTable(values, name, columnName, TableCreationOptions.UseExistingOnly);
		}

		/// <summary>
		/// Data < 20 rows uses manual inserts
		/// Data >=20 rows inserted using SqlBulkCopy 
		/// </summary>
		/// <typeparam name="T">The type of data to insert</typeparam>
		/// <param name="name">The name of the temp table (with or without a "#").</param>
		/// <param name="columnName">Name of the column (used for both temp and existing tables).</param>
		/// <param name="values">Data to insert into the table.</param>
		/// <param name="create">How to create the table (Undefined, Drop If Exists, Append If Exists)</param>
		public void SimpleBulkTempTableInsert<T>(string name, string columnName, IEnumerable<T> values, TableCreationOptions create)
		{
			if (name == null)
				throw new ArgumentNullException("name", "Temporary Table name must not be null.");
			if (name.Length > 115)
				throw new ArgumentException("Table name is too long to be a valid temporary table name.");
			if (name.StartsWith("#", StringComparison.Ordinal))
				throw new ArgumentException("Table name must not start with #");
			if (name.StartsWith("@", StringComparison.Ordinal))
				throw new ArgumentException("Table name must not start with @");
			if (string.IsNullOrEmpty(columnName))
				throw new ArgumentNullException("columnName", "Column name must not be null or empty.");
			if (columnName.Length > 128)
				throw new ArgumentException("Column name is too long to be a valid table name.");

			BulkInsertToTable(values, "#" + name, columnName, create);
		}

		/// <summary>
		/// Data < 20 rows uses manual inserts
		/// Data >=20 rows inserted using SqlBulkCopy 
		/// </summary> 
		/// <typeparam name="T">The type of data to insert</typeparam>
		/// <param name="values">Data to be inserted into the table</param>
		/// <param name="tableName">Name of the table to create, or use. Does not specify if it's a temp table or a regular table.</param>
		/// <param name="columnName">Name of the column (used for both temp and existing tables).</param>
		/// <param name="create">Options for how to treat existing tables.</param>
		void BulkInsertToTable<T>(IEnumerable<T> values, string tableName, string columnName, TableCreationOptions create)
		{
			//escape the name of the table
			string tmp = tableName.Replace("]", "]]");	//escape the table name
			string fullTable;//table name with properr escaping
			if (tmp.StartsWith("#", StringComparison.Ordinal))
				fullTable = "[tempdb]..[" + tmp + "]";//this is a temp table
			else
				fullTable = "[" + tmp + "]";//this is a regular table
			string escapedName = Escaping.Escape(fullTable, EscapeFor.SqlString);

			//now handle the name of the column.
			string escapedColName = columnName.Replace("]", "]]"); //escape the column name for use in CREATE

			bool isOnlyColumn = true;

			if (create != TableCreationOptions.UseExistingOnly)
			{ //create the table if we need to.
				string type = DetermineType<T>();

				string command = string.Empty;

				if (create == TableCreationOptions.DropIfExists)
				{
					// delete the table, if it exists
					command = string.Format("if (object_id('{0}') is not null) DROP TABLE [{1}] ", escapedName, tmp);
				}
				else if (create == TableCreationOptions.AppendIfExists)
				{
					command = string.Format("if (object_id('{0}') is null)", escapedName);
				}

				//create the table
				command += string.Format("CREATE TABLE [{0}] ( [{1}] {2} {3} )", tmp, escapedColName, type, isOnlyColumn && type != "nvarchar(max)" ? "PRIMARY KEY" : "");
				IDbCommand cmd = context.CreateCommand(command);
				cmd.CommandType = CommandType.Text;
				cmd.ExecuteNonQuery();
			}

			if (UseSqlBulkCopy(values, tableName))
			{
				DataTable table = new DataTable(tableName);
				table.Locale = CultureInfo.InvariantCulture;
				table.Columns.Add(columnName, typeof(T));
				foreach (T o in values)
				{
					T tempObj = o;
					DataRow row = table.NewRow();
					row[0] = tempObj;
					table.Rows.Add(row);
				}
				SqlTransaction sqlTran = null;
				string savePointName = Guid.NewGuid().ToString("N");
				try
				{
					sqlTran = ((SqlConnection)context.Connection).BeginTransaction(savePointName);
					sqlTran.Save(savePointName);
					using (SqlBulkCopy bulkCopy = new SqlBulkCopy((SqlConnection)context.Connection, SqlBulkCopyOptions.CheckConstraints | SqlBulkCopyOptions.KeepNulls | SqlBulkCopyOptions.FireTriggers, sqlTran))
					{
						bulkCopy.BulkCopyTimeout = context.CommandTimeout;
						bulkCopy.BatchSize = table.Rows.Count;
						bulkCopy.DestinationTableName = fullTable;

						using (CodeProfiler profile = CodeProfiler.StartProfiling("BatchInserter", "BulkInsert"))
						{
							if (profile != null)
							{
								CodeProfiler.AttachFunctionParameter("DatabaseName", context.Connection.Database);
								CodeProfiler.AttachFunctionParameter("Rows", bulkCopy.BatchSize);
								CodeProfiler.AttachFunctionParameter("InsertTable", bulkCopy.DestinationTableName);
							}
							bulkCopy.WriteToServer(table);
						}
						sqlTran.Commit();
						sqlTran = null;
					}
				}
				catch (Exception ex)
				{
					if (sqlTran != null)
					{
						try
						{
							sqlTran.Rollback(savePointName);
							sqlTran.Commit();
						}
						catch
						{
						}
					}
					context.ProcessException(ex);
					throw;
				}
			}
			else
			{
				StringBuilder sqlCommand = new StringBuilder();
				IDbCommand cmd = context.CreateCommand();
				cmd.CommandType = CommandType.Text;
				int i = 1;
				foreach (T o in values)
				{
					T tempObj = o;
					string literal = tempObj is DateTime
						? ((DateTime)(object)tempObj).ToString("yyyy-MM-ddTHH:mm:ss.fff", CultureInfo.InvariantCulture)
						: Convert.ToString(tempObj, CultureInfo.InvariantCulture);
					sqlCommand.AppendFormat("INSERT INTO [{1}] ( [{2}] ) VALUES ( '{0}' )\r\n", Escaping.Escape(literal, EscapeFor.SqlString), tmp, escapedColName);
					if (i % 50 == 0)
					{
						cmd.CommandText = sqlCommand.ToString();
						cmd.ExecuteNonQuery();
						sqlCommand.Length = 0;
					}
					i++;
				}
				if (sqlCommand.Length != 0)
				{
					cmd.CommandText = sqlCommand.ToString();
					cmd.ExecuteNonQuery();
				}
			}
		}
		// SqlBulkCopy is slow on small batches
		// there is a small overhead involved, and a sufficient batch size will amortize the overhead cost.
		private bool UseSqlBulkCopy<T>(IEnumerable<T> values, string tableName)
		{
			if (!IsRegularIdentifier(tableName))
				return false;

			ICollection<T> list = values as ICollection<T>;
			if (list != null)
			{
				return list.Count >= bulkThreshold;
			}

			int recordsToExamine = bulkThreshold;
			foreach (T _ in values)
			{
				if (--recordsToExamine <= 0)
				{
					return true;
				}
			}

			return false;
		}
		private bool IsRegularIdentifier(string identifierName)
		{
			//do a bunch of checks here to verify that indentifierName is a valid SQL Identifier w/out having to worry about quoting this as such
			//a Regular Identifier is basically what any valid identifier can be.
			//see more info on http://msdn2.microsoft.com/en-us/library/ms175874.aspx
			//(search for identifier)

			if (string.IsNullOrEmpty(identifierName))
				return false;

			// the first character must be a letter, @, #, or underscore
			if (!(Char.IsLetter(identifierName[0]) || identifierName[0] == '@' || identifierName[0] == '#' || identifierName[0] == '_'))
				return false;

			// the rest of the identifier can contain a combination of letters, decimal numbers, and any of  @, #, $, and _.
			for (int i = 1; i < identifierName.Length; i++)
			{
				if (!(Char.IsLetterOrDigit(identifierName[i])
					|| identifierName[i] == '@'
					|| identifierName[i] == '#'
					|| identifierName[i] == '_'
					|| identifierName[i] == '$'))
					return false;
			}

			return true;
		}
		private string DetermineType<T>()
		{
			if (typeof(T).Equals(typeof(String)))
				return "nvarchar(max)";
			else if (typeof(T).Equals(typeof(Guid)))
				return "uniqueidentifier";
			else if (typeof(T).Equals(typeof(int)))
				return "int";
			else if (typeof(T).Equals(typeof(long)))
				return "bigint";
			else if (typeof(T).Equals(typeof(DateTime)))
				return "datetime";
			else if (typeof(T).Equals(typeof(bool)))
				return "bit";
			else if (typeof(T).Equals(typeof(short)))
				return "smallint";
			else if (typeof(T).Equals(typeof(double)))
				return "float";
			else if (typeof(T).Equals(typeof(float)))
				return "real";
			else if (typeof(T).Equals(typeof(byte)))
				return "tinyint";
			else throw new NotSupportedException("Data Type to be inserted not supported.");
		}

		/// <summary>
		/// Deletes a temporary table created by calling Append in the database.
		/// </summary>
		/// <param name="name">A <see cref="System.String"/> that represents the name of the temporary table to delete.</param>
		public void DropTempTable(string name)
		{
			if (name == null)
				throw new ArgumentNullException("name", "Temporary Table name must not be null.");
			if (name.Length > 115)
				throw new ArgumentException("Table name is too long to be a valid temporary table name.");
			if (name.StartsWith("#", StringComparison.Ordinal))
				throw new ArgumentException("Table name must not start with #");
			if (name.StartsWith("@", StringComparison.Ordinal))
				throw new ArgumentException("Table name must not start with @");
			name = name.Replace("]", "]]");	//escape the name

			IDbCommand cmd = context.CreateCommand("DROP TABLE [#" + name + "]");
			cmd.CommandType = CommandType.Text;
			cmd.ExecuteNonQuery();
		}

		/// <summary>
		/// Implements IDisposable, for easy-closeing of a BatchInserter
		/// </summary>
		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}
		/// <summary>
		/// Implements IDisposable, for easy-closeing of a BatchInserter
		/// </summary>
		/// <param name="disposing">True if the object is to be disposed. False otherwise.</param>

		protected virtual void Dispose(bool disposing)
		{
			if (disposing)
			{
				//we don't necessarily want to close the connection.
				//it's better to just set it to null, in case someone accidentally calls this and expects the connection to still be there
				context = null;
			}
		}
	}
}
