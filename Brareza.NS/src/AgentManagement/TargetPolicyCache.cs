using System;
using System.Collections.Generic;

namespace Brareza.NS.AgentManagement
{
	// Which policies apply through which resource targets; entries are dropped when a policy or target changes.
	public static class TargetPolicyCache
	{
		private static readonly Dictionary<Guid, HashSet<Guid>> s_policiesByTarget = new Dictionary<Guid, HashSet<Guid>>();

		public static void InvalidatePolicy(Guid policyGuid)
		{
			lock (s_policiesByTarget)
				foreach (HashSet<Guid> policies in s_policiesByTarget.Values)
					policies.Remove(policyGuid);
		}

		public static void InvalidateTarget(Guid targetGuid)
		{
			lock (s_policiesByTarget)
				s_policiesByTarget.Remove(targetGuid);
		}
	}
}
