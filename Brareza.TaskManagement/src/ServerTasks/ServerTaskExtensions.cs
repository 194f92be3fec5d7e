using Brareza.TaskManagement.Common;
using Brareza.TaskManagement.Common.Data;
using Brareza.TaskManagement.Common.Execution.Engine;

namespace Brareza.TaskManagement.ServerTasks
{
	/// <summary>
	/// Names of task instances for log text.
	/// </summary>
	public static class ServerTaskExtensions
	{
		/// <summary>
		/// "'instance name' (instance guid)", or "&lt;null&gt;".
		/// </summary>
		public static string NameGuid(this IBaseTaskExecutionInstance me)
		{
			return me.NameInstanceGuid();
		}

		// The engine's handlers are the task items themselves.
		public static System.Guid Guid(this ITaskExecutionEngineInstanceHandler me)
		{
			return ((VersionItem)me).Guid;
		}

		public static ItemVersionGuid VersionGuid(this ITaskExecutionEngineInstanceHandler me)
		{
			return ((VersionItem)me).VersionGuid;
		}

		public static string NameGuidVersion(this ITaskExecutionEngineInstanceHandler me)
		{
			return ((VersionItem)me).NameGuidVersion();
		}

		public static TaskTypeItemGuid TaskTypeItem(this ITaskExecutionEngineInstanceHandler me)
		{
			return ((BaseTask)me).TaskTypeItem;
		}
	}
}
