using System;
using System.Collections.Generic;
using Brareza.Common.Collections.Generic;
using ISet = Brareza.Common.Collections.Generic.ISet<System.Guid>;
using Brareza.NS.ItemManagement;
using Brareza.NS.Security.DataAccessLayer;

namespace Brareza.NS.Security
{
	// Permission checks of the context user's trustees (user, groups, roles) on security
	// entities. The permissions granted to a trustee on an entity are kept until invalidated.
	public static class SecurityCache
	{
		private static readonly object s_lock = new object();
		private static readonly Dictionary<Guid, Dictionary<Guid, HashSet<Guid>>> s_granted = new Dictionary<Guid, Dictionary<Guid, HashSet<Guid>>>();
		private static readonly Dictionary<string, List<string>> s_localGroups = new Dictionary<string, List<string>>( StringComparer.OrdinalIgnoreCase );

		#region Demand

		public static bool Demand( Guid entityGuid, Guid permissionGuid )
		{
			return SecurityMonitor.IsBypassingDemands || Demand( entityGuid, permissionGuid, SecurityTrusteeManager.GetCurrentUserMemberships() );
		}

		// True when one of trustees (trustee Guids) holds the permission on
		// the entity.
		public static bool Demand( Guid entityGuid, Guid permissionGuid, IEnumerable<string> trustees )
		{
			foreach( Guid trustee in ParseTrustees( trustees ) )
			{
				if( GetGranted( entityGuid, trustee ).Contains( permissionGuid ) )
					return true;
			}
			return false;
		}

		public static ISet Demand( IEnumerable<Guid> entityGuids, Guid permissionGuid )
		{
			return Demand( entityGuids, new[] { permissionGuid } );
		}

		// The entities on which the context user holds every one of the permissions.
		public static ISet Demand( IEnumerable<Guid> entityGuids, IEnumerable<Guid> permissionGuids )
		{
			if( SecurityMonitor.IsBypassingDemands )
				return new Set<Guid>( entityGuids );
			return Demand( entityGuids, permissionGuids, SecurityTrusteeManager.GetCurrentUserMemberships() );
		}

		public static ISet Demand( IEnumerable<Guid> entityGuids, IEnumerable<Guid> permissionGuids, IEnumerable<string> trustees )
		{
			List<Guid> trusteeGuids = ParseTrustees( trustees );
			var permissions = new List<Guid>( permissionGuids );
			var allowed = new Set<Guid>();
			foreach( Guid entity in entityGuids )
			{
				var held = new HashSet<Guid>();
				foreach( Guid trustee in trusteeGuids )
					held.UnionWith( GetGranted( entity, trustee ) );
				if( permissions.TrueForAll( held.Contains ) )
					allowed.Add( entity );
			}
			return allowed;
		}

		// Checks an item through its security entity (an item may be secured by another entity).
		public static bool DemandForItem( Guid itemGuid, Guid permissionGuid )
		{
			if( SecurityMonitor.IsBypassingDemands )
				return true;
			Guid securityGuid;
			return GetSecurityGuids( new[] { itemGuid } ).TryGetValue( itemGuid, out securityGuid ) && Demand( securityGuid, permissionGuid );
		}

		public static bool DemandForItem( IItem item, Guid permissionGuid )
		{
			return item != null && DemandForItem( item.Guid, permissionGuid );
		}

		// The items on whose security entities the context user holds every one of the
		// permissions. With includeResources resources are looked up too.
		public static ISet DemandForItems( IEnumerable<Guid> itemGuids, IEnumerable<Guid> permissionGuids, bool includeResources )
		{
			var items = new List<Guid>( itemGuids );
			if( SecurityMonitor.IsBypassingDemands )
				return new Set<Guid>( items );

			Dictionary<Guid, Guid> securityGuids = GetSecurityGuids( items, includeResources );
			ISet allowedEntities = Demand( securityGuids.Values, permissionGuids );
			var allowed = new Set<Guid>();
			foreach( Guid item in items )
			{
				Guid securityGuid;
				if( securityGuids.TryGetValue( item, out securityGuid ) && allowedEntities.Contains( securityGuid ) )
					allowed.Add( item );
			}
			return allowed;
		}

		// The resources the context user may read.
		public static ISet DemandResources( IEnumerable<Guid> resourceGuids )
		{
			return DemandForItems( resourceGuids, new[] { SecurityPermissionConstant.Read }, true );
		}

		// The permissions the context user's trustees hold on the item's security entity.
		internal static HashSet<Guid> GetEffectivePermissions( Guid itemGuid )
		{
			var held = new HashSet<Guid>();
			Guid securityGuid;
			if( !GetSecurityGuids( new[] { itemGuid } ).TryGetValue( itemGuid, out securityGuid ) )
				return held;
			foreach( Guid trustee in ParseTrustees( SecurityTrusteeManager.GetCurrentUserMemberships() ) )
				held.UnionWith( GetGranted( securityGuid, trustee ) );
			return held;
		}

		public static void PrivilegeCheck( Guid privilegeGuid )
		{
			if( !SecurityMonitor.IsBypassingDemands )
				SecurityUtilities.PrivilegeCheck( privilegeGuid );
		}

		#endregion

		#region Local groups

		// The local groups (SIDs) of a user token, as the security context lists them.
		public static ICollection<string> GetCachedLocalGroupMemberships( string userToken )
		{
			lock( s_lock )
			{
				List<string> groups;
				if( !s_localGroups.TryGetValue( userToken, out groups ) )
				{
					groups = string.Equals( userToken, SecurityContextManager.GetTokenUserFromContext(), StringComparison.OrdinalIgnoreCase )
						? new List<string>( SecurityContextManager.GetTokenGroupsFromContext() )
						: new List<string>();
					s_localGroups[userToken] = groups;
				}
				return new List<string>( groups );
			}
		}

		#endregion

		#region Invalidation

		public static void Invalidate()
		{
			lock( s_lock )
			{
				s_granted.Clear();
				s_localGroups.Clear();
			}
		}

		// Drops the cached permissions of the entity and of every entity that inherits from it.
		public static void InvalidateEntityHierarchy( Guid entityGuid )
		{
			// The descendants are not known here and any cached entity may inherit from this one,
			// so every entry goes.
			lock( s_lock )
				s_granted.Clear();
		}

		public static void InvalidateEntityHierarchy( IEnumerable<Guid> entityGuids )
		{
			foreach( Guid entityGuid in entityGuids )
				InvalidateEntityHierarchy( entityGuid );
		}

		public static void InvalidateTrustee( string trustee )
		{
			Guid trusteeGuid;
			if( !Guid.TryParse( trustee, out trusteeGuid ) )
				SecurityDataAccessLayer.Instance.spGetTrusteeGuid( trustee, out trusteeGuid );
			lock( s_lock )
			{
				s_localGroups.Remove( trustee );
				foreach( Dictionary<Guid, HashSet<Guid>> byTrustee in s_granted.Values )
					byTrustee.Remove( trusteeGuid );
			}
		}

		#endregion

		private static HashSet<Guid> GetGranted( Guid entityGuid, Guid trusteeGuid )
		{
			lock( s_lock )
			{
				Dictionary<Guid, HashSet<Guid>> byTrustee;
				HashSet<Guid> granted;
				if( s_granted.TryGetValue( entityGuid, out byTrustee ) && byTrustee.TryGetValue( trusteeGuid, out granted ) )
					return granted;
			}

			var loaded = new HashSet<Guid>( SecurityDataAccessLayer.Instance.spSecurityCacheGetGrantedPermissions( entityGuid, trusteeGuid ) );
			lock( s_lock )
			{
				Dictionary<Guid, HashSet<Guid>> byTrustee;
				if( !s_granted.TryGetValue( entityGuid, out byTrustee ) )
					s_granted[entityGuid] = byTrustee = new Dictionary<Guid, HashSet<Guid>>();
				byTrustee[trusteeGuid] = loaded;
			}
			return loaded;
		}

		private static List<Guid> ParseTrustees( IEnumerable<string> trustees )
		{
			var result = new List<Guid>();
			if( trustees == null )
				return result;
			foreach( string trustee in trustees )
			{
				Guid trusteeGuid;
				if( Guid.TryParse( trustee, out trusteeGuid ) )
					result.Add( trusteeGuid );
			}
			return result;
		}

		private static Dictionary<Guid, Guid> GetSecurityGuids( ICollection<Guid> itemGuids, bool includeResources = true )
		{
			return SecurityDataAccessLayer.Instance.spGetSecurityGuidsForItemGuidsIntoDictionary( new Dictionary<Guid, Guid>(), itemGuids, includeResources );
		}
	}
}
