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
	}
}
