using System;
using System.Data;
using Brareza.Common.Delegates;

namespace Brareza.Database
{
    /// <summary>
    /// Deadlock retry helpers (from 003's single-file DatabaseContext).
    /// </summary>
    public partial class DatabaseContext<T>
    {
        #region Deadlock retry helpers

        /// <summary>
        /// Performs the action in a new context for each attempt, retrying it on deadlock up to
        /// the given number of attempts.
        /// </summary>
        public static void PerformWithDeadlockRetry(int retries, Action<IDatabaseContext> action)
        {
            PerformWithDeadlockRetry(retries, false, action);
        }

        public static void PerformWithDeadlockRetry(int retries, Action<IDatabaseContext> action, Action<DeadlockRetryArgs> retry)
        {
            PerformWithDeadlockRetry(retries, false, action, retry);
        }

        public static void PerformWithDeadlockRetry(int retries, bool startNewTransaction, Action<IDatabaseContext> action)
        {
            PerformWithDeadlockRetry(retries, startNewTransaction, action, null);
        }

        public static void PerformWithDeadlockRetry(int retries, bool startNewTransaction, Action<IDatabaseContext> action, Action<DeadlockRetryArgs> retry)
        {
            PerformWithDeadlockRetry(retries, startNewTransaction, IsolationLevel.ReadCommitted, false, action, retry);
        }

        /// <summary>
        /// A null isolation level takes the level of the enclosing context.
        /// </summary>
        public static void PerformWithDeadlockRetry(int retries, bool startNewTransaction, IsolationLevel? isolationLevel, bool independentContext, Action<IDatabaseContext> action, Action<DeadlockRetryArgs> retry)
        {
            // This outer context is held for the whole call so that every attempt's context is
            // pushed above it. If the caller is already inside a transaction (and no independent
            // context is requested), no retry happens. A deadlock there has already ended the
            // enclosing transaction, which an inner retry cannot redo.
            using (T context = GetContext())
            {
                // getContext is invoked once per attempt, so each attempt runs in a fresh context
                // with the requested transaction and isolation settings.
                PerformWithDeadlockRetryHelper(retries, !independentContext && context.InTransaction,
                    () => GetContext(startNewTransaction ? ContextTransactionMode.New : ContextTransactionMode.None, isolationLevel, independentContext),
                    action, retry);
            }
        }

        /// <summary>
        /// Helper method for deadlock retry
        /// </summary>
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
                DeadlockRetryArgs args = new DeadlockRetryArgs(null, retries);
                for (int i = 0; i < retries; i++)
                {
                    IDatabaseContext context = getContext();
                    IRetriedDatabaseContext retried = context as IRetriedDatabaseContext;
                    if (retried != null)
                        retried.BeginRetry(i, retries);
                    try
                    {
                        action(context);
                        break;
                    }
                    catch (Exception exp)
                    {
                        DatabaseExceptionType dbet = context.IdentifyException(exp);
                        // Only deadlocks are retried; every other exception is rethrown at once.
                        if (dbet == DatabaseExceptionType.Deadlock)
                        {
                            // If we've already retried this transaction, DON'T retry again, so
                            // that nested retry helpers do not multiply their attempts.
                            if (CheckForAlreadyRetried(exp))
                                throw;

                            // Retry if we still have some retries left.
                            if (i + 1 < retries)
                            {
                                if (retry != null)
                                    retry(args.Update(i + 1, exp));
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
                        if (retried != null)
                            retried.EndRetry(i, retries);
                        // Disposing an owning context that is still in a transaction rolls it
                        // back, so every failed attempt leaves no open transaction behind.
                        if (context != null)
                            context.Dispose();
                    }
                }
            }
        }

        /// <summary>
        /// Checks an exception tree for a previously prepared deadlock retry failure exception.
        /// </summary>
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
    }
}
