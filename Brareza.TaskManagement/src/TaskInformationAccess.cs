using System;
using System.Data;
using Brareza.NS.DataAccessLayer;

namespace Brareza.TaskManagement
{
	// Task server and task usage tables for the console's task server and portal controls.
	public static class TaskInformationAccess
	{
		// One row per task server: ResourceGuid, Server Name and its client counts.
		public static DataTable GetTaskServersSummary()
		{
			return DatabaseAbilities.ExecuteDataTable(CommandType.StoredProcedure, "tmGetTaskServersSummary");
		}

		// The status row of the task server on the computer (IsInstalled, Version, Build, LastTaskCheck...); with includeClients the client counts (ActiveComputers, InactiveComputers...) come with it.
		public static DataTable GetTaskServerStatusData(Guid computerGuid, bool includeClients)
		{
			return DatabaseAbilities.ExecuteDataTable(CommandType.StoredProcedure, "tmGetTaskServerStatus",
				"@ComputerGuid", computerGuid, "@IncludeClients", includeClients);
		}

		// The computers the task server serves with their status; Guid.Empty lists the computers of all task servers.
		public static DataTable GetTaskServerClientStatusData(Guid taskServerGuid)
		{
			return DatabaseAbilities.ExecuteDataTable(CommandType.StoredProcedure, "tmGetTaskServerClientStatus",
				"@TaskServerGuid", taskServerGuid);
		}

		// The tasks run most recently, newest first, at most maxCount.
		public static DataTable GetMostRecentlyUsedTable(int maxCount)
		{
			return DatabaseAbilities.ExecuteDataTable(CommandType.StoredProcedure, "tmGetMostRecentlyUsedTasks",
				"@MaxCount", maxCount);
		}
	}
}
