/*
 * Raises a completion message for a task instance through the inherited Raise. The overloads leave
 * the task type at its default, set it directly, or look it up from a task version.
 */
using System;
using System.Runtime.InteropServices;

using Brareza.TaskManagement.Common;

namespace Brareza.TaskManagement.Message
{
	/// <summary>
	/// TaskCompletedMessage is raised when a task instance completed
	/// </summary>
	[ Guid( "92ec220a-aec8-4131-ba8f-8388ff572b8e" ) ]
	public class TaskCompletedMessage : TaskMessage
	{
		#region public static methods
		public static void RaiseMessage( TaskInstanceGuid taskInstanceGuid )
		{
			TaskMessage msg = new TaskCompletedMessage();
			msg.TaskInstanceGuid = taskInstanceGuid;
			msg.Raise();
		}

		public static void RaiseMessage( TaskTypeItemGuid taskTypeGuid, TaskInstanceGuid taskInstanceGuid )
		{
			TaskMessage msg = new TaskCompletedMessage();
			msg.TaskTypeGuid = taskTypeGuid;
			msg.TaskInstanceGuid = taskInstanceGuid;
			msg.Raise();
		}

		/// <summary>
		/// The lookup tries the version first and then the instance. A null result is passed on
		/// unchanged as the message's task type.
		/// </summary>
		public static void RaiseMessage( TaskVersionGuid taskVersionGuid, TaskInstanceGuid taskInstanceGuid )
		{
			RaiseMessage( ResolveTaskTypeItemGuid( taskVersionGuid, taskInstanceGuid ), taskInstanceGuid );
		}
		#endregion
	}
}
