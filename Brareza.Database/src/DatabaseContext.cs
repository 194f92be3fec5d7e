using System;
using System.Collections.Generic;
using System.Text;
using System.Data;
using System.Data.SqlClient;

// We're storing our context stack in the callcontext (so that it will be thread safe)
using System.Runtime.Remoting.Messaging;

using System.Diagnostics;
using Brareza.Database.BatchInsertion;
using Brareza.Common.Delegates;

using Brareza.Profiling.CodeProfiling;
using Brareza.Profiling.SQLProfiling;

namespace Brareza.Database
{
    /// <summary>
    /// This is a context stack per thread, keyed by T. The bottom context opens and owns the
    /// connection. Contexts pushed later share it and either join the current transaction or open a
    /// nested named transaction with its own isolation level.
    /// </summary>
    public class DatabaseContext<T> : IDatabaseContext, IDisposable
        where T : DatabaseContext<T>, new()
    {
        private const bool HOOK_PROFILER = true;

        /// <summary>
        /// Statics in a generic class are per closed type, so each T has its own lock, lookup key
        /// and type map.
        /// </summary>
        private static object m_syncObject = new object();
        private bool m_inTransaction = false;
        private bool m_disposed = false;
        private List<WeakReference> m_disposables = null;
        private int m_tranCount;
        private string m_transactionName = null;
        /// <summary>
        /// This is set only by the CreateReference* methods. It stays null for a context that
        /// opened its own connection, which then compares isolation against ReadCommitted.
        /// </summary>
        private DatabaseContext<T> parentContext = null;
        private bool m_isConnectionOwner;
        private bool m_isTransactionOwner;
        private IDbConnection m_connection;

        private bool m_isNestedTransaction;
        private int m_commandTimeout;

        private static string m_coreContextLookupConst = null;
        private IsolationLevel isolationLevel = IsolationLevel.ReadCommitted;
        private string m_stackTrace = null;
        private static Dictionary<DbType, SqlDbType> m_dbTypeToSqlType;

        private static bool m_profilerEnabled = false;
        private static int m_profilerStateLastChecked = -1;

        #region Event Support

        /// <summary>
        /// Fires when the transaction has been committed to the database. If not quite 
        /// as useful inside a transaction as Commit and Rollback, works when the context 
        /// is commited.
        /// </summary>
        public event EventHandler<EventArgs> Committed;

        private void OnCommitted(EventArgs args)
        {
            if (!m_isNestedTransaction)
            {
                if (Committed != null) Committed(this, args);
            }
        }

        /// <summary>
        /// Gets the current context if it is in a transaction.
        /// </summary>
        /// <returns>The current transactional context, or null if there is no context
        /// or the current context is not in a transaction.</returns>
        private static DatabaseContext<T> GetCurrentTransactionalContext()
        {
            // Only the top context is considered. An independent context without a transaction on
            // top hides any transaction below it, and the handler then runs immediately.
            Stack<T> currentStack = (Stack<T>)CallContext.GetData(CoreContextLookupConst);
            if (currentStack == null || currentStack.Count == 0)
            {
                return null;
            }

            DatabaseContext<T> currentContext = currentStack.Peek();
            if (currentContext.InTransaction)
            {
                return currentContext;
            }
            return null;
        }

        /// <summary>
        /// Adds the given event handler to the committed event on the current transactional
        /// context, allowing you to ignore Commit events from innerloop database contexts
        /// and only receive them once the transaction is really committed.
        /// <para/>
        /// Note that if the event handler is added directly to the 'Committed' event normally
        /// rather then through this method, and you then disposed your context without
        /// committing it, you event handler would not be informed. By using this AddCommitted
        /// method you ensure that you event handler is informed once the transaction is
        /// committed, regardless of how many transactions are ended inside the transaction.
        /// <para/>
        /// THIS METHOD IS GLOBAL.  The event is added to the current transactional context, 
        /// thus the event following method calls will be shared.
        /// </summary>
        /// <param name="eventHandler">Handler that will receive event</param>
        /// <returns>True if event handler was added to a transactional context.
        /// False if no context existed or no transaction was present, and the event was 
        /// instead fired immediately on the calling thread.</returns>
        public static bool AddCommittedOrRun(EventHandler<EventArgs> eventHandler)
        {
            DatabaseContext<T> currentContext = GetCurrentTransactionalContext();
            if (currentContext != null)
            {
                // The handler is attached to the top context, which may be a reference or a nested
                // transaction. Dispose moves it down the stack until it reaches the owner whose
                // commit raises it.
                currentContext.Committed += eventHandler;
                return true;
            }
            else
            {
                // With no transaction the handler runs synchronously on this thread with a null
                // sender.
                eventHandler(null, EventArgs.Empty);
                return false;
            }
        }

        /// <summary>
        /// Adds the given event handler to the RollbackCompleted event on the current transactional
        /// context, allowing you to ignore Rollback events from innerloop database contexts.
        /// <para/>
        /// THIS METHOD IS GLOBAL.  The event is added to the current transactional context, 
        /// thus the event following method calls will be shared.
        /// </summary>
        /// <param name="eventHandler">Handler that will receive event</param>
        /// <returns>True if event handler was added to a transactional context.
        /// False if no context existed or no transaction was present, and the event was 
        /// instead fired immediately on the calling thread.</returns>
        public static bool AddRollbackCompletedOrRun(EventHandler<EventArgs> eventHandler)
        {
            DatabaseContext<T> currentContext = GetCurrentTransactionalContext();
            if (currentContext != null)
            {
                currentContext.RollbackCompleted += eventHandler;
                return true;
            }
            else
            {
                eventHandler(null, EventArgs.Empty);
                return false;
            }
        }

        /// <summary>
        /// Adds the given event handler to the BeforeCommit event on the current transactional
        /// context, allowing you to ignore Commit events from innerloop database contexts.
        /// <para/>
        /// THIS METHOD IS GLOBAL.  The event is added to the current transactional context, 
        /// thus the event following method calls will be shared.
        /// </summary>
        /// <param name="eventHandler">Handler that will receive event</param>
        /// <returns>True if event handler was added to a transactional context.
        /// False if no context existed or no transaction was present, and the event was 
        /// instead fired immediately on the calling thread.</returns>
        public static bool AddBeforeCommitOrRun(EventHandler<DatabaseContextEventArgs> eventHandler)
        {
            DatabaseContext<T> currentContext = GetCurrentTransactionalContext();
            if (currentContext != null)
            {
                currentContext.BeforeCommit += eventHandler;
                return true;
            }
            else
            {
                eventHandler(null, new DatabaseContextEventArgs(null));
                return false;
            }
        }

        /// <summary>
        /// Adds the given event handler to the BeforeRollback event on the current transactional
        /// context, allowing you to ignore Rollback events from innerloop database contexts.
        /// <para/>
        /// THIS METHOD IS GLOBAL.  The event is added to the current transactional context, 
        /// thus the event following method calls will be shared.
        /// </summary>
        /// <param name="eventHandler">Handler that will receive event</param>
        /// <returns>True if event handler was added to a transactional context.
        /// False if no context existed or no transaction was present, and the event was 
        /// instead fired immediately on the calling thread.</returns>
        public static bool AddBeforeRollbackOrRun(EventHandler<DatabaseContextEventArgs> eventHandler)
        {
            DatabaseContext<T> currentContext = GetCurrentTransactionalContext();
            if (currentContext != null)
            {
                currentContext.BeforeRollback += eventHandler;
                return true;
            }
            else
            {
                eventHandler(null, new DatabaseContextEventArgs(null));
                return false;
            }
        }



        #endregion

        #region Static Methods

        private static string CoreContextLookupConst
        {
            get
            {
                if(m_coreContextLookupConst != null) return m_coreContextLookupConst;
                lock(m_syncObject){
                    if(m_coreContextLookupConst != null) return m_coreContextLookupConst;
                    // Both the assembly and the type name form the key, so different T types never
                    // share a stack.
                    m_coreContextLookupConst = typeof(T).Assembly.ToString() + typeof(T).FullName;
                    return m_coreContextLookupConst;
                }
            }
        }

        public static T GetContext()
        {
            return GetContext(false);
        }

        public static T GetContext(bool createNewTransaction)
        {
            // A null isolation level means the new context inherits its parent's level. A new
            // transaction without a level defaults to ReadCommitted.
            return GetContext(createNewTransaction, createNewTransaction ? IsolationLevel.ReadCommitted : (Nullable<IsolationLevel>)null);
        }

        public static T GetContext(bool createNewTransaction, IsolationLevel isolationLevel)
        {
            return GetContext(createNewTransaction, isolationLevel, false);
        }

        public static T GetContext(bool createNewTransaction, Nullable<IsolationLevel> isolationLevel)
        {
            return GetContext(createNewTransaction, isolationLevel, false);
        }

        public static T GetContext(bool createNewTransaction, IsolationLevel isolationLevel, bool independentContext)
        {
            return GetContext(createNewTransaction, (Nullable<IsolationLevel>)isolationLevel, independentContext);
        }

        /// <summary>
        /// Every call pushes exactly one context, and the matching Dispose pops it. Contexts must
        /// therefore be disposed in reverse order of creation on the same thread.
        /// </summary>
        private static T GetContext(bool createNewTransaction, Nullable<IsolationLevel> isolationLevel, bool independentContext)
        {
            // CallContext.SetData stores the stack in the current thread's call context, under a
            // key specific to T, so each thread and each T has its own stack.
            Stack<T> currentStack = (Stack<T>)CallContext.GetData(CoreContextLookupConst);
            if (currentStack == null)
            {
                currentStack = new Stack<T>();
                CallContext.SetData(CoreContextLookupConst, currentStack);
            }

            // If there is no transaction run then no need to deal with isolation levels
            T context;
            if (currentStack.Count <= 0)
            {

                // An empty stack means this context opens and owns the connection. A missing
                // isolation level defaults to ReadCommitted.
                context = new T();
                context.Initialize(
                    createNewTransaction,
                    isolationLevel.HasValue ? isolationLevel.GetValueOrDefault() : IsolationLevel.ReadCommitted);
                currentStack.Push(context);
            }
            else
            {
                // Check if there is already a context we can re-use.
                if (independentContext)
                {
                    // An independent context cannot share a connection that is in a transaction or
                    // invalid. It opens its own connection, and therefore its own transaction, but
                    // is still pushed onto the same stack, so it must be disposed before the
                    // context beneath it.
                    T parent = currentStack.Peek();
                    if (parent.InTransaction || parent.invalid)
                    {
                        context = new T();
                        context.Initialize(
                            createNewTransaction,
                            isolationLevel.HasValue ? isolationLevel.GetValueOrDefault() : IsolationLevel.ReadCommitted);
                        currentStack.Push(context);
                        return context;
                    }
                    // ISOLATION LEVELS NOT HONORED FOR INDEPENDENT TRANSACTIONS.
                    // Setting the default to ReadCommitted if not supplied, which
                    // should be the database default as well.
                    if (!isolationLevel.HasValue)
                    {
                        // When the top context is usable, an independent request falls through to
                        // sharing its connection. A missing isolation level then becomes
                        // ReadCommitted instead of inheriting the parent's level.
                        isolationLevel = IsolationLevel.ReadCommitted;
                    }
                }
                // Get parent context
                T parentContext = currentStack.Peek();

                // If we are creating a new transaction then we need a whole new DatabaseContext
                if (createNewTransaction)
                {
                    // A new transaction on a non-empty stack reuses the parent's connection and
                    // opens a nested named transaction on it. An unspecified isolation level
                    // inherits the parent's.
                    context = parentContext.CreateReferenceWithNewTransaction(isolationLevel.HasValue ? isolationLevel.GetValueOrDefault() : parentContext.isolationLevel);
                    currentStack.Push(context);
                }
                else
                {
                    // If there is no new transaction we can re-create the context using the parent transaction
                    context = parentContext.CreateReferenceWithIsolationLevel(isolationLevel.HasValue ? isolationLevel.GetValueOrDefault() : parentContext.isolationLevel);
                    currentStack.Push(context);
                }
            }

            return context;
        }



        public static bool ContextExists
        {
            get
            {
                Stack<T> currentStack = (Stack<T>)CallContext.GetData(CoreContextLookupConst);
                if (currentStack == null)
                {
                    return false;
                }

                return currentStack.Count > 0;
            }
        }

        #endregion

        #region Virtual Methods

        /// <summary>
        /// These hooks are no-ops by default, so rollback-on-dispose warnings and leak reports are
        /// dropped unless a subclass overrides them.
        /// </summary>
        protected virtual void LogError(string message)
        {
        }

        protected virtual void LogWarning(string message)
        {
        }

        protected virtual void ThrowGeneralException(string exceptionDetails)
        {
            throw new InvalidOperationException(exceptionDetails);
        }

        protected virtual void ThrowGeneralException(string exceptionDetails, Exception innerException)
        {
            throw new InvalidOperationException(exceptionDetails, innerException);
        }

        protected virtual void ThrowDatabaseNotReadyException(string exceptionDetails)
        {
            throw new InvalidOperationException(exceptionDetails);
        }

        protected virtual void ThrowDatabaseNotReadyException(string exceptionDetails, Exception innerException)
        {
            throw new InvalidOperationException(exceptionDetails, innerException);
        }

        /// <summary>
        /// This must return an open connection; Connection and CreateCommand assert that it is
        /// Open. CloseDbConnection receives only connections that this context opened.
        /// </summary>
        protected virtual IDbConnection OpenDbConnection()
        {
            throw new NotImplementedException("You must implement OpenDbConnection in your DbContext object!");
        }

        protected virtual void CloseDbConnection(IDbConnection connection)
        {
            throw new NotImplementedException("You must implement CloseDbConnection in your DbContext object!");
        }

        /// <summary>
        /// This is read once by each owning context. References copy the owner's value, and each
        /// command gets the value current at its creation.
        /// </summary>
        protected virtual int DbCommandTimeout
        {
            get
            {
                throw new NotImplementedException("You must implement DbConnectionTimeout in your DbContext object!");
            }
        }

        #endregion

        #region Initialization

        private void SaveStackTrace()
        {
            using(CodeProfiler.StartProfilingNamedSubOperation( "DatabaseContext", "StackTraceCapture" ) )
            {
                // The creation stack is captured for every context so that the finalizer can
                // report where a leaked context was made. The cost is paid on each GetContext
                // call.
                StackTrace st = new StackTrace(true);
                StringBuilder sb = new StringBuilder();
                for(int i=0; i<st.FrameCount; ++i){
                    StackFrame sf = st.GetFrame(i);
                    sb.Append(sf.GetMethod());
                    sb.Append(" ");
                    sb.Append(sf);
                    sb.AppendLine();
                }
                this.m_stackTrace = sb.ToString();
            }
        }

        private void Initialize(bool beginTransaction, IsolationLevel isolationLevel)
        {
            SaveStackTrace();

            // connect to the database
            // if an exception occurs we want to make sure that we terminate the connection
            // so the later call does not expect the object to be usable!
            try
            {
                // If opening fails the context is marked disposed and never pushed. This makes a
                // later Dispose return early instead of popping a stack that does not hold it, and
                // it stops the finalizer from reporting a leak.
                m_connection = OpenDbConnection();
                m_commandTimeout = DbCommandTimeout;
            }
            catch(Exception exp)
            {
                m_connection = null;
                m_disposed = true;
                // Overrides of the Throw* methods must throw. The code after each call assumes
                // execution does not continue, e.g. m_isConnectionOwner below would be set on a
                // null connection.
                ThrowDatabaseNotReadyException("Failed to construct DatabaseContext object. Connection to database failed.", exp);
            }
            m_isConnectionOwner = true;

            if(beginTransaction)
            {
                // begin transaction on that database connection
                try
                {
                    BeginTransaction(isolationLevel);
                }
                catch(Exception exp)
                {
                    // The context was not pushed and is marked disposed, so Dispose will never
                    // close this connection. It is closed here instead. A failure while closing is
                    // swallowed so that the begin failure is the one reported.
                    try
                    {
                        CloseDbConnection(m_connection);
                    }
                    catch(Exception)
                    {
                        // Ignore this.  We'll throw the original exception.
                    }
                    m_disposed = true;
                    ThrowGeneralException("Failed to construct DatabaseContext object. Begin Transaction failed.", exp);
                }
                m_inTransaction = true;
                m_isTransactionOwner = true;
            }
            else
            {
                // Only if we're not running with the default isolation level
                // (ReadCommitted) do we need to set up the specific isolation level
                // via the database.
                try
                {
                    // A fresh connection is assumed to run at ReadCommitted already, so the round
                    // trip is skipped for that level. Dispose uses the same rule to decide whether
                    // to reset.
                    if (isolationLevel != IsolationLevel.ReadCommitted)
                    { 
                        BeginIsolation(isolationLevel);
                    }
                }
                catch(Exception exp)
                {
                    try
                    {
                        CloseDbConnection(m_connection);
                    }
                    catch(Exception)
                    {
                        // Ignore this.  We'll throw the original exception.
                    }
                    m_disposed = true;
                    ThrowGeneralException("Failed to construct DatabaseContext object. Begin Isolation failed.", exp);
                }
                m_isTransactionOwner = false;
                m_inTransaction = false;
            }

            m_isNestedTransaction = false;

            this.isolationLevel = isolationLevel;
        }

        /// <summary>
        /// parentContext must be assigned before this call; the CreateReference* methods do so.
        /// Otherwise the comparison below falls back to ReadCommitted.
        /// </summary>
        private void Initialize(IDbConnection connection, IsolationLevel isolationLevel, bool inTransaction, int commandTimeout, bool parentNested)
        {
            SaveStackTrace();

            m_connection = connection;
            // For example, with a Serializable parent, a Serializable child sends nothing, while a
            // ReadCommitted child sends SET TRANSACTION ISOLATION LEVEL READ COMMITTED. Dispose
            // later restores the parent's level under the same condition.
            if (                 (parentContext == null && isolationLevel != IsolationLevel.ReadCommitted)
                               || (parentContext != null && isolationLevel != parentContext.isolationLevel)  )
            {
                BeginIsolation(isolationLevel);
            }
            m_isConnectionOwner = false;
            m_isTransactionOwner = false;
            m_isNestedTransaction = parentNested;
            m_inTransaction = inTransaction;
            m_commandTimeout = commandTimeout;

            this.isolationLevel = isolationLevel;
        }

        /// <summary>
        /// A context built here owns a nested transaction on a shared connection. It is flagged
        /// nested whenever the parent is in a transaction or is itself nested. Only a non-nested
        /// owner fires Committed and BeforeCommit.
        /// </summary>
        private void Initialize(IDbConnection connection, IsolationLevel isolationLevel, int commandTimeout, bool parentInTransaction)
        {
            SaveStackTrace();

            m_connection = connection;
            BeginTransaction(isolationLevel);      //Includes a BeginIsolation

            m_isNestedTransaction = parentInTransaction;
            m_inTransaction = true;
            m_isTransactionOwner = true;
            m_isConnectionOwner = false;

            m_commandTimeout = commandTimeout;

            this.isolationLevel = isolationLevel;
        }

        #endregion

        #region Protected Methods

        protected DatabaseContext()
        {
        }

        protected T CreateReference()
        {
            ThrowIfInvalid();
            T context = new T();
            context.parentContext = this;
            // Unlike CreateReferenceWithIsolationLevel, this forces ReadCommitted. A child of a
            // non-ReadCommitted parent switches the shared connection until it is disposed.
            context.Initialize(m_connection, IsolationLevel.ReadCommitted, m_inTransaction, m_commandTimeout, m_isNestedTransaction);
            return context;
        }

        protected T CreateReferenceWithIsolationLevel(IsolationLevel isolationLevel)
        {
            ThrowIfInvalid();
            T context = new T();
            context.parentContext = this;
            context.Initialize(m_connection, isolationLevel, m_inTransaction, m_commandTimeout, m_isNestedTransaction);
            return context;
        }

        protected T CreateReferenceWithNewTransaction(IsolationLevel isolationLevel)
        {
            ThrowIfInvalid();
            T context = new T();
            context.parentContext = this;
            context.Initialize(m_connection, isolationLevel, m_commandTimeout, m_inTransaction || m_isNestedTransaction);
            return context;
        }

        #endregion
        #region Properties

        public int CommandTimeout
        {
            get
            {
                return m_commandTimeout;
            }
            set
            {
                // 0 is allowed and means no limit in ADO.NET. A new value affects only commands
                // created afterwards.
                Debug.Assert(value > -1, "value > -1");
                if (value < 0)
                    ThrowGeneralException("CommandTimeout must be 0 or larger.");

                m_commandTimeout = value;
            }
        }

        public bool IsOwner
        {
            get
            {
                return m_isConnectionOwner || m_isTransactionOwner;
            }
        }

        public bool InTransaction
        {
            get
            {
                return m_inTransaction;
            }
        }

        public bool CanCommit
        {
            get
            {
                return m_isTransactionOwner && m_inTransaction;
            }
        }

        /// <summary>
        /// Throws an exception if the context is invalid.
        /// </summary>
        private void ThrowIfInvalid()
        {
            if (invalid)
                throw new InvalidDatabaseContextException("The current database context is invalid " +
                    "due to a previous critical error. Inner exception is the original processed " +
                    "exception which caused the database context to be marked invalid.", invalidCause);
        }

        /// <summary>
        /// This is set only by MarkInvalidSingle and cleared only by Rollback on a non-nested
        /// owner.
        /// </summary>
        private bool invalid = false;
        private Exception invalidCause;

        public IDbConnection Connection
        {
            get
            {
                Debug.Assert(m_connection != null, "m_connection != null");
                Debug.Assert(m_connection.State == ConnectionState.Open);
                ThrowIfInvalid();
                return m_connection;
            }
        }

        public static bool ProfilerEnabledSql
        {
            get
            {
                int now = Environment.TickCount;
                // TickCount is in milliseconds, and the remote state is re-read at most every 5000
                // ms. For example, if it was last checked at 10000, calls at 12000 use the cached
                // value and a call at 15000 reads again. The first test also forces a read when
                // TickCount has wrapped below the stored value.
                if( (m_profilerStateLastChecked >= now) || (now >= (m_profilerStateLastChecked + 5000) ) )
                {
                    m_profilerEnabled = SqlProfilerServiceRemote.ProfilerEnabledSql;
                    m_profilerStateLastChecked = now;
                }
                return m_profilerEnabled;
            }
            set
            {
                // The setter does not touch the cache, so the getter may return the old value for
                // up to 5000 ms.
                SqlProfilerServiceRemote.ProfilerEnabledSql = value;
            }
        }

        #endregion

        #region Exception Processing

        /// <summary>
        /// Checks for critical conditions on the database connection which would
        /// render it unusable, and marks the connection as invalid so that future
        /// attempts to use it will generate exceptions.
        /// 
        /// Mustn't be called in the middle of a transaction that may still succeeed,
        /// since this can prematurely terminate transactions and cause inconsistancy.
        /// Instead it must be called during processing when the transaction is no
        /// longer reliable.
        /// </summary>
        /// <param name="exception">Exception to examine for embedded critical conditions</param>
        public void ProcessException(Exception exception)
        {
            if (exception == null)
                throw new ArgumentNullException("exception",
                    "Exception must not be null.");

            // If we thought our context was invalid and weren't able to catch the exception
            // it was being caused by, still try to rethrow it again reagarding of what kind it is.
            // The exception could be due to detection bugs (since we can't be sure)
            if (invalid)
                throw new InvalidDatabaseContextException("Database Context is invalid", exception);

            // CheckForCriticalException may send a query on this connection before deciding, so it
            // runs before the invalid test below.
            CheckForCriticalException(exception);

            // Immediately rethrow the exception if it's been identified as critical
            if (invalid)
                throw new InvalidDatabaseContextException("Database context invalidated by inner exception", exception);
        }

        /// <summary>
        /// Examines the exception for embedded critical exceptions which would invalidate
        /// the database connection.
        /// </summary>
        /// <param name="exception"></param>
        private void CheckForCriticalException(Exception exception)
        {
            // Search the exception for any inner exceptions - We only need to find 1
            bool wasInvalidException = exception is InvalidDatabaseContextException;
            // Walks the InnerException chain to the first SqlException. It also records whether
            // any InvalidDatabaseContextException was passed on the way. That wrapper means an
            // inner context already marked itself, and its parents up to the connection owner, so
            // this context is not marked again. After the loop, exception is non-null exactly when
            // sex is non-null; without a SqlException the state is left unchanged.
            SqlException sex = exception as SqlException;
            while (exception != null && sex == null)
            {
                exception = exception.InnerException;
                sex = exception as SqlException;
                wasInvalidException |= exception != null && exception is InvalidDatabaseContextException;
            }

            // If we were invalidated by an inner context it's the same as if we're searching
            // the sub-exption and we got an exception - It caused our current context to be invalid
            // and once we get the exception we should still consider ourselves to be invalid.

            // If we didn't find an inner Sql exception, return, leaving the state the same,
            // since we know its not an exception that would break the transaction
            if (exception != null)
            {
                // Found an exception.  Check it for critical conditions

                if (CheckForCriticalSqlException(sex))
                {
                    // If we weren't invalidated by an inner context, and we've
                    // discovered that this is our partial pointing to an invalid connection, mark us
                    // as invalid. Note that the call above may have already invalidated the connection
                    // due to an unexpected deadlock rollback. This is however wrong behavior which
                    // we should always try to avoid by specifying and working with appropriate
                    // deadlock retry for increased concurrency support.
                    if (!wasInvalidException)
                        MarkInvalid(exception);
                }
            }
        }

        /// <summary>
        /// Marks the database connection invalid due to a critical error, so that
        /// future attempts to perform operations on the connection will throw exceptions
        /// rather then allowing them to occur.
        /// </summary>
        /// <param name="cause">Critical exception which gives cause for marking the
        /// context as invalid.</param>
        private void MarkInvalid(Exception cause)
        {
            // Invalidate all our parents as well if needed...
            MarkInvalidSingle(cause);

            // invalidate our parent if it is not the owner
            if (!m_isConnectionOwner && parentContext != null)
                parentContext.MarkInvalid(cause);
        }

        /// <summary>
        /// Marks a single database context invalid, no matter who owns the current database
        /// connection.  This is a non-recurive call, unlike MarkInvalid.  Only valid
        /// to call from a SPECIFIC context, not from its parent.  If that is needed, call
        /// MarkInvalid.
        /// </summary>
        /// <param name="cause">Critical exception which gives cause for marking the
        /// context as invalid.</param>
        private void MarkInvalidSingle(Exception cause)
        {
            // Only worry about connections that are in transactions, since it only matters for those
            // who have database rows locked.
            if ((m_inTransaction || m_isNestedTransaction) && m_connection.State != ConnectionState.Closed)
            {
                // Only a context in a transaction (or nested) on an open connection is marked. A
                // context outside any transaction never becomes invalid, because it holds no locks
                // a broken transaction could leave behind.
                invalid = true;
                invalidCause = cause;
            }
        }

        /// <summary>
        /// Checks for critical exceptions and marks the context invalid as neccessary.
        /// </summary>
        /// <param name="se">SqlException class to evaluate</param>
        /// <returns>True if the exception should mark our current database connection
        /// as invalid, false if not.</returns>
        private bool CheckForCriticalSqlException(SqlException se)
        {
            // All exceptions which have an severity >= 20 will terminate the connection, so we
            // have to rebuild it.
            if (se.Class >= 20)
                return true;

            // A deadlock victim's transaction is rolled back by the server, so the shared
            // connection no longer has the transaction this context expects. Error 8114 is checked
            // for such a rollback without logging.
            switch (se.Number)
            {
                case 1205:
                    return true;    // Deadlock error
                case 8114:         // Conversion exception - Clear up if there was a rollback
                    return CheckForUnexpectedTransactionRollback();
            }

            // Not a normal exception - Check for an unexpcted rollback now that it has happened.
            bool unexpectedRollback = CheckForUnexpectedTransactionRollback();
            // Any other error counts as critical only if the server reports @@trancount = 0
            // afterwards. Such cases are logged because they are unexpected.
            if (unexpectedRollback)
                LogError("Error of type " + se.Number.ToString() + " caused an unexpected transaction rollback." +
                    " Please report this scenario. Exception: " + se.ToString());
            return unexpectedRollback;
        }

        /// <summary>
        /// Check whether a transaction was unexpectedly rolled back.
        /// </summary>
        /// <returns>True if the transaction has been unexpectedly rolled back.</returns>
        private bool CheckForUnexpectedTransactionRollback()
        {
            // The check runs on the same shared connection and must run before the context is
            // marked invalid, since CreateCommand throws once it is. If the check itself fails,
            // the transaction is assumed to still be alive.
            if (InTransaction)
            {
                try
                {
                    using (IDbCommand comm = CreateCommand())
                    {
                        comm.CommandText = "select @@trancount";
                        int count = (int)comm.ExecuteScalar();
                        return count == 0;
                    }
                }
                catch (Exception e)
                {
                    LogError("Exception found while checking for transaction count. Exception: " + e.ToString());
                }
                return false;
            }
            return false;
        }

        /// <summary>
        /// Attempts to identify an exception as one the database might generate.
        /// </summary>
        /// <param name="exception">Exception to identify</param>
        /// <returns>Type of identified exception</returns>
        public DatabaseExceptionType IdentifyException(Exception exception)
        {
            // Unlike ProcessException, this only classifies the first SqlException in the chain
            // and never changes the context's state. It returns None when the chain holds no
            // SqlException.
            SqlException sex = exception as SqlException;
            while (exception != null && sex == null)
            {
                exception = exception.InnerException;
                sex = exception as SqlException;
            }

            if (exception != null)
                return IdentifySqlException(sex);

            return DatabaseExceptionType.None;
        }

        /// <summary>
        /// Identifies an Sql exception as a normal database error condition.
        /// </summary>
        /// <param name="se">Exception to identify</param>
        /// <returns>Type of normal database error, Other for unidentified errors.</returns>
        private DatabaseExceptionType IdentifySqlException(SqlException se)
        {
            switch (se.Number)
            {
                case 1205: return DatabaseExceptionType.Deadlock;
                case -2: return DatabaseExceptionType.Timeout;
                case 2601: // Duplicate key on index
                case 2627: // UNIQUE or PRIMARY KEY constraint violated
                    return DatabaseExceptionType.UniquenessViolation;
            }

            return DatabaseExceptionType.Other;
        }

        #endregion

        #region Database Commands

        /// <summary>
        /// Looking up a DbType that is not listed here, such as DateTime2 or Xml, throws
        /// KeyNotFoundException from the indexer in AddParameter. Date, DateTime and Time all map
        /// to DateTime.
        /// </summary>
        protected Dictionary<DbType, SqlDbType> DbTypeToSqlType
        {
            get
            {
                if(m_dbTypeToSqlType != null)
                    return m_dbTypeToSqlType;
                lock(m_syncObject)
                {
                    if(m_dbTypeToSqlType == null)
                    {
                        Dictionary<DbType, SqlDbType> dtstd = new Dictionary<DbType, SqlDbType>();
                        dtstd[DbType.AnsiString] = SqlDbType.VarChar;
                        dtstd[DbType.AnsiStringFixedLength] = SqlDbType.Char;
                        dtstd[DbType.Binary] = SqlDbType.VarBinary;
                        dtstd[DbType.Boolean] = SqlDbType.Bit;
                        dtstd[DbType.Byte] = SqlDbType.TinyInt;
                        dtstd[DbType.Currency] = SqlDbType.Money;
                        dtstd[DbType.Date] = SqlDbType.DateTime;
                        dtstd[DbType.DateTime] = SqlDbType.DateTime;
                        dtstd[DbType.Decimal] = SqlDbType.Decimal;
                        dtstd[DbType.Double] = SqlDbType.Float;
                        dtstd[DbType.Guid] = SqlDbType.UniqueIdentifier;
                        dtstd[DbType.Int16] = SqlDbType.SmallInt;
                        dtstd[DbType.Int32] = SqlDbType.Int;
                        dtstd[DbType.Int64] = SqlDbType.BigInt;
                        dtstd[DbType.Object] = SqlDbType.Variant;
                        dtstd[DbType.SByte] = SqlDbType.TinyInt;
                        dtstd[DbType.Single] = SqlDbType.Real;
                        dtstd[DbType.String] = SqlDbType.NVarChar;
                        dtstd[DbType.StringFixedLength] = SqlDbType.NChar;
                        dtstd[DbType.Time] = SqlDbType.DateTime;
                        dtstd[DbType.UInt16] = SqlDbType.SmallInt;
                        dtstd[DbType.UInt32] = SqlDbType.Int;
                        dtstd[DbType.UInt64] = SqlDbType.BigInt;
                        dtstd[DbType.VarNumeric] = SqlDbType.VarBinary;
                        // The map is published only after it is fully built, so readers that skip
                        // the lock at 840 never see a partly filled dictionary.
                        m_dbTypeToSqlType = dtstd;

                    }
                }
                return m_dbTypeToSqlType;
            }
        }

        /// <summary>
        /// The command's Transaction property is never set. Transactions are driven by T-SQL on the
        /// connection, so commands join whatever transaction the connection session currently has
        /// open.
        /// </summary>
        public IDbCommand CreateCommand()
        {
            Debug.Assert(m_connection != null, "m_connection != null");
            Debug.Assert(m_connection.State == ConnectionState.Open, "m_connection.State == ConnectionState.Open");

            ThrowIfInvalid();

            IDbCommand cmd=null;

            if( ProfilerEnabledSql )
            {
                // The profiler path casts to SqlCommand, so it requires OpenDbConnection to return
                // a SqlConnection.
                SqlCommandProxy sqlProxy = new SqlCommandProxy( (SqlCommand)m_connection.CreateCommand() );
                cmd = (IDbCommand)sqlProxy.GetTransparentProxy();
            }
            else
            {
                cmd = m_connection.CreateCommand();
            }

            cmd.CommandTimeout = m_commandTimeout;

            // Commands and adapters are tracked only weakly. Dispose disposes those still alive,
            // and objects already collected are simply skipped.
            InitDisposableArray();
            AddDisposable(cmd);

            return cmd;
        }

        private void InitDisposableArray()
        {
            if(m_disposables == null)
                m_disposables = new List<WeakReference>();
        }

        private void AddDisposable(IDisposable obj)
        {
            WeakReference weakRef = new System.WeakReference(obj);
            m_disposables.Add(weakRef);
        }

        public IDbDataAdapter CreateDataAdapter(string selectCommandText)
        {
            ThrowIfInvalid();

            InitDisposableArray();
            SqlDataAdapter parameterAdapter = new SqlDataAdapter((SqlCommand)CreateCommand(selectCommandText));
            AddDisposable(parameterAdapter);
            return parameterAdapter;
        }

        public IDbDataAdapter CreateDataAdapter(IDbCommand selectCommand)
        {
            // The comparison is by reference. A command from another context sharing the same
            // connection passes this check.
            Debug.Assert(selectCommand.Connection == m_connection, "selectCommand.Connection == m_connection");
            if (selectCommand.Connection != m_connection)
                ThrowGeneralException("Cannot set connection on adaptor to a connection different to our current connection.");

            ThrowIfInvalid();

            InitDisposableArray();
            SqlDataAdapter parameterAdapter = new SqlDataAdapter((SqlCommand)selectCommand);
            AddDisposable(parameterAdapter);
            return parameterAdapter;
        }

        public IDbDataParameter AddParameter(IDbCommand cmd, string name, DbType type)
        {
            Debug.Assert(cmd.Connection == m_connection, "cmd.Connection == m_connection");
            if (cmd.Connection != m_connection)
                ThrowGeneralException("Cannot set connection on adaptor to a connection different to our current connection.");

            ThrowIfInvalid();

            return ((SqlCommand)cmd).Parameters.Add(name, DbTypeToSqlType[type]);
        }

        public IDbDataParameter AddParameter(IDbCommand cmd, string name, SqlDbType type)
        {
            Debug.Assert(cmd.Connection == m_connection, "cmd.Connection == m_connection");
            if (cmd.Connection != m_connection)
                ThrowGeneralException("Cannot set connection on adaptor to a connection different to our current connection.");

            ThrowIfInvalid();

            return ((SqlCommand)cmd).Parameters.Add(name, type);
        }

        public IDbDataParameter AddParameter(IDbCommand cmd, string name, DbType type, int size, string sourceColumn)
        {
            Debug.Assert(cmd.Connection == m_connection, "cmd.Connection == m_connection");
            if (cmd.Connection != m_connection)
                ThrowGeneralException("Cannot set connection on adaptor to a connection different to our current connection.");

            ThrowIfInvalid();
            return ((SqlCommand)cmd).Parameters.Add(name, DbTypeToSqlType[type], size, sourceColumn);

        }

        public IDbCommand CreateCommand(string commandText)
        {
            IDbCommand cmd = CreateCommand();
            cmd.CommandText = commandText;
            cmd.CommandTimeout = m_commandTimeout;
            return cmd;
        }

        #endregion

        #region Committing and Rolling Back

        public void Commit()
        {
            if (m_isTransactionOwner)
            {
                // An invalid transaction can only be rolled back, never committed, so this check
                // comes before any event or command.
                ThrowIfInvalid();

                if (m_inTransaction)
                {
                    // Fire pre-commit event - User can check this if they need to restructure code
                    // if using multiple contexts/transactions.
                    try
                    {
                        // BeforeCommit handlers cannot block the commit; their exceptions are only
                        // logged.
                        OnBeforeCommit(new DatabaseContextEventArgs(this));
                    }
                    catch (Exception exp)
                    {
                        LogWarning(String.Format("Unexpected exception in before commit event handlers. Reason: {0}", exp));
                    }

                    // commit inner transactions
                    using (IDbCommand cmd = CreateCommand())
                    {
                        // COMMIT ONLY THE PROPER NUMBER OF TRANSACTIONS
                        // Only allow 1 mere commit to occur, so we can pin
                        // an expection on the change.
                        cmd.CommandText = String.Format(
@"
if @@trancount = {0}
begin 
	commit transaction
end 

{1} 

if @@trancount = 0  
begin
	begin tran
	commit tran 
end 

", m_tranCount,  GetParentIsolationLevelString());
                        // This batch commits only when @@trancount still equals the count recorded
                        // by BeginTransaction, so a context ends only its own level. For example,
                        // an outer context records 1 and an inner one records 2. The inner commit
                        // lowers the count from 2 to 1 and leaves the outer transaction open; only
                        // the outer commit takes it to 0. If the count no longer matches, no
                        // COMMIT runs here. In both cases the batch then resets the connection to
                        // the parent's isolation level.
                        cmd.ExecuteNonQuery();
                        // This is cleared only after the batch succeeds. If the batch throws, the
                        // context stays in its transaction and Dispose rolls it back.
                        m_inTransaction = false;
                    }

                    // Fire event
                    try
                    {
                        // Only a non-nested owner raises this. Handlers on nested contexts are
                        // moved to the parent when they are disposed and fire at the outermost
                        // commit.
                        OnCommitted(EventArgs.Empty);
                    }
                    catch (Exception exp)
                    {
                        LogWarning(String.Format("Unexpected exception in commit completed event handlers. Reason: {0}", exp));
                    }
                }
                else
                {
                    Debug.Assert(false, "Transaction has already been commited or rolled back");
                    ThrowGeneralException("Transaction has already been commited or rolled back");
                }
            }
            else
            {
                Debug.Assert(false, "Transaction can not be commited when the context does not own it");
                ThrowGeneralException("Transaction can not be commited when the context does not own it");
            }
        }

        /// <summary>
        /// Fires before a transaction is committed at this context level.  If a rollback
        /// occurs in inner contexts, this event will not fire from the outside context
        /// as the transaction will not be still in effect when the given context is
        /// committed.
        /// </summary>
        public event EventHandler<DatabaseContextEventArgs> BeforeCommit;

        private void OnBeforeCommit(DatabaseContextEventArgs args)
        {
            if (!m_isNestedTransaction)
            {
                if (BeforeCommit != null)
                    BeforeCommit(this, args);
            }
        }

        #endregion

        #region Rollback


        /// <summary>
        /// Rolls back an active transaction (or isolation level).
        /// </summary>
        public void Rollback()
        {
            if (m_isTransactionOwner)
            {
                // An invalid context is one whose transaction the server has already ended, after
                // a deadlock, a severity 20+ error or a detected unexpected rollback. So no
                // ROLLBACK statement is sent here. A nested owner only marks itself as out of
                // transaction and leaves the invalid flag set, so outer contexts sharing the
                // connection stay blocked until the outermost owner rolls back.
                if (invalid)
                {
                    if (!m_isNestedTransaction)
                    {
                        // This must be cleared before CreateCommand below, because CreateCommand
                        // calls ThrowIfInvalid and would otherwise throw before the isolation
                        // level is reset.
                        invalid = false;        // Rollback should again allow commands to be sent
                                                // since the transaction is still ok.

                        // Fire pre-rollback event - User can prepare for rollback processing now
                        try
                        {
                            // The invalid branch passes no context to BeforeRollback handlers,
                            // while the normal branch passes this one.
                            OnBeforeRollback(new DatabaseContextEventArgs(null));
                        }
                        catch (Exception exp)
                        {
                            LogWarning(String.Format("Unexpected exception in pre-rollback event handlers. Reason: {0}", exp));
                        }

                        using (IDbCommand cmd = CreateCommand())
                        {
                            cmd.CommandText = GetParentIsolationLevelString();
                            cmd.ExecuteNonQuery();
                        }

                        // Fire event
                        try
                        {
                            OnRollbackCompleted(EventArgs.Empty);
                        }
                        catch (Exception exp)
                        {
                            LogWarning(String.Format("Unexpected exception in rollback completed event handlers. Reason: {0}", exp));
                        }

                        // Remove all rollback event handlers so they don't accidently remain
                        // pending (when the outer context is not rolled back), and then
                        // interfere with later processing on the same thread.
                        try
                        {
                            // Rollback handlers are cleared after firing so that they do not fire
                            // again if an outer context later rolls back on the same thread.
                            ClearRollbackEvents();
                        }
                        catch (Exception exp)
                        {
                            LogError(String.Format("Unexpected exception in clearing rollback eventhandlers. Reason: {0}", exp));
                        }
                    }

                    // Fall through to allow invalid transaction to be 'marked' as rolled back
                    m_inTransaction = false;
                }

                else if (m_inTransaction)
                {
                    // rollback inner transactions

                    // Fire pre-rollback event - User can prepare for rollback processing now.
                    try
                    {
                        OnBeforeRollback(new DatabaseContextEventArgs(this));
                    }
                    catch (Exception exp)
                    {
                        LogWarning(String.Format("Unexpected exception in pre-rollback event handlers. Reason: {0}", exp));
                    }

                    using (IDbCommand cmd = CreateCommand())
                    {
                        // ROLBACK ONLY THE PROPER NUMBER OF TRANSACTIONS
                        // Rollback of transaction included so that the rollback will not
                        // fail if a trigger rolls back the transaction.  This is ok, since
                        // after the rollback the transaction will have been ended and we
                        // commit the transaction to 'turn off the lights' so to speak.
                        cmd.CommandText = String.Format(
@"
if @@trancount = {0}
begin 
	rollback transaction {1} 
	commit tran
end

{2}

if @@trancount = 0  
begin 
	begin tran
	commit tran 
end 
", m_tranCount, m_transactionName,  GetParentIsolationLevelString());
                        // The @@trancount guard skips the ROLLBACK/COMMIT pair when the count
                        // differs from the one recorded at begin, for example after the server has
                        // already ended the transaction. The rollback targets the name set by both
                        // BEGIN TRAN and SAVE TRAN in BeginTransaction. The isolation reset runs
                        // whether or not the guard matched.
                        cmd.ExecuteNonQuery();
                        m_inTransaction = false;
                    }

                    // Fire event
                    try
                    {
                        OnRollbackCompleted(EventArgs.Empty);
                    }
                    catch (Exception exp)
                    {
                        LogWarning(String.Format("Unexpected exception in rollback completed event handlers. Reason: {0}", exp));
                    }

                    // Remove all rollback event handlers so they don't accidently remain
                    // pending (when the outer context is not rolled back), and then
                    // interfere with later processing on the same thread.
                    try
                    {
                        ClearRollbackEvents();
                    }
                    catch (Exception exp)
                    {
                        LogError(String.Format("Unexpected exception in clearing rollback eventhandlers. Reason: {0}", exp));
                    }


                }
                else
                {
                    Debug.Assert(false, "Transaction has already been commited or rolled back");
                    ThrowGeneralException("Transaction has already been commited or rolled back");
                }
            }
            else
            {
                Debug.Assert(false, "Transaction can not be rolled back when the context does not own it");
                ThrowGeneralException("Transaction can not be rolled back when the context does not own it");
            }
        }

        /// <summary>
        /// Event which notifies waiting contexts that the transaction has been rolled back,
        /// and all operations in this context and inner contexts have been rolledback.
        /// </summary>
        public event EventHandler<EventArgs> RollbackCompleted;

        /// <summary>
        /// Unlike Committed, this fires for nested owners as well, at the moment their own level is
        /// rolled back.
        /// </summary>
        private void OnRollbackCompleted(EventArgs args)
        {
            if (RollbackCompleted != null)
                RollbackCompleted(this, args);
        }

        /// <summary>
        /// Event which notifies waiting contexts that the transaction is about to be
        /// rolled back.
        /// 
        /// Occurs BEFORE a local rollback begins, but no guarentee can be made the
        /// enclosing transaction (covering inner transactions) has actually been rolled
        /// back at that point - Only that it will be after the outermost transaction
        /// attempts to commit.
        /// </summary>
        public event EventHandler<DatabaseContextEventArgs> BeforeRollback;

        private void OnBeforeRollback(DatabaseContextEventArgs args)
        {
            if (BeforeRollback != null)
                BeforeRollback(this, args);
        }

        #endregion

        #region Transaction and Isolation level handling

        /// <summary>
        /// The name is a GUID with dashes removed, i.e. 32 hex digits in brackets, which fits SQL
        /// Server's 32-character limit for transaction and savepoint names. The isolation level,
        /// BEGIN TRAN, SAVE TRAN and the count query are sent as one batch, so m_tranCount reflects
        /// the transaction just opened.
        /// </summary>
        private void BeginTransaction(IsolationLevel isolationLevel)
        {
            // Readable unique name ensures that only one transaction is active per context at a time
            m_transactionName = String.Format("[{0}]", Guid.NewGuid().ToString().Replace("-", String.Empty));

            string cmdText = GetIsolationLevelString(isolationLevel);
            cmdText += " BEGIN TRAN " + m_transactionName;
            cmdText += " SAVE TRAN " + m_transactionName;
            cmdText += " SELECT @@TRANCOUNT";

            using (IDbCommand cmd = CreateCommand())
            {
                cmd.CommandText = cmdText;
                using (IDataReader reader = cmd.ExecuteReader())
                {
                    bool success = reader.Read();
                    Debug.Assert(success, "success");
                    // The count includes the BEGIN TRAN just sent. For example, it is 1 for the
                    // outermost transaction and 2 for one nested directly inside it.
                    m_tranCount = reader.GetInt32(0);
                }
            }
        }

        // We need a function to transform the isolation level enumeration into SQL syntax.
        private void BeginIsolation(IsolationLevel isolationLevel)
        {
            // For a reference context the count read here is the connection's current one. Commit
            // and Rollback never compare it, because a non-owner may not call them.
            string cmdText = GetIsolationLevelString(isolationLevel);
            cmdText += " SELECT @@TRANCOUNT";

            using (IDbCommand cmd = CreateCommand())
            {
                cmd.CommandText = cmdText;
                using (IDataReader reader = cmd.ExecuteReader())
                {
                    bool success = reader.Read();
                    Debug.Assert(success, "success");
                    m_tranCount = reader.GetInt32(0);
                }
            }
        }

        private static string GetIsolationLevelString(IsolationLevel isolationLevel)
        {
            string linesToExecute = " SET TRANSACTION ISOLATION LEVEL ";
            switch (isolationLevel)
            {
                // Chaos is sent as READ UNCOMMITTED and Unspecified as READ COMMITTED.
                case IsolationLevel.Chaos:
                case IsolationLevel.ReadUncommitted:
                    linesToExecute += "READ UNCOMMITTED";
                    break;
                case IsolationLevel.Unspecified:
                case IsolationLevel.ReadCommitted:
                    linesToExecute += "READ COMMITTED";
                    break;
                case IsolationLevel.RepeatableRead:
                    linesToExecute += "REPEATABLE READ";
                    break;
                case IsolationLevel.Serializable:
                    linesToExecute += "SERIALIZABLE";
                    break;
            }
            return linesToExecute;
        }

        // Needed so that we can be sure to have the correct transaction running after making changes
        // (such as deadlock retries) that changed to transaction lock levels.

        /// <summary>
        /// Gets an SQL string which enables the appropriate isolation level for the preceeding context, if any.
        /// </summary>
        /// <returns>SQL string specifying isolation level that is valid after this DatabaseContext has been
        /// commited or rolled back.</returns>
        private string GetParentIsolationLevelString()
        {
            // After Commit, Rollback or Dispose the connection returns to the parent's level, or
            // to ReadCommitted at the bottom of the stack.
            if (parentContext != null)
                return GetIsolationLevelString(parentContext.isolationLevel);
            else
                return GetIsolationLevelString(IsolationLevel.ReadCommitted);
        }

        #endregion

        #region Batch Inserter

        BatchInserter batchInserter;
        /// <summary>
        /// The inserter is created on first use and disposed together with this context.
        /// </summary>
        public IBatchInserter BatchInserter
        {
            get
            {
                if( batchInserter == null )
                    batchInserter = new BatchInserter(this);
                return batchInserter;
            }
        }

        #endregion

        #region Deadlock retry helpers

        /// <summary>
        /// Performs the specified actions, retrying the attempt if a deadlock occurs,
        /// up to the specified maximum number of retries.  A new database context is
        /// created for each call to the action.  If transactions occur within the
        /// enclosed action, you must ensure they are committed if you want them to
        /// not be rolledback during 'retry' cleanups.  (See delegate details about
        /// retry configuration.).
        /// 
        /// The default action for a retry is specifically to do nothing at all, since
        /// many actions deadlock without requiring explicit handling.  It is therefore
        /// ESSENTIAL to ensure all data that is going to be modified is read in a consistent
        /// fasion between retries in the action itself.  Some actions may not be suitable
        /// as they could result in permenant data loss.  You may also configure your
        /// IsolationLevel so that your action performs an update lock on objects to prevent
        /// readers from causing deadlock, but this will decrease concurrency.
        /// 
        /// If your code contains special logic which must occur before each retry, 
        /// you shouldn't use this method, as for simple uses like this you aren't
        /// required to deadlock retry at all anyway.
        /// 
        /// You may configure the retry process further with an optional third delegate.
        /// </summary>
        /// <param name="retries">How many times to retry a deadlock before giving up.</param>
        /// <param name="action">Action to perform in each loop</param>
        public static void PerformWithDeadlockRetry(int retries, Action<IDatabaseContext> action)
        {
            PerformWithDeadlockRetry(retries, false, action);
        }

        /// <summary>
        /// Performs the specified actions, retrying the attempt if a deadlock occurs,
        /// up to the specified maximum number of retries.  A new database context is
        /// created for each call to the action.  If transactions occur within the
        /// enclosed action, you must ensure they are committed if you want them to
        /// not be rolledback during 'retry' cleanups.  (See delegate details about
        /// retry configuration.
        /// 
        /// The default action for a retry is specifically to do nothing at all, since
        /// many actions deadlock without requiring explicit handling.  It is therefore
        /// ESSENTIAL to ensure all data that is going to be modified is read in a consistent
        /// fasion between retries in the action itself.  Some actions may not be suitable
        /// as they could result in permenant data loss.  You may also configure your
        /// IsolationLevel so that your action performs an update lock on objects to prevent
        /// readers from causing deadlock, but this will decrease concurrency.
        /// 
        /// If your code contains special logic which must occur before each retry, 
        /// you shouldn't use this method, as for simple uses like this you aren't
        /// required to deadlock retry at all anyway.
        /// </summary>
        /// <param name="retries">How many times to retry a deadlock before giving up.</param>
        /// <param name="action">Action to perform in each loop</param>
        /// <param name="retry">Delegate to invoke before each retry occurs.  Allows for
        /// special logic to be called prior to resatrting your code.</param>
        public static void PerformWithDeadlockRetry(int retries, Action<IDatabaseContext> action, Action<DeadlockRetryArgs> retry)
        {
            PerformWithDeadlockRetry(retries, false, action, retry);
        }

        /// <summary>
        /// Performs the specified actions, retrying the attempt if a deadlock occurs,
        /// up to the specified maximum number of retries.  A new database context is
        /// created for each call to the action.  If transactions occur within the
        /// enclosed action, you must ensure they are committed.  (See delegate details about
        /// retry configuration.
        /// 
        /// The default action for a retry is specifically to do nothing at all, since
        /// many actions deadlock without requiring explicit handling.  It is therefore
        /// ESSENTIAL to ensure all data that is going to be modified is read in a consistent
        /// fasion between retries in the action itself.  Some actions may not be suitable
        /// as they could result in permenant data loss.  You may also configure your
        /// IsolationLevel so that your action performs an update lock on objects to prevent
        /// readers from causing deadlock, but this will decrease concurrency.
        /// 
        /// If your code contains special logic which must occur before each retry, 
        /// you shouldn't use this method, as for simple uses like this you aren't
        /// required to deadlock retry at all anyway.
        /// </summary>
        /// <param name="retries">How many times to retry a deadlock before giving up.</param>
        /// <param name="startNewTransaction">Determines if the first action will start
        /// a transaction, or if the first retry will start a transaction.</param>
        /// <param name="action">Action to perform in each loop</param>
        public static void PerformWithDeadlockRetry(int retries, bool startNewTransaction, Action<IDatabaseContext> action)
        {
            PerformWithDeadlockRetry(retries, startNewTransaction, action, null);
        }

        /// <summary>
        /// Performs the specified actions, retrying the attempt if a deadlock occurs,
        /// up to the specified maximum number of retries.  A new database context is
        /// created for each call to the action.  If transactions occur within the
        /// enclosed action, you must ensure they are committed if you want them to
        /// be committed before any retry happens.
        /// 
        /// THINGS YOU MUST CONSIDER WHEN USING THIS METHOD:
        /// 
        /// 1) IsolationLevel: Many actions deadlock without requiring explicit handling,
        /// since a retry is immediately done by the program, which is often enough to
        /// get standard transactions to succeed.
        /// 
        /// 2) RetryAction: There is a default retry action provided which does nothing.
        /// This is because many actions deadlock without requiring explicit handling.
        /// It is therefore ESSENTIAL to ensure ALL DATA that is involved in the transaction
        /// is read in the same order and on each pass regardless of what edits need to
        /// be performed.
        /// 
        /// In addition, some actions are not suitable for this as they could result
        /// in permenant data loss or data inconsistency, such as those which modify
        /// data by appending the original data.  
        /// </summary>
        /// <param name="retries">How many times to retry a deadlock before giving up.</param>
        /// <param name="startNewTransaction">Determines if the first action will start
        /// a transaction, or if the first retry will start a transaction.</param>
        /// <param name="action">Action to perform in each loop</param>
        /// <param name="retry">Delegate to invoke before each retry occurs, after the
        /// enclosing transaction has been rolled back.  Allows for
        /// special logic to be called prior to resatrting your code.</param>
        public static void PerformWithDeadlockRetry(int retries, bool startNewTransaction, Action<IDatabaseContext> action, Action<DeadlockRetryArgs> retry)
        {
            PerformWithDeadlockRetry(retries, startNewTransaction, IsolationLevel.ReadCommitted, false, action, retry);
        }


        /// <summary>
        /// Performs the specified actions, retrying the attempt if a deadlock occurs,
        /// up to the specified maximum number of retries.  A new database context is
        /// created for each call to the action.  If transactions occur within the
        /// enclosed action, you must ensure they are committed if you want them to
        /// not be rolledback during 'retry' cleanups.  (See delegate details about
        /// retry configuration.
        /// 
        /// The default action for a retry is specifically to do nothing at all, since
        /// many actions deadlock without requiring explicit handling.  It is therefore
        /// ESSENTIAL to ensure all data that is going to be modified is read in a consistent
        /// fasion between retries in the action itself.  Some actions may not be suitable
        /// as they could result in permenant data loss.  You may also configure your
        /// IsolationLevel so that your action performs an update lock on objects to prevent
        /// readers from causing deadlock, but this will decrease concurrency.
        /// 
        /// If your code contains special logic which must occur before each retry, 
        /// you shouldn't use this method, as for simple uses like this you aren't
        /// required to deadlock retry at all anyway.
        /// </summary>
        /// <param name="retries">How many times to retry a deadlock before giving up.</param>
        /// <param name="startNewTransaction">Determines if the first action will start
        /// a transaction, or if the first retry will start a transaction.</param>
        /// <param name="isolationLevel">Isolation level of action (new context's created for
        /// each pass.</param>
        /// <param name="independentContext">Validated when getting context if there is
        /// already a context in the stack - Can create new context, otherwise will
        /// stick with existing one for both performance and simplicity.  Performance
        /// options don't allow for isolation level to be created.</param>
        /// <param name="action">Action to perform in each loop</param>
        /// <param name="retry">Delegate to invoke before each retry occurs.  Allows for
        /// special logic to be called prior to resatrting your code.</param>
        public static void PerformWithDeadlockRetry(int retries, bool startNewTransaction, IsolationLevel isolationLevel, bool independentContext, Action<IDatabaseContext> action, Action<DeadlockRetryArgs> retry)
        {
            // This outer context is held for the whole call so that every attempt's context is
            // pushed above it. If the caller is already inside a transaction (and no independent
            // context is requested), no retry happens. A deadlock there has already ended the
            // enclosing transaction, which an inner retry cannot redo.
            using (T context = DatabaseContext<T>.GetContext())
            {
                // getContext is invoked once per attempt, so each attempt runs in a fresh context
                // with the requested transaction and isolation settings.
                PerformWithDeadlockRetryHelper(retries, !independentContext && context.InTransaction, delegate { return DatabaseContext<T>.GetContext(startNewTransaction, isolationLevel, independentContext); }, action, retry);
            }
        }

        /// <summary>
        /// Helper method for deadlock retry
        /// </summary>
        /// <param name="retries"></param>
        /// <param name="inTransaction"></param>
        /// <param name="getContext"></param>
        /// <param name="action"></param>
        /// <param name="retry"></param>
        protected static void PerformWithDeadlockRetryHelper(int retries, bool inTransaction, Getter<IDatabaseContext> getContext, Action<IDatabaseContext> action, Action<DeadlockRetryArgs> retry)
        {
            // retries counts total attempts, not extra ones. With retries = 3, action runs at most
            // 3 times, the retry callback receives 1 and then 2, and a third deadlock throws
            // DeadlockRetryFailureException.
            if (retries < 1)
                throw new ArgumentOutOfRangeException("retries", "Retries must be at least one.");
            if (getContext == null)
                throw new ArgumentNullException("getContext", "GetContext parameter must not be null.");
            if (action == null)
                throw new ArgumentNullException("action", "Action parameter must not be null.");

            // Inside an existing transaction the action runs exactly once. ProcessException either
            // throws a wrapped InvalidDatabaseContextException, so the outer level sees the
            // connection as unusable, or returns, and then the original exception is rethrown.
            if (inTransaction)
            {
                IDatabaseContext context = getContext();
                try
                {
                    try
                    {
                        action(context);
                    }
                    catch (Exception exp)
                    {
                        context.ProcessException(exp);
                        throw;
                    }
                }
                finally
                {
                    if (context != null)
                        context.Dispose();
                }
            }
            else
            {
                for (int i = 0; i < retries; i++)
                {
                    IDatabaseContext context = getContext();
                    try
                    {
                        action(context);
                        break;
                    }
                    catch (Exception exp)
                    {
                        DatabaseExceptionType dbet = context.IdentifyException(exp);
                        // Only deadlocks are retried; every other exception is rethrown at once.
                        // An exception that already carries a DeadlockRetryFailureException is
                        // rethrown unchanged, so that nested retry helpers do not multiply their
                        // attempts.
                        if (dbet == DatabaseExceptionType.Deadlock)
                        {
                            // If we've already retried this transaction, DON'T retry again.
                            // Instead forcibly terminate the exception with a new exception
                            // so that higher-level transactions will not also invoke deadlock.
                            // Otherwise we will have a several-level deep nested deadlock
                            // retry mechanism wasting a lot of time while it retries after
                            // running out of retries several levels deep, since lower-level
                            // deadlock retries would cause any outer deadlock retries
                            // to retry in turn.
                            if (CheckForAlreadyRetried(exp))
                                throw;

                            // Retry if we still have some retries left.
                            if (i + 1 < retries)
                            {
                                // This runs inside the catch block, before the finally disposes
                                // this attempt's context. The next attempt then starts with a new
                                // context from getContext.
                                if (retry != null)
                                    retry(new DeadlockRetryArgs(i+1, exp));
                            }
                            else
                            {
                                throw new DeadlockRetryFailureException(String.Format("Deadlock retry failed after {0} attempts.", retries), exp);
                            }
                        }
                        else
                            throw;
                    }
                    finally
                    {
                        // Disposing an owning context that is still in a transaction rolls it
                        // back, so every failed attempt leaves no open transaction behind.
                        if (context != null)
                            context.Dispose();
                    }
                }
            }
        }

        /// <summary>
        /// Checks an exception tree for a previously prepared deadlock retry failure exceptions.
        /// </summary>
        /// <param name="e">Exception to search for a deadlock retry failure</param>
        /// <returns>True if a deadlock retry failure exception is found inside of the given
        /// exception, else false.</returns>
        private static bool CheckForAlreadyRetried(Exception e)
        {
            while (e != null)
            {
                if (e is DeadlockRetryFailureException) return true;
                e = e.InnerException;
            }
            return false;
        }

        #endregion

        #region IDisposable Members

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Dispose is idempotent; a second call, or a call after a failed Initialize,
                // returns here.
                if (m_disposed)
                {
                    return;
                }

                // Tracked commands and adapters are disposed before the connection is closed.
                // InvalidOperationException from one of them is ignored so the rest are still
                // disposed.
                if (m_disposables != null)
                {
                    foreach (WeakReference weakRef in m_disposables)
                    {
                        try
                        {
                            object obj = weakRef.Target;
                            if (obj != null)
                            {
                                IDisposable d = (IDisposable)obj;
                                d.Dispose();
                            }
                        }
                        catch (InvalidOperationException)
                        {
                        }
                    }
                }
                m_disposables = null;

                // end the connection
                if (m_isTransactionOwner)
                {
                    // This rollback runs when the owner is disposed without an explicit Commit or
                    // Rollback. Its exceptions are logged rather than thrown, so the rest of
                    // disposal, including the stack pop, still runs.
                    if (m_inTransaction)
                    {
                        // Rollback
                        StackTrace trace = new StackTrace(true);
                        LogWarning(String.Format(
                            "Transaction being rolled back automatically during dispose. To disable this warning rollback your transaction explicitly! Dispose location: {0}",
                            trace.ToString()));
                        try
                        {
                            Rollback();
                        }
                        catch (Exception exp)
                        {
                            LogError(String.Format("Automatic rollback during expose threw unexpected exception. Exception: {0}", exp));
                        }
                    }
                }
                else
                {
                    // A non-owning reference that changed the isolation level restores the
                    // parent's level. This is skipped while invalid, because CreateCommand would
                    // throw.
                    if (                (parentContext == null && isolationLevel != IsolationLevel.ReadCommitted)
                          || (parentContext != null && isolationLevel != parentContext.isolationLevel)  )
                    {
                        try
                        {
                            if (!invalid)
                            {
                                using (IDbCommand cmd = CreateCommand())
                                {
                                    cmd.CommandText = GetParentIsolationLevelString();
                                    cmd.ExecuteNonQuery();
                                }
                            }
                        }
                        catch (Exception exp)
                        {
                            LogError(String.Format("Resetting isolation level threw unexpected exception. Exception: {0}", exp));
                        }
                    }
                }

                // Handle gutting of inner events if transaction has not been commited on the outer level
                // We ignore that is we are in an invalid transaction that's being finally rolled away (which releases
                // us.  Also nested transactions which have no allies don't need to do this either.

                bool moveEvents = false;

                // We don't move events if the transaction was rolled back, since they don't represent actual DB changes.
                // However, we only want to crash events if our context owns the transaction, since another context
                // might be responsible for the data in an inner context in the transaction.
                if (m_isNestedTransaction || m_inTransaction)
                {
                    // If there are any events on the inside, and the parent still has events to fire on the outside.
                    if (                Committed                != null
                        ||                BeforeCommit            != null
                        ||                RollbackCompleted        != null
                        ||                BeforeRollback           != null
                       )
                    {
                        // If we don't own the transaction don't crash the events, since someone else will call them
                        // CASES where the transaction needs to be passed to higher level contexts.
                        // MAKE sure we don't 'gut' transactions who don't have allies in the outer context.
                        if (!m_isTransactionOwner && !m_isConnectionOwner)
                            moveEvents = true;
                        else if (m_isNestedTransaction)
                            moveEvents = true;
                    }
                }

                // Finally dispose of the connection itself
                if (m_isConnectionOwner)
                {
                    // Only the owner closes the connection. References leave it open for the
                    // contexts below them.
                    Debug.Assert(m_connection != null, "m_connection != null");
                    Debug.Assert(m_connection.State == ConnectionState.Open, "m_connection.State == ConnectionState.Open");
                    CloseDbConnection(m_connection);
                    m_connection = null;
                }

                if (batchInserter != null)
                {
                    batchInserter.Dispose();
                    batchInserter = null;
                }

                m_disposed = true;

                // Remove us from the current stack
                Stack<T> currentStack = (Stack<T>)CallContext.GetData(CoreContextLookupConst);
                Debug.Assert(currentStack != null, "currentStack != null");
                if (currentStack == null)
                    ThrowGeneralException("Database context stack is unexpectedly null, possibly caused by database context not being disposed in correct order.");

                // Disposing a context that is not on top pops every context above it without
                // disposing them. Their connections and events are left as they are. A context
                // missing from this thread's stack entirely causes a throw.
                if (currentStack.Peek() != this)
                {
                    // Pop extra tranasactions until we get to us - This can happen
                    // if tranasctions are being disposed in an order they weren't created
                    if (currentStack.Contains((T)this))
                    {
                        Debug.Assert(false, "Attempting to release the incorrect context object.");

                        StackTrace trace = new StackTrace(true);
                        LogError(String.Format(
                            "Database context being disposed too early. Inner contexts will be assumed to have failed to dispose. Dispose location: {0}",
                            trace.ToString()));
                        while (currentStack.Count > 0 && currentStack.Peek() != this)
                        {
                            currentStack.Pop();
                        }
                    }
                    else
                    {
                        // Nothing works
                        Debug.Assert(false, "Attempting to release the incorrect context object.");
                        ThrowGeneralException("Attempting to release the incorrect context object.");
                    }
                }

                // The pop happens before events are moved, so the parent that receives them is the
                // new top of the stack.
                currentStack.Pop();

                // We do the add after we destack us as we need to add the tranasction to the NEW context that
                // will handle events.
                if (moveEvents && currentStack.Count > 0)
                {
                    // Save events from this context to parent
                    T parent = currentStack.Peek();
                    // Events move up only for a non-owning reference in a transaction, or for a
                    // nested transaction owner. For example, a Committed handler added inside a
                    // nested transaction fires only when the outermost owner commits. Handlers not
                    // moved are cleared below and never fire.
                    MoveEvents(parent);
                }

                // We move the event BEFORE the clear in case there are events that don't
                // actually fire and we're finalized but ALSO nested.  Hopefully there is
                // no harm..  BUT we want the events in the new context BEFORE we clear.
                // This allows them to be cleared.
                ClearEvents();
            }
            else
            {
                // The finalizer path only logs the creation stack and any leaked commands or
                // adapters. It does not close the connection or touch the stack, because it runs
                // on the finalizer thread, where other objects may already be finalized.
                if (!m_disposed)
                {
                    LogWarning(m_stackTrace);
                    LogWarning("DatabaseContext was not disposed properly. Please ensure that all DatabaseContext objects are properly disposed.");
                    // Output the identity of the leaked objects.
                    if (m_disposables != null)
                    {
                        string msg = "Weak references are found during the DatabaseContext finalization. The objects found are:\n";
                        bool found = false;
                        foreach (WeakReference weakRef in m_disposables)
                        {
                            try
                            {
                                object obj = weakRef.Target;
                                if (obj != null)
                                {
                                    msg += obj.GetType().ToString() + "\n";
                                    found = true;
                                }
                            }
                            catch (InvalidOperationException)
                            {
                            }
                        }
                        if (found)
                        {
                            LogWarning(msg);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Handlers are removed one by one through the event's own remove accessor, leaving the
        /// event null.
        /// </summary>
        private void ClearEvents()
        {
            //NOTE: We have to do this since the events are global, and our delegates are removed before we even get to here.
            if (Committed != null)
            {
                Delegate[] eventHandlers = Committed.GetInvocationList();
                foreach (EventHandler<EventArgs> eh in eventHandlers)
                {
                    Committed -= eh;
                }
            }
            if (BeforeCommit != null)
            {
                Delegate[] eventHandlers = BeforeCommit.GetInvocationList();
                foreach (EventHandler<DatabaseContextEventArgs> eh in eventHandlers)
                {
                    BeforeCommit -= eh;
                }
            }
            ClearRollbackEvents();
        }

        private void ClearRollbackEvents()
        {
            //NOTE: We have to do this since the events are global, and our delegates are removed before we even get to here.
            if (RollbackCompleted != null)
            {
                Delegate[] eventHandlers = RollbackCompleted.GetInvocationList();
                foreach (EventHandler<EventArgs> eh in eventHandlers)
                {
                    RollbackCompleted -= eh;
                }
            }
            if (BeforeRollback != null)
            {
                Delegate[] eventHandlers = BeforeRollback.GetInvocationList();
                foreach (EventHandler<DatabaseContextEventArgs> eh in eventHandlers)
                {
                    BeforeRollback -= eh;
                }
            }
        }

        /// <summary>
        /// Handlers are moved in invocation order and appended after those the parent already
        /// holds.
        /// </summary>
        private void MoveEvents(T parent)
        {
            //NOTE: We have to do this since the events are global, and our delegates are removed before we even get to here.
            if (Committed != null)
            {
                Delegate[] eventHandlers = Committed.GetInvocationList();
                foreach (EventHandler<EventArgs> eh in eventHandlers)
                {
                    Committed -= eh;
                    parent.Committed += eh;
                }
            }
            if (BeforeCommit != null)
            {
                Delegate[] eventHandlers = BeforeCommit.GetInvocationList();
                foreach (EventHandler<DatabaseContextEventArgs> eh in eventHandlers)
                {
                    BeforeCommit -= eh;
                    parent.BeforeCommit += eh;
                }
            }
            if (RollbackCompleted != null)
            {
                Delegate[] eventHandlers = RollbackCompleted.GetInvocationList();
                foreach (EventHandler<EventArgs> eh in eventHandlers)
                {
                    RollbackCompleted -= eh;
                    parent.RollbackCompleted += eh;
                }
            }
            if (BeforeRollback != null)
            {
                Delegate[] eventHandlers = BeforeRollback.GetInvocationList();
                foreach (EventHandler<DatabaseContextEventArgs> eh in eventHandlers)
                {
                    BeforeRollback -= eh;
                    parent.BeforeRollback += eh;
                }
            }
        }

        #region Finalizer
        ~DatabaseContext()
        {

            Dispose(false);
        }

        #endregion

        #endregion
    }
}
