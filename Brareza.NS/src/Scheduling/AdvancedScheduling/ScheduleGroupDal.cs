using System;
using System.Collections.Generic;
using Brareza.Common.Collections.Generic;
using Brareza.NS.DataAccessLayer;

namespace Brareza.NS.Scheduling.AdvancedScheduling
{
	/// <summary>
	/// Reads which schedule groups (ScheduleGroups rows) take which of the items being scheduled.
	/// </summary>
	internal sealed class ScheduleGroupDal
	{
		public static readonly ScheduleGroupDal Instance = new ScheduleGroupDal();

		/// <summary>
		/// For each group of the mapping type, in group order, the given items whose class is the group's class or derives from it.
		/// </summary>
		public NullableDictionary<Guid, Set<Guid>> spGetScheduleGroups(ICollection<Guid> items, Guid mappingType)
		{
			var groups = new NullableDictionary<Guid, Set<Guid>>();
			if (items == null || items.Count == 0)
				return groups;
			return DatabaseAbilities.ExecuteContainer(
				"select g.[Guid], i.[Guid] from ScheduleGroups g" +
				" join Item i on i.ClassGuid = g.ClassGuid or i.ClassGuid in (select ClassGuid from ClassBaseClass where BaseClassGuid = g.ClassGuid)" +
				" join dbo.fnListToGuidTableDal2(@keys) t on t.ui = i.[Guid]" +
				" where g.MappingType = @mappingType order by g.[Order], g.[Guid]",
				groups,
				(reader, map) =>
				{
					Guid group = reader.GetGuid(0);
					Set<Guid> members;
					if (!map.TryGetValue(group, out members))
						map.Add(group, members = new Set<Guid>());
					members.Add(reader.GetGuid(1));
				},
				"@keys", string.Join(",", items), "@mappingType", mappingType);
		}
	}
}
