/*
 * Raises an exception message for a task instance through the inherited Raise. The overloads leave
 * the task type at its default, set it directly, or resolve it from a version or instance.
 */
using System;
using System.Runtime.InteropServices;

using Brareza.TaskManagement.Common;

namespace Brareza.TaskManagement.Message
{
	[Guid("4c888bd4-8a13-473a-9302-9579421a1efc")]
	public class TaskExceptionMessage : TaskMessage
	{
		#region public static methods
		public static void RaiseMessage( TaskInstanceGuid taskInstanceGuid )
		{
			TaskMessage msg = new TaskExceptionMessage();
			msg.TaskInstanceGuid = taskInstanceGuid;
			msg.Raise();
		}

		public static void RaiseMessage( TaskTypeItemGuid taskTypeGuid, TaskInstanceGuid taskInstanceGuid )
		{
			TaskMessage msg = new TaskExceptionMessage();
			msg.TaskTypeGuid = taskTypeGuid;
			msg.TaskInstanceGuid = taskInstanceGuid;
			msg.Raise();
		}

		/// <summary>
		/// If both guids are empty, the resolver returns null, and that null becomes the task type.
		/// </summary>
		public static void RaiseMessage( TaskVersionGuid taskVersionGuid, TaskInstanceGuid taskInstanceGuid )
		{
			RaiseMessage( TaskMessage.ResolveTaskTypeItemGuid( taskVersionGuid, taskInstanceGuid ), taskInstanceGuid );
		}
		#endregion
	}
}
