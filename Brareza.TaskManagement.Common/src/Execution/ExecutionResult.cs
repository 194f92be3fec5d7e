using System;
using System.ServiceModel;

namespace Brareza.TaskManagement.Common.Execution
{
	/// <summary>
	/// Indicates the status of execution.
	/// </summary>
	public enum ExecutionStatus {
		/// <summary>
		/// The numbers are explicit and leave 7 and 8 unused; Completed stays 9, so keep the values
		/// if they are stored or compared as numbers.
		/// </summary>
		Uninitialized	= 0,
		InProgress		= 1,
		Starting		= 2,
		Sleeping		= 3,
		WaitUpToMinute	= 4,
		WaitChildren    = 5,
        Paused			= 6,
		Completed		= 9
	}

	/// <summary>
	/// The result of an execution of an execution node
	/// </summary>
	public class ExecutionResult
	{
		/// <summary>
		/// The fields are protected so derived results can set them directly without the property
		/// setters.
		/// </summary>
		protected DateTime m_nextWakeup;
		protected ExecutionStatus m_status;
		protected DotNetLib.Collections.ParameterValueCollection m_outputProperties;
		protected Int32	m_returnValue;
		protected bool m_success;

        /// <summary>
        /// Property which indicates if the task executed successfully or not
        /// </summary>
        public bool Success
        {
            get { return m_success; }
            set { m_success = value; }
        }

        /// <summary>
        /// Property indicating the return value after execution
        /// </summary>
        public int ReturnValue
        {
            get { return m_returnValue; }
            set { m_returnValue = value; }
        }

        /// <summary>
        /// Gets or sets the output properties used by the task.
        /// </summary>
        /// <value>The output properties.</value>
        public DotNetLib.Collections.ParameterValueCollection OutputProperties
        {
            get { return m_outputProperties; }
            set { m_outputProperties = value; }
        }

        public bool HaveOutputProperty(string name)
        {
            return m_outputProperties != null && m_outputProperties.ContainsKey(name);
        }

        /// <summary>
        /// Gets or sets the status of the task.
        /// </summary>
        /// <value>The status.</value>
        public ExecutionStatus Status
        {
            get { return m_status; }
            set { m_status = value; }
        }

        /// <summary>
        /// Gets or sets when the task should be woken up next.
        /// </summary>
        /// <value>The next wakeup.</value>
        public DateTime NextWakeup
        {
            get { return m_nextWakeup; }
            set { m_nextWakeup = value; }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ExecutionResult"/> class.
        /// </summary>
        /// <param name="status">The status.</param>
        /// <param name="nextWakeup">The next wakeup.</param>
        /// <param name="returnValue">The return value.</param>
        /// <param name="success">if set to <c>true</c> [success].</param>
        /// <param name="outputProperties">The output properties.</param>
        public ExecutionResult(ExecutionStatus status, DateTime nextWakeup, Int32 returnValue, bool success, DotNetLib.Collections.ParameterValueCollection outputProperties)
		{
			m_status = status;
			m_nextWakeup = nextWakeup;
			m_outputProperties = outputProperties;
			m_returnValue = returnValue;
			m_success = success;
		}

		/// <summary>
		/// Task execution is complete, return the specified value and status.
		/// </summary>
		/// <param name="returnValue">The exit value</param>
		/// <param name="success">True if this was a successful execution.</param>
		/// <param name="outputProperties">A set of output parameter values</param>
		public static ExecutionResult Completed(int returnValue, bool success, DotNetLib.Collections.ParameterValueCollection outputProperties)
		{
			// A completed result always carries a collection, even an empty one, so callers
			// reading outputs need no null check.
			if( outputProperties == null )
				outputProperties = new DotNetLib.Collections.ParameterValueCollection();
			// MinValue marks that no wakeup is scheduled for a finished task.
			return new ExecutionResult(ExecutionStatus.Completed, DateTime.MinValue, returnValue, success, outputProperties);
		}

		/// <summary>
		/// Task is taking a nap
		/// </summary>
		/// <param name="nextWakeup">Exact date and time the task should be run next</param>
		public static ExecutionResult Sleep(DateTime nextWakeup)
		{
			// A sleeping result returns -1, counts as success and carries null output properties,
			// unlike Completed.
			return new ExecutionResult(ExecutionStatus.Sleeping, nextWakeup, -1, true, null);
		}

		/// <summary>
		/// Task is taking a nap
		/// </summary>
		/// <param name="wakeupSpan">The exact amount of time that should be waited until the next wakeup</param>
		public static ExecutionResult Sleep(TimeSpan wakeupSpan)
		{
			// Uses local time, so a 30 minute span at 10:00 gives a wakeup at 10:30 local time.
			return Sleep(DateTime.Now.Add(wakeupSpan));
		}
	}
}
