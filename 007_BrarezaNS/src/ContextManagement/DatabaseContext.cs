using System;
using System.Data;
using System.Data.SqlClient;
using Brareza.Database;
using Brareza.NS.Configuration;
using Brareza.NS.Exceptions;
using Brareza.NS.Utilities;

namespace Brareza.NS.ContextManagement
{
	/// <summary>
	/// The general database context of server code: a connection from the product's database setting, as AdminDatabaseContext,
	/// with a context stack of its own.
	/// </summary>
	public class DatabaseContext : DatabaseContext<DatabaseContext>
	{
		protected override int DbCommandTimeout => 30;

		protected override IDbConnection OpenDbConnection()
		{
			return DbUtils.CreateConnection();
		}

		protected override void CloseDbConnection(IDbConnection connection)
		{
			DbUtils.CloseConnection((SqlConnection)connection);
		}

		protected override void ThrowDatabaseNotReadyException(string exceptionDetails) => throw new DatabaseNotReadyException(exceptionDetails);

		protected override void ThrowDatabaseNotReadyException(string exceptionDetails, Exception innerException) => throw new DatabaseNotReadyException(exceptionDetails, innerException);

		/// <summary>
		/// Runs the action with deadlock retries, outside of a new transaction; each retry is reported under the description.
		/// </summary>
		public static void PerformWithDeadlockRetry(Action<IDatabaseContext> action, string description, string category)
		{
			PerformWithDeadlockRetry(Core.DBDeadlockMaxRetries, false, action, re =>
			{
				DatabaseContextHelper.ReportDeadlock(re, description, category);
				re.SleepBeforeRetry(Core.DBDeadlockDelayMSecs, true);
			});
		}

		public static TR PerformWithDeadlockRetry<TR>(Func<IDatabaseContext, TR> func, string description, string category)
		{
			TR result = default(TR);
			PerformWithDeadlockRetry(ctx => { result = func(ctx); }, description, category);
			return result;
		}
	}
}
