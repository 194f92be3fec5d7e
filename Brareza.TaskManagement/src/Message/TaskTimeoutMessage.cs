using System;
using System.Runtime.InteropServices;

using Brareza.TaskManagement.Common;

namespace Brareza.TaskManagement.Message
{
	[Guid( "69324d56-ffba-48fa-81c0-2e582437121b" )]
	public class TaskTimeoutMessage : TaskMessage
	{
		#region public static methods
		/// <summary>
		/// Carries only the instance GUID of the task that timed out.
		/// </summary>
		public static void RaiseMessage( TaskInstanceGuid taskInstanceGuid )
		{
			TaskMessage msg = new TaskTimeoutMessage();
			msg.TaskInstanceGuid = taskInstanceGuid;
			msg.Raise();
		}
		#endregion
	}
}
