using System;
using System.Data;
using System.Data.SqlClient;
using Brareza.DotNetLib.Logging;
using Brareza.DotNetLib.Threading;
using System.Globalization;

namespace Brareza.DotNetLib.Data
{
	/// <summary>
	/// Summary description for dbHelper.
	/// </summary>
	internal static class DbHelper
	{
		/// SQL error: Transaction (Process ID 83) was deadlocked on lock resources with another process and has been chosen as the deadlock victim. Rerun the transaction.
		public const int SqlDeadlockExceptionNumber = 1205;

        /// <summary>
        /// SQL Server error number for a primary key violation.
        /// </summary>
        public const int SqlDuplicatePrimaryKeyNumber = 2627;

        public static SqlException FindFirstSqlException(Exception e)
        {
            // Walks the InnerException chain and returns the outermost SqlException, or null if
            // there is none.
            for (Exception ex = e; ex != null; ex = ex.InnerException)
            {
                SqlException sqlEx = ex as SqlException;
                if (sqlEx != null)
                    return sqlEx;
            }
            return null;
        }

        public static bool IsDeadlockException(Exception e)
        {
            SqlException sqlEx = FindFirstSqlException(e);
            while (sqlEx != null)
            {
                if (sqlEx.Number == SqlDeadlockExceptionNumber)
                    return true;

                // Keeps searching deeper in the chain, so a deadlock wrapped inside another
                // SqlException is still found.
                sqlEx = FindFirstSqlException(sqlEx.InnerException);
            }

            return false;
        }

		internal static void SetupStoredProcedure(SqlCommand cmd, string Name, object[] NameTypeValueParams)
		{
			cmd.CommandText = Name;
			cmd.CommandType = CommandType.StoredProcedure;

			cmd.Parameters.Clear();

			// Parameters come as flat triples, for example ("@Id", SqlDbType.Int, 5, "@Name",
			// SqlDbType.NVarChar, null). An empty array means no parameters.
			if (NameTypeValueParams.Length % 3 != 0)
			{
				throw new Exception("Sql stored procedure params list must be in multiples of 3, name, type, value, name, type, value, etc.");
			}

			for (int x = 0; x < NameTypeValueParams.Length; x += 3)
			{
				SqlParameter param = cmd.Parameters.Add((string)NameTypeValueParams[x], (SqlDbType)NameTypeValueParams[x + 1]);
				param.Value = NameTypeValueParams[x + 2];
				// A null value is sent as DBNull so SQL receives NULL. SetupCommand does the same
				// conversion.
				if (param.Value == null)
				{
					param.IsNullable = true;
					param.Value = System.DBNull.Value;
				}
			}
		}

		// If you are using commandText just use something like "SELECT @ChildID, @Name"
		internal static void SetupCommand(SqlCommand cmd, string commandText, object[] NameTypeValueParams)
		{
			cmd.CommandText = commandText;
			cmd.CommandType = CommandType.Text;

			cmd.Parameters.Clear();

			if (NameTypeValueParams.Length % 3 != 0)
			{
				throw new Exception("Sql command params list must be in multiples of 3, name, type, value, name, type, value, etc.");
			}

			for (int x = 0; x < NameTypeValueParams.Length; x += 3)
			{
				SqlParameter param = cmd.Parameters.Add((string)NameTypeValueParams[x], (SqlDbType)NameTypeValueParams[x + 1]);
				param.Value = NameTypeValueParams[x + 2] ?? System.DBNull.Value;
			}
		}


		public static int ExecuteStoredProcNonQuery(SqlCommand cmd, string Name, params object[] NameTypeValueParams)
		{
			int nRet = 0;
			try
			{
				SetupStoredProcedure(cmd, Name, NameTypeValueParams);
				nRet = cmd.ExecuteNonQuery();
			}
			catch (Exception E)
			{
				// Every failure, including bad parameter triples, is wrapped with the procedure
				// name; the original is kept as the inner exception.
				throw new Exception("Unable to execute stored procedure " + Name, E);
			}
			return nRet;
		}

		public static int ExecuteNonQuery(SqlCommand cmd, string sqlCommandText, params object[] NameTypeValueParams)
		{
			int nRet = 0;
			try
			{
				SetupCommand(cmd, sqlCommandText, NameTypeValueParams);
				nRet = cmd.ExecuteNonQuery();
			}
			catch (Exception E)
			{
				throw new Exception("Unable to SQL " + sqlCommandText, E);
			}
			return nRet;
		}

        /// <summary>
        /// Try to execute a stored procedure and if it fails, sleep then try again.  Will give up after x tries, rethrow the exception.
		/// This makes the query robust if the query fails due to a SQL exception. This method is not intended to check for
		/// pure data integrity issues (Foreign key constraint violations).
        /// </summary>
        /// <param name="nRetries">How many attempts to make including the original</param>
        /// <param name="nSleepTimeOnFailureMSec">How long to sleep, in MiliSeconds</param>
        public static int ExecuteStoredProcNonQuery(int nRetries, int nSleepTimeOnFailureMSec, SqlCommand cmd, string name, params object[] nameTypeValueParams)
        {
			int nRet = 0;
            do
            {
                try
                {
					nRet = ExecuteStoredProcNonQuery(cmd, name, nameTypeValueParams);
                }
				catch (Exception e) 
                {
                    // nRetries counts all attempts, including the first. With 1, the first failure
                    // is rethrown without a retry. The rethrow keeps the original stack.
                    if (0 == (--nRetries))
                        throw;

					SellarixLog.ReportWarning(SellarixLog.ExceptionMessage("Query failed.", e));
					SellarixPerformance.Sleep(nSleepTimeOnFailureMSec, false);
                    // Each failure is logged as a warning and followed by a sleep before the next
                    // attempt.
                    continue;
				}

                break;
            } while (!SellarixPerformance.IsShuttingDown);

			return nRet;
        }

		public static SqlDataReader ExecuteStoredProcReader(SqlCommand cmd, string Name, params object[] NameTypeValueParams)
		{
			try
			{
				SetupStoredProcedure(cmd, Name, NameTypeValueParams);
				return cmd.ExecuteReader();
			}
			catch (Exception E)
			{
				throw new Exception("Unable to execute stored procedure " + Name + " as reader", E);
			}
		}

		public static DataTable ExecuteStoredProcDataTable(SqlCommand cmd, string name, params object[] nameTypeValueParams)
		{
			DataTable table = new DataTable();
			table.Locale = CultureInfo.CurrentCulture;

			try
			{
				SqlDataAdapter adapter = new SqlDataAdapter(cmd);
				// The adapter wraps this same command, so the setup done after creating the
				// adapter still applies when Fill runs.
				SetupStoredProcedure(cmd, name, nameTypeValueParams);
				adapter.Fill(table);
			}
			catch (Exception E)
			{
				throw new Exception("Unable to execute stored procedure " + name + " as datatable", E);
			}
			return table;
		}

		public static object ExecuteStoredProcScalar(SqlCommand cmd, string Name, params object[] NameTypeValueParams)
		{
			try
			{
				SetupStoredProcedure(cmd, Name, NameTypeValueParams);
				return cmd.ExecuteScalar();
			}
			catch (Exception E)
			{
				throw new Exception("Unable to execute stored procedure " + Name + " as scalar", E);
			}
		}

		// this is the same as the other except that it is a command, not a stored procedure call, so we can send any sql
		// this method excpets that the query returns a reader so we can loop our results.
		public static SqlDataReader ExecuteQueryReader(SqlCommand cmd, string commandText, params object[] NameTypeValueParams)
		{
			try
			{
				SetupCommand(cmd, commandText, NameTypeValueParams);
				return cmd.ExecuteReader();
			}
			catch (Exception E)
			{
				throw new Exception("Unable to execute query \"" + commandText + "\" as reader", E);
			}
		}

		public static DataSet ExecuteDataQuery(SqlCommand cmd, string commandText, params object[] nameTypeValueSet)
		{
			DataSet dataSet = new DataSet();
			dataSet.Locale = CultureInfo.CurrentCulture;

			// Unlike the other helpers, setup and fill errors here are not wrapped.
			SetupCommand(cmd, commandText, nameTypeValueSet);

			using (SqlDataAdapter dataAdapter = new SqlDataAdapter(cmd))
			{
				dataAdapter.Fill(dataSet);
			}

			return dataSet;
		}

		public static DataSet ExecuteDataStoredProc(SqlCommand cmd, string commandText, params object[] nameTypeValueSet)
		{
			DataSet dataSet = new DataSet();
			dataSet.Locale = CultureInfo.CurrentCulture;

			SetupStoredProcedure(cmd, commandText, nameTypeValueSet);

			using (SqlDataAdapter dataAdapter = new SqlDataAdapter(cmd))
			{
				dataAdapter.Fill(dataSet);
			}

			return dataSet;
		}
	}
}
