using System;
using System.Collections.Generic;
using System.Data;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;
using Brareza.Database.BatchInsertion;
using Brareza.Diagnostics.Logging;
using EventLog = Brareza.NS.Logging.EventLog;
using Brareza.Profiling.Support;
using Brareza.Diagnostics.Utility;

namespace Brareza.Database
{
    public partial class DatabaseContext<T>
    {
        #region context creation

        /// <summary>
        /// Tells if database context exists.
        /// </summary>
        public static bool ContextExists
        {
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            get => ContextDepth > 0;
        }

        /// <summary>
        /// Gets the current database context depth.
        /// </summary>
        /// <value>The context depth.</value>
        public static int ContextDepth
        {
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            get
            {
                var stack = DatabaseContextStack.Current;
                return stack == null ? 0 : stack.Count;
            }
        }

        private static DatabaseContext<T> CurrentContext
        {
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            get
            {
                var stack = DatabaseContextStack.Current;
                // With no stack, or an empty one, the result is null.
                return stack == null || stack.Count <= 0 ? default(T) : stack.Peek();
            }
        }
        #region context querying
        /// <summary>
        /// Tells if the current database context is in transaction.
        /// </summary>
        public static bool ContextInTransaction
        {
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            get
            {
                var current = CurrentContext;
                return current != null && current.InTransaction;
            }
        }

        /// <summary>
        /// Provides information whether the current stack depth is within a retry block.
        /// </summary>
        public static bool ContextInRetry
        {
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            get
            {
                var stack = DatabaseContextStack.Current;
                return stack != null && stack.InRetry;
            }
        }
        #endregion context querying
        /// <summary>
        /// Tells if a database exception should be followed with non deadlock exceptions.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static bool ShouldFollow(Exception ex) => true;
        #region simple context creation

        /// <summary>
        /// Gets the db context with isolation level <see cref="IsolationLevel.ReadCommitted"/>,
        /// respecting the isolation level for an ambient already existing transaction
        /// (usually inside the data adapter wizard process).
        /// </summary>
        /// <returns>The current context.</returns>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static T GetContext()
        {
            return GetContext(ContextTransactionMode.None, null, false);
        }

        /// <summary>
        /// Gets the context with a transaction and with isolation level <see cref="IsolationLevel.ReadCommitted"/>.
        /// </summary>
        /// <param name="createNewTransaction">
        ///     Should we start a new transaction even though we already have a
        ///     transaction somewhere else be in play.
        /// </param>
        /// <returns>A db context with a transaction in it already.</returns>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static T GetContext(bool createNewTransaction) => GetContext(createNewTransaction ? ContextTransactionMode.New : ContextTransactionMode.None
            , createNewTransaction ? (IsolationLevel?) IsolationLevel.ReadCommitted : null, false);
            
        /// <summary>
        /// Gets the db context with isolation level <see cref="IsolationLevel.ReadCommitted"/>,
        /// respecting the isolation level for an ambient already existing transaction.
        /// </summary>
        /// <param name="createNewTransaction">
        ///     Should we start a new transaction even though we already have a
        ///     transaction somewhere else be in play.
        /// </param>
        /// <param name="isolationLevel">
        ///     The isolation-level of the database context, if an existing context
        ///     is ungoing than the value must comply with it.
        /// </param>
        /// <returns>The current context or a new context.</returns>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static T GetContext(bool createNewTransaction, IsolationLevel isolationLevel) => GetContext(createNewTransaction ? ContextTransactionMode.New : ContextTransactionMode.None, isolationLevel, false);

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static T GetContext(bool createNewTransaction, IsolationLevel? isolationLevel) => GetContext(createNewTransaction ? ContextTransactionMode.New : ContextTransactionMode.None, isolationLevel, false);

        /// <summary>
        /// Creates the new or inherited context.
        /// </summary>
        /// <param name="createNewTransaction">
        ///     Should we start a new transaction even though we already have a transaction somewhere else be in play.
        /// </param>
        /// <param name="isolationLevel">
        ///     The isolation-level of the new database context or preferred isolation level if there exists already transactions in
        ///     play when using nested database contexts. The operations do not fail, if the available level differs from the level
        ///     of an existing transaction.
        /// </param>
        /// <param name="independentContext">
        /// Deprecated.
        /// </param>
        /// <returns>The database context.</returns>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static T GetContext(bool createNewTransaction, IsolationLevel isolationLevel, bool independentContext) => GetContext(createNewTransaction ? ContextTransactionMode.New : ContextTransactionMode.None, isolationLevel, independentContext);

        #endregion simple context creation

        /// <summary>
        /// Raised when the context is the first db context.
        /// </summary>
        /// <param name="trans">Boolean: true is transaction has been adopted.</param>
        /// <param name="isolationLevel">The isolation level of db context.</param>
        protected virtual void FirstContextCreated(bool trans, IsolationLevel isolationLevel)
        {
        }

        /// <summary>
        /// Gets database context using given transaction mode and isolation level.
        /// </summary>
        /// <param name="tmode">Defines it database context should be in or out of transaction by default.</param>
        /// <param name="isolationLevel">Database isolation level. Can be defined for each database context. Isolation level is extracted from existing database context if context is shared.</param>
        /// <param name="independentContext">The context is bound to own connection, transaction and isolation level.</param>
        /// <returns></returns>
        internal static T GetContext(ContextTransactionMode tmode, IsolationLevel? isolationLevel, bool independentContext)
        {
            // Post-creation events run after the context is pushed and initialized. Their failures
            // are only logged, so the caller still receives the context and must dispose it.
            T ret = GetContextImpl(tmode, isolationLevel, independentContext);

            try
            {
                ret.PostCreationEvents();
            }
            catch (Exception e)
            {
                EventLog.ReportException(EventLog.SEVERITY_WARNING, "Unexpected exception in post database context creation events.", e);
            }
            return ret;
        }

        internal static T GetContextImpl(ContextTransactionMode tmode, IsolationLevel? isolationLevel, bool independentContext)
        {
            var currentStack = EnsureStack();
            var trans = tmode != ContextTransactionMode.None;
            // An empty stack means there is no ambient session, so a new context opens its own
            // connection.
            if (currentStack.Count <= 0)
            {
                return CreateFirstContext(tmode, isolationLevel, currentStack, trans);
            }

            // If stack is being used...
            var currentContext = currentStack.Peek();
            if (!independentContext)
            {
                // Throw if we need database connection.
                // This forces us to throw InvalidDatabaseContextException if contex becomes invalid
                // one level below.
                //
                // If independenContext is being used then we are accessing possibly invalid database
                // with new context and don't need to care about this ambient one.
                currentContext.ThrowIfInvalid(true);
            }
            return !independentContext
                ? CreateReferencedContext(tmode, isolationLevel, currentContext, currentStack)
                : CreateIndependentContext(isolationLevel, currentStack, trans); 
        }

        private static DatabaseContextStack EnsureStack()
        {
            var currentStack = DatabaseContextStack.Current;
            if (currentStack != null)
            {
                return currentStack;
            }
            // Assume depth of 3 into context tree
            DatabaseContextStack.Current = currentStack = new DatabaseContextStack(3);
            return currentStack;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static T CreateReferencedContext(ContextTransactionMode tmode, IsolationLevel? isolationLevel
            , T currentContext, DatabaseContextStack currentStack)
        {
            // Without a new transaction, the child reuses the parent's transaction. With one, it
            // begins its own savepoint transaction on the same connection. When no level is given,
            // the parent's isolation is used.
            return tmode == ContextTransactionMode.None
                ? currentContext.CreateReferenceWithIsolationLevel(tmode, isolationLevel ?? currentContext.Isolation, currentStack)
                : currentContext.CreateReferenceWithNewTransaction(tmode, isolationLevel ?? currentContext.Isolation, currentStack);
        }

        private static T CreateIndependentContext(IsolationLevel? isolationLevel, DatabaseContextStack currentStack, bool trans)
        {
            // An independent context opens its own connection yet still goes on the shared thread
            // stack, so it must be disposed in stack order.
            T ctx = new T
            {
                _stack = currentStack
            };
            try
            {
                currentStack.Push(trans ? ContextTransactionMode.New : ContextTransactionMode.None, ctx);
                ctx.Initialize(trans, isolationLevel ?? IsolationLevel.ReadCommitted);
                return ctx;
            }
            catch (Exception ex)
            {
                HandleCreationException(currentStack, ex, ref ctx);
                throw;
            }
        }

        private static void HandleCreationException(DatabaseContextStack stack, Exception ex, ref T ctx)
        {
            try
            {
                // The creation failure is checked for critical SQL errors. If none is found, the
                // subclass hook is still told that the context is unusable.
                if (!ctx.CheckForCriticalException(ex))
                {
                    ctx.ContextBecomeInvalid();
                }
            }
            catch (Exception inner)
            {
                if (EventLog.IsProfile)
                {
                    EventLog.ReportException(EventLog.SEVERITY_PROFILE, "Context invalidation failed.", inner);
                }
            }
            finally
            {
                if (EventLog.IsProfile)
                {
                    EventLog.ReportException(EventLog.SEVERITY_PROFILE
                        , "[DEBUG] Context creation failed, disposing: " + ctx + (!string.IsNullOrEmpty(ctx.CallStack) ? ",\n " + ctx.CallStack : null), ex);
                }
                // Disposing the failed context pops it from the stack. If it is still on top
                // afterwards, the pop did not happen and this is logged.
                SafeOps.SafeDispose(ref ctx);
                var newTop = stack != null && stack.Count > 0 ? stack.Peek() : null;
                if (newTop != null && newTop == ctx)
                {
                    EventLog.ReportException("Context was not removed from stack: " + newTop + (!string.IsNullOrEmpty(newTop.CallStack) ? ",\n " + newTop.CallStack : null), ex);
                }
            }
        }

        private static T CreateFirstContext(ContextTransactionMode tmode, IsolationLevel? isolationLevel
            , DatabaseContextStack currentStack, bool trans)
        {
            T ctx = new T
            {
                _stack = currentStack
            };
            try
            {
                currentStack.Push(tmode, ctx);
                ctx.Initialize(trans, isolationLevel ?? IsolationLevel.ReadCommitted);
                ctx.FirstContextCreated(trans, isolationLevel ?? IsolationLevel.ReadCommitted);
                return ctx;
            }
            catch (Exception ex)
            {
                HandleCreationException(currentStack, ex, ref ctx);
                throw;
            }
        }
        #endregion instance instantiation




        #region initialization implementation
        private void SaveStackTrace()
        {
        }

        /// <summary>
        /// Initialize database context
        /// </summary>
        /// <param name="beginTransaction">Should begin transaction</param>
        /// <param name="isolationLevel">Isolation Level of the tranasction to be started, isolation level of the context</param>
        private void Initialize(bool beginTransaction, IsolationLevel isolationLevel)
        {
            // Ownership is set first so that the ParentContext setter ignores any parent, and a
            // failed initialization still closes the connection on dispose.
            _isConnectionOwner = true;
            SaveStackTrace();

            // Create connection
            try
            {
                _connection = OpenDbConnection();
                _commandTimeout = DbCommandTimeout;
            }
            catch (Exception ex)
            {
                // The rethrow is expected to throw. If an override returns instead, initialization
                // goes on with a null connection.
                ThrowDatabaseNotReadyException("Failed to construct DatabaseContext object. Connection to database failed.", ex);
            }

            // Start transaction
            if (beginTransaction)
            {
                try
                {
                    BeginTransaction(isolationLevel);
                }
                catch (Exception ex)
                {
                    ThrowGeneralException("Failed to construct DatabaseContext object. Begin Transaction failed.", ex);
                }
            }
            else
            {
                // Start isolation, we don't check for parent isolation level on initial context as default value is readcommitted.
                if (isolationLevel != IsolationLevel.ReadCommitted)
                {
                    try
                    {
                        BeginIsolation(isolationLevel);
                    }
                    catch (Exception ex)
                    {
                        ThrowGeneralException("Failed to construct DatabaseContext object. Begin Isolation failed.", ex);
                    }
                }
                _isTransactionOwner = false;
                _inTransaction = false;
            }
            _isNestedTransaction = false; // This is not nested transaction (independent transaction)
            Isolation = isolationLevel;
        }

        /// <summary>
        /// Create Referenced database context 
        /// </summary>
        /// <param name="connection">Database connection</param>
        /// <param name="isolationLevel">Isolation Level</param>
        /// <param name="inTransaction">In transaction flag</param>
        /// <param name="commandTimeout">Command Timeout</param>
        /// <param name="parentNested">Indicates if this context should be marked nested and old commit/rollback events should not be invoked</param>
        private void Initialize(IDbConnection connection, IsolationLevel isolationLevel, bool inTransaction, int commandTimeout, bool parentNested)
        {
            SaveStackTrace();

            _connection = connection;

            // SET TRANSACTION ISOLATION LEVEL is issued only when the level differs from the
            // parent's, or from ReadCommitted when there is no parent, to save a round trip.
            if (_parentContext == null && isolationLevel != IsolationLevel.ReadCommitted ||
                _parentContext != null && isolationLevel != _parentContext.Isolation)
            {
                BeginIsolation(isolationLevel);
            }

            _isConnectionOwner = false;
            _isTransactionOwner = false;
            _isNestedTransaction = parentNested;
            _inTransaction = inTransaction;

            _commandTimeout = commandTimeout;
            Isolation = isolationLevel;
        }

        /// <summary>
        /// Create a contex by inheriting the connection from parent and starting a new transaction.
        /// </summary>
        /// <param name="connection">Database connection.</param>
        /// <param name="isolationLevel">Isolation level.</param>
        /// <param name="commandTimeout">Command timeout.</param>
        /// <param name="parentInTransaction">Is parent in transaction.</param>
        private void Initialize(IDbConnection connection, IsolationLevel isolationLevel, int commandTimeout, bool parentInTransaction)
        {
            SaveStackTrace();
            _connection = connection;
            // BeginTransaction marks this context as transaction owner, so it commits or rolls
            // back its own level.
            BeginTransaction(isolationLevel);
            _isNestedTransaction = parentInTransaction;
            _isConnectionOwner = false;
            _commandTimeout = commandTimeout; 
            Isolation = isolationLevel;
        }
        #endregion initialization implementation
    }


    public partial class DatabaseContext<T>
    {
        protected class DatabaseContextStack : Stack<T>
        {
            /// <summary>
            /// There is one stack per thread and per closed generic type T, because the field is
            /// thread-static and static in a generic.
            /// </summary>
            [ThreadStatic]
            // ReSharper disable once StaticFieldInGenericType
            private static DatabaseContextStack _current;
            internal readonly string Name;
            private readonly StringBuilder _builder = new StringBuilder(256);

            internal readonly int ManagedThreadId = Thread.CurrentThread.ManagedThreadId;

            private volatile int _retryBlocks;
            private const int MAX_BUILDER_CAPACITY = 4096;

            public DatabaseContextStack(int capacity)
                : base(capacity)
            {
                Name = ManagedThreadId + ":" + Guid.NewGuid();
            }
            public static DatabaseContextStack Current
            {
                [MethodImpl(MethodImplOptions.AggressiveInlining)]
                get => _current;
                set => _current = value;
            }

            public override string ToString()
            {
                return "[#" + Count + "]" + " " + Name;
            }
            public bool InRetry => _retryBlocks > 0;
            public int BeginRetry()
            {
                return ++_retryBlocks;
            }

            public int EndRetry()
            {
                return --_retryBlocks;
            }

            public new void Push(T ctx)
            {
                base.Push(ctx);
                // Depth is the position counted from the bottom, starting at 1, after the push.
                // IsTop and the finalizer warning rely on it.
                ctx._depth = Count;
            }

            // ReSharper disable once UnusedParameter.Global
            public void Push(ContextTransactionMode tmode, T ctx)
            {
                Push(ctx);
            }

            internal StringBuilder GetBuilder(int capacity)
            {
                var builder = _builder;
                builder.Length = 0;
                // The shared builder is reused. It grows when needed and is cut down to at most
                // 4096 when it has reached that size, so one large query does not keep memory in
                // use.
                if (builder.Capacity < capacity || builder.Capacity >= MAX_BUILDER_CAPACITY)
                {
                    builder.Capacity = Math.Min(capacity, MAX_BUILDER_CAPACITY);
                }
                return builder;
            }
        }
    }
}
