using System;
using System.Collections.Generic;

namespace Brareza.NS.Targeting
{
	using Brareza.Common.Collections.Generic;

	// Evaluated members of resource targets, read from the target membership table and kept until invalidated.
	public static class TargetMembershipCache
	{
		private static readonly Dictionary<Guid, Set<Guid>> s_members = new Dictionary<Guid, Set<Guid>>();

		public static Set<Guid> GetMembers(Guid targetGuid)
		{
			return new Set<Guid>(Members(targetGuid));
		}

		public static bool TargetContains(Guid targetGuid, Guid resourceGuid)
		{
			return Members(targetGuid).Contains(resourceGuid);
		}

		public static void Invalidate()
		{
			lock (s_members)
				s_members.Clear();
		}

		public static void Invalidate(Guid targetGuid)
		{
			lock (s_members)
				s_members.Remove(targetGuid);
		}

		private static Set<Guid> Members(Guid targetGuid)
		{
			Set<Guid> members;
			lock (s_members)
				if (s_members.TryGetValue(targetGuid, out members))
					return members;
			ISet<Guid> loaded;
			members = ResourceTargetHelper.GetTargetsMembers(new[] { targetGuid }).TryGetValue(targetGuid, out loaded) ? new Set<Guid>(loaded) : new Set<Guid>();
			lock (s_members)
				s_members[targetGuid] = members;
			return members;
		}
	}
}
