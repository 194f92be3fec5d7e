using System;
using System.Data;
using System.Data.SqlClient;
using Brareza.NS.Installation;

namespace Brareza.NS.Utilities
{
	/// <summary>
	/// Connections to the product database and small schema helpers.
	/// </summary>
	public static class DbUtils
	{
		/// <summary>
		/// When set (by a host that loads the server elsewhere), connections are made and closed through these.
		/// </summary>
		public static Func<SqlConnection> CreateExternalConnection;
		public static Action<SqlConnection> CloseExternalConnection;

		/// <summary>
		/// Opens a connection to the database that DbConfiguration names.
		/// </summary>
		public static SqlConnection CreateConnection()
		{
			if (CreateExternalConnection != null)
				return CreateExternalConnection();

			var connection = new SqlConnection(DbConfiguration.ConnectionString);
			try
			{
				connection.Open();
			}
			catch
			{
				connection.Dispose();
				throw;
			}
			return connection;
		}

		public static void CloseConnection(SqlConnection connection)
		{
			if (connection == null)
				return;
			if (CloseExternalConnection != null)
				CloseExternalConnection(connection);
			else
				connection.Dispose();
		}

		/// <summary>
		/// True when the product database opens and holds the server's schema (its Item table).
		/// </summary>
		public static bool IsNSDatabaseReady()
		{
			try
			{
				return TableExists("Item");
			}
			catch (SqlException)
			{
				return false;
			}
		}

		public static bool TableExists(string tableName)
		{
			return ObjectExists(tableName, "U");
		}

		/// <summary>
		/// Drops the stored procedure if it exists; the name comes escaped from the caller.
		/// </summary>
		public static void DropProc(string procName)
		{
			if (ObjectExists(procName, "P"))
				Execute("DROP PROCEDURE " + procName);
		}

		public static void DropView(string viewName)
		{
			if (ObjectExists(viewName, "V"))
				Execute("DROP VIEW " + viewName);
		}

		private static bool ObjectExists(string name, string type)
		{
			SqlConnection connection = CreateConnection();
			try
			{
				using (var command = new SqlCommand("SELECT OBJECT_ID(@name, @type)", connection))
				{
					command.Parameters.Add("@name", SqlDbType.NVarChar, 776).Value = name;
					command.Parameters.Add("@type", SqlDbType.NVarChar, 2).Value = type;
					object id = command.ExecuteScalar();
					return id != null && id != DBNull.Value;
				}
			}
			finally
			{
				CloseConnection(connection);
			}
		}

		private static void Execute(string sql)
		{
			SqlConnection connection = CreateConnection();
			try
			{
				using (var command = new SqlCommand(sql, connection))
					command.ExecuteNonQuery();
			}
			finally
			{
				CloseConnection(connection);
			}
		}
	}
}
