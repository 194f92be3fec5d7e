/*
 * Answers role, permission, privilege and scope questions, either for the current user or for a
 * list of role identifiers passed in. Role checks read the token groups from the security context
 * and compare each one, ignoring case, to a role's trustee identity; permission checks go through
 * SecurityCache.Demand. GetUserCreatableResourceTypes reads every resource type Guid from the
 * database and keeps those not in the global ignore list, carrying the creation permission and, on
 * request, supported by the edit item action. Failures differ per method: some log and rethrow,
 * some log and return false or an empty string, and the scope check throws PermissionViolation.
 */
using System;
using System.Text;
using System.Data.SqlClient;
using System.Data;
using System.Collections.Generic;
using System.Collections;
using System.Web.UI.WebControls;
using System.Globalization;
using Brareza.AssetContractCommon.Operation.ItemActions;
using Brareza.Common;
using Brareza.Resource;
using Brareza.Common.Collections.Generic;
using Brareza.NS.Utilities;
using Brareza.NS.Logging;
using Brareza.NS;
using Brareza.NS.Configuration;
using Brareza.NS.ContextManagement;
using Brareza.NS.Exceptions;
using Brareza.NS.StandardItems.Collection;
using Brareza.NS.StandardItems.Collection.Scoping;
using Brareza.NS.ItemManagement;
using Brareza.NS.Scoping;
using Brareza.NS.Security;
using Brareza.NS.ResourceManagement;
using Brareza.NS.Caching;
using Brareza.NS.UI;
using Brareza.AssetContractCommon;
using System.Security.Principal;
using Brareza.NS.StandardItems.ItemActions;

using GuidCollection = Brareza.Common.GuidCollection;

namespace Brareza.AssetContractCommon.Utilities
{
	using Brareza.Common.Collections.Generic;
	/// <summary>
	/// Role, permission and scope checks for the current user.
	/// </summary>
	public class SecurityHelper
	{
		#region  static implementations 
		/// <summary>
		/// True as soon as one token group equals the role's trustee identity, compared
		/// case-insensitively; an empty token group array gives false.
		/// </summary>
		public static bool IsCurrentUserGrantedRole( Role role )
		{
			string[] tokenGroupArray = SecurityContextManager.GetTokenGroupsFromContext();
			foreach( string sID in tokenGroupArray )
			{
				if( string.Compare( sID, role.Trustee.Identity, true ) == 0 ) // if equal
				{
					return true;
				}
			}
			return false;
		}
		/// <summary>
		/// Resolves the role by Guid and delegates to the Role overload; any failure, including
		/// from the lookup, is logged with the role Guid and then rethrown to the caller.
		/// </summary>
		public static bool IsCurrentUserGrantedRole( Guid roleGuid )
		{
			try
			{
				Role roleObj = SecurityRoleManager.Get( roleGuid );
				return IsCurrentUserGrantedRole( roleObj );
			}
			catch( Exception e )
			{
				EventLog.ReportException( string.Format( "Security: Fail to verify whether current user belongs to role:{0}", roleGuid.ToString() ), e );
				throw;
			}
		}

		/// <summary>
		/// Stops at the first role the user holds; an empty array gives false.
		/// </summary>
		public static bool IsCurrentUserGrantedOneOfRoles( Role[] roles )
		{
			foreach( Role roleObj in roles )
			{
				if( IsCurrentUserGrantedRole( roleObj ) ) // if equal
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// An empty collection returns false before anything is built, which also keeps the
		/// trimming in the catch block from running on an empty builder.
		/// </summary>
		public static bool IsCurrentUserGrantedOneOfRoles( GuidCollection roleGuidCol )
		{
			if( roleGuidCol.Count == 0 )
				return false;

			// The quoted Guid list is used only in the error message if a lookup or comparison
			// throws.
			StringBuilder sbRoleGuidCol = new StringBuilder();
			foreach( Guid roleGuid in roleGuidCol )
			{
				sbRoleGuidCol.AppendFormat( "'{0}', ", roleGuid.ToString() );
			}

			try
			{
				string[] tokenGroupArray = SecurityContextManager.GetTokenGroupsFromContext();
				foreach( string tokenGroup in tokenGroupArray )
				{
					// Roles are looked up inside the token group loop, so each role is fetched
					// again for every token group until a match returns true.
					foreach( Guid roleGuid in roleGuidCol )
					{
						Role roleObj = SecurityRoleManager.Get( roleGuid );
						if( string.Compare( tokenGroup, roleObj.Trustee.Identity, true ) == 0 ) // if equal
						{
							return true;
						}
					}
				}
			}
			catch( Exception e )
			{
				// ToString(0, Length - 2) drops the trailing ", "; for two roles the builder holds
				// "'a', 'b', " and the message gets "'a', 'b'".
				EventLog.ReportException( string.Format( "Security: Fail to verify whether current user belongs to role:{0}", sbRoleGuidCol.ToString( 0, sbRoleGuidCol.Length - 2 ) ), e );
				throw;
			}
			return false;
		}

		/// <summary>
		/// The type is loaded with security ignored, so the answer rests only on the Write
		/// permission check; a Guid that doesn't load as a ResourceTypeItem gives false.
		/// </summary>
		public static bool CanCurrentUserCreateResourceOfType( System.Guid resourceTypeGuid )
		{
			ResourceTypeItem item = Item.GetItem( resourceTypeGuid, ItemLoadFlags.IgnoreSecurity ) as ResourceTypeItem;
			return item != null && item.CheckPermission( SecurityPermissionConstant.Write );
		}

		/// <summary>
		/// Each of these wrappers tests one fixed role Guid through the Guid overload, so a lookup
		/// failure is logged and rethrown.
		/// </summary>
		public static bool HasBrarezaAdminRole()
		{
			return IsCurrentUserGrantedRole( SecurityRoleConstant.BrarezaAdministratorsGuid );
		}

		public static bool HasAssetManagerRole()
		{
			return IsCurrentUserGrantedRole( GeneralConstants.AssetManagerRoleGuid );
		}

		public static bool HasCMDBManagerRole()
		{
			return IsCurrentUserGrantedRole( GeneralConstants.CMDBManagerRoleGuid );
		}

		[Obsolete( "This Role no longer exists" )]
		public static bool HasAssetAdminRole()
		{
			return IsCurrentUserGrantedRole( GeneralConstants.AssetAdminRoleGuid );
		}

		[Obsolete( "This Role no longer exists" )]
		public static bool HasAssetWorkerRole()
		{
			return IsCurrentUserGrantedRole( GeneralConstants.AssetWorkerRoleGuid );
		}

		[Obsolete( "This Role no longer exists" )]
		public static bool HasCMDBAdminRole()
		{
			return IsCurrentUserGrantedRole( GeneralConstants.CMDBAdminRoleGuid );
		}

		[Obsolete( "This Role no longer exists" )]
		public static bool HasCMDBWorkerRole()
		{
			return IsCurrentUserGrantedRole( GeneralConstants.CMDBWorkerRoleGuid );
		}

		[Obsolete( "This Role no longer exists" )]
		public static bool HasContractAdminRole()
		{
			return IsCurrentUserGrantedRole( GeneralConstants.ContractAdminRoleGuid );
		}

		[Obsolete( "This Role no longer exists" )]
		public static bool HasContractManagerRole()
		{
			return IsCurrentUserGrantedRole( GeneralConstants.ContractManagerRoleGuid );
		}

		[Obsolete( "This Role no longer exists" )]
		public static bool HasContractWorkerRole()
		{
			return IsCurrentUserGrantedRole( GeneralConstants.ContractWorkerRoleGuid );
		}

		#endregion

		#region  Permission+Trustees



		/// <summary>
		/// Wraps the single Guid in a list and defers to the list overload.
		/// </summary>
		public static bool CheckPermission( Guid itemGuid, Guid Permission, IList<string> userRoles )
		{
			IList<Guid> items = new List<Guid>();
			items.Add( itemGuid );
			return CheckPermission( items, Permission, userRoles );
		}
		/// <summary>
		/// Builds sets from the role identifiers and the items, plus a set holding the one
		/// permission, and hands them to SecurityCache.Demand, which returns the items that pass.
		/// Any exception is logged and yields false instead of propagating.
		/// </summary>
		public static bool CheckPermission( IList<Guid> itemGuids, Guid Permission, IList<string> userRoles )
		{
			bool result = false;
			try
			{
				ISet<string> userRolesSet = new Set<string>( userRoles );
				ISet<Guid> itemGuidsSet = new Set<Guid>( itemGuids );
				ISet<Guid> permissionsSet = new Set<Guid>();

				permissionsSet.Add( Permission );
				ISet<Guid> resultSet = SecurityCache.Demand( itemGuidsSet, permissionsSet, userRolesSet );
				// True only when the returned set is as large as the input list; for three items
				// with two passing, the result stays false.
				if( resultSet.Count == itemGuids.Count )
				{
					result = true;
				}
			}
			catch( Exception ex )
			{
				EventLog.ReportException( string.Format( "Failed to check permission for item." ), ex );
			}
			return result;
		}

		/// <summary>
		/// Filters the given items down to those granted Read, through the overload below.
		/// </summary>
		public static GuidCollection CheckReadPermission( GuidCollection itemGuids )
		{
			Set<Guid> permissions = new Set<Guid>();
			permissions.Add( SecurityPermissionConstant.Read );
			return CheckPermission( itemGuids, permissions );
		}

		/// <summary>
		/// The item Guids become a set passed to SecurityCache.Demand with the permissions, and the
		/// result is copied into a new GuidCollection; errors here are not caught.
		/// </summary>
		public static GuidCollection CheckPermission( GuidCollection itemGuids, Set<Guid> permissions )
		{
			Set<Guid> userRoles = new Set<Guid>( itemGuids );

			return new GuidCollection( SecurityCache.Demand( userRoles, permissions ) );
		}

		/// <summary>
		/// Checks to see if one of the given roles is in the trustees for the given privilege.
		/// </summary>
		/// <param name="userRoles">The role identifiers.</param>
		/// <param name="privilegeGuid">The privilege (or "right") identifier.</param>
		/// <returns></returns>
		/// <example>DoesRoleHavePrivilege( supportRolesComma, SecurityPrivilegeConstant.AdministratorRight )</example>
		public static bool DoesRoleHavePrivilege( IList<string> userRoles, Guid privilegeGuid )
		{
			// The privilege's trustee list is read once. Each SID is then mapped to a role, and
			// SIDs with no role are skipped. The first role whose trustee is in the list returns
			// true, and an empty role list gives false.
			Privilege privilege = SecurityPrivilegeManager.Get( privilegeGuid );

			TrusteeCollection trustees = SecurityPrivilegeManager.GetMembers( privilege );

			foreach( string sid in userRoles )
			{
				Role role = SecurityRoleManager.LookupRoleBySid( sid );
				if( role != null && trustees.Contains( role.Trustee ) )
				{
					return true;
				}
			}
			return false;
		}


		/// <summary>
		/// Returns normally when every resource is in scope or the list is empty. Otherwise it
		/// throws PermissionViolation, whose message is ErrorMsg with {0} replaced by the names of
		/// the resources out of scope.
		/// </summary>
		public static void IsResourcesWithinUsersScope( GuidCollection ResourceItems, IList<string> UserRoles, string ErrorMsg )
		{
			string[] arrayRoles = new string[UserRoles.Count];
			UserRoles.CopyTo( arrayRoles, 0 );
			string trusteesString = string.Join( ",", arrayRoles );

			IResourceList listResources = ScopeHelper.GetTrusteeResources( trusteesString );
			StringBuilder outOfScopeResources = new StringBuilder();
			// sep starts empty and becomes ", " after the first miss, so two resources named A and
			// B that are out of scope give "A, B" with no leading separator.
			string sep = string.Empty;
			foreach( Guid resourceGuid in ResourceItems )
			{
				if( !listResources.Keys.Contains( resourceGuid ) )
				{
					outOfScopeResources.Append( sep );
					outOfScopeResources.Append( Item.GetName( resourceGuid ) );
					sep = ", ";
				}
			}

			if( outOfScopeResources.Length > 0 )
			{
				throw new PermissionViolation( string.Format( ErrorMsg, outOfScopeResources.ToString() ) );
			}

		}

		#endregion

		#region  User Creatable Resource Type

		/// <summary>
		/// Gets the resource types that the user can create.
		/// </summary>
		/// <returns></returns>
		/// <remarks>This implmentation directly queries the database.  We have to do this because there's no other way to
		/// get a resource type list without first being an brareza administrator.</remarks>
		public static IList<ResourceTypeItem> GetUserCreatableResourceTypes(bool isComplianceWithEditItemAction)  
		{
			IList<ResourceTypeItem> rtList;
			List<Guid> allowedResourceTypes = new List<Guid>();

			// Types in the global edit ignore list are never returned, whatever the user's
			// permissions.
			GuidCollection ignoredResourceTypes = AssetContractCommon.Settings.CMDBGlobalSettings.GetReadOnlyInstance().IgnoredResourceTypesForEditing;

			using( var context = DatabaseContext.GetContext() )
			{
				SqlCommand command = (SqlCommand) ( context.CreateCommand() );
				command.CommandType = CommandType.Text;

				// The query has no filter; it lists every resource type Guid with its localized
				// name, sorted by that name, and all permission filtering happens afterwards in
				// code.
				StringBuilder queryStr = new StringBuilder( @"
					SELECT DISTINCT dbo.fnLocalizeStringByGuid(N'item.name', rt.Guid, @CurrentUICulture) AS [LocalizedName],
						rt.Guid AS 'ResourceTypeGuid'
					FROM vResourceType rt
					INNER JOIN vItem i ON (rt.Guid = i.Guid)
					" );


				queryStr.Append( " ORDER BY [LocalizedName]" );
				GuidCollection resourceTypeGuids = new GuidCollection();
				command.CommandText = queryStr.ToString();
				command.Parameters.AddWithValue( "@CurrentUICulture", CultureInfo.CurrentUICulture.ToString() );
				using( SqlDataReader reader = command.ExecuteReader() )
				{
					while( reader.Read() )
					{
						// Column 1 is the ResourceTypeGuid; the localized name in column 0 serves
						// only the ordering.
						Guid guid = reader.GetGuid( 1 );
						resourceTypeGuids.Add( guid );
					}
				}
				foreach( Guid resourceTypeGuid in resourceTypeGuids )
				{
					//start verifying that this user has read access to this resource type
					if( !ignoredResourceTypes.Contains( resourceTypeGuid )
						&& CanUserCreateResourceInstance( resourceTypeGuid ) )
					{
						// With isComplianceWithEditItemAction false every creatable type is kept;
						// with true the type must also be supported by the edit item action.
						if( isComplianceWithEditItemAction == false || DoesEditItemActionSupportResourceType( resourceTypeGuid ) )
							allowedResourceTypes.Add( resourceTypeGuid );
					}
				}
			}
			// Access was already decided per Guid above, so the load ignores security.
			rtList = Item.GetItems<ResourceTypeItem>( allowedResourceTypes, ItemLoadFlags.IgnoreSecurity );
			return rtList;
		}

		/// <summary>
		/// Determines whether the current user can create instances of the given resource type.
		/// </summary>
		/// <param name="resourceType">The resource type.</param>
		/// <returns>
		/// 	<c>true</c> if the current user can create instances of the given resource type; otherwise, <c>false</c>.
		/// </returns>
		public static bool CanUserCreateResourceInstance( Guid resourceType )
		{
			// Read access is required first; only then is the creation permission demanded from
			// SecurityCache for the type.
			if( !SecurityAssistant.CurrentUserHasReadAccess( resourceType ) )
				return false;

			Guid permissionGuid = new Guid( "{7422b277-71dd-4b33-a883-06a7696d18e3}" );	//ResourceCreationPermissionConstant.ResourceCreationPermission
			return SecurityCache.Demand( resourceType, permissionGuid );
		}

		public static bool DoesEditItemActionSupportResourceType( Guid resourceType )
		{
			IResourceTypeItem resourceTypeItem = null;
			if( Item.TryGetItem( resourceType, out resourceTypeItem ) && resourceTypeItem != null )
			{
				return DoesEditItemActionSupportResourceType( resourceTypeItem );
			}
			return false;
		}


		/// <summary>
		/// Determines whether the edit item action supports the given resource type.
		/// </summary>
		/// <param name="resourceTypeItem">The resource type item.</param>
		/// <returns>
		/// 	<c>true</c> if the edit item action supports the given resource type; otherwise, <c>false</c>.
		/// </returns>
		public static bool DoesEditItemActionSupportResourceType( IResourceTypeItem resourceTypeItem )
		{
			// User-defined resource types are supported without consulting the edit action.
			if( resourceTypeItem.ResourceTypeClassGuid == GeneralConstants.constUserDefinedResourceItemGuid )
				return true;

			ResourceItemAction editAction = null;
			// If the edit item action can't be loaded, no other type is supported.
			if( !Item.TryGetItem<ResourceItemAction>( GeneralConstants.ItemActionGuid_Edit_ByResourceTypeGuid, out editAction ) || editAction == null )
			{
				return false;
			}

			// A type is supported when one of the edit action's references names it directly, or
			// names a type that AssetResourceHelper.IsBasedOnType reports it is based on.
			foreach( ItemReference itemRef in editAction.References )
			{
				Guid childItemGuid = itemRef.ChildItemGuid;
				if( resourceTypeItem.Guid == childItemGuid )
					return true;

				if( AssetResourceHelper.IsBasedOnType( resourceTypeItem.Guid, childItemGuid ) )
					return true;
			}
			return false;
		}

		#endregion

		#region  Trustees

		/// <summary>
		/// Returns the current user's memberships, each escaped for a stored-procedure argument and
		/// joined with commas. Null memberships or any exception give an empty string, and the
		/// exception is logged as an error, not rethrown.
		/// </summary>
		public static string GetTrustees()
		{
			string trustees = string.Empty;
			try
			{
				string[] trusteesArry = SecurityTrusteeManager.GetCurrentUserMemberships();
				if( trusteesArry != null )
				{
					for( int i = 0; i < trusteesArry.Length; i++ )
					{
						trusteesArry[i] = Escaping.Escape( trusteesArry[i], EscapeFor.DatabaseStoredProcedure );
					}

					trustees = string.Join( ",", trusteesArry );
				}
			}
			catch( Exception e )
			{
				string errorString = String.Format( "Unable to retrieve security trustees for the current user . {0}", e.Message );
				EventLog.ReportError( errorString );
			}

			return trustees;
		}

		#endregion
	}
}
