using System;
using Brareza.NS;
using Brareza.DotNetLib;
using Brareza.TaskManagement.Data;

namespace Brareza.TaskManagement
{
    /// <summary>
    /// This context is used in the Task architecture.  It enables whatever code that is being executed to find information about the task that is being executed without explicitly being passed to it.  Using the using syntax, the TaskExecutionContext is explicitly cleaned up.
    /// </summary>
    public class TaskExecutionContext : IDisposable
    {
        //
        // these instances are used to ensure that methods called from
        // this assembly (such as LandingPageHelper) can be called in
        // the context of a non-task
        //
        [ThreadStatic]
        private static Brareza.TaskManagement.TaskExecutionContext m_currentContext;

        /// <summary>
        /// This CAN be null if this should NOT hold task data.  This will effectively disable this context since there will be no task data to retrieve from it.
        /// </summary>
        internal TaskExecutionContextTaskData m_taskData = null;

        protected TaskExecuteContextCaller m_caller;

        internal static TaskExecuteContextCaller Caller
        {
            get
            {
                if (m_currentContext == null)
                {
                    return TaskExecuteContextCaller.Unknown;
                }
                return m_currentContext.m_caller;
            }
        }

        /// <summary>
        /// This will create a TaskExecutionContext that's incomplete - no caller.  This should only be used in default situations.
        /// </summary>
        public TaskExecutionContext() { }
        public TaskExecutionContext(TaskExecuteContextCaller caller)
        {
            this.m_caller = caller;
        }

        internal TaskExecutionContext(TaskExecuteContextCaller caller, TaskExecutionContextTaskData taskData)
            : this(caller)
        {
            if (taskData == null)
            {
                throw new ArgumentNullException("taskData");
            }
            this.m_taskData = taskData;
        }

        /// <summary>
        /// Set the context, and return the instance.
        /// </summary>
        /// <param name="caller"></param>
        /// <returns></returns>
        [Obsolete("Obsoleted in 8.1. Will be made internal in future.")]
        static public TaskExecutionContext SetContext(TaskExecuteContextCaller caller)
        {
            TaskExecutionContext toReturn;
            // This context carries no task data until EnsureContextTaskData adds it.
            toReturn = new TaskExecutionContext(caller);
            TaskExecutionContext.SetContext(toReturn);
            return toReturn;
        }

        [Obsolete("Obsoleted in 8.1. Will be made internal in future.")]
        static public void SetContext(TaskExecutionContext context)
        {
            // Affects only the calling thread, and null clears it.
            m_currentContext = context;
        }

        /// <summary>
        /// This method ensures that task data is ready to be retrieved if the context supports it.  This includes supporting method calls that expect task data to be 
        /// in the context.
        /// It don't change the caller type.
        /// </summary>
        /// <param name="taskGuid"></param>
        /// <param name="instance"></param>
        /// <returns>Might return null, or the context made</returns>
        internal static TaskExecutionContext EnsureContextTaskData(Guid taskGuid, TaskExecutionInstance instance)
        {
            //check for errors
            if (taskGuid == Guid.Empty || instance == null)
            {
                // An empty guid or null instance leaves the thread's context untouched.
                return null;
            }

            TaskExecutionContext toReturn = null;
            if (TaskExecutionContext.m_currentContext == null)
            {
                // A context is created and returned only when the thread had none. When one
                // already exists, the task data goes into it and null comes back, so null does not
                // mean failure. The caller disposes only a context it got back from here.
                TaskExecutionContext.m_currentContext = toReturn = new TaskExecutionContext();
            }
            if (TaskExecutionContext.m_currentContext.m_taskData == null)
            {
                TaskExecutionContext.m_currentContext.m_taskData = new TaskExecutionContextTaskData(taskGuid, instance);
            }
            else
            {
                // Existing task data is changed in place, so any reference earlier taken from
                // GetTaskDataFromContext now sees the new guid and instance.
                TaskExecutionContextTaskData taskData = TaskExecutionContext.m_currentContext.m_taskData;
                taskData.Guid = taskGuid;
                taskData.Instance = instance;
            }

            return toReturn;
        }

        /// <summary>
        /// If the context is null, then it is never the same.
        /// </summary>
        /// <param name="caller"></param>
        /// <returns></returns>
        public static bool IsContext(TaskExecuteContextCaller caller)
        {
            // With no context this is false even for Unknown, although Caller reports Unknown in
            // that case.
            return m_currentContext != null && m_currentContext.m_caller == caller;
        }


        /// <summary>
        /// If the context hasn't been set, this will return null.
        /// </summary>
        /// <returns></returns>
        public static TaskExecutionContextTaskData GetTaskDataFromContext()
        {
            if (m_currentContext == null)
            {
                return null;
            }

            return m_currentContext.m_taskData;
        }

        public void Dispose()
        {
            this.Dispose(true);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Clears whatever context this thread currently holds, not only this instance.
                m_currentContext = null;
            }
        }

        ~TaskExecutionContext()
        {
            // Passes false so the thread-static slot is left alone, because the finalizer runs on
            // a different thread than the one that set it.
            this.Dispose(false);
        }
    }
}
