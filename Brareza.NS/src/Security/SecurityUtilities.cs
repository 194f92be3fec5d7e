using System;
using System.Data;
using Brareza.Common;
using Brareza.NS.ItemManagement;

namespace Brareza.NS.Security
{
	public static class SecurityUtilities
	{
		// Throws unless the context user holds privilegeGuid.
		public static void PrivilegeCheck( Guid privilegeGuid )
		{
			if ( !SecurityContextManager.GetEffectivePrivileges().Contains( privilegeGuid ) )
				throw new Brareza.NS.Exceptions.BrireRenSecurityException( "The current user does not hold the privilege " + privilegeGuid.ToString( "B" ) + "." );
		}

		// The items below the root folders (and, with includeRoots, the roots)
		// on which the trustee holds permission explicitly, not by inheritance.
		public static GuidCollection GetDescendentsWithNoninheritedPermission( GuidCollection rootFolders, Trustee trustee, Guid permission, bool includeRoots )
		{
			var result = new GuidCollection();
			foreach ( Guid root in rootFolders )
			{
				foreach ( Guid item in Folder.GetDescendants( root, includeRoots ) )
				{
					if ( result.Contains( item ) )
						continue;
					AllowAccessControlEntry ace = FindExplicitEntry( SecurityHierarchyManager.GetEntitySecurityDescriptor( item ), trustee );
					if ( ace != null && ace.Permissions.Contains( permission ) )
						result.Add( item );
				}
			}
			return result;
		}

		// Grants the permissions to the trustee explicitly on the item, keeping the ones it holds.
		public static void SetNonInheritedPermissions( Guid itemGuid, Trustee trustee, GuidCollection permissions )
		{
			SecurityDescriptor descriptor = GetDescriptor( itemGuid );
			AllowAccessControlEntry ace = FindExplicitEntry( descriptor, trustee );
			if ( ace == null )
			{
				ace = new AllowAccessControlEntry( trustee, new ItemPermissionAccessCollection() );
				descriptor.DiscretionaryAccessControlList.Add( ace );
			}
			foreach ( Guid permission in permissions )
			{
				if ( !ace.Permissions.Contains( permission ) )
					ace.Permissions.Add( SecurityActivator.CreateItemPermissionAccess( permission ) );
			}
			SecurityHierarchyManager.SetEntitySecurityDescriptor( itemGuid, descriptor, SecurityDescriptorFlag.UpdateDiscretionaryAccessControlList, SecurityHierarchyFlag.None );
		}

		// Takes the permissions from the trustee's explicit entry on the item; an entry left empty
		// is dropped.
		public static void RemoveNoninheritedPermissions( Guid itemGuid, Trustee trustee, GuidCollection permissions )
		{
			SecurityDescriptor descriptor = GetDescriptor( itemGuid );
			AllowAccessControlEntry ace = FindExplicitEntry( descriptor, trustee );
			if ( ace == null )
				return;
			ace.Permissions.RemoveAll( p => permissions.Contains( p.Identifier ) );
			if ( ace.Permissions.Count == 0 )
				descriptor.DiscretionaryAccessControlList.Remove( ace );
			SecurityHierarchyManager.SetEntitySecurityDescriptor( itemGuid, descriptor, SecurityDescriptorFlag.UpdateDiscretionaryAccessControlList, SecurityHierarchyFlag.None );
		}

		// The tab rows (Guid column) the context user may read, in their order.
		public static DataTable GetSecurityFilteredTabs( DataTable tabs )
		{
			DataTable filtered = tabs.Clone();
			foreach ( DataRow row in tabs.Rows )
			{
				if ( SecurityCache.Demand( (Guid)row["Guid"], SecurityPermissionConstant.Read ) )
					filtered.ImportRow( row );
			}
			return filtered;
		}

		private static SecurityDescriptor GetDescriptor( Guid itemGuid )
		{
			SecurityDescriptor descriptor = SecurityHierarchyManager.GetEntitySecurityDescriptor( itemGuid );
			if ( descriptor == null )
				throw new ArgumentException( "The item " + itemGuid.ToString( "B" ) + " is no security entity.", "itemGuid" );
			return descriptor;
		}

		private static AllowAccessControlEntry FindExplicitEntry( SecurityDescriptor descriptor, Trustee trustee )
		{
			if ( descriptor == null || descriptor.DiscretionaryAccessControlList == null )
				return null;
			foreach ( AccessControlEntry ace in descriptor.DiscretionaryAccessControlList.AccessControlEntries )
			{
				var allow = ace as AllowAccessControlEntry;
				if ( allow != null && allow.InheritsFrom == Guid.Empty && allow.Trustee != null && allow.Trustee.Equals( trustee ) )
					return allow;
			}
			return null;
		}
	}
}
