/*
 * Raises a timeout message that carries only the task instance id. The task type keeps its default
 * value.
 */
using System;
using System.Runtime.InteropServices;

using Brareza.TaskManagement.Common;

namespace Brareza.TaskManagement.Message
{
	[Guid( "9f0ac667-12a6-43b1-9f40-024ab1693d2a" )]
	public class TaskTimeoutMessage : TaskMessage
	{
		#region public static methods
		public static void RaiseMessage( TaskInstanceGuid taskInstanceGuid )
		{
			TaskMessage msg = new TaskTimeoutMessage();
			msg.TaskInstanceGuid = taskInstanceGuid;
			msg.Raise();
		}
		#endregion
	}
}
