using System;
using System.Collections.Generic;
using Brareza.NS.Security.DataAccessLayer;

namespace Brareza.NS.Security
{
	// Reads and writes the security descriptors of security entities.
	public static class SecurityHierarchyManager
	{
		public static SecurityDescriptor GetEntitySecurityDescriptor( Guid entityGuid )
		{
			return GetEntitySecurityDescriptor( entityGuid, false );
		}

		// The descriptor of the entity, or null when it is no security entity. Granted
		// permissions become one allow entry per trustee and granting entity; entries granted
		// on an ancestor carry it in InheritsFrom. With checkRights the caller
		// must hold the view security privilege.
		public static SecurityDescriptor GetEntitySecurityDescriptor( Guid entityGuid, bool checkRights )
		{
			if( checkRights )
				SecurityUtilities.PrivilegeCheck( SecurityPrivilegeConstant.ViewSecurity );

			SecurityEntityRow entity = SecurityDataAccessLayer.Instance.spGetSecurityEntity( entityGuid );
			if( entity == null )
				return null;

			var descriptor = new SecurityDescriptor( string.IsNullOrEmpty( entity.Trustee ) ? null : new Trustee( entity.Trustee ), entity.InheritFromParent );

			var entries = new Dictionary<KeyValuePair<Guid, Guid>, ItemPermissionAccessCollection>();
			var order = new List<KeyValuePair<Guid, Guid>>();
			foreach( SecurityGrantedPermission granted in SecurityDataAccessLayer.Instance.spSecurityCacheGetGrantedAllPermissions( entityGuid ) )
			{
				var key = new KeyValuePair<Guid, Guid>( granted.EntityGuid, granted.TrusteeGuid );
				ItemPermissionAccessCollection permissions;
				if( !entries.TryGetValue( key, out permissions ) )
				{
					permissions = new ItemPermissionAccessCollection();
					entries.Add( key, permissions );
					order.Add( key );
				}
				if( !permissions.Contains( granted.PermissionGuid ) )
					permissions.Add( SecurityActivator.CreateItemPermissionAccess( granted.PermissionGuid ) );
			}

			foreach( KeyValuePair<Guid, Guid> key in order )
			{
				bool inherited = key.Key != entityGuid;
				descriptor.DiscretionaryAccessControlList.Add( new AllowAccessControlEntry(
					new Trustee( key.Value.ToString( "B" ), TrusteeType.Unknown ),
					entries[key],
					inherited ? AccessControlEntryFlag.Inherited : AccessControlEntryFlag.None,
					inherited ? key.Key : Guid.Empty ) );
			}

			return descriptor;
		}

		// Writes the owner and the explicit (not inherited) allow entries of the descriptor, then
		// drops the cached permissions of the entity and its descendants.
		public static void SetEntitySecurityDescriptor( Guid entityGuid, SecurityDescriptor descriptor, SecurityDescriptorFlag updateFlags, SecurityHierarchyFlag hierarchyFlags )
		{
			if( descriptor == null )
				throw new ArgumentNullException( "descriptor" );

			var trusteeGuids = new List<Guid>();
			var permissionGuids = new List<Guid>();
			if( descriptor.DiscretionaryAccessControlList != null )
			{
				foreach( AccessControlEntry ace in descriptor.DiscretionaryAccessControlList.AccessControlEntries )
				{
					if( ace.Type != AccessControlEntryType.Allow || ace.InheritsFrom != Guid.Empty || ace.Trustee == null )
						continue;

					Guid trusteeGuid = GetTrusteeGuid( ace.Trustee );
					if( trusteeGuid == Guid.Empty )
						throw new ArgumentException( "Unknown trustee '" + ace.Trustee.Identity + "'." );

					foreach( ItemPermissionAccess permission in ace.Permissions )
					{
						trusteeGuids.Add( trusteeGuid );
						permissionGuids.Add( permission.Identifier );
					}
				}
			}

			SecurityDataAccessLayer.Instance.Security_spSetSecurityDescriptor( entityGuid,
				descriptor.Owner == null ? null : descriptor.Owner.Identity,
				updateFlags & ~SecurityDescriptorFlag.UpdateInheritance, hierarchyFlags, trusteeGuids, permissionGuids );
			if( ( updateFlags & SecurityDescriptorFlag.UpdateInheritance ) != 0 )
				SecurityDataAccessLayer.Instance.spSecurityCacheSetInheritFromParent( entityGuid, descriptor.Inheriting );

			SecurityCache.InvalidateEntityHierarchy( entityGuid );
		}

		private static Guid GetTrusteeGuid( Trustee trustee )
		{
			Guid trusteeGuid;
			if( Guid.TryParse( trustee.Identity, out trusteeGuid ) )
				return trusteeGuid;
			SecurityDataAccessLayer.Instance.spGetTrusteeGuid( trustee.Identity, out trusteeGuid );
			return trusteeGuid;
		}
	}
}
