using System;
using System.Data;
using Brareza.Database.BatchInsertion;



namespace Brareza.Database
{
	/// <summary>
	/// Provides different levels of exception checking for which specific
	/// types of errors that can occur in the database.
	/// </summary>
	public enum DatabaseExceptionType
	{
		/// <summary>
		/// The first member, so it is the default value of an unassigned field of this type.
		/// </summary>
		None,
		/// <summary>
		/// Used when an exception cannot be matched to a more specific kind; None is kept apart
		/// from this.
		/// </summary>
		Other,				// This is considered to be an unknown/unidentifiable the type.
		/// <summary>
		/// Callers can test for this kind to tell a deadlock apart from a general failure, for
		/// example before retrying.
		/// </summary>
		Deadlock,
		/// <summary>
		/// A duplicate-key failure gets its own kind, so callers can handle it apart from other
		/// errors.
		/// </summary>
		UniquenessViolation,
		/// <summary>
		/// Timeouts are kept apart from Other so callers can handle them on their own;
		/// CommandTimeout sets how long a command runs by default.
		/// </summary>
		Timeout,
		Custom,
		TypeConversion,

		DatabaseDeadlock = Deadlock,
		ItemDeadlock = Deadlock,
		TransactionCausedDeadlock = Deadlock,
		DatabaseTimeout = Timeout
	}


	/// <summary>
	/// Provides a generic set of features for accessing the database.
	/// </summary>
	public interface IDatabaseContext : IDisposable
	{
		/// <summary>
		/// Occurs when the context has been committed.  The context is totally committed when the final Commit()
		/// has occurred.  Each call to Commit() results in a check for completed context in two different contexts:
		/// 1.	Commit() is called when the context is not nested via BeginTransaction().  A simple atomic commit.
		/// 2.	Commit() is called when the context is nested and it is being called from the context's owner.
		/// In either case of the above - this event will be fired.
		/// 
		/// If a context is not committed then it will rollback.  If Committed is not implemented then it means
		/// that operations may be rolled back automatically.
		/// 
		/// The event is also fired after all registered events are called.
		/// </summary>
		event EventHandler<EventArgs> Committed;

		/// <summary>
		/// Occurs when the context is about to be commited.  This event will be called one or more times
		/// per the explanation in the Committed event.  Only if the transaction is to proceed to permanently
		/// commit (versus rollback) will this event be called.  This means that if the context is committable
		/// (sufficient conditions) and the owner of the context has called Commit (cascade enabling override)
		/// then this event will be called.
		/// 
		/// Keep in mind that the arguments to the event will tell you what will actually happen.  WillCommit
		/// will only be a guarantee (set to true) on the context that was the starting starting point of the 
		/// commit.  Future nested contexts will suggest, but not guarantee that the transaction will commit even
		/// if WillCommit is true, due to possible rollbacks in nested contexts.
		/// </summary>
		event EventHandler<DatabaseContextEventArgs> BeforeCommit;

		/// <summary>
		/// Occurs when the context has been rolled back.  This event may occur 0 to N number of times.
		/// Each call to Rollback will fire this event if the internal context has actually taken place
		/// in the database.
		/// 
		/// Even if there are multiple nested contexts, the event will only fire once.  If rolling back
		/// back in a state where there were multiple nested contexts (BeginTransaction() returned another
		/// instance) then the event will still be fired only once.
		/// </summary>
		event EventHandler<EventArgs> RollbackCompleted;

		/// <summary>
		/// Occurs when the context is about to be rolled back.  This event may occur 0 to N number of times.
		/// The event will be triggered only once and only if the database transaction is being rolled back.
		/// </summary>
		event EventHandler<DatabaseContextEventArgs> BeforeRollback;

		/// <summary>
		/// Gets the open connection to the database.  This will be closed when all transactions are completed 
		/// and committed.
		/// </summary>
		IDbConnection Connection { get; }

		/// <summary>
		/// Gets an easy-to-use interface for inserting large quantities of data into temporary
		/// tables on the database.
		/// </summary>
		IBatchInserter BatchInserter { get; }

		/// <summary>
		/// The command timeout (seconds) that is applied to all commands by default.
		/// </summary>
		int CommandTimeout { get; set; }

		/// <summary>
		/// Gets a boolean value indicating if the current state of the context is to allow committing
		/// of the transaction.  Note that if the current context is rolled back then this will return
		/// false indicating that it cannot commit, even though it will not throw an exception from
		/// the Commit() call.
		/// </summary>
		bool CanCommit { get; }

		/// <summary>
		/// Gets a boolean value indicating whether a transaction is active.
		/// </summary>
		bool InTransaction { get; }

		/// <summary>
		/// Gets a boolean value indicating whether this context is the owner of the transaction.  This will
		/// always be true if the context was created by alone (not embedded in another connection) and if 
		/// there has been a call to BeginTransaction() followed by the current context.
		/// </summary>
		bool IsOwner { get; }

		/// <summary>
		/// Commits a transaction or a nested transaction on the existing connection.
		/// </summary>
		void Commit();

		/// <summary>
		/// Rolls back a transaction or cancels a nested transaction.
		/// </summary>
		void Rollback();


		/// <summary>
		/// Creates a database command on the database context.
		/// </summary>
		/// <remarks>
		/// This is an abstract method.
		/// </remarks>
		/// <param name="commandText"></param>
		IDbCommand CreateCommand( string commandText );

		/// <summary>
		/// Creates a database command on the database context with an empty command text.
		/// </summary>
		/// <returns></returns>
		IDbCommand CreateCommand();


		/// <summary>
		/// Creates a database adapter for the database context.
		/// </summary>
		/// <param name="selectCommand"></param>
		/// <returns></returns>
		IDbDataAdapter CreateDataAdapter(IDbCommand selectCommand);

		/// <summary>
		/// Creates a database adapter for the database context using the command text.
		/// </summary>
		/// <param name="selectCommandText"></param>
		/// <returns></returns>
		IDbDataAdapter CreateDataAdapter(string selectCommandText);

		/// <summary>
		/// Adds a new database command parameter to the specified database command.
		/// </summary>
		/// <param name="cmd">The database command to which to add the parameter.</param>
		/// <param name="name"></param>
		/// <param name="type"></param>
		/// <param name="size">The size of the parameter.  This is set for string-based sql types only.</param>
		/// <param name="sourceColumn">The source column of the parameter.  This is set for string-based sql types only.</param>
		IDbDataParameter AddParameter(IDbCommand cmd, string name, DbType type, int size, string sourceColumn);

		/// <summary>
		/// Adds a new database command parameter to the specified database command with the given DbType.
		/// </summary>
		/// <param name="cmd">The database command to which to add the parameter.</param>
		/// <param name="name"></param>
		/// <param name="type"></param>
		IDbDataParameter AddParameter(IDbCommand cmd, string name, DbType type);

		/// <summary>
		/// Adds a new database command parameter to the specified database command with the given SqlDbType.  This
		/// method exists only to support legacy code that operates in SqlCommand mode for the underlying
		/// data provider and uses the SqlDbType for the parameters.
		/// </summary>
		/// <param name="cmd">The database command to which to add the parameter.</param>
		/// <param name="name"></param>
		/// <param name="type"></param>
		IDbDataParameter AddParameter(IDbCommand cmd, string name, SqlDbType type);




		/// <summary>
		/// Processes the exception and throws a more granular one specific to exceptions relating
		/// to the type of database/server being used in the System.Data exception hierarchy.
		/// </summary>
		/// <param name="exception"></param>
		void ProcessException(Exception exception);

		/// <summary>
		/// Identifies an exception of most likely being a DatabaseExceptionType.
		/// </summary>
		/// <param name="exception"></param>
		DatabaseExceptionType IdentifyException(Exception exception);
	}



	/// <summary>
	/// Provides a delegate that is utilized by the DatabaseContext to register SQL
	/// logging methods.  This may be populated by logging plugins to provide
	/// a consistent SQL logging ability and increase SQL logging behavior.
	/// </summary>
	/// <param name="message"></param>
	public delegate void Logger( string message );
}
