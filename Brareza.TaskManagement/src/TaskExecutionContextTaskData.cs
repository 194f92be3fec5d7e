using System;
using Brareza.TaskManagement.Common.Data;

namespace Brareza.TaskManagement
{
    /// <summary>
    /// Contains information about a task that varies per task instance execution, but does not vary per job (in a job flow).
    /// </summary>
    public class TaskExecutionContextTaskData
    {
		#region Data members

		internal Guid _guid;
		
		Brareza.TaskManagement.Data.ITaskExecutionInstance _instance;

        #endregion
        #region Properties

        /// <summary>
        /// Returns the task guid.
        /// </summary>
        public Guid Guid
        {
            get { return _guid; }
            internal set
            {
                // Guid.Empty is rejected so a task data object never identifies no task; the
                // constructor enforces the same rule.
                if (value == Guid.Empty)
                {
                    throw new ArgumentException("The value is empty", "value");
                }
                _guid = value;
            }
        }

        /// <summary>
        /// Returns the task instance.
        /// </summary>
        public Data.ITaskExecutionInstance Instance
        {
            get { return _instance; }
            internal set
            {
                // A null instance is rejected because IsJob dereferences _instance without a
                // check.
                if (value == null)
                {
                    throw new ArgumentNullException("value");
                }
                _instance = value;
            }
        }

        /// <summary>
        /// Returns true if the task is a job.
        /// </summary>
        public bool IsJob
        {
            // Safe to call only because both the constructor and the setter refuse a null
            // instance.
            get { return _instance.IsJob(); }
        }

        #endregion
        #region Constructors

		/// <summary>
		/// Creates the task data for the given task guid and task instance
		/// </summary>
		internal TaskExecutionContextTaskData(Guid guid, Brareza.TaskManagement.Data.ITaskExecutionInstance instance)
        {
			if (guid == Guid.Empty)
			{
				// The reported parameter name is "taskGuid" although the argument is named guid.
				throw new ArgumentException("The argument value is empty", "taskGuid");
			}
			if (instance == null)
			{
				throw new ArgumentNullException("instance");
			}

			// Fields are assigned directly, so the setters' checks are repeated above rather than
			// reused.
			_guid = guid;
			_instance = instance;
        }

        #endregion

    }
}
