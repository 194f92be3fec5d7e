using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Text;

using Brareza.NS.ContextManagement;

namespace Brareza.NS.Targeting
{
	using Brareza.Common.Collections.Generic;

	/// <summary>
	/// Reads the evaluated members of resource targets from the target membership cache.
	/// </summary>
	public static class ResourceTargetHelper
	{
		/// <summary>
		/// The cached members of each given target; a target without members has no entry.
		/// </summary>
		public static IDictionary<Guid, ISet<Guid>> GetTargetsMembers(IEnumerable<Guid> targets)
		{
			Dictionary<Guid, ISet<Guid>> members = new Dictionary<Guid, ISet<Guid>>();
			List<Guid> targetList = new List<Guid>(targets);
			if (targetList.Count == 0)
				return members;

			using (DatabaseContext context = DatabaseContext.GetContext())
			{
				SqlCommand command = (SqlCommand)context.CreateCommand();
				StringBuilder sql = new StringBuilder("SELECT ResourceTargetGuid, ResourceGuid FROM ResourceTargetMembershipCache WHERE ResourceTargetGuid IN (");
				for (int i = 0; i < targetList.Count; i++)
				{
					sql.Append(i == 0 ? "@t0" : ", @t" + i);
					command.Parameters.AddWithValue("@t" + i, targetList[i]);
				}
				command.CommandText = sql.Append(")").ToString();
				using (SqlDataReader reader = command.ExecuteReader())
				{
					while (reader.Read())
					{
						ISet<Guid> set;
						if (!members.TryGetValue(reader.GetGuid(0), out set))
							members[reader.GetGuid(0)] = set = new Set<Guid>();
						set.Add(reader.GetGuid(1));
					}
				}
			}
			return members;
		}

		// The cached members of each given target (an empty set for none) that the given trustees (comma-delimited) may see.
		public static IDictionary<Guid, ISet<Guid>> GetTargetsMembersScoped(IEnumerable<Guid> targets, string trusteeMembership)
		{
			IDictionary<Guid, ISet<Guid>> members = GetTargetsMembers(targets);
			ISet<Guid> visible = VisibleResources(members.Values, trusteeMembership);
			foreach (ISet<Guid> set in members.Values)
				set.Intersect(visible);
			foreach (Guid target in targets)
				if (!members.ContainsKey(target))
					members[target] = new Set<Guid>();
			return members;
		}

		public static IDictionary<Guid, IDictionary<Guid, ResourceTargetResourceInfo>> GetTargetsMembersScopedWithType(IEnumerable<Guid> targets, string trusteeMembership)
		{
			return GetTargetsMembersScopedWithType(targets, trusteeMembership, Guid.Empty);
		}

		// As GetTargetsMembersScoped, with each member's resource type and domain; a non-empty resourceTypeGuid keeps only members of that type or a type derived from it.
		public static IDictionary<Guid, IDictionary<Guid, ResourceTargetResourceInfo>> GetTargetsMembersScopedWithType(IEnumerable<Guid> targets, string trusteeMembership, Guid resourceTypeGuid)
		{
			Dictionary<Guid, IDictionary<Guid, ResourceTargetResourceInfo>> members = new Dictionary<Guid, IDictionary<Guid, ResourceTargetResourceInfo>>();
			List<Guid> targetList = new List<Guid>(targets);
			if (targetList.Count == 0)
				return members;

			using (DatabaseContext context = DatabaseContext.GetContext())
			{
				SqlCommand command = (SqlCommand)context.CreateCommand();
				StringBuilder sql = new StringBuilder("SELECT c.ResourceTargetGuid, c.ResourceGuid, r.ResourceTypeGuid, ISNULL(vc.[Domain], vu.[Domain]) FROM ResourceTargetMembershipCache c"
					+ " INNER JOIN vResourceItem r ON r.Guid = c.ResourceGuid LEFT JOIN vComputer vc ON vc.Guid = c.ResourceGuid LEFT JOIN vUser vu ON vu.Guid = c.ResourceGuid"
					+ " WHERE c.ResourceTargetGuid IN (");
				for (int i = 0; i < targetList.Count; i++)
				{
					sql.Append(i == 0 ? "@t0" : ", @t" + i);
					command.Parameters.AddWithValue("@t" + i, targetList[i]);
				}
				sql.Append(")");
				if (resourceTypeGuid != Guid.Empty)
				{
					sql.Append(" AND (r.ResourceTypeGuid = @type OR r.ResourceTypeGuid IN (SELECT ResourceTypeGuid FROM ResourceTypeHierarchy WHERE BaseResourceTypeGuid = @type))");
					command.Parameters.AddWithValue("@type", resourceTypeGuid);
				}
				command.CommandText = sql.ToString();
				using (SqlDataReader reader = command.ExecuteReader())
				{
					while (reader.Read())
					{
						IDictionary<Guid, ResourceTargetResourceInfo> infos;
						if (!members.TryGetValue(reader.GetGuid(0), out infos))
							members[reader.GetGuid(0)] = infos = new Dictionary<Guid, ResourceTargetResourceInfo>();
						infos[reader.GetGuid(1)] = new ResourceTargetResourceInfo(reader.GetGuid(2), reader.IsDBNull(3) ? string.Empty : reader.GetString(3));
					}
				}
			}

			List<ISet<Guid>> sets = new List<ISet<Guid>>();
			foreach (IDictionary<Guid, ResourceTargetResourceInfo> infos in members.Values)
				sets.Add(new Set<Guid>(infos.Keys));
			ISet<Guid> visible = VisibleResources(sets, trusteeMembership);
			foreach (IDictionary<Guid, ResourceTargetResourceInfo> infos in members.Values)
				foreach (Guid resource in new List<Guid>(infos.Keys))
					if (!visible.Contains(resource))
						infos.Remove(resource);
			return members;
		}

		private static ISet<Guid> VisibleResources(IEnumerable<ISet<Guid>> sets, string trusteeMembership)
		{
			Set<Guid> all = new Set<Guid>();
			foreach (ISet<Guid> set in sets)
				all.AddRange(set);
			if (all.Count == 0)
				return all;
			return new Set<Guid>(Brareza.NS.StandardItems.Collection.Scoping.ScopeHelper.FilterResources(all, trusteeMembership).Keys);
		}
	}
}
