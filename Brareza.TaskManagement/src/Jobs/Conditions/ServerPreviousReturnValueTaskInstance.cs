using System;
using System.Text;

namespace Brareza.TaskManagement.Jobs.Conditions
{
	public class ServerPreviousReturnValueTaskInstance : Brareza.TaskManagement.ServerTasks.ServerTaskExecutionInstance
	{
		/// <summary>
		/// For condition instances, Failed shows as "condition false" and Completed as "condition
		/// true". All other states keep the base progress text.
		/// </summary>
		public override string Progress
		{
			get
			{
				switch (this.InstanceStatus)
				{
					case Common.TaskInstanceStatus.Failed:
						return Resources.GetString("conditionFalse");
					case Common.TaskInstanceStatus.Completed:
						return Resources.GetString("conditionTrue");
					default:
						return base.Progress;
				}
			}
		}
	}
}
