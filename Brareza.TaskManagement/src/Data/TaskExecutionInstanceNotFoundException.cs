using System;
using Brareza.TaskManagement.Common;
using Brareza.TaskManagement.Common.Execution.Exceptions;
using Guid = System.Guid;


namespace Brareza.TaskManagement.Data
{
    /// <summary>
    /// This exceptions is thrown when a component cannot find a task instance.
    /// </summary>
    public class TaskExecutionInstanceNotFoundException : TaskInstanceNotFoundException
    {
        #region Fields

        /// <summary>
        /// Storage field for <see cref="TaskInstanceGuid"/>.
        /// </summary>
        /// <remarks><para>
        /// A task instance guid cannot be loaded using <see cref="Item.GetItem{T}(Guid)"/> or
        /// <see cref="Item.GetItem(Guid)"/>, because it cannot be cast to <see cref="IItem"/>.
        /// </para><para>Gone after 7.5.SP1, use base class property - NotFoundTaskInstanceGuid</para></remarks>
#pragma warning disable 612, 618
        [Obsolete("Gone after 7.5.SP1, use base class property - NotFoundTaskInstanceGuid")]
        protected TaskInstanceGuid m_taskInstanceGuid;

        /// <summary>
        /// Gets or sets the guid of the task instance that could not be found.
        /// </summary>
        /// <value>The guid of the task instance that could not be found.</value>
        public TaskInstanceGuid TaskInstanceGuid
        {
            // The value lives in the base class property; the obsolete field is also written so
            // derived code that still reads it sees the same guid.
            get { return NotFoundTaskInstanceGuid; }
            set
            {
                NotFoundTaskInstanceGuid = value;

                m_taskInstanceGuid = value;
            }
        }
#pragma warning restore 612, 618
        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="TaskExecutionInstanceNotFoundException"/> class.
        /// </summary>
        public TaskExecutionInstanceNotFoundException() {}

        /// <summary>
        /// Initializes a new instance of the <see cref="TaskExecutionInstanceNotFoundException"/> class with the guid
        /// of the task instance that was not found.
        /// </summary>
        /// <param name="taskInstanceGuid">The guid of the task instance that was not found.</param>
        public TaskExecutionInstanceNotFoundException(TaskInstanceGuid taskInstanceGuid) : base(taskInstanceGuid)
        {
#pragma warning disable 612, 618
            // Only the obsolete field is set here; the base constructor receives the guid for the
            // base property.
            m_taskInstanceGuid = taskInstanceGuid;
#pragma warning restore 612, 618
        }
        #endregion
    }
}
