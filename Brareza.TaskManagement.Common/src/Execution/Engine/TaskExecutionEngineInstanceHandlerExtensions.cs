/*
 * Reads the expiration date and server-type flag from a task execution engine instance handler by
 * casting it to ITaskExecutionEngineInstanceHandlerExtension, and throws InvalidCastException when
 * the handler does not implement that interface.
 */
using System;
using Brareza.TaskManagement.Common.Data;

namespace Brareza.TaskManagement.Common.Execution.Engine
{
    internal static class TaskExecutionEngineInstanceHandlerExtensions
    {
        public static DateTime TaskExpirationDate(this ITaskExecutionEngineInstanceHandler me, IBaseTaskExecutionInstance instance)
        {
            ITaskExecutionEngineInstanceHandlerExtension extension = me as ITaskExecutionEngineInstanceHandlerExtension;
            if (extension == null)
                throw new InvalidCastException("Failed to cast the argument 'me' to the interface ITaskExecutionEngineInstanceHandlerExtension.");
            DateTime expirationDate = extension.TaskExpirationDate(instance);
            // A date of DateTime.MinValue or earlier is replaced by the current local time, so
            // callers never receive MinValue as an expiration date.
            return (expirationDate > DateTime.MinValue) ? expirationDate : DateTime.Now;
        }

        public static bool IsServerTypeTask(this ITaskExecutionEngineInstanceHandler me)
        {
            ITaskExecutionEngineInstanceHandlerExtension extension = me as ITaskExecutionEngineInstanceHandlerExtension;
            if (extension == null)
                throw new InvalidCastException("Failed to cast the argument 'me' to the interface ITaskExecutionEngineInstanceHandlerExtension.");
            return extension.IsServerTypeTask;
        }
    }
}
