using System;
using System.Collections.Generic;

namespace Brareza.NS.AgentManagement
{
	// The client policy content built for a policy or resource; an entry is dropped when the policy or resource changes.
	public static class PolicyCache
	{
		private static readonly Dictionary<Guid, string> s_policies = new Dictionary<Guid, string>();

		public static void InvalidatePolicy(Guid guid)
		{
			lock (s_policies)
				s_policies.Remove(guid);
		}
	}
}
