using System;
using System.Collections.Generic;

using Brareza.NS.DataAccessLayer;
using Brareza.NS.ItemManagement.DataAccessLayer;

namespace Brareza.NS.StandardItems.Targeting
{
	/// <summary>
	/// Stores which resource targets a scope consumer (a policy, a task schedule) applies to.
	/// </summary>
	public static class ScopeConsumerHelper
	{
		public static IList<Guid> LoadAppliedResourceTargets(Guid itemGuid)
		{
			return DataAccessLayer<ItemDataAccessLayer>.Instance.spLoadItemAppliesTo(itemGuid);
		}

		/// <summary>
		/// Replaces the item's stored targets; no targets removes them all.
		/// </summary>
		public static void UpdateAppliedResourceTargets(Guid itemGuid, IEnumerable<Guid> targets)
		{
			List<Guid> list = new List<Guid>(targets);
			if (list.Count > 0)
				DataAccessLayer<ItemDataAccessLayer>.Instance.spSaveItemAppliesTo(itemGuid, list);
			else
				RemoveAllAppliedResourceTargets(itemGuid);
		}

		public static void RemoveAllAppliedResourceTargets(Guid itemGuid)
		{
			DataAccessLayer<ItemDataAccessLayer>.Instance.spDeleteItemAppliesTo(itemGuid);
		}
	}
}
