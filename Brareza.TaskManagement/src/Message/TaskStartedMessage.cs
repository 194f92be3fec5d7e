/*
 * Raises a started message for a task instance, either without a task type or with a
 * caller-supplied task type. Unlike the completed message, it has no overload that resolves the
 * type from a version.
 */
using System;
using System.Runtime.InteropServices;

using Brareza.TaskManagement.Common;

namespace Brareza.TaskManagement.Message
{
	[Guid("f1e8b482-bff0-4c98-a1cc-2051b703d2dd")]
	public class TaskStartedMessage : TaskMessage
	{
		#region public static methods
		public static void RaiseMessage( TaskInstanceGuid taskInstanceGuid )
		{
			TaskMessage msg = new TaskStartedMessage();
			msg.TaskInstanceGuid = taskInstanceGuid;
			msg.Raise();
		}

		public static void RaiseMessage( TaskTypeItemGuid taskTypeGuid, TaskInstanceGuid taskInstanceGuid )
		{
			TaskMessage msg = new TaskStartedMessage();
			msg.TaskTypeGuid = taskTypeGuid;
			msg.TaskInstanceGuid = taskInstanceGuid;
			msg.Raise();
		}
		#endregion
	}
}
