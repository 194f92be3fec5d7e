using System;
using System.Collections.Generic;

namespace Brareza.NS.StandardItems.Targeting
{
	// The owner trustees of resource targets; an entry is dropped when its target changes.
	public static class TargetOwnerCache
	{
		private static readonly Dictionary<Guid, string> s_owners = new Dictionary<Guid, string>();

		public static void InvalidateTarget(Guid targetGuid)
		{
			lock (s_owners)
				s_owners.Remove(targetGuid);
		}
	}
}
