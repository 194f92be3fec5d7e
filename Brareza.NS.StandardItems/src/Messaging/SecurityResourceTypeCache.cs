using System;
using System.Collections.Generic;
using Brareza.NS.DataAccessLayer;
using Brareza.NS.ItemManagement;
using Brareza.Resource.AccountManagement;

namespace Brareza.NS.StandardItems.Messaging
{
	// The resource types of security trustees (their class derives from TrusteeResource), by guid with their names;
	// read once.
	public static class SecurityResourceTypeCache
	{
		private static volatile Dictionary<Guid, string> s_types;

		public static IDictionary<Guid, string> SecurityResourceTypes
		{
			get
			{
				Dictionary<Guid, string> types = s_types;
				if (types == null)
					s_types = types = Load();
				return types;
			}
		}

		private static Dictionary<Guid, string> Load()
		{
			var classes = DatabaseAbilities.ExecuteContainer("select Guid, ClassGuid from ResourceType", new Dictionary<Guid, Guid>(),
				(reader, map) => map[reader.GetGuid(0)] = reader.IsDBNull(1) ? Guid.Empty : reader.GetGuid(1));
			var types = new Dictionary<Guid, string>();
			foreach (KeyValuePair<Guid, Guid> type in classes)
			{
				if (type.Value == Guid.Empty)
					continue;
				if (typeof(TrusteeResource).IsAssignableFrom(ClassActivator.GetType(type.Value)))
					types[type.Key] = Item.GetName(type.Key);
			}
			return types;
		}
	}
}
