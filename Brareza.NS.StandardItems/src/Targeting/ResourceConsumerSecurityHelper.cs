using System;
using System.Collections.Generic;

using Brareza.NS.DataAccessLayer;
using Brareza.NS.ItemManagement.DataAccessLayer;
using Brareza.NS.Targeting;

namespace Brareza.NS.StandardItems.Targeting
{
	// Stores the permissions a resource consumer (a policy, a task) needs on the resources it targets.
	public static class ResourceConsumerSecurityHelper
	{
		private const string Hint = "resourceConsumerSecurity";

		// Replaces the consumer's required permissions with the stored ones, when any are stored.
		public static void Load(IResourceConsumerSecurity consumer)
		{
			List<Guid> stored = DataAccessLayer<ItemHelperDal>.Instance.spLoadItemRequiredPermissions(consumer.Guid, Hint);
			if (stored == null || stored.Count == 0)
				return;
			consumer.RequiredPermissions.Clear();
			foreach (Guid permission in stored)
				consumer.RequiredPermissions.Add(permission);
		}

		public static void Save(IResourceConsumerSecurity consumer)
		{
			DataAccessLayer<ItemHelperDal>.Instance.spSaveItemRequiredPermissions2(consumer.Guid, consumer.RequiredPermissions, Hint);
		}
	}
}
