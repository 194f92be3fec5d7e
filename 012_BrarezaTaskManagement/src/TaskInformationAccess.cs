using System;
using System.Data;
using Brareza.NS.DataAccessLayer;

namespace Brareza.TaskManagement
{
	/// <summary>
	/// Task server and task usage tables for the console's task server and portal controls.
	/// </summary>
	public static class TaskInformationAccess
	{
		/// <summary>
		/// One row per task server: ResourceGuid, Server Name and its client counts.
		/// </summary>
		public static DataTable GetTaskServersSummary()
		{
			return DatabaseAbilities.ExecuteDataTable(CommandType.StoredProcedure, "tmGetTaskServersSummary");
		}

		/// <summary>
		/// The status row of the task server on the computer (IsInstalled, Version, Build, LastTaskCheck...); with
		/// includeClients the client counts (ActiveComputers, InactiveComputers...) come with it.
		/// </summary>
		public static DataTable GetTaskServerStatusData(Guid computerGuid, bool includeClients)
		{
			return DatabaseAbilities.ExecuteDataTable(CommandType.StoredProcedure, "tmGetTaskServerStatus",
				"@ComputerGuid", computerGuid, "@IncludeClients", includeClients);
		}

		/// <summary>
		/// The computers the task server serves with their status; Guid.Empty lists the computers of all task servers.
		/// </summary>
		public static DataTable GetTaskServerClientStatusData(Guid taskServerGuid)
		{
			return DatabaseAbilities.ExecuteDataTable(CommandType.StoredProcedure, "tmGetTaskServerClientStatus",
				"@TaskServerGuid", taskServerGuid);
		}

		/// <summary>
		/// The tasks run most recently, newest first, at most maxCount.
		/// </summary>
		public static DataTable GetMostRecentlyUsedTable(int maxCount)
		{
			return DatabaseAbilities.ExecuteDataTable(CommandType.StoredProcedure, "tmGetMostRecentlyUsedTasks",
				"@MaxCount", maxCount);
		}
	}
}
