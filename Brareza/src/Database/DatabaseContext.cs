#pragma warning disable 162
using System;
using System.Data;
using System.Data.SqlClient;
using System.Runtime.CompilerServices;
using System.Text;
using Brareza.Diagnostics.Logging;
using Brareza.Profiling.Support;
using System.Collections.Generic;
using Brareza.Database.BatchInsertion;
using System.Threading;

// ReSharper disable PartialTypeWithSinglePart
// ReSharper disable PartialMethodWithSinglePart
// ReSharper disable SuggestBaseTypeForParameter
// ReSharper disable VirtualMemberCallInContructor
// ReSharper disable VirtualMemberNeverOverriden.Global


namespace Brareza.Database
{
    /// <summary>
    /// Implementation details of all database contexts.
    /// </summary> 
    public partial class DatabaseContext<T> : IRetriedDatabaseContext, IDatabaseContext, IDisposable where T : DatabaseContext<T>, new ()
    {
        #region implementation
        /// <summary>
        /// Depth stays -1 until the stack push assigns it, so a context that was never pushed never
        /// matches CurrentContext.Depth in IsTop and is skipped by the finalizer warning, which
        /// checks for a depth above 0.
        /// </summary>
        private int _depth = -1;
        /// <summary>
        /// This captures the thread that constructed the instance. Stack compares it to the stack's
        /// own thread id and returns null on a mismatch, so a context cannot reach another thread's
        /// stack.
        /// </summary>
        internal readonly int ManagedThreadId = Thread.CurrentThread.ManagedThreadId;
        /// <summary>
        /// Gets the isolation level of the context.
        /// </summary>
        /// <value>The isolation level.</value>
        public IsolationLevel Isolation { get; private set; } = IsolationLevel.ReadCommitted;
        /// <summary> Actions run once the context has been created. </summary>
        private readonly List<Action> _postCreationEvents = new List<Action>(2);
        /// <summary> Constructor </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        protected DatabaseContext()
        {
        }

        /// <summary>
        /// Stores the stack trace when this object is created
        /// </summary>
        /// <value>The call stack.</value>
        protected string CallStack
        {
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            get => _callStack;
            private set => _callStack = value;
        }

        /// <summary>
        /// Gets the depth in the context stack.
        /// </summary>
        /// <value>The depth.</value>
        public int Depth
        {
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            get => _depth;
        }

        /// <summary>
        /// Gets a value indicating whether this instance is the top database context.
        /// </summary>
        /// <value><c>true</c> if this instance is top; otherwise, <c>false</c>.</value>
        public bool IsTop
        {
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            get => CurrentContext != null && CurrentContext.Depth == Depth && ReferenceEquals(this, CurrentContext);
        }

        /// <summary>
        /// Gets a value indicating whether this instance is top database context.
        /// </summary>
        /// <value><c>true</c> if this instance is top; otherwise, <c>false</c>.</value>
        public static bool IsEmpty
        {
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            get => ContextDepth <= 0;
        }

        private DatabaseContext<T> ParentContext
        {
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            get => _parentContext;
            set
            {
                // The setter ignores parents on connection owners, so a context that opened its
                // own connection never links to a parent. Invalidation, isolation restore and
                // rollback walks all stop at that context.
                if (!_isConnectionOwner)
                {
                    _parentContext = value;
                }
            }
        }

        /// <summary>
        /// Gets the mapping from database types to SQL Server types.
        /// </summary>
        protected Dictionary<DbType, SqlDbType> DbTypeToSqlType
        {
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            get => DatabaseContextTypeMap.Instance;
        }

        /// <summary>
        /// Gets or sets the command timeout in seconds.
        /// </summary>
        public int CommandTimeout
        {
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            get => _commandTimeout;
            set
            {
                if (value < 0)
                {
                    // A value of 0 passes this check and is copied onto every created command.
                    ThrowGeneralException("CommandTimeout must be 0 or larger.");
                }
                _commandTimeout = value;
            }
        }

        /// <summary>
        /// Gets a value indicating whether this context owns its connection or transaction.
        /// </summary>
        public bool IsOwner
        {
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            get => _isConnectionOwner || _isTransactionOwner;
        }

        /// <summary>
        /// Gets a value indicating whether this context is in transaction.
        /// </summary>
        public bool InTransaction
        {
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            get => _inTransaction || _transactionState == TransactionState.InRollback;
        }

        /// <summary>
        /// Gets a value indicating whether this context can commit its transaction.
        /// </summary>
        public bool CanCommit
        {
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            get => _isTransactionOwner && _inTransaction;
        }

        /// <summary>
        /// Gets the database connection.
        /// </summary>
        public IDbConnection Connection
        {
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            get
            {
                ThrowIfInvalid();
                return _connection;
            }
        }

        /// <summary>
        /// Creates a command bound to the context connection.
        /// </summary>
        /// <returns>Database command.</returns>
        public IDbCommand CreateCommand()
        {
            ThrowIfInvalid(true);
            var command = _connection.CreateCommand();
            // Each command takes the context's timeout here. CreateCommand(string) sets the same
            // value again after the text is assigned.
            command.CommandTimeout = _commandTimeout;
            // Subclasses can wrap or replace the command through this hook, so the cast to
            // IDbCommand requires the hook to return a command.
            return (IDbCommand) DatabaseObjectCreated(command);
        }

        /// <summary>
        /// Called when a database object has been created.
        /// </summary>
        /// <param name="o">The created object.</param>
        /// <returns>The object to use.</returns>
        protected virtual object DatabaseObjectCreated(object o)
        {
            return o;
        }

        /// <summary>
        /// Creates a data adapter for the given select command text.
        /// </summary>
        /// <param name="selectCommandText">Select command text.</param>
        /// <returns>Data adapter.</returns>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public IDbDataAdapter CreateDataAdapter(string selectCommandText)
        {
            ThrowIfInvalid();
            return new SqlDataAdapter((SqlCommand) CreateCommand(selectCommandText));
        }

        /// <summary>
        /// Creates a data adapter for the given select command.
        /// </summary>
        /// <param name="selectCommand">Select command.</param>
        /// <returns>Data adapter.</returns>
        public IDbDataAdapter CreateDataAdapter(IDbCommand selectCommand)
        {
            // The check compares references, so a command built on an equal but different
            // connection object is still rejected.
            if (selectCommand.Connection != _connection)
            {
                ThrowGeneralException("Cannot set connection on adaptor to a connection different to our current connection.");
            }
            ThrowIfInvalid();
            return new SqlDataAdapter((SqlCommand) selectCommand);
        }

        /// <summary>
        /// Adds a parameter to the command.
        /// </summary>
        public IDbDataParameter AddParameter(IDbCommand cmd, string name, DbType type)
        {
            if (cmd.Connection != _connection)
            {
                ThrowGeneralException("Cannot set connection on adaptor to a connection different to our current connection.");
            }
            ThrowIfInvalid();
            // An unmapped DbType throws KeyNotFoundException from the dictionary lookup.
            return ((SqlCommand) cmd).Parameters.Add(name, DbTypeToSqlType[type]);
        }

        /// <summary>
        /// Adds a parameter to the command.
        /// </summary>
        public IDbDataParameter AddParameter(IDbCommand cmd, string name, SqlDbType type)
        {
            if (cmd.Connection != _connection)
            {
                ThrowGeneralException("Cannot set connection on adaptor to a connection different to our current connection.");
            }
            ThrowIfInvalid();
            return ((SqlCommand) cmd).Parameters.Add(name, type);
        }

        /// <summary>
        /// Adds a parameter to the command.
        /// </summary>
        public IDbDataParameter AddParameter(IDbCommand cmd, string name, DbType type, int size, string sourceColumn)
        {
            if (cmd.Connection != _connection)
            {
                ThrowGeneralException("Cannot set connection on adaptor to a connection different to our current connection.");
            }
            ThrowIfInvalid();
            return ((SqlCommand) cmd).Parameters.Add(name, DbTypeToSqlType[type], size, sourceColumn);
        }

        /// <summary>
        /// Creates a command with the given text.
        /// </summary>
        /// <param name="commandText">Command text.</param>
        /// <returns>Database command.</returns>
        public IDbCommand CreateCommand(string commandText)
        {
            var command = CreateCommand();
            command.CommandText = commandText;
            command.CommandTimeout = _commandTimeout;
            return command;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private StringBuilder GetBuilder(int capacity = 256)
        {
            return new StringBuilder(capacity);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static string ExitBuilder(ref StringBuilder sb)
        {
            return sb.ToString();
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private string Format(string format, params object[] args)
        {
            var builder = GetBuilder();
            builder.AppendFormat(format, args);
            return ExitBuilder(ref builder);
        }

        /// <summary>
        /// Commits the transaction owned by this context.
        /// </summary>
        public void Commit()
        {
            // Only the context that began the transaction may commit it. Children that inherit the
            // transaction must leave it to their owner.
            if (!_isTransactionOwner)
            {
                ThrowGeneralException("Transaction can not be commited when the context does not own it");
                return;
            }
            ThrowIfInvalid();
            if (!_inTransaction)
            {
                ThrowGeneralException("Transaction has already been commited or rolled back");
                return;
            }
            // BeforeCommit handlers run while the transaction is still open, so their own
            // statements become part of the commit.
            OnBeforeCommit();
            // The flags are cleared before the SQL runs. If the batch fails, the context already
            // reports that it is out of transaction and cannot commit again.
            _inTransaction = false;
            _transactionState = TransactionState.Committed;
            // The commit is issued only when @@trancount still equals the count recorded at begin.
            // Example: if the begin recorded 2 and an inner transaction is still open, giving 3,
            // nothing is committed. The batch then restores the parent's isolation level, and when
            // no transaction remains, an empty begin/commit pair is run to apply that isolation
            // level.
            ExecuteNonQuery("\r\nif @@trancount = {0}\r\nbegin \r\n\tcommit transaction\r\nend \r\n\r\n{1} \r\n\r\nif @@trancount = 0  \r\nbegin\r\n\tbegin tran\r\n\tcommit tran \r\nend \r\n\r\n",
                _tranCount, GetParentIsolationLevelString());
            // Committed handlers run after the SQL, and only for a non-nested transaction. Handler
            // exceptions are logged and not rethrown.
            OnCommitted();
        }

        /// <summary>
        /// Event raised when commit has been completed.
        /// </summary>
        public event EventHandler<EventArgs> Committed;

        /// <summary>
        /// Event raised before commit.
        /// </summary>
        public event EventHandler<DatabaseContextEventArgs> BeforeCommit;

        /// <summary>
        /// Gets the batch inserter. Lazily initialized.
        /// </summary>
        public IBatchInserter BatchInserter
        {
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            get => _batchInserter ?? (_batchInserter = new BatchInserter(this));
        }

        /// <summary>
        /// Allows processing exception with subclassable code.
        /// </summary>
        /// <param name="exception">The exception to process.</param>
        public void ProcessException(Exception exception)
        {
            if (exception == null)
            {
                throw new ArgumentNullException(nameof(exception), "Exception must not be null.");
            }

            // Once a context is invalid, every processed exception is rethrown wrapped in
            // InvalidDatabaseContextException unless it already is one. This keeps callers from
            // continuing on a broken session.
            if (_invalid)
            {
                throw exception is InvalidDatabaseContextException 
                    ? exception 
                    : new InvalidDatabaseContextException("Database Context is invalid", exception);
            }

            // If the exception chain shows a critical SQL error, this marks the context (and its
            // parents) invalid. The second check then turns the exception into an invalid-context
            // exception.
            CheckForCriticalException(exception);

            if (_invalid)
            {
                throw exception is InvalidDatabaseContextException
                    ? exception
                    : new InvalidDatabaseContextException("Database context invalidated by inner exception", exception);
            }
        }

        /// <summary>
        /// Identifies the type of exception.
        /// </summary>
        /// <param name="exception">Exception.</param>
        /// <returns><see cref="DatabaseExceptionType"/></returns>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public DatabaseExceptionType IdentifyException(Exception exception) => DatabaseContextHelper.IdentifyException(exception);

        #region context manipulation
        /// <summary> This method returns the current context and will throw if validation fails </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        internal static void ValidateContext(bool checkIsOpen = false)
        {
            var ctx = CurrentContext;
            ctx?.ThrowIfInvalid(checkIsOpen);
        }
        #endregion
        #region transaction event manipulation

        /// <summary>
        /// Add an event handler for a commit event.
        /// </summary>
        /// <param name="eventHandler">An event handler</param>
        /// <returns>True if context is in transaction otherwise false</returns>
        public static bool AddCommittedOrRun(EventHandler<EventArgs> eventHandler)
        {    
            // Handlers go to the top context only when it is in a transaction. Outside a
            // transaction they run immediately with a null sender.
            var ehandler = GetCurrentTransactionalContext();
            if (ehandler != null)
            {
                ehandler.Committed += eventHandler;
                return true;
            }
            // The handler runs synchronously on the calling thread, so any exception it throws
            // reaches the caller.
            eventHandler(null, EventArgs.Empty);
            return false;
        }

        /// <summary>
        /// Add an event handler for a before commit event.
        /// </summary>
        /// <param name="eventHandler">An event handler</param>
        /// <returns>True if context is in transaction otherwise false</returns>
        public static bool AddBeforeCommitOrRun(EventHandler<DatabaseContextEventArgs> eventHandler)
        {
            var ehandler = GetCurrentTransactionalContext();
            if (ehandler != null)
            {
                ehandler.BeforeCommit += eventHandler;
                return true;
            }
            DatabaseContextEventArgs args = new DatabaseContextEventArgs(null);
            eventHandler(null, args);
            return false;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static DatabaseContext<T> GetCurrentTransactionalContext()
        {
            var ehandler = CurrentContext;
            // InTransaction also counts the InRollback state, so handlers can still attach during
            // a rollback that an inner context started.
            return ehandler == null || !ehandler.InTransaction ? null : ehandler;
        }

        #endregion
        #region invalid database context handling
        private void ThrowIfInvalid(bool checkIsOpen = false)
        {
            // The open check runs before the invalid check, so a closed connection reports
            // DeadDatabaseContextException even when the context is also invalid.
            if (checkIsOpen && !IsOpen)
            {
                throw new DeadDatabaseContextException("Database context does not have open connection.");
            }
            if (_invalid)
            {
                throw new InvalidDatabaseContextException("The current database context is invalid due to a previous critical error. "
                    + "Inner exception is the original processed exception which caused the database context to be marked invalid.", _invalidCause);
            }
        }
        #endregion
        #region commit event handling
        private void OnCommitted()
        {
            // Nested transactions do not raise commit events themselves. Their handlers are moved
            // to the parent on dispose and fire when the outer transaction commits.
            if (!_isNestedTransaction && Committed != null)
            {
                try
                {
                    Committed(this, EventArgs.Empty);
                }
                catch (Exception ex)
                {
                    EventLog.ReportException("Unexpected exception in commit completed event handlers.", ex);
                }
            }
        }

        /// <summary>
        /// This overload lets handler exceptions propagate, unlike the parameterless one.
        /// </summary>
        private void OnCommitted(EventArgs args)
        {
            if (!_isNestedTransaction && Committed != null)
            {
                Committed(this, args);
            }
        }

        private void OnBeforeCommit()
        {
            if (!_isNestedTransaction && BeforeCommit != null)
            {
                DatabaseContextEventArgs args = new DatabaseContextEventArgs(this);
                try
                {
                    BeforeCommit(this, args);
                }
                catch (Exception ex)
                {
                    EventLog.ReportException("Unexpected exception in before commit event handlers.", ex);
                }
            }
        }

        /// <summary>
        /// This overload lets handler exceptions propagate.
        /// </summary>
        private void OnBeforeCommit(DatabaseContextEventArgs args)
        {
            if (!_isNestedTransaction && BeforeCommit != null)
            {
                BeforeCommit(this, args);
            }
        }

        #endregion
        private void BeginTransaction(IsolationLevel isolationLevel)
        {
            var builder = GetBuilder();
            // A unique name per transaction lets the rollback target this context's savepoint
            // without touching outer transactions on the shared connection.
            _transactionName = "[" + Guid.NewGuid().ToString("N") + "]";

            builder.AppendLine(DatabaseContextQueryHelper.GetIsolationLevelString(isolationLevel));
            builder.AppendLine("BEGIN TRAN " + _transactionName);
            // The savepoint has the same name as the transaction. This lets "rollback transaction
            // name" undo only this level when the transaction is nested in an outer one.
            builder.AppendLine("SAVE TRAN " + _transactionName);
            builder.Append("SELECT @@TRANCOUNT");

            // The trancount returned here becomes the level that Commit and Rollback compare
            // against later.
            _tranCount = ExecuteScalar<int>(ExitBuilder(ref builder));
            _inTransaction = true;
            _isTransactionOwner = true;
            if (_tranCount == 1)
            {
                // The first-transaction hook is queued rather than called here. It runs after
                // creation finishes, in GetContext, so a failure in it cannot break construction.
                AddPostCreationEvent(FirstTransactionOpened);
            }
        }

        /// <summary>
        /// Event raised when first transaction has been opened.
        /// </summary>
        protected virtual Action FirstTransactionOpened => null;

        private void AddPostCreationEvent(Action action)
        {
            if (action != null)
            {
                _postCreationEvents.Add(action);
            }
        }

        private void PostCreationEvents()
        {
            if (_postCreationEvents.Count == 0)
            {
                return;
            }
            // The list is copied and cleared before the callbacks run. An action that queues more
            // events, or that throws, therefore cannot cause the same actions to run again.
            Action[] events = _postCreationEvents.ToArray();
            _postCreationEvents.Clear();

            foreach (var postAction in events)
            {
                postAction();
            }
        }

        private void BeginIsolation(IsolationLevel isolationLevel)
        {
            var isolationString = DatabaseContextQueryHelper.GetIsolationLevelString(isolationLevel);
            isolationString += Environment.NewLine + "SELECT @@TRANCOUNT"; // Query transaction count so we can fetch tran count after executing the begin isolation statement.
            // Changing isolation outside a transaction still records the current trancount.
            _tranCount = ExecuteScalar<int>(isolationString);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private string GetParentIsolationLevelString() => DatabaseContextQueryHelper.GetIsolationLevelString(
                ParentContext != null
                    ? ParentContext.Isolation
                    : IsolationLevel.ReadCommitted);

        private bool CheckForCriticalException(Exception exception)
        {
            InvalidDatabaseContextException iex = null;
            SqlException se = null;
            bool breakAll = false;
            // The loop walks the inner-exception chain. An InvalidDatabaseContextException layer
            // is recorded and skipped so that a SqlException wrapped inside it can still be found.
            for (var e = exception; e != null; e = e.InnerException)
            {
                if (e is InvalidDatabaseContextException dce)
                {
                    iex = dce;
                    if (e is IDeadDatabaseContextException)
                    {
                        breakAll = true;
                    }
                    continue;
                }
                if (e is SqlException spe)
                {
                    se = spe;
                    // The walk stops at the first SqlException from the outside, and its class and
                    // type decide how critical the error is.
                    break;  // Inner most exception is SqlException
                }
            }
            if (iex == null && se == null)
            {
                return false;
            }
            // A dead-context exception forces invalidation. Otherwise a SqlException must be
            // present and must pass the critical checks.
            if(!breakAll)
            {
                if (se == null || !CheckForCriticalSqlException(se))
                {
                    return false;
                }
            }
            // An exception that was already an InvalidDatabaseContextException, without the dead
            // marker, does not mark the context again. It only reports true.
            if (breakAll || iex == null)
            {
                // Handle transaction
                Exception cause = se;
                cause = cause ?? iex;
                MarkInvalid(cause, breakAll);
            }
            return true;
        }

        private void MarkInvalid(Exception cause, bool force = false)
        {
            MarkInvalidSingle(cause, force);
            // Invalidation spreads up through parents that share the connection and stops at the
            // connection owner.
            if (!_isConnectionOwner && _parentContext != null)
            {
                // The parent is marked without force, so it becomes invalid only if it is itself
                // in a transaction on a connection that is not closed.
                _parentContext.MarkInvalid(cause, false); // Markparent as not forced, as if ex caused by this inner-context once, parent isn't affected.
            }
        }

        private void MarkInvalidSingle(Exception cause, bool force)
        {
            // Without force, a context counts as invalid only while a transaction may be left in
            // doubt on an open or unknown connection. ContextBecomeInvalid runs in either case.
            if (force || ((InTransaction || _isNestedTransaction) && (_connection == null || _connection.State != ConnectionState.Closed)))
            {
                _invalid = true;
                _invalidCause = cause;
            }
            ContextBecomeInvalid();
        }

        /// <summary>
        /// This method is called when context is becomeing invalid.
        /// </summary>
        protected virtual void ContextBecomeInvalid()
        {
        }

        private bool CheckForCriticalSqlException(SqlException se)
        {
            // Class is the SQL Server severity. Errors of severity 20 and above end the
            // connection, so the session cannot continue.
            if (se.Class >= 20)
            {
                // SqlServer reports connection critical with serverity 20 and above.
                return true;
            }
            int errorCode;
            var type = DatabaseContextHelper.IdentifySqlException(se, out errorCode);
            switch(type)
            {
                // A deadlock victim has its transaction rolled back by the server, so the context
                // must be treated as broken.
                case DatabaseExceptionType.Deadlock:
                    return true;
                default:
                    // For other errors, the context is critical only if the server silently rolled
                    // back our transaction. @@trancount dropping to 0 while we believe we are in a
                    // transaction shows this.
                    return CheckForUnexpectedTransactionRollback();
            }
        }
        #endregion

        #region Disposable implementation

        /// <summary>
        /// Releases the context. The context is disposed when its last reference is released.
        /// </summary>
        public void Dispose()
        {
            // With _refs starting at 0, the first Dispose brings it to -1 and disposes. Each extra
            // reference taken elsewhere delays the real dispose by one call.
            if (--_refs < 0)
            {
                try
                {
                    Dispose(true);
                }
                finally
                {
                    // Finalization is suppressed even when disposal throws, so a failed dispose is
                    // not repeated on the finalizer thread.
                    GC.SuppressFinalize(this);
                }
            }
        }

        /// <summary>
        /// Disposes the context.
        /// </summary>
        /// <param name="disposing">True when called from <see cref="Dispose()"/>, false from the finalizer.</param>
        protected virtual void Dispose(bool disposing)
        {
            try
            {
                if (!disposing)
                {
                    // The finalizer only logs. It must not touch the connection or the shared
                    // stack, which belong to another thread or may already be finalized.
                    DisposeFinalizer();
                    return;
                }
                if (_disposed)
                {
                    return;
                }
                _disposed = true;
                Exception transactionException = null;
                try
                {
                    try
                    {
                        // A failed rollback is held until the stack pop and event cleanup have
                        // run, so a failed transaction never leaves this context on the stack. It
                        // is rethrown afterwards.
                        DisposeTransaction();
                    }
                    catch (Exception ex)
                    {
                        transactionException = ex;
                    }
                    // This has to be decided before the pop, while the transaction state is still
                    // intact.
                    var needEventCopy = DisposeNeedEventCopy();
                    var stack = DisposeCurrentStack();
                    DisposeEventsShutdown(stack, needEventCopy);
                }
                finally
                {
                    if (transactionException != null)
                    {
                        throw transactionException;
                    }
                }
            }
            catch (Exception ex)
            {
                try
                {
                    LogError("Context dispose failed (" + (disposing ? "dispose)" : "finalizer)") + "\n Current context: " + this
                        + (CallStack != null ? ", created by:\n" + CallStack : null), ex);
                }
                catch
                {
                }
                if (disposing)
                {
                    throw;
                }
            }
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private DatabaseContextStack DisposeCurrentStack()
        {
            var stack = Stack;
            // The pop removes whatever is on top, so contexts must be disposed in reverse order of
            // creation.
            Stack.Pop();
            return stack;
        }

        private void DisposeFinalizer()
        {
            // Only contexts that were pushed onto the stack (depth above 0) and never disposed
            // produce the warning.
            if (!_disposed && _depth > 0)
            {
                LogWarning("DatabaseContext finalizer called, which should not happen." + "\n Current context: " + this
                    + (CallStack != null ? "\n  Created " + CallStack : null));
            }
        }

        private bool DisposeNeedEventCopy()
        {
            if (!_isNestedTransaction && !InTransaction)
            {
                return false;
            }
            if (Committed == null && BeforeCommit == null && RollbackCompleted == null && BeforeRollback == null)
            {
                return false;
            }
            if (_transactionState == TransactionState.Rolledback)
            {
                return false;
            }
            // Handlers move up only from contexts that do not own the transaction or connection,
            // or from nested transactions. They then fire when the enclosing transaction ends
            // instead of being lost.
            return (!_isTransactionOwner && !_isConnectionOwner) || _isNestedTransaction;
        }

        private void DisposeEventsShutdown(DatabaseContextStack stack, bool needEventCopy)
        {
            if (needEventCopy && stack.Count > 0)
            {
                // After the pop, Peek gives the parent context. This relies on the stack order
                // matching the parent chain.
                MoveEvents(stack.Peek());
            }
            if (_isConnectionOwner)
            {
                // Only the connection owner closes the connection, because children share the same
                // object.
                CloseDbConnection(_connection);
                _connection = null;
            }
            ClearEvents();
            if (_batchInserter != null)
            {
                _batchInserter.Dispose();
                _batchInserter = null;
            }
        }

        /// <summary>
        /// Rolls back an owned transaction or restores the parent isolation level.
        /// </summary>
        protected virtual void DisposeTransaction()
        {
            if (_isTransactionOwner)
            {
                DisposeOwnTransaction();
                return;
            }
            DisposeParentLevel();
        }

        /// <summary>
        /// Disposes the transaction and closes an owned connection without raising errors.
        /// </summary>
        /// <param name="log">Whether to log the outcome.</param>
        protected virtual void EmergencyDispose(bool log)
        {
            try
            {
                try
                {
                    // The connection is closed in finally even when the rollback fails, and any
                    // exception is swallowed. This can run where throwing is not allowed.
                    DisposeTransaction();
                }
                finally
                {
                    if (_isConnectionOwner && _connection != null && _connection.State != ConnectionState.Closed)
                    {
                        CloseDbConnection(_connection);
                    }
                }
            }
            catch (Exception ex)
            {
                if (log)
                {
                    LogError("Emergency context dispose failed.", ex);
                }
            }
            finally
            {
                _connection = null;
                if (log)
                {
                    LogWarning("Emergency context dispose completed: " + this);
                }
            }
        }

        private void DisposeParentLevel()
        {
            // The reset is needed only when this context changed isolation from the parent's
            // level, or from ReadCommitted when it has no parent.
            if (ParentContext == null && Isolation != IsolationLevel.ReadCommitted ||
                ParentContext != null && Isolation != ParentContext.Isolation)
            {
                try
                {
                    // An invalid context skips the reset, because running SQL on a broken session
                    // would only fail again.
                    if (!_invalid)
                    {
                        using (var cmd = CreateCommand())
                        {
                            cmd.CommandText = GetParentIsolationLevelString();
                            cmd.ExecuteNonQuery();
                        }
                    }
                }
                catch (Exception ex)
                {
                    LogError("Resetting isolation level threw unexpected exception.", ex);
                }
            }
        }

        private void DisposeOwnTransaction()
        {
            if (_isTransactionOwner && InTransaction)
            {
                // An implicit rollback of a live transaction is logged with the dispose location.
                // Invalid contexts and those already in rollback roll back without a warning.
                if (!_invalid && _inTransaction)
                {
                    var trace = new System.Diagnostics.StackTrace(true);
                    LogWarning("Transaction being rolled back automatically during dispose. To disable this warning rollback your transaction explicitly! Dispose location: " + trace);
                }
                try
                {
                    Rollback();
                }
                catch (Exception ex)
                {
                    LogError("Automatic rollback during expose threw unexpected exception. context:\n" + this, ex);
                }
            }
        }

        /// <summary>
        /// Creates a child context sharing this context's connection and transaction.
        /// </summary>
        protected T CreateReferenceWithIsolationLevel(ContextTransactionMode tmode, IsolationLevel isolationLevel, DatabaseContextStack currentStack)
        {
            ThrowIfInvalid();
            // The parent is set in the initializer before Initialize runs. Initialize compares
            // isolation against this parent to decide whether to issue SET.
            T ctx = new T
            {
                ParentContext = this,
                _stack = Stack
            };
            try
            {
                // The push comes before Initialize so the child already has its depth. If
                // initialization fails, the stack still holds it, and HandleCreationException
                // disposes it, which pops it again.
                currentStack.Push(tmode, ctx);
                // The child inherits the connection, transaction flag and nesting. It never owns
                // the connection or the transaction.
                ctx.Initialize(_connection, isolationLevel, _inTransaction, _commandTimeout, _isNestedTransaction);
                return ctx;
            }
            catch (Exception ex)
            {
                HandleCreationException(currentStack, ex, ref ctx);
                throw;
            }
        }

        /// <summary>
        /// Gets the context stack of the creating thread.
        /// </summary>
        protected DatabaseContextStack Stack
        {
            get
            {
                if (_stack == null)
                {
                    _stack = DatabaseContextStack.Current;
                }
                // The stack is taken lazily from the thread-static value. A context used on a
                // thread other than its creator sees null here.
                return _stack == null || _stack.ManagedThreadId != ManagedThreadId ? null : _stack;
            }
        }

        /// <summary>
        /// Creates a child context sharing this context's connection and starting a new transaction.
        /// </summary>
        protected T CreateReferenceWithNewTransaction(ContextTransactionMode tmode, IsolationLevel isolationLevel, DatabaseContextStack currentStack)
        {
            ThrowIfInvalid();
            T ctx = new T
            {
                ParentContext = this,
                _stack = Stack
            };
            try
            {
                currentStack.Push(tmode, ctx);
                // The child begins its own transaction on the shared connection. It is marked
                // nested when the parent is in a transaction or is nested itself.
                ctx.Initialize(_connection, isolationLevel, _commandTimeout, _inTransaction || _isNestedTransaction);
                return ctx;
            }
            catch (Exception ex)
            {
                HandleCreationException(currentStack, ex, ref ctx);
                throw;
            }
        }

        /// <inheritdoc />
        public override string ToString()
        {
            return "[" + Depth + ", " + ManagedThreadId + "]  refs=" + _refs
                + ", invalid=" + _invalid
                + ", owner=" + _isConnectionOwner
                + ", open=" + IsOpen
                + ", trans=" + _inTransaction
                + ", transState=" + _transactionState
                + ", type=" + typeof(T).FullName
                + ", stack=" + Stack;
        }

        /// <summary>
        /// Finalizer for database context. Logs a warning if the context was not disposed,
        /// as database contexts should always be disposed manually
        /// or preferrable with using constructs.
        /// </summary>
        ~DatabaseContext()
        {
            Dispose(false);
        }

        /// <summary>
        /// Gets a value indicating whether this instance is invalid.
        /// </summary>
        /// <value><c>true</c> if this instance is invalid; otherwise, <c>false</c>.</value>
        public bool IsInvalid => _invalid;

        /// <summary>
        /// Gets a value indicating whether this context is open.
        /// </summary>
        public bool IsOpen => _connection != null ? _connection.State == ConnectionState.Open : (_parentContext != null && _parentContext.IsOpen);

        /// <summary>
        /// Gets a value indicating whether this context is the owner of it's connection and transaction.
        /// </summary>
        public bool IsTransactionOwner => _isTransactionOwner;

        /// <summary>
        /// Return true if this database context is in an outer transaction.
        /// </summary>
        public bool InOuterTransaction => !_isConnectionOwner && ParentContext != null && ParentContext.InTransaction;

        /// <summary>
        /// Notifies retry handler that this database context is in retry block.
        /// <para>Blocks nested retries</para>
        /// </summary>
        /// <param name="current">If multiple retries required to complete this is the current count.</param>
        /// <param name="max">If multiple retries required to complete this is the max count.</param>
        public void BeginRetry(int current, int max)
        {
            // The retry counter belongs to the current thread's stack, not this context. The
            // arguments are ignored.
            DatabaseContextStack.Current.BeginRetry();
        }

        /// <summary>
        /// Notifies retry handler that this database context exits the retry block.
        /// </summary>
        /// <param name="current">If multiple retries required to complete this is the current count.</param>
        /// <param name="max">If multiple retries required to complete this is the max count.</param>
        public void EndRetry(int current, int max)
        {
            DatabaseContextStack.Current.EndRetry();
        }

        #region context rollback handling
        /// <summary>
        /// Event raised when rollback has been completed.
        /// </summary>
        public event EventHandler<EventArgs> RollbackCompleted;

        /// <summary>
        /// Event raised before rollback.
        /// </summary>
        public event EventHandler<DatabaseContextEventArgs> BeforeRollback;

        /// <summary>
        /// Rolls back the transaction owned by this context.
        /// </summary>
        public void Rollback()
        {
            Rollback(false);
        }

        TR ExecuteScalar<TR>(string sql, params object[] args)
        {
            // Arguments go through string.Format, so any literal braces in the SQL must be doubled
            // whenever arguments are passed.
            var commandText = args.Length != 0 ? Format(sql, args) : sql;
            using (var cmd = CreateCommand(commandText))
            {
                return (TR)cmd.ExecuteScalar();
            }
        }
        void ExecuteNonQuery(string sql, params object[] args)
        {
            var commandText = args.Length != 0 ? Format(sql, args) : sql;
            using (var cmd = CreateCommand(commandText))
            {
                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Rolls back the transaction.
        /// </summary>
        /// <param name="allTransactions">Roll back all transactions of the connection, including outer ones.</param>
        public void Rollback(bool allTransactions)
        {
            // With allTransactions, contexts that do not own the transaction may roll back too,
            // because the whole connection is being rolled back.
            if (!(_isTransactionOwner | allTransactions))
            {
                ThrowGeneralException("Transaction can not be rolled back when the context does not own it");
                return;
            }
            // Rolling back twice does nothing. A commit followed by a rollback throws.
            if (!_inTransaction && _transactionState == TransactionState.Rolledback)
            {
                return;
            }
            // A context that an inner all-transactions rollback set to InRollback may still
            // complete its own rollback.
            if (!_inTransaction && _transactionState != TransactionState.InRollback)
            {
                ThrowGeneralException("Transaction has already been commited or rolled back");
                return;
            }
            // Contexts in InRollback already had their BeforeRollback handlers fired by
            // BeforeRollbackUpperImpl.
            if (_transactionState != TransactionState.InRollback)
            {
                BeforeRollbackImpl();
            }
            _inTransaction = false;
            _transactionState = TransactionState.Rolledback;
            if (_invalid)
            {
                // An invalid session only restores the parent isolation level. The server has
                // usually ended the transaction already.
                ExecuteNonQuery(GetParentIsolationLevelString());
            }
            else
            {
                if (allTransactions)
                {
                    // Outer contexts are marked InRollback first, so they skip a second
                    // BeforeRollback and can still finish their own Rollback call.
                    BeforeRollbackUpperImpl();
                    ExecuteNonQuery("rollback transaction");
                }
                // The transaction rolls back only to this context's savepoint, then a commit
                // closes the BEGIN TRAN, and only when @@trancount still matches the count
                // recorded at begin. This undoes this level without ending outer transactions.
                ExecuteNonQuery("\r\nif @@trancount = {0}\r\nbegin \r\n\trollback transaction {1} \r\n\tcommit tran\r\nend\r\n\r\n{2}\r\n\r\nif @@trancount = 0  \r\nbegin \r\n\tbegin tran\r\n\tcommit tran \r\nend \r\n",
                    _tranCount, _transactionName, GetParentIsolationLevelString());
            }
            // RollbackCompleted handlers run once the SQL has succeeded and are then cleared. A
            // rollback that fails leaves them registered.
            AfterRollbackImpl();
        }

        private void BeforeRollbackUpperImpl()
        {
            var ctx = _isConnectionOwner ? null : ParentContext;
            while (ctx != null)
            {
                // Fire before-eventhandlers in descending depth order
                // If we are in transaction mark teh transaction off now so that only properly rolled inner contexts affect the result

                if (ctx._inTransaction)
                {
                    if (ctx.IsTransactionOwner) // Transaction BeforeRollback handlers need to be executed only by owner and that is the when transaction is rolled back.
                    {
                        ctx.BeforeRollbackImpl();
                    }
                    ctx._inTransaction = false;
                    ctx._transactionState = TransactionState.InRollback;
                }
                // The walk stops at the connection owner, which is the outermost context sharing
                // this connection.
                ctx = ctx._isConnectionOwner ? null : ctx.ParentContext;
            }
        }

        private void BeforeRollbackImpl()
        {
            try
            {
                if (_invalid)
                {
                    // Fire events on non-invalid transactionless database context.
                    _invalid = false; // This must be done before firing events, to avoid eternal cycles, where exceptions create even more events.
                    OnBeforeRollback(new DatabaseContextEventArgs(null));
                }
                else
                {
                    OnBeforeRollback(new DatabaseContextEventArgs(this));
                }
            }
            catch (Exception e)
            {
                LogWarning("Unexpected exception in pre-rollback event handlers: " + e);
            }
        }

        private void AfterRollbackImpl()
        {
            try
            {
                OnRollbackCompleted(EventArgs.Empty);
            }
            catch (Exception e)
            {
                LogError(EventLog.SEVERITY_WARNING, "Unexpected exception in rollback completed event handlers.", e);
            }
            try
            {
                ClearRollbackEvents();
            }
            catch (Exception e)
            {
                LogError("Unexpected exception in clearing rollback eventhandlers.", e);
            }
        }

        /// <summary>
        /// Tells if a transaction should be rolled back for the given exception.
        /// </summary>
        public static bool ShouldRollback(Exception ex)
        {
            // Deadlocked transactions are not rolled back by the caller, because the server has
            // already rolled them back.
            return !DatabaseContextHelper.IsDeadlockException(ex);
        }

        /// <summary>
        /// Rolls back all transactions of the current context.
        /// </summary>
        /// <returns>True if context was in transaction otherwise false</returns>
        public static bool RollbackAllTransactions()
        {
            var ctx = GetCurrentTransactionalContext();
            if (ctx != null)
            {
                ctx.Rollback(true);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Add an event handler for a rollback completed event.
        /// </summary>
        /// <param name="eventHandler">An event handler</param>
        /// <returns>True if context is in transaction otherwise false</returns>
        public static bool AddRollbackCompletedOrRun(EventHandler<EventArgs> eventHandler)
        {
            var ehandler = GetCurrentTransactionalContext();
            if (ehandler != null)
            {
                ehandler.RollbackCompleted += eventHandler;
                return true;
            }
            eventHandler(null, EventArgs.Empty);
            return false;
        }

        /// <summary>
        /// Add an event handler for a before rollback event.
        /// </summary>
        /// <param name="eventHandler">An event handler</param>
        /// <returns>True if context is in transaction otherwise false</returns>
        public static bool AddBeforeRollbackOrRun(EventHandler<DatabaseContextEventArgs> eventHandler)
        {
            var ehandler = GetCurrentTransactionalContext();
            if (ehandler != null)
            {
                ehandler.BeforeRollback += eventHandler;
                return true;
            }
            eventHandler(null, new DatabaseContextEventArgs(null));
            return false;
        }

        private void OnRollbackCompleted(EventArgs args)
        {
            if (RollbackCompleted != null)
            {
                RollbackCompleted(this, args);
            }
        }

        private void OnBeforeRollback(DatabaseContextEventArgs args)
        {
            if (BeforeRollback != null)
            {
                BeforeRollback(this, args);
            }
        }

        private bool CheckForUnexpectedTransactionRollback()
        {
            // The server is queried only when we believe a transaction is open. A failed query
            // counts as no unexpected rollback.
            if (!_inTransaction)
            {
                return false;
            }
            try
            {
                return ExecuteScalar<int>("select @@trancount") == 0;
            }
            catch (Exception ex)
            {
                LogError("Exception found while checking for transaction count.", ex);
            }
            return false;
        }
        #endregion
        #region event global handling
        
        private void ClearEvents()
        {
            if (Committed != null)
            {
                foreach (var list in Committed.GetInvocationList())
                {
                    // Every handler is removed one at a time, so the event field ends up null.
                    Committed -= (EventHandler<EventArgs>) list;
                }
            }
            if (BeforeCommit != null)
            {
                foreach (var list in BeforeCommit.GetInvocationList())
                {
                    BeforeCommit -= (EventHandler<DatabaseContextEventArgs>) list;
                }
            }
            ClearRollbackEvents();
        }

        private void ClearRollbackEvents()
        {
            if (RollbackCompleted != null)
            {
                foreach (var list in RollbackCompleted.GetInvocationList())
                {
                    RollbackCompleted -= (EventHandler<EventArgs>) list;
                }
            }
            if (BeforeRollback != null)
            {
                foreach (var list in BeforeRollback.GetInvocationList())
                {
                    BeforeRollback -= (EventHandler<DatabaseContextEventArgs>) list;
                }
            }
        }

        /// <summary>
        /// Handlers are unsubscribed before being added to the parent, so each handler fires once,
        /// on the parent.
        /// </summary>
        private void MoveEvents(T parent)
        {
            if (Committed != null)
            {
                var events = Committed.GetInvocationList();
                foreach (var list in events)
                {
                    Committed -= (EventHandler<EventArgs>) list;
                    parent.Committed += (EventHandler<EventArgs>) list;
                }
            }
            if (BeforeCommit != null)
            {
                var events = BeforeCommit.GetInvocationList();
                foreach (var list in events)
                {
                    BeforeCommit -= (EventHandler<DatabaseContextEventArgs>) list;
                    parent.BeforeCommit += (EventHandler<DatabaseContextEventArgs>) list;
                }
            }
            if (RollbackCompleted != null)
            {
                var events = RollbackCompleted.GetInvocationList();
                foreach (var list in events)
                {
                    RollbackCompleted -= (EventHandler<EventArgs>) list;
                    parent.RollbackCompleted += (EventHandler<EventArgs>) list;
                }
            }
            if (BeforeRollback != null)
            {
                var events = BeforeRollback.GetInvocationList();
                foreach (var list in events)
                {
                    BeforeRollback -= (EventHandler<DatabaseContextEventArgs>) list;
                    parent.BeforeRollback += (EventHandler<DatabaseContextEventArgs>) list;
                }
            }
        }
        #endregion
        #endregion
    }
}
