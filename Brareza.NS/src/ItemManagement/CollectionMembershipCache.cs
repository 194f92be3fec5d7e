using System;
using System.Collections.Generic;
using Brareza.NS.DataAccessLayer;

namespace Brareza.NS.ItemManagement
{
	using Brareza.Common.Collections.Generic;

	/// <summary>
	/// Members of resource collections, read from the collection membership table and kept until invalidated.
	/// </summary>
	public static class CollectionMembershipCache
	{
		private static readonly Dictionary<Guid, Set<Guid>> s_members = new Dictionary<Guid, Set<Guid>>();

		public static ISet<Guid> GetMembers(Guid collectionGuid)
		{
			return new Set<Guid>(Members(collectionGuid));
		}

		/// <summary>
		/// The resources that belong to any of the collections.
		/// </summary>
		public static ISet<Guid> GetMembers(IEnumerable<Guid> collectionGuids)
		{
			var result = new Set<Guid>();
			foreach (Guid collectionGuid in collectionGuids)
				result.UnionWith(Members(collectionGuid));
			return result;
		}

		// Keeps in resources only those that belong to every one of the collections; returns how many collections were applied.
		public static int IntersectAll(ISet<Guid> resources, IEnumerable<Guid> collectionGuids)
		{
			int applied = 0;
			foreach (Guid collectionGuid in collectionGuids)
			{
				resources.Intersect(Members(collectionGuid));
				applied++;
			}
			return applied;
		}

		public static void Invalidate()
		{
			lock (s_members)
				s_members.Clear();
		}

		private static Set<Guid> Members(Guid collectionGuid)
		{
			Set<Guid> members;
			lock (s_members)
				if (s_members.TryGetValue(collectionGuid, out members))
					return members;
			members = new Set<Guid>(DatabaseAbilities.ExecuteGuidCollection(
				"select ResourceGuid from CollectionMembership where CollectionGuid = @collectionGuid", 0, "@collectionGuid", collectionGuid));
			lock (s_members)
				s_members[collectionGuid] = members;
			return members;
		}
	}
}
