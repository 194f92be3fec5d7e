using System;
using Brareza.NS.DataAccessLayer;
using Brareza.NS.Exceptions;
using Brareza.NS.ItemManagement;

namespace Brareza.NS.ResourceManagement
{
	// Base of the resource items (computers, users, assets...) held in resource lists and targets.
	[Serializable]
	public class Resource : Item
	{
		// The resource type of a resource, or Guid.Empty when there is no such resource.
		public static Guid GetResourceType(Guid resourceGuid)
		{
			object type = DatabaseAbilities.ExecuteScalar("select ResourceTypeGuid from vResourceItem where Guid = @guid", "@guid", resourceGuid);
			return type == null ? Guid.Empty : (Guid)type;
		}

		// The item class that resources of the type are created as.
		public static Guid GetResourceTypeClassGuid(Guid resourceTypeGuid)
		{
			object classGuid = DatabaseAbilities.ExecuteScalar("select ClassGuid from ResourceType where Guid = @guid", "@guid", resourceTypeGuid);
			return classGuid == null ? Guid.Empty : (Guid)classGuid;
		}

		// The resource of the type that holds the key; throws when there is none.
		public static Resource GetResourceByKey(Guid resourceTypeGuid, ResourceKey key)
		{
			object guid = DatabaseAbilities.ExecuteScalar("select top 1 k.ResourceGuid from ResourceKey k join vResourceItem r on r.Guid = k.ResourceGuid " +
				"where r.ResourceTypeGuid = @type and k.KeyName = @name and k.KeyValue = @value",
				"@type", resourceTypeGuid, "@name", key.Name, "@value", key.Value);
			if (guid == null)
				throw new BrireRenItemNotFoundException("No resource of type " + resourceTypeGuid.ToString("B") + " has the key " + key.Name + "=" + key.Value + ".");
			return (Resource)GetItem((Guid)guid);
		}

		// Adds a key that identifies the resource; resources that keep keys store it when saved.
		public virtual void AddKey(ResourceKey key)
		{
			throw new NotSupportedException(GetType().FullName + " keeps no resource keys.");
		}
	}
}
