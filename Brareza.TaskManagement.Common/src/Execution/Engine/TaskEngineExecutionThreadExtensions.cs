namespace Brareza.TaskManagement.Common.Execution.Engine
{
    using System;
    using System.Runtime;
    using System.Runtime.CompilerServices;

    using Brareza.TaskManagement.Common.Data;

    /// <summary>
    /// A collection of extension methods for <see cref="Brareza.TaskManagement.Common.Execution.Engine.TaskEngineExecutionThread"/>
    /// </summary>
    internal static class TaskEngineExecutionThreadExtensions
    {
        /// <summary>
        /// Get the hash ID
        /// </summary>
        /// <param name="me">The object we are getting the ID of</param>
        /// <returns>
        /// A string containing the hash ID.
        /// </returns>
        public static string HashId(this TaskEngineExecutionThread me)
        {
            // A null thread is shown as "<null>" so that log lines never fail while formatting a
            // missing thread.
            if (me == null)
            {
                return "<null>";
            }

            int managedThreadId = me.ManagedThreadId;
            // Example: hash code 1234 with managed thread id 7 gives "1234 (7)"; an id equal to
            // default(int), zero, adds nothing, since string.Concat treats the null second part as
            // empty.
            return string.Concat(me.GetHashCode(), managedThreadId == default(int) ? null : string.Concat(" (", managedThreadId, ")"));
        }

        /// <summary>
        /// Check to see if we can skip.
        /// </summary>
        /// <param name="me">The task engine execution thread we are checking</param>
        /// <param name="op">The instance operation we are checking</param>
        /// <returns>
        /// A boolean indicating whether or not we can skip.
        /// </returns>
        public static bool CanSkip(this TaskEngineExecutionThread me, TaskInstanceOperation op)
        {
            // A null thread or one that is not executing never allows a skip, whatever the
            // operation.
            if (me == null || !me.IsExecuting)
            {
                return false;
            }

            // Only Start and Wakeup can be skipped on a thread that is already executing; every
            // other operation must still be processed.
            return op == TaskInstanceOperation.Start || op == TaskInstanceOperation.Wakeup;
        }

        /// <summary>
        /// Get the type of handler the task uses.
        /// </summary>
        /// <param name="me">The task engine execution thread we are getting the type of</param>
        /// <returns>
        /// A string containing the type of handler.
        /// </returns>
        public static string NameHandlerTypeAbstract(this TaskEngineExecutionThread me)
        {
            // Only the thread is checked for null here; a thread whose Instance is null is passed
            // straight to the instance helper.
            return me == null ? "<null>" : me.Instance.NameHandlerTypeAbstract();
        }

        /// <summary>
        /// Get the type of handler the task uses.
        /// </summary>
        /// <param name="me">The task engine execution thread we are getting the type of</param>
        /// <param name="firstLow">Indicates whether the first letter should be lower case.</param>
        /// <returns>
        /// A string containing the type of handler.
        /// </returns>
        public static string NameHandlerTypeAbstract(this TaskEngineExecutionThread me, bool firstLow)
        {
            return me == null ? "<null>" : me.Instance.NameHandlerTypeAbstract(firstLow);
        }

        /// <summary>
        /// Get the version guide for the task instance.
        /// </summary>
        /// <param name="me">The task engine execution thread we are getting the type of</param>
        /// <returns>
        /// A string indicating the version guide.
        /// </returns>
        public static string NameInstanceVersionGuid(this TaskEngineExecutionThread me)
        {
            return me == null ? "<null>" : me.Instance.NameInstanceVersionGuid();
        }

        /// <summary>
        /// Get the instance Guid
        /// </summary>
        /// <param name="me">The task engine execution thread we are getting the type of</param>
        /// <returns>
        /// A string that indicates the instance guid.
        /// </returns>
        public static string NameInstanceGuid(this TaskEngineExecutionThread me)
        {
            return me == null ? "<null>" : me.Instance.NameInstanceGuid();
        }

        /// <summary>
        /// Get the status of the object.
        /// </summary>
        /// <param name="me">The task engine execution thread we are getting the type of</param>
        /// <returns>
        /// A TaskInstanceStatus containing the status of the object
        /// </returns>
        public static TaskInstanceStatus InstanceStatus(this TaskEngineExecutionThread me)
        {
            // A null thread or a null instance both report NotStarted rather than throwing.
            return me != null && me.Instance != null ? me.Instance.InstanceStatus : TaskInstanceStatus.NotStarted;
        }

        /// <summary>
        /// Check to see if the object instance has completed or failed.
        /// </summary>
        /// <param name="me">The task engine execution thread we are checking</param>
        /// <returns>
        /// A boolean indicating whether or not the object has completed or failed
        /// </returns>
        public static bool IsCompletedOrFailed(this TaskEngineExecutionThread me)
        {
            var instance = me == null ? null : me.Instance;
            // A thread with no instance counts as completed or failed, so callers waiting on it do
            // not wait forever; this differs from InstanceStatus, which reports NotStarted for the
            // same case.
            return instance == null || instance.InstanceStatus.IsCompleted();
        }

        /// <summary>
        /// Get the task expiration date.
        /// </summary>
        /// <param name="me">The task engine execution thread we want the expiration date for</param>
        /// <returns>
        /// A <see cref="DateTime"/> representation of the expiration date of the task.
        /// </returns>
        /// <exception cref="ArgumentNullException">Thrown when <paramref name="me"/> is null</exception>
        public static DateTime TaskExpirationDate(this TaskEngineExecutionThread me)
        {
            // Unlike the naming helpers, the expiration and time-out checks throw on a null
            // thread, because there is no sensible default date to return.
            if (me == null)
            {
                throw new ArgumentNullException("me");
            }

            return me.Handler.TaskExpirationDate(me.Instance);
        }

        /// <summary>
        /// Determine whether or not the task has timed out.
        /// </summary>
        /// <param name="me">The task engine execution thread we are checking</param>
        /// <returns>
        /// A boolean indicating whether or not the task has timed out.
        /// </returns>
        /// <exception cref="ArgumentNullException">Thrown when <paramref name="me"/> is null</exception>
        public static bool IsTaskTimedOut(this TaskEngineExecutionThread me)
        {
            if (me == null)
            {
                throw new ArgumentNullException("me");
            }

            // Uses local time, so the expiration date given by the handler must also be local time
            // for this comparison to hold; an expiration equal to now already counts as timed out.
            return DateTime.Now >= me.Handler.TaskExpirationDate(me.Instance);
        }

        /// <summary>
        /// Determine whether or not the task is of the type server.
        /// </summary>
        /// <param name="me">The task engine execution thread we are checking</param>
        /// <returns>
        /// A boolean representing whether or not the task instance is of type server
        /// </returns>
        /// <exception cref="ArgumentNullException">Thrown when <paramref name="me"/> is null</exception>
        public static bool IsServerTypeTask(this TaskEngineExecutionThread me)
        {
            // The server check depends only on the handler, not on the instance, but still
            // requires a non-null thread.
            if (me == null)
            {
                throw new ArgumentNullException("me");
            }

            return me.Handler.IsServerTypeTask();
        }

        /// <summary>
        /// Get the instance of a particular exception type.
        /// </summary>
        /// <param name="me">The task engine execution thread we are getting an exception instance for</param>
        /// <param name="exceptionType">The exception type we are getting</param>
        /// <returns>
        /// An exception instance
        /// </returns>
        [MethodImpl(MethodImplOptions.AggressiveInlining), TargetedPatchingOptOut("Performance critical")]
        public static Exception GetExceptionInstance(this TaskEngineExecutionThread me, BaseTaskExecutionInstanceExtensions.KnownExceptionType exceptionType)
        {
            // A null thread still yields an exception of the requested type, built with no
            // instance, so error paths work before a thread exists.
            return me == null ? BaseTaskExecutionInstanceExtensions.GetExceptionInstance((IBaseTaskExecutionInstance)null, exceptionType) : me.Instance.GetExceptionInstance(exceptionType);
        }

        /// <summary>
        /// Get the instance of a particular exception type.
        /// </summary>
        /// <param name="me">The task engine execution thread we are getting an exception instance for</param>
        /// <param name="exceptionType">The exception type we are getting</param>
        /// <param name="message">The message we want to use with the exception</param>
        /// <param name="inner">The inner exception that we are wrapping</param>
        /// <returns>
        /// An exception instance
        /// </returns>
        [MethodImpl(MethodImplOptions.AggressiveInlining), TargetedPatchingOptOut("Performance critical")]
        public static Exception GetExceptionInstance(this TaskEngineExecutionThread me, BaseTaskExecutionInstanceExtensions.KnownExceptionType exceptionType, string message, Exception inner)
        {
            // Same null handling as the two-argument form; the message and inner exception are
            // passed through unchanged in both branches.
            return me == null ? BaseTaskExecutionInstanceExtensions.GetExceptionInstance((IBaseTaskExecutionInstance)null, exceptionType, message, inner) : me.Instance.GetExceptionInstance(exceptionType, message, inner);
        }

        /// <summary>
        /// Get the exception name
        /// </summary>
        /// <param name="me">The task engine execution thread we are getting an exception name for</param>
        /// <param name="exceptionType">The exception type we are checking</param>
        /// <returns>
        /// A string containing the exception name
        /// </returns>
        [MethodImpl(MethodImplOptions.AggressiveInlining), TargetedPatchingOptOut("Performance critical")]
        public static string GetExceptionName(this TaskEngineExecutionThread me, BaseTaskExecutionInstanceExtensions.KnownExceptionType exceptionType)
        {
            // For a null thread the name is still produced from the exception type alone.
            return me == null ? BaseTaskExecutionInstanceExtensions.GetExceptionName(null, exceptionType) : me.Instance.GetExceptionName(exceptionType);
        }
    }
}
