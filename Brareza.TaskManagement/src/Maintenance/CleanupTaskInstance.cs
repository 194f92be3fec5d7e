/*
 * Execution instance for cleanup tasks whose Progress text, once the instance has Failed, comes
 * from a resource template filled with the return code; other states use the base text.
 */
using Brareza.TaskManagement.Common;
using Brareza.TaskManagement.Data;
using Brareza.TaskManagement.ServerTasks;
using Brareza.TaskManagement.TaskTypes;

namespace Brareza.TaskManagement.Maintenance
{
	/// <summary>
	/// Execution instance of a cleanup task.
	/// </summary>
	public class CleanupTaskInstance : ServerTaskExecutionInstance
	{
		public override string Progress
		{
			get
			{
				if (InstanceStatus == TaskInstanceStatus.Failed)
				{
					return string.Format(Resources.GetString("cleanupInstanceStatusText"), ReturnCode);
				}
				return base.Progress;
			}
		}

	}
}
