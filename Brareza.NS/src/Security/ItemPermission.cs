using System;
using System.Security;
using Brareza.Common;

namespace Brareza.NS.Security
{
	// A demand for one permission on one or more items, checked against the context user.
	public class ItemPermission
	{
		private readonly ItemPermissionAccess _permission;
		private readonly GuidCollection _items;

		public ItemPermission( ItemPermissionAccess permission, Guid itemGuid )
			: this( permission, new GuidCollection( itemGuid ) )
		{
		}

		public ItemPermission( ItemPermissionAccess permission, GuidCollection itemGuids )
		{
			if( permission == null )
				throw new ArgumentNullException( "permission" );
			_permission = permission;
			_items = itemGuids ?? new GuidCollection();
		}

		// The items on which the context user holds the permission, in the order given.
		public GuidCollection Check()
		{
			var allowed = SecurityCache.DemandForItems( _items, new[] { _permission.Identifier }, true );
			var result = new GuidCollection();
			foreach( Guid item in _items )
			{
				if( allowed.Contains( item ) && !result.Contains( item ) )
					result.Add( item );
			}
			return result;
		}

		// Throws a SecurityException unless the context user holds the permission on every item.
		public void Demand()
		{
			var allowed = SecurityCache.DemandForItems( _items, new[] { _permission.Identifier }, true );
			foreach( Guid item in _items )
			{
				if( !allowed.Contains( item ) )
					throw new SecurityException( "The permission '" + _permission.Name + "' is required on item " + item.ToString( "B" ) + "." );
			}
		}

		// The permissions the context user holds on the item; code without a user context holds
		// every permission of the item's class.
		public static ItemPermissionAccessCollection GetEffectivePermissions( Guid itemGuid )
		{
			if( SecurityMonitor.IsBypassingDemands )
				return SecurityPermissionManager.GetPermissionsForItem( itemGuid );
			var permissions = new ItemPermissionAccessCollection();
			foreach( Guid permission in SecurityCache.GetEffectivePermissions( itemGuid ) )
				permissions.Add( SecurityActivator.CreateItemPermissionAccess( permission ) );
			return permissions;
		}
	}
}
