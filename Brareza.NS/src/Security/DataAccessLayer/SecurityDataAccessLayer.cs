using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Text;
using Brareza.Common;
using Brareza.Common.Collections.Generic;
using Brareza.Database.DataAccessLayer;
using Brareza.Database.DataAccessLayer.Attributes;
using Brareza.Database.DataAccessLayer.Batching;
using Brareza.NS.DataAccessLayer;
using Brareza.NS.ResourceManagement.DelayLoad;

namespace Brareza.NS.Security.DataAccessLayer
{
	/// <summary>
	/// Declares every security stored-procedure call as an abstract member. Attributes choose the
	/// procedure name, parameter passing style, deadlock or key-violation retries, and how result
	/// rows are turned into return values.
	/// </summary>
	public abstract class SecurityDataAccessLayer : DataAccessLayer<SecurityDataAccessLayer>
	{

		#region Step 1 Must to implement abstract methods.
		/////////////////////////////////////////////////////////////////
		//
		// Please Implement these Methods
		//
		/////////////////////////////////////////////////////////////////

		public abstract void Security_spCreateSecurityDescriptor2(Guid EntityGuid, string Owner, Guid ParentGuid, Guid ClassGuid, bool Inheriting);

		#endregion Step 1 Must to implement abstract methods.

		#region Step 2 Create implementation methods

		/// <summary>
		/// Sets the security descriptor of a securable Object.
		/// </summary>
		/// <param name="EntityGuid">The Object.</param>
		/// <param name="Owner">The object's owner in SDDL format</param>
		/// <param name="FlUpdate">Flags select what parts of the security descriptor will be affected by this call.</param>
		/// <param name="TrusteeGuids">The Trustee of each ACE.</param>
		/// <param name="FlPermission">Flags selecting which objects the permissions will apply to.</param>
		/// <param name="PermissionGuids">The Permission of each ACE.</param>
		[CallingConventionByDelimitedList]
		public abstract void Security_spSetSecurityDescriptor(Guid EntityGuid, string Owner, SecurityDescriptorFlag FlUpdate, SecurityHierarchyFlag FlPermission, ICollection<Guid> TrusteeGuids, ICollection<Guid> PermissionGuids);

		/// <summary>
		/// Deletes a Security Entity. if the Entity does not exist then nothing happens.
		/// </summary>
		/// <param name="EntityGuid">The unique Entity to be deleted.</param>
		public abstract void Security_spDeleteEntity(Guid EntityGuid);

		/// <summary>
		/// Checks if the Entity has any children.
		/// </summary>
		/// <param name="EntityGuid">The Entiy to check.</param>
		public abstract bool Security_spHasChildren(Guid EntityGuid);

		/// <summary>
		/// Determine if a Security Entity has a Security Descriptor
		/// </summary>
		/// <param name="EntityGuid">The Entiy to check.</param>
		/// <returns>"1" or "0" with the result.</returns>
		public abstract bool Security_spSecurityEntityExists(Guid EntityGuid);

		/// <summary>
		/// Gets the Parent Entity of a Security Entity
		/// </summary>
		/// <param name="EntityGuid">The Entity to check.</param>
		public abstract Guid Security_spGetSecurityEntityParent(Guid EntityGuid);

		/// <summary>
		/// Gets the Security Type of a Security Entity
		/// </summary>
		/// <param name="EntityGuid">The Entity to check.</param>
		public abstract Guid Security_spGetSecurityEntityType(Guid EntityGuid);

		#endregion Step 2 Create implementation methods

		#region Step 4 Create DB Access Routines

		// Security Roles

		/// <summary>
		/// Updates the name of a Role.
		/// </summary>
		/// <param name="Guid">The Role to be updated.</param>
		/// <param name="Name">The new LOCALISED display name for a security role.</param>
		/// <param name="Description">The description of the role.</param>
		/// <param name="TrusteeGuid">The Trustee in Guid form.</param>
		[ReturnValue(ReturnValueType.FirstResultRow)]
		public abstract int spSecurityRoleInsUpd4(Guid Guid, String Name, String Description, Guid TrusteeGuid);

		/// <summary>
		/// New and improved RBAC version.
		/// </summary>
		[ReturnValue(ReturnValueType.FirstResultRow)]
		[ProcedureName("spSecurityRoleInsUpd4")]
		public abstract int spSecurityRoleSave(Guid Guid, String Name, String Description, Guid TrusteeGuid, Guid ProductGuid);

		/// <summary>
		/// Deletes a Role and its owned entities. (e.g. AO's, Grants etc. But not Schedules)
		/// </summary>
		/// <param name="Guid">The Role to be deleted.</param>
		/// <param name="ProductGuid">Product filter to allow trusted calls to by = pass security </param>
		/// <param name="TrackHierarchy">Track Hierarchy</param>
		public abstract void spSecurityRoleDelete(Guid Guid, Guid ProductGuid, bool TrackHierarchy);

		// Security Trustees

		/// <summary>
		/// Creates a new Security Trustee if it does not exist
		/// </summary>
		public abstract void spSecurityTrusteeSave(Guid Guid, string Name);


		/// <summary>
		/// Deletes a Trustee from the system, and also deletes all their Roles.
		/// </summary>
		public abstract void spSecurityTrusteeDelete(Guid Guid);

		/// <summary>
		/// Gets the permission groups to display on the security tab.
		/// </summary>
		public abstract List<SecurityGroupRow> spGetSecurityPermissionDisplayGroups();

		/// <summary>
		/// Gets all the privilege groups.
		/// </summary>
		public abstract List<PrivilegeGroupRow> spGetSecurityPrivilegeDisplayGroups();

		#endregion Step 4 Create DB Access Routines
		#region Step 5 Same as 1st step

		/// <summary>
		/// Sets InheritAllFromParent
		/// </summary>
		/// <param name="EntityGuid">The Target Object</param>
		/// <param name="Status">enable/disable</param>
		public abstract void spSecurityCacheSetInheritFromParent(Guid EntityGuid, bool Status);

		/// <summary>
		/// Gets the security cache hierarchy up to the root.
		/// </summary>
		public abstract List<SecurityHierarchyRecord> spSecurityCacheGetHierarchy(Guid EntityGuid);

		/// <summary>
		/// Gets the GUID of a trustee by the SID.
		/// </summary>
		public abstract void spSecurityCacheGetTrusteeGuid(string TrusteeSid, out Guid? TrusteeGuid);

		/// <summary>
		/// Gets the Guids of the permissions that are granted to a given trustee on an entity. Does not check inherited permissions.
		/// </summary>
		public abstract List<Guid> spSecurityCacheGetGrantedPermissions(Guid EntityGuid, Guid TrusteeGuid);

		/// <summary>
		/// Gets the Guids of the permissions that are granted to a given trustee on an entity or none at all. Does not check hierarchy.
		/// </summary>
		public abstract List<SecurityGrantedPermission> spSecurityCacheGetGrantedAllPermissions(Guid EntityGuid);

		/// <summary>
		/// Gets the Guids of the permissions that are granted to a given trustee on an entity or none at all. Does not check hierarchy.
		/// </summary>
		/// <param name="EntityGuidsTempTable">Temp Table Guids.</param>
		[RetryOnDeadlock]
		public abstract List<SecurityGrantedPermission> spSecurityCacheGetGrantedAllPermissionsBatch(string EntityGuidsTempTable);

		/// <summary>
		/// Gets the security cache hierarchy up to the root.
		/// </summary>
		/// <param name="EntityGuidsTempTable">Temp Table Guids</param>
		[RetryOnDeadlock]
		public abstract List<SecurityHierarchyRecord> spSecurityCacheGetHierarchyBatch(string EntityGuidsTempTable);

		#endregion Step 5 Same as 1st step
		#region Step 7 Basic DB Routines

		/// <summary>
		/// Asks for the SecurityEntityRow blindly.
		/// </summary>
		/// <param name="ItemGuid">Entity Guid</param>
		/// <returns>DataRow containing the ParentGuid and Owner</returns>
		public abstract SecurityEntityRow spGetSecurityEntity(Guid ItemGuid);

		/// <summary>
		/// Optimised to batch load multiple entity guids.
		/// </summary>
		[RetryOnDeadlock]
		[ProcedureName("spGetSecurityEntities")]
		[CallingConventionByDelimitedList]
		public abstract SecurityEntityRowMap<SecurityEntityRow> spGetSecurityEntitiesAsMap(ICollection<Guid> itemGuidList);


		/// <summary>
		/// Optimised to return a mapping of trusteeguid to sid given itemguids.
		/// </summary>
		[CallingConventionByDelimitedList]
		[RetryOnDeadlock]
		[ProcedureName("spGetItemsTrusteeGuids")]
		public abstract ItemTrusteeGuidMap<ItemTrusteeRow> spGetItemsTrusteeGuidsMap(ICollection<Guid> itemGuidList, int itemCount);



		/// <summary>
		/// Optimised to return a distinct collection of guids trustees given itemguids.
		/// </summary>
		[RetryOnDeadlock]
		[ProcedureName("spGetItemsTrusteeGuids")]
		[CallingConventionByDelimitedList]
		public abstract ItemTrusteeReverseMap<ItemTrusteeRow> spGetItemsTrusteeReverseMap(ICollection<Guid> itemGuidList, int itemCount);

		/// <summary>
		/// Gets the available permissions for a item by its class.
		/// </summary>
		public abstract List<ApplicablePermissionRow> spGetApplicablePermissionsForItemClass(Guid ItemClassGuid);

		/// <summary>
		/// Gets the available permissions for a item by its class as a set.
		/// </summary>
		[ProcedureName("spGetApplicablePermissionsForItemClass")]
		public abstract Set<Guid> spGetApplicablePermissionsForItemClassAsSet(Guid ItemClassGuid);

		/// <summary>
		/// Gets all permissions existing in the database.
		/// </summary>
		[ReturnValueConstructor("32")]
		public abstract List<SecurityPermissionRow> spGetSecurityPermissions();

		/// <summary>
		/// Gets a permission by its name
		/// </summary>
		/// <param name="Name">The name of the permission.</param>
		/// <returns>a SecurityPermissionRow.</returns>
		public abstract SecurityPermissionRow spGetSecurityPermissionByName(String Name);

		/// <summary>
		/// Gets a permission by its guid.
		/// </summary>
		/// <param name="Guid">The permission guid.</param>
		/// <returns>a SecurityPermissionRow.</returns>
		public abstract SecurityPermissionRow spGetSecurityPermissionByGuid(System.Guid Guid);

		/// <summary>
		/// Gets a list of permission for an entity. Optimized for pulling frequently used permission info in 1 call.
		/// </summary>
		/// <param name="ItemGuid">Item Guid</param>
		/// <param name="ParentGuid">Parent Guid</param>
		/// <param name="InheritFromParent">Inherits from perm from parent</param>
		/// <param name="IsLeaf">Find explicit permissions not inherited.</param>
		public abstract List<AssignedItemPermissionRow> spGetAssignedPermissionsOnItem(Guid ItemGuid, Guid ParentGuid, bool InheritFromParent, bool IsLeaf);

		#endregion Step 7 Basic DB Routines
		#region Step 8 Cache Dealing (And other routines)

		/// <summary>
		/// Deletes ACE rows in the security cache.
		/// </summary>
		/// <param name="EntityGuid">The entity guid.  Mainly used to delete stale pre-set explicit states.</param>
		/// <param name="Inherited">null = All, true = Only Inherited Permissions, false = Only Explicit Permissions</param>
		[ReturnValue(ReturnValueType.FirstResultRow)]
		public abstract int spDeleteACEPermissionsByEntity(Guid EntityGuid, bool? Inherited);

		/// <summary>
		/// Clears the acl cache for a specific permission within every object.
		/// </summary>
		/// <param name="PermissionGuid">The permission guid.</param>
		[ReturnValue(ReturnValueType.FirstResultRow)]
		public abstract int spDeleteACEPermissionsByPermission(Guid PermissionGuid);

		/// <summary>
		/// if a trustee is removed, the ACL Cache needs updating.
		/// </summary>
		/// <param name="TrusteeGuid">The trustee in Guid form.</param>
		[ReturnValue(ReturnValueType.FirstResultRow)]
		public abstract int spDeleteACEPermissionsByTrustee(Guid TrusteeGuid);

		#endregion Step 8 Cache Dealing (And other routines)

		#region Step 9 Normal Stuff
		/////////////////////////////////////////////////////////////////
		//
		// this is how we call the sql server stored procedure
		// all abstract methods under this region are stored procedure
		//
		/////////////////////////////////////////////////////////////////

		#region Security

		/// <summary>
		/// Creates a security descriptor for a object
		/// </summary>
		/// <param name="ItemGuid">The Target Object.</param>
		/// <param name="Owner">The owner of the object.</param>
		[RetryOnPKViolation(true)]
		public abstract void spCreateSecurityDescriptor(Guid ItemGuid, string Owner);

		#endregion Security

		#region Security Trustee

		/// <summary>
		/// Takes a list of string account names and gets each one's guid from the database
		/// version of <see cref="spGetSecurityTrusteeGuidsGeneric"/>
		/// </summary>
		/// <param name="TrusteeNames">List of TrusteeNames in NT format</param>
		/// <returns>List of security trustee rows.</returns>
		[CallingConventionByDelimitedList]
		public abstract List<SecurityTrusteeRow> spGetSecurityTrusteeGuids(List<string> TrusteeNames);

		/// <summary>
		/// Takes a list of string account names and gets each one's guid from the database
		/// version of <see cref="spGetSecurityTrusteeGuids"/>
		/// </summary>
		[ProcedureName("spGetSecurityTrusteeGuids")]
		[CallingConventionByDelimitedList]
		public abstract List<SecurityTrusteeRow> spGetSecurityTrusteeGuidsGeneric(ICollection<string> TrusteeNames);

		/// <summary>
		/// Takes a list of string account names and gets each one's guid from the database as a set.
		/// </summary>
		[ProcedureName("spGetSecurityTrusteeGuids")]
		[CallingConventionByDelimitedList]
		public abstract Set<Guid> spGetSecurityTrusteeGuidsAsSet(ICollection<string> TrusteeNames);

		/// <summary>
		/// Sets the ACE data of an entity in one batch.
		/// </summary>
		[CallingConventionByDelimitedList]
		public abstract void spSetSecurityACEData(Guid EntityGuid, List<SecurityTrusteePermissionRow> rows);




		#endregion Security Trustee

		#region Security Hierarchy

		/// <summary>
		/// Change the ownership of an ItemGuid to the owner in the owner list
		/// </summary>
		/// <param name="ItemGuid">The item to change ownership of.</param>
		/// <param name="Owner">new owner SDDL</param>
		public abstract void spTakeOwnership(Guid ItemGuid, string Owner);

		/// <summary>
		/// Takes the parent's DACL and makes the child reference the parent
		/// </summary>
		/// <param name="ChildGuid">The Child Object</param>
		/// <param name="Inherit">enable/disable</param>
		public abstract void spSetItemInheritence(Guid ChildGuid, int Inherit);

		/// <summary>
		/// Moves a securable object in the logical heirarchy.
		/// </summary>
		/// <param name="ItemGuid">The moving object.</param>
		/// <param name="NewParentGuid">The destination.</param>
		public abstract void spMoveSecurityEntity(Guid ItemGuid, Guid NewParentGuid);

		#endregion Security Hierarchy

		#endregion Step 9 Normal Stuff.

		/// <summary>
		/// The result comes back through the out parameter, not a return value.
		/// </summary>
		public abstract void spGetTrusteeGuid(string Trustee, out System.Guid TrusteeGuid);
		/// <summary>
		/// Reverse of spGetTrusteeGuid: the SID string is returned through the out parameter.
		/// </summary>
		public abstract void spGetTrusteeSid(Guid TrusteeGuid, out string Trustee);

		public abstract DataTable spGetSecurityRoles();
		public abstract DataTable spGetSecurityPrivileges();

		[ProcedureName("spGetSecurityPrivileges")]
		[RetryOnDeadlock]
		public abstract List<SecurityPrivilegeRow> spGetSecurityPrivilegesList();

		/// <summary>
		/// Same procedure as spGetSecurityPrivilegesList. Here each row is read as a
		/// SecurityPrivilegeRow and handed to SecurityPrivilegeCollectionProcessor, which produces
		/// the Privilege objects added to the list.
		/// </summary>
		[ReturnValueConstructor("100")]
		[RetryOnDeadlock]
		[ProcedureName("spGetSecurityPrivileges")]
		[DataProcessor(StaticProcessor = typeof(SecurityPrivilegeCollectionProcessor), RowType = typeof(SecurityPrivilegeRow), Add = true)]
		public abstract List<Privilege> spGetSecurityPrivilegesList2();

		// Security Trustee Role & Privilege Membership

		/// <summary>
		/// Clears out the members of a privilege.
		/// </summary>
		/// <param name="PrivilegeGuid">The privilege.</param>
		public abstract void spClearSecurityPrivilegeMembers(Guid PrivilegeGuid);






		#region Security General

		/// <summary>
		/// Gets the DACL guids for a list of item guids.
		/// </summary>
		/// <param name="itemGuidList">List of Guids</param>
		[CallingConventionByDelimitedList(ResultCountRatio = 1)]
		public abstract List<ItemSecurityGuidRow> spGetSecurityGuidsForItemGuids(ICollection<Guid> itemGuidList);

		/// <summary>
		/// Gets the DACL guids for a list of item guids.
		/// </summary>
		/// <param name="itemGuidList">List of Guids</param>
		/// <param name="includeResources">Used to include resource (role between item just inside defalt dacls ) guids</param>
		[CallingConventionByDelimitedList(ResultCountRatio = 1)]
		public abstract List<ItemSecurityGuidRow> spGetSecurityGuidsForItemGuids(ICollection<Guid> itemGuidList, bool includeResources);

		/// <summary>
		/// Gets the DACL guids for a list of item guids.
		/// </summary>
		/// <param name="itemGuidList">List of Guids</param>
		/// <param name="includeResources">Used to include resource (role between item just inside defalt dacls ) guids</param>
		[ProcedureName("spGetSecurityGuidsForItemGuids")]
		[CallingConventionByDelimitedList(ResultCountRatio = 1)]
		[DataProcessor(StaticProcessor = typeof(SimpleGuidDictionaryProcessor), FullRead = true)]
		public abstract Dictionary<Guid, Guid> spGetSecurityGuidsForItemGuidsIntoDictionary([ReturnValueParameter]Dictionary<Guid, Guid> pro, ICollection<Guid> itemGuidList, bool includeResources);

		/// <summary>
		/// Returns true if role has been published to the security verbs table.
		/// </summary>
		public abstract bool spWasRoleHierarchyPublished(Guid RoleGuid);

		/// <summary>
		/// The old and new trustee lists travel as preformatted strings. The flag decides whether
		/// the old trustees are removed after the update.
		/// </summary>
		public abstract void spUpdateSecurityTrusteeGuids(string oldTrusteeGuidsList, string newTrusteeGuidsList, bool deleteOldSecurityTrustees);

		#endregion Security General

		#region Security Account



		/// <summary>
		/// Returns account details by account sid. 
		/// </summary>
		/// <param name="sid">Account sid.</param>
		public abstract List<AccountDetailsRow> spGetAccountDetailsBySid(string sid);

		/// <summary>
		/// Returns a single account details result by account sid.
		/// </summary>
		/// <param name="sid">Account sid.</param>
		/// <returns>AccountDetailsRow result or null if not found.</returns>
		[ProcedureName("spGetAccountDetailsBySid")]
		public abstract AccountDetailsRow spGetAccountDetailsBySidSingle(string sid);

		/// <summary>
		/// Returns account details for a given security predictible guid.
		/// </summary>
		/// <param name="guid">Account security guid.</param>
		public abstract List<AccountDetailsRow> spGetAccountDetailsByGuid(Guid guid);

		/// <summary>
		/// Returns account details by account name (case-insentive). 
		/// </summary>
		/// <param name="name">Account name.</param>
		public abstract List<AccountDetailsRow> spGetAccountDetailsByName(string name);

		/// <summary>
		/// Returns a single account details result by account name - returns first if multiple matches. 
		/// </summary>
		/// <param name="name">Account name.</param>
		[ProcedureName("spGetAccountDetailsByName")]
		public abstract AccountDetailsRow spGetAccountDetailsByNameFirst(string name);

		/// <summary>
		/// Gets the membership of a given trustee.
		/// </summary>
		public abstract List<Guid> spGetTrusteeMembership(Guid guid);

		/// <summary>
		/// Gets the membership of an given trustee, optionally determining if they are an authenticated user.
		/// </summary>
		public abstract List<Guid> spGetTrusteeMembership(Guid guid, bool isAuthenticatedUser);

		/// <summary>
		/// Gets the membership of an given trustee, optionally determining if they are an authenticated user.
		/// </summary>
		[ProcedureName("spGetTrusteeMembership")]
		public abstract Set<Guid> spGetTrusteeMembershipSet(Guid guid, bool isAuthenticatedUser);

		/// <summary>
		/// Gets the membership of an given trustee, optionally determining if they are an authenticated user, then appends
		/// the results from the second parameter (helpful in deriving nested memberships).
		/// </summary>


		public abstract List<Guid> spGetTrusteeMembership(Guid guid, bool isAuthenticatedUser, string currentMembership);

		/// <summary>
		/// Gets the membership of an given trustee, optionally determining if they are an authenticated user, then appends
		/// the results from the second parameter (helpful in deriving nested memberships).
		/// </summary>
		[ProcedureName("spGetTrusteeMembership")]
		[CallingConventionByDelimitedList]
		public abstract List<Guid> spGetTrusteeMembershipGeneric(Guid guid, bool isAuthenticatedUser, ICollection<Guid> currentMembership);
		/// <summary>
		/// Overload with no existing member list to append to.
		/// </summary>
		public abstract List<Guid> spGetRoleMembers(Guid guid, Guid currentUserAccountGuid);

		/// <summary>
		/// Gets the members of a given role, then appends
		/// the results from the last parameter (helpful in deriving nested memberships).
		/// </summary>
		public abstract List<Guid> spGetRoleMembers(Guid guid, Guid currentUserAccountGuid, string currentMembers);

		/// <summary>
		/// Gets the members of a given role, then appends
		/// the results from the last parameter (helpful in deriving nested memberships).
		/// </summary>
		[ProcedureName("spGetRoleMembers")]
		[CallingConventionByDelimitedList]
		public abstract List<Guid> spGetRoleMembersGeneric(Guid guid, Guid currentUserAccountGuid, ICollection<Guid> currentMembers);

		/// <summary>
		/// Gets LDAP Details for a trustee.
		/// </summary>
		/// <param name="guid">The Trustee.</param>
		/// <returns>Account LDAP Details</returns>
		public abstract List<AccountLDAPDetailsRow> spGetAccountLDAPDetails(Guid guid);

		/// <summary>
		/// Gets the internal account details for a trustee.
		/// </summary>
		/// <param name="guid">The Trustee.</param>
		/// <returns>Account details.</returns>
		public abstract List<AccountInternalDetailsRow> spGetAccountInternalDetails(Guid guid);

		/// <summary>
		/// Gets a credential type by account name (case-insensitive). This is used to support UPN name type conversions.
		/// </summary>
		/// <param name="name">Account name.</param>
		public abstract List<Guid> spGetCredentialTypeByAccountName(string name);

		/// <summary>
		/// Gets delay load role members.
		/// </summary>
		public abstract List<DelayLoadResource> spGetDelayLoadRoleMembers(Guid RoleGuid, string TrusteeList, string culture);

		/// <summary>
		/// Gets details about delayload accounts.
		/// </summary>
		public abstract List<DelayLoadAccount> spGetDelayLoadAccounts(string TrusteeList, string culture);
		/// <summary>
		/// Same procedure as spGetDelayLoadAccounts, but the rows are exposed as an IEnumerable of
		/// slimmer DelayLoadAccountSlim objects instead of a filled list.
		/// </summary>
		[ProcedureName("spGetDelayLoadAccounts")]
		public abstract IEnumerable<DelayLoadAccountSlim> spGetDelayLoadAccountsYield(string TrusteeList, string culture);


		/// <summary>
		/// Gets details about delayload roles.
		/// </summary>
		[ReturnValueConstructor("30")]
		public abstract List<DelayLoadRole> spGetDelayLoadRoles(string TrusteeList, string culture);

		/// <summary>
		/// Same procedure as spGetDelayLoadRoles, returned as an untyped DataTable.
		/// </summary>
		[ProcedureName("spGetDelayLoadRoles")]
		public abstract DataTable spGetDelayLoadRolesAsTable(string TrusteeList, string culture);

		/// <summary>
		/// Gets details about delayload trustees.
		/// </summary>
		public abstract List<DelayLoadResource> spGetDelayLoadTrustees(string TrusteeList, string culture);

		/// <summary>
		/// Same procedure as spGetDelayLoadTrustees, returned as an untyped DataTable.
		/// </summary>
		[ProcedureName("spGetDelayLoadTrustees")]
		public abstract DataTable spGetDelayLoadTrusteesTable(string TrusteeList, string culture);

		/// <summary>
		/// The role Guids are sent as a delimited list alongside the trustee list string and
		/// culture.
		/// </summary>
		[CallingConventionByDelimitedList]
		public abstract List<DelayLoadRole> spGetDelayLoadRolesByGuidList(ICollection<Guid> lstRoleGuids, string TrusteeList, string culture);
		#endregion

		/// <summary>
		/// spGetRoleRows, spGetRoles and spGetRoleTrusteeIdentities all call spGetRoles. A change
		/// to that procedure's column order must be matched in SecurityRoleRow and in both
		/// processors.
		/// </summary>
		[ProcedureName("spGetRoles")]
		[CallingConventionByDelimitedList(ResultCountRatio = 1)]
		public abstract List<SecurityRoleRow> spGetRoleRows(ICollection<Guid> lstRoleGuids);

		/// <summary>
		/// Each row is built by RoleListProcessor.Read, so this inherits that method's non-null
		/// column requirement.
		/// </summary>
		[DataProcessor(StaticProcessor = typeof(RoleListProcessor), Read = true)]
		[ProcedureName("spGetRoles")]
		[CallingConventionByDelimitedList(ResultCountRatio = 1)]
		public abstract List<Role> spGetRoles(ICollection<Guid> lstRoleGuids);

		/// <summary>
		/// Returns one trustee identity per role row, in the order the procedure returns the rows.
		/// </summary>
		[CallingConventionByDelimitedList(ResultCountRatio = 1)]
		[DataProcessor(StaticProcessor = typeof(RoleTrusteeIdentitiesListProcessor), Read = true)]
		[ProcedureName("spGetRoles")]
		public abstract List<string> spGetRoleTrusteeIdentities(ICollection<Guid> lstRoleGuids);

		/// <summary>
		/// The trustees are passed as a single preformatted string, not a collection, so the caller
		/// owns its delimiting.
		/// </summary>
		public abstract bool spDemandPrivilege(Guid guidPrivilege, string TrusteeList);

		/// <summary>
		/// Filters out managed readonly roles from the array of roles
		/// </summary>
		/// <param name="lstRoleGuids">Role Guids</param>
		[CallingConventionByDelimitedList]
		public abstract List<Guid> spFilterHierarchyManagedReadonlyRoles(ICollection<Guid> lstRoleGuids);

		/// <summary>
		/// Runs inline SQL rather than a stored procedure. It returns only the first match among
		/// resource items of one fixed resource type. Both sides are upper-cased, so matching
		/// ignores case, and because LIKE is used, any % or _ in sName acts as a wildcard.
		/// </summary>
		[SqlCodeLocation(ESqlCodeLocation.InLine, "SELECT TOP 1 Guid FROM vResourceItem WHERE ResourceTypeGuid = 'E3E8D360-E2BD-471A-8445-A7AE3F9D74E6' AND UPPER(Name) like UPPER(@sName)")]
		public abstract Guid spFindWindowsCredentialByName(string sName);

		/// <summary>
		/// Moves data from one application identity Guid to another.
		/// </summary>
		public abstract void spAppIdentityChange(Guid OldAppId, Guid NewAppId);

		/// <summary>
		/// Protected, so instances come only from concrete subclasses that implement the abstract
		/// procedure calls.
		/// </summary>
		protected SecurityDataAccessLayer() { }

	}

	/// <summary>
	/// Row readers for spGetSecurityGuidsForItemGuidsIntoDictionary and similar calls. Each call
	/// handles one row and adds it to the caller's dictionary.
	/// </summary>
	public static class SimpleGuidDictionaryProcessor
	{
		public static void Read(IDictionary<Guid, Guid> re, IDataReader reader)
		{
			// Rows with a null key or a null value are dropped, not stored. The indexer overwrites
			// instead of throwing, so with duplicate keys the last row read wins.
			if (reader.IsDBNull(0) || reader.IsDBNull(1))
			{
				return;
			}
			re[reader.GetGuid(0)] = reader.GetGuid(1);
		}

		public static void Read(IDictionary<Guid, string> re, IDataReader reader)
		{
			// Same rule as the Guid overload: null in either column skips the row, and a later
			// duplicate key replaces an earlier one.
			if (reader.IsDBNull(0) || reader.IsDBNull(1))
			{
				return;
			}
			re[reader.GetGuid(0)] = reader.GetString(1);
		}

		public static void Read(IDictionary<Guid, bool> re, IDataReader reader)
		{
			if (reader.IsDBNull(0))
			{
				return;
			}
			// Only a null key skips the row. A null flag is stored as false, so a missing value
			// and an explicit false cannot be told apart afterwards.
			re[reader.GetGuid(0)] = !reader.IsDBNull(1) && reader.GetBoolean(1);
		}


	}

	/// <summary>
	/// Turns one spGetRoles row into a Role.
	/// </summary>
	public static class RoleListProcessor
	{
		public static Role Read(List<Role> rval, IDataReader reader)
		{
			// Columns 0 to 3 of spGetRoles are read as Guid, name, description and trustee
			// identity. GetGuid and GetString throw on DBNull, so any null in these columns fails
			// the whole read.
			Guid guid = reader.GetGuid(0);
			string name = reader.GetString(1);
			string description = reader.GetString(2);
			Trustee trustee = new Trustee(reader.GetString(3));
			return new Role(guid, name, description, trustee);
		}
	}

	/// <summary>
	/// Takes only the trustee identity column from spGetRoles rows.
	/// </summary>
	public static class RoleTrusteeIdentitiesListProcessor
	{
		public static string Read(List<string> rval, IDataReader reader)
		{
			// Reads the same column 3 that RoleListProcessor turns into a Trustee. With "as
			// string", a DBNull yields null instead of throwing, so the returned list can contain
			// null entries.
			return reader.GetValue(3) as string;
		}
	}

	/// <summary>
	/// One privilege display group. The localised name is looked up rather than read.
	/// </summary>
	public class PrivilegeGroupRow
	{
		[ColumnNumber(0)]
		public Guid Guid;
		/// <summary>
		/// Interned because many rows can repeat the same name reference string.
		/// </summary>
		[ColumnNumber(1), StringIntern]
		public string NameRef;
		/// <summary>
		/// Not read from a column. It is filled from the Guid and NameRef fields above, so both
		/// must be bound for it to resolve.
		/// </summary>
		[LocalisedColumn("Guid", "NameRef")]
		public string LocalisedName;
	}

	/// <summary>
	/// One row from spGetSecurityPrivileges.
	/// </summary>
	public class SecurityPrivilegeRow
	{
		[ColumnNumber(0)]
		public Guid Guid;
		[ColumnNumber(1)]
		public string Name;
		[ColumnNumber(2)]
		public string Description;
		/// <summary>
		/// Column 3 is skipped. Fields are bound by column number, not name, so reordering the
		/// procedure's result columns silently shifts values.
		/// </summary>
		[ColumnNumber(4)]
		public Guid DisplayGroupGuid;

	}

	/// <summary>
	/// One permission display group for the security tab.
	/// </summary>
	public class SecurityGroupRow
	{
		[ColumnNumber(0)]
		public Guid Guid;
		[ColumnNumber(1)]
		[StringIntern]
		public string NameRef;
		/// <summary>
		/// Derived from Guid and NameRef like PrivilegeGroupRow.LocalisedName, so both columns must
		/// stay bound.
		/// </summary>
		[LocalisedColumn("Guid", "NameRef")]
		public string LocalisedName;
	}

	/// <summary>
	/// One granted permission: a trustee holding a permission on an entity.
	/// </summary>
	public class SecurityGrantedPermission
	{
		[ColumnNumber(0)]
		public Guid EntityGuid;
		[ColumnNumber(1)]
		public Guid TrusteeGuid;
		[ColumnNumber(2)]
		public Guid PermissionGuid;
	}

	/// <summary>
	/// One link in an entity's chain toward the root, with its inherit flag.
	/// </summary>
	public class SecurityHierarchyRecord
	{
		[ColumnNumber(0)]
		public Guid EntityGuid;
		[ColumnNumber(1)]
		public Guid ParentGuid;
		[ColumnNumber(2)]
		public bool InheritFromParent;
	}


	/// <summary>
	/// The descriptor summary for one entity, bound by column position from spGetSecurityEntity and
	/// spGetSecurityEntities.
	/// </summary>
	public class SecurityEntityRow
	{
		[ColumnNumber(0)]
		public Guid Guid;
		[ColumnNumber(1)]
		public bool IsNotNullDacl;
		[ColumnNumber(2)]
		public Guid ParentGuid;
		[ColumnNumber(3)]
		public Guid ItemClassGuid;
		[ColumnNumber(4)]
		public string Trustee;
		[ColumnNumber(5)]
		public bool InheritFromParent;
		[ColumnNumber(6)]
		public bool IsLeaf;
	}

	/// <summary>
	/// One permission that applies to an item class.
	/// </summary>
	public class ApplicablePermissionRow
	{
		[ColumnNumber(0)]
		public Guid PermissionGuid;
	}

	/// <summary>
	/// One permission definition, bound by columns 0 to 6 in order.
	/// </summary>
	public class SecurityPermissionRow
	{
		[ColumnNumber(0)]
		public Guid Guid;
		[ColumnNumber(1)]
		public string Name;
		[ColumnNumber(2)]
		public string Description;
		[ColumnNumber(3)]
		public Guid ItemClassGuid;
		[ColumnNumber(4)]
		public Guid DisplayGroupGuid;
		[ColumnNumber(5)]
		public int Ordinal;
		[ColumnNumber(6)]
		public Guid Solution;
	}



}
