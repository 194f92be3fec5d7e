using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Xml;
using Brareza.Database;
using Brareza.NS.ContextManagement;

namespace Brareza.NS.DataAccessLayer
{
	/// <summary>
	/// Runs ad hoc SQL on the current AdminDatabaseContext; parameters come as name/value pairs.
	/// </summary>
	public static class DatabaseAbilities
	{
		/// <summary>
		/// The abilities of the database server (table-valued parameters from SQL Server 2008, major version 10).
		/// </summary>
		internal static EDatabaseAbilities Abilities
		{
			get
			{
				using (var ctx = DatabaseContext<AdminDatabaseContext>.GetContext())
				{
					var connection = ctx.Connection as SqlConnection;
					int major;
					string version = connection != null ? connection.ServerVersion : null;
					return version != null && int.TryParse(version.Split('.')[0], out major) && major >= 10
						? EDatabaseAbilities.TableParameter : EDatabaseAbilities.None;
				}
			}
		}

		/// <summary>
		/// A SQL node applies unless it names abilities (requires="TableParameter,...") the server lacks.
		/// </summary>
		public static bool IsApplicable(XmlNode node)
		{
			var attr = node.Attributes == null ? null : node.Attributes["requires"];
			if (attr == null || attr.Value.Trim().Length == 0)
				return true;
			var required = (EDatabaseAbilities)Enum.Parse(typeof(EDatabaseAbilities), attr.Value, true);
			return (Abilities & required) == required;
		}

		private static IDbCommand Command(IDatabaseContext ctx, CommandType type, string sql, object[] parameters)
		{
			IDbCommand command = ctx.CreateCommand(sql);
			command.CommandType = type;
			if (parameters != null)
			{
				for (int i = 0; i + 1 < parameters.Length; i += 2)
				{
					IDbDataParameter p = command.CreateParameter();
					p.ParameterName = (string)parameters[i];
					p.Value = parameters[i + 1] ?? DBNull.Value;
					command.Parameters.Add(p);
				}
			}
			return command;
		}

		public static int ExecuteNonQuery(CommandType type, string sql, params object[] parameters)
		{
			using (var ctx = DatabaseContext<AdminDatabaseContext>.GetContext())
			using (IDbCommand command = Command(ctx, type, sql, parameters))
				return command.ExecuteNonQuery();
		}

		public static int ExecuteNonQuery(string sql, params object[] parameters)
		{
			return ExecuteNonQuery(CommandType.Text, sql, parameters);
		}

		/// <summary>
		/// The first result set of the command as a table.
		/// </summary>
		public static DataTable ExecuteDataTable(CommandType type, string sql, params object[] parameters)
		{
			var table = new DataTable();
			using (var ctx = DatabaseContext<AdminDatabaseContext>.GetContext())
			using (IDbCommand command = Command(ctx, type, sql, parameters))
			using (IDataReader reader = command.ExecuteReader())
				table.Load(reader);
			return table;
		}

		/// <summary>
		/// The guids of the first column of the result.
		/// </summary>
		public static Brareza.Common.GuidCollection ExecuteGuidCollection(string sql, int capacity, params object[] parameters)
		{
			return ExecuteContainer(sql, new Brareza.Common.GuidCollection(capacity), (reader, list) => list.Add(reader.GetGuid(0)), parameters);
		}

		public static object ExecuteScalar(string sql, params object[] parameters)
		{
			return ExecuteScalar(CommandType.Text, sql, parameters);
		}

		public static object ExecuteScalar(CommandType type, string sql, params object[] parameters)
		{
			using (var ctx = DatabaseContext<AdminDatabaseContext>.GetContext())
			using (IDbCommand command = Command(ctx, type, sql, parameters))
			{
				object value = command.ExecuteScalar();
				return value == DBNull.Value ? null : value;
			}
		}

		/// <summary>
		/// The first column of the first row as a guid; Guid.Empty when there is no row or it is null.
		/// </summary>
		public static Guid ExecuteScalarGuid(string sql, params object[] parameters)
		{
			return ExecuteScalarGuid(CommandType.Text, sql, parameters);
		}

		public static Guid ExecuteScalarGuid(CommandType type, string sql, params object[] parameters)
		{
			object value = ExecuteScalar(type, sql, parameters);
			return value is Guid ? (Guid)value : Guid.Empty;
		}

		public static int ExecuteScalarInt(string sql, params object[] parameters)
		{
			return ExecuteScalarInt(sql, 0, parameters);
		}

		public static int ExecuteScalarInt(string sql, int defaultValue, params object[] parameters)
		{
			object value = ExecuteScalar(sql, parameters);
			return value == null ? defaultValue : Convert.ToInt32(value);
		}

		/// <summary>
		/// Hands each row of the result to the loader together with the container, and returns the container.
		/// </summary>
		public static T ExecuteContainer<T>(string sql, T container, Action<SqlDataReader, T> loader, params object[] parameters)
		{
			return ExecuteContainer(CommandType.Text, sql, container, loader, parameters);
		}

		public static T ExecuteContainer<T>(CommandType type, string sql, T container, Action<SqlDataReader, T> loader, params object[] parameters)
		{
			using (var ctx = DatabaseContext<AdminDatabaseContext>.GetContext())
			using (IDbCommand command = Command(ctx, type, sql, parameters))
			using (var reader = (SqlDataReader)command.ExecuteReader())
			{
				while (reader.Read())
					loader(reader, container);
			}
			return container;
		}

		// The reader's result for the first row, or default(TResult) when there is no row.
		public static TResult ExecuteRow<TResult, TState>(CommandType type, string sql, TState state, Func<SqlDataReader, TState, TResult> reader, params object[] parameters)
		{
			using (var ctx = DatabaseContext<AdminDatabaseContext>.GetContext())
			using (IDbCommand command = Command(ctx, type, sql, parameters))
			using (var dataReader = (SqlDataReader)command.ExecuteReader(CommandBehavior.SingleRow))
				return dataReader.Read() ? reader(dataReader, state) : default(TResult);
		}

		// The columns the query would return (it is compiled, not run); an invalid query throws.
		public static DataTable ExecuteSchemaTable(string sql, params object[] parameters)
		{
			using (var ctx = DatabaseContext<AdminDatabaseContext>.GetContext())
			using (IDbCommand command = Command(ctx, CommandType.Text, sql, parameters))
			using (IDataReader reader = command.ExecuteReader(CommandBehavior.SchemaOnly))
				return reader.GetSchemaTable();
		}

		public static string ExecuteScalarString(string sql, params object[] parameters)
		{
			object value = ExecuteScalar(sql, parameters);
			return value == null ? null : value.ToString();
		}

		public static List<string> ExecuteStringList(string sql, params object[] parameters)
		{
			return ExecuteContainer(sql, new List<string>(), (reader, list) => list.Add(reader.IsDBNull(0) ? null : reader.GetString(0)), parameters);
		}

		// The non-null Guids of the first column, in order; capacity sizes the list up front.
		public static List<Guid> ExecuteGuidList(string sql, int capacity, params object[] parameters)
		{
			return ExecuteGuidList(CommandType.Text, sql, capacity, parameters);
		}

		public static List<Guid> ExecuteGuidList(CommandType type, string sql, int capacity, params object[] parameters)
		{
			var list = new List<Guid>(capacity);
			using (var ctx = DatabaseContext<AdminDatabaseContext>.GetContext())
			using (IDbCommand command = Command(ctx, type, sql, parameters))
			using (IDataReader reader = command.ExecuteReader())
			{
				while (reader.Read())
					if (!reader.IsDBNull(0))
						list.Add(reader.GetGuid(0));
			}
			return list;
		}

		// The non-null Guids of the first column; capacity sizes the set up front.
		public static Brareza.Common.Collections.Generic.Set<Guid> ExecuteGuidSet(string sql, int capacity, params object[] parameters)
		{
			return ExecuteContainer(sql, new Brareza.Common.Collections.Generic.Set<Guid>(capacity), (reader, set) => { if (!reader.IsDBNull(0)) set.Add(reader.GetGuid(0)); }, parameters);
		}
	}
}
