using System;
using System.Collections.Generic;
using System.Linq;
using Brareza.NS.Security.DataAccessLayer;

namespace Brareza.NS.Security
{
	/// <summary>
	/// The registered permissions and the permissions that apply to each item class, read from the
	/// database once and kept until invalidated.
	/// </summary>
	internal static class SecurityPermissionsCache
	{
		private static readonly object s_lock = new object();
		private static List<PermissionInfoCacheEntry> s_permissions;
		private static readonly Dictionary<Guid, List<Guid>> s_applicable = new Dictionary<Guid, List<Guid>>();

		private static List<PermissionInfoCacheEntry> Permissions
		{
			get
			{
				lock ( s_lock )
				{
					if ( s_permissions == null )
						s_permissions = SecurityDataAccessLayer.Instance.spGetSecurityPermissions().Select( r => new PermissionInfoCacheEntry( r ) ).ToList();
					return s_permissions;
				}
			}
		}

		public static List<PermissionInfoCacheEntry> GetSecurityPermissions()
		{
			return new List<PermissionInfoCacheEntry>( Permissions );
		}

		public static PermissionInfoCacheEntry GetSecurityPermission( Guid permissionGuid )
		{
			return Permissions.FirstOrDefault( p => p.PermissionGuid == permissionGuid );
		}

		public static PermissionInfoCacheEntry GetSecurityPermission( string name )
		{
			return Permissions.FirstOrDefault( p => string.Equals( p.Name, name, StringComparison.OrdinalIgnoreCase ) );
		}

		public static IList<Guid> GetApplicablePermissionsForItemClass( Guid itemClassGuid )
		{
			lock ( s_lock )
			{
				List<Guid> result;
				if ( !s_applicable.TryGetValue( itemClassGuid, out result ) )
				{
					result = SecurityDataAccessLayer.Instance.spGetApplicablePermissionsForItemClass( itemClassGuid ).Select( r => r.PermissionGuid ).ToList();
					s_applicable[itemClassGuid] = result;
				}
				return result.AsReadOnly();
			}
		}

		/// <summary>
		/// Drops the entry of the item class and the permission list, which a new permission changes.
		/// </summary>
		public static void InvalidateApplicablePermissionForItemClass( Guid permissionGuid, Guid itemClassGuid )
		{
			lock ( s_lock )
			{
				s_applicable.Remove( itemClassGuid );
				if ( s_permissions != null && !s_permissions.Any( p => p.PermissionGuid == permissionGuid ) )
					s_permissions = null;
			}
		}

		public static void Invalidate()
		{
			lock ( s_lock )
			{
				s_permissions = null;
				s_applicable.Clear();
			}
		}
	}
}
