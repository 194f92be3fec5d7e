using System;
using Brareza.NS.DataAccessLayer;

namespace Brareza.NS.AgentManagement
{
	// Agent policy requests: hosts on the blacklist (e.g. duplicates of a managed computer) are refused policies.
	public static class PolicyRequest
	{
		public static void AddToHostBlacklist(Guid resourceGuid)
		{
			DatabaseAbilities.ExecuteNonQuery(
				"if not exists (select 1 from HostBlacklist where ResourceGuid = @guid) insert into HostBlacklist (ResourceGuid) values (@guid)",
				"@guid", resourceGuid);
		}
	}
}
