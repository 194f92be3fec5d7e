using System;
using System.Collections.Concurrent;

namespace Brareza.NS.ResourceManagement
{
	// The attributes of each resource type, read once from the database and kept until cleared.
	public class ResourceTypeAttributesCache
	{
		public static readonly ResourceTypeAttributesCache Instance = new ResourceTypeAttributesCache();

		private readonly ConcurrentDictionary<Guid, ResourceTypeAttributes> _byResourceType = new ConcurrentDictionary<Guid, ResourceTypeAttributes>();

		public ResourceTypeAttributes GetByResourceType(Guid resourceTypeGuid)
		{
			return _byResourceType.GetOrAdd(resourceTypeGuid, ResourceTypeAttributes.Load);
		}

		public void ClearCache()
		{
			_byResourceType.Clear();
		}

		public static ResourceTypeAttributes Get(Guid resourceTypeGuid)
		{
			return Instance.GetByResourceType(resourceTypeGuid);
		}

		public static void Clear()
		{
			Instance.ClearCache();
		}
	}
}
