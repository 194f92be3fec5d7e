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
	/// A database context of server code: its connection is a SqlConnection opened through
	/// DbUtils.CreateConnection from the product's database setting (DbConfiguration).
	/// </summary>
	public abstract class NSDatabaseContext<T> : DatabaseContext<T>
		where T : NSDatabaseContext<T>, new()
	{
		/// <summary>
		/// SqlCommand's own default timeout.
		/// </summary>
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
		/// Runs the function with deadlock retries, outside of a new transaction.
		/// </summary>
		public static TR PerformWithDeadlockRetry<TR>(Func<IDatabaseContext, TR> func, string description, string category)
		{
			TR result = default(TR);
			PerformWithDeadlockRetry(ctx => { result = func(ctx); }, description, category);
			return result;
		}

		public static void PerformWithDeadlockRetry(Action<IDatabaseContext> action, string description, string category)
		{
			PerformWithDeadlockRetry(Core.DBDeadlockMaxRetries, false, action, re => OnDeadlockRetry(re, description, category));
		}

		/// <summary>
		/// Runs the action in a new transaction, committed when it returns, with deadlock retries.
		/// </summary>
		public static void PerformTransactedDeadlockRetry(Action<IDatabaseContext> action, string description, string category)
		{
			PerformWithDeadlockRetry(Core.DBDeadlockMaxRetries, true, ctx =>
			{
				action(ctx);
				ctx.Commit();
			}, re => OnDeadlockRetry(re, description, category));
		}

		public static TR PerformTransactedDeadlockRetry<TR>(Func<IDatabaseContext, TR> func, string description, string category)
		{
			TR result = default(TR);
			PerformTransactedDeadlockRetry(ctx => { result = func(ctx); }, description, category);
			return result;
		}

		private static void OnDeadlockRetry(DeadlockRetryArgs re, string description, string category)
		{
			DatabaseContextHelper.ReportDeadlock(re, description, category);
			re.SleepBeforeRetry(Core.DBDeadlockDelayMSecs, true);
		}
	}
}
