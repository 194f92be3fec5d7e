using Brareza.TaskManagement.Common.Data;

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
	}
}
