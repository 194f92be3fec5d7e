/*
 * Raises a killed message that carries only the task instance id. The task type keeps
 * TaskMessage's default value.
 */
using System;
using System.Runtime.InteropServices;

using Brareza.TaskManagement.Common;

namespace Brareza.TaskManagement.Message
{
	[Guid("69324d56-ffba-48fa-81c0-2e582437121b")]
	public class TaskKilledMessage : TaskMessage
	{
		#region public static methods
		public static void RaiseMessage( TaskInstanceGuid taskInstanceGuid )
		{
			TaskMessage msg = new TaskKilledMessage();
			msg.TaskInstanceGuid = taskInstanceGuid;
			msg.Raise();
		}
		#endregion
	}
}
