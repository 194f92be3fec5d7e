using System;
using System.Collections.Specialized;
using System.Data;
using System.Data.SqlClient;
using System.Runtime.InteropServices;

using Brareza.Common;

using Brareza.NS;
using Brareza.NS.Logging;
using Brareza.NS.Security;
using Brareza.NS.ItemManagement;
using Brareza.NS.StandardItems.SoftwareDelivery;

using Brareza.SV.Resources;
using Brareza.SV.Utilities;

using Brareza.NS.Exceptions;

namespace Brareza.SV.Engine
{
	/// <summary>
	/// This class is used for getting the items on which the permission is set.
	/// </summary>
	public class SecurityService
	{
		private SecurityService(){}

		private static ResourceManagerEx m_resMgr = new ResourceManagerEx(typeof(SecurityService));

		#region Win APIs

		/// <summary>
		/// Passing -1 as the maximum length lets the API allocate a buffer large enough for all
		/// entries.
		/// </summary>
		const int MAX_PREFERRED_LENGTH = -1;
		const int NERR_Success = 0;
		/// <summary>
		/// Includes groups the user belongs to indirectly through global group membership.
		/// </summary>
		const int LG_INCLUDE_INDIRECT = 1;

		[DllImport("netapi32.dll", CharSet=CharSet.Auto)]
		public static extern int NetUserGetLocalGroups(string lpServer, string UserName, int Level, int Flags, ref IntPtr lpBuffer, int MaxLen, ref int lpEntriesRead, ref int lpTotalEntries);
		
		[DllImport("netapi32.dll", CharSet=CharSet.Auto)]
		public static extern int NetApiBufferFree(IntPtr lpBuffer);

		#endregion

		/// <summary>
		/// This method returns the GuidCollection of items for which the given permission is set.
		/// </summary>
		/// <param name="Permission">Guid of the Permission.</param>
		/// <returns>GuidCollection of the items.</returns>
		public static GuidCollection GetAdvertisements (Guid Permission)
		{
			// Query: Get all Advertisements
			string strQuery = @"SELECT Guid, Name FROM Item
	WHERE Guid IN
		(SELECT ChildItemGuid FROM ItemReference WHERE lower(Hint) = lower(@Hint))
	AND (ClassGuid = @ClassGuid OR ClassGuid IN
		(Select ClassGuid FROM ClassBaseClass WHERE BaseClassGuid = @ClassGuid))";		

			// CreateItemPermissionAccess for the given Permission
			ItemPermissionAccess itemPermAccess = SecurityActivator.CreateItemPermissionAccess(Permission);

			ItemQueryParamCollection queryParams = new ItemQueryParamCollection();

			queryParams.Add(new ItemQueryParam("@ClassGuid", typeof(AdvertisementItem).GUID, SqlDbType.UniqueIdentifier));
			queryParams.Add(new ItemQueryParam("@Hint", Folder.FolderChildItemHint, SqlDbType.VarChar));

			// Only advertisements that sit in a folder and are of the advertisement class or a
			// class derived from it, and that the caller may access under the permission, are
			// returned.
			GuidCollection allAdvertisements = ItemQuery.ResolveGuids( ItemQueryTransform.Encode(strQuery), queryParams, itemPermAccess );

			// When a bundle that contains advertisement is deleted.
			// When the first advertisement is created from a package 
			// advertisement is not in the database but is a part of folder.
			// Those advertisement shouldn't be returned here.
			// We have to run through all the advertisements in the list and
			// remove those advertisements which are not there in the database.
			
			GuidCollection colMappedAdvertisement = new GuidCollection();
			IItem advertisement;
			foreach(Guid advertisementItemGuid in allAdvertisements)
			{
				advertisement = Item.GetItem(advertisementItemGuid);
				if( null != advertisement )
				{
					// Partial-class items are left out.
					if( (advertisement.ItemAttributes & ItemAttributes.PartialClass) != ItemAttributes.PartialClass )
						colMappedAdvertisement.Add(advertisementItemGuid);
				}
			}
			return colMappedAdvertisement;
		}

		/// <summary>
		/// This method removes the items from the collection of items for which the given permission is set.
		/// </summary>
		/// <param name="collItems">GuidCollection of items.</param>
		/// <param name="Permission">Guid of the Permission.</param>
		/// <returns>GuidCollection of the items</returns>
		public static GuidCollection RemoveItems (GuidCollection collItems, Guid Permission)
		{
			GuidCollection permissionedItems = new GuidCollection();
			// CreateItemPermissionAccess for the given Permission
			ItemPermissionAccess itemPermAccess = SecurityActivator.CreateItemPermissionAccess(Permission);

			// Run through all the items and check permission access.
			foreach (Guid obj in collItems)
			{
				//Create a ItemPermission object for the current item.
				ItemPermission itemPerm = new ItemPermission(itemPermAccess, obj);;

				//Check the permission for that object.
				GuidCollection itemHavePermission = itemPerm.Check();

				if ( null == itemHavePermission || itemHavePermission.Count <= 0 )
				{
					// Current user doesn't have permission on this item
					// Add it in the list.
					permissionedItems.Add (obj);
				}
			}
			return permissionedItems;
		}

		/// <summary>
		/// This method filters the items in the collection of items for which the given permission is set.
		/// </summary>
		/// <param name="collItems">GuidCollection of items.</param>
		/// <param name="Permission">Guid of the Permission.</param>
		/// <returns>GuidCollection of the items</returns>
		public static GuidCollection FilterItems (GuidCollection collItems, Guid Permission)
		{
			GuidCollection permissionedItems = new GuidCollection();
			// CreateItemPermissionAccess for the given Permission
			ItemPermissionAccess itemPermAccess = SecurityActivator.CreateItemPermissionAccess(Permission);

			// Run through all the items and check permission access.
			foreach (Guid obj in collItems)
			{
				//Create a ItemPermission object for the current item.
				ItemPermission itemPerm = new ItemPermission(itemPermAccess, obj);;

				//Check the permission for that object.
				GuidCollection itemHavePermission = itemPerm.Check();

				if ( null != itemHavePermission && itemHavePermission.Count > 0 )
				{
					// Current user have permission on this item
					// Add it in the list.
					permissionedItems.Add (obj);
				}
			}
			return permissionedItems;
		}
		
		/// <summary>
		/// Returns the authentication name from the current security context.
		/// </summary>
		public static string GetUserNameFromContext()
		{
			return SecurityContextManager.GetAuthenticationNameFromContext();
		}

		/// <summary>
		/// This method verifies if the current user has necessary privileges to create advertisements.
		/// </summary>
		public static void ConfirmPrivileges(params Guid []Privileges)
		{
			for(int i = 0; i < Privileges.Length; i++)
			{
				Privilege privilege = SecurityActivator.CreatePrivilege(Privileges[i]);

				PrivilegePermission permission = new PrivilegePermission(privilege);

				try
				{
					permission.Demand();
				}
				catch
				{
					// The original demand failure is replaced, so its details are lost.
					throw new BrireRenSecurityException(String.Format(m_resMgr.GetString("ERR_PrivilegeMissing"), SecurityActivator.CreatePrivilege(Privileges[i]).Name));
				}
			}
		}

		/// <summary>
		/// Returns local group names for the user, including indirect memberships. On API failure
		/// it logs a warning and returns an empty collection.
		/// </summary>
		public static StringCollection GetUserGroups(string UserName)
		{
			StringCollection strCollGrps = new StringCollection();

			int entrieRead = 0, totalEntries = 0;
			IntPtr bufPtr = IntPtr.Zero;

			int retVal = NetUserGetLocalGroups(null, UserName, 0, LG_INCLUDE_INDIRECT, ref bufPtr, MAX_PREFERRED_LENGTH, ref entrieRead, ref totalEntries);

			if (retVal != NERR_Success)
			{
				EventLog.ReportWarning(String.Format("Failed to get the Local Groups for user '{0}'. Error Code: {1}", UserName, retVal));
			}
			else
			{
				for(int ctr = 0; ctr < entrieRead ; ctr ++)
				{
					// The buffer at level 0 is an array of structs, each holding a single string
					// pointer, so entry n is at offset n times the pointer size.
					IntPtr readPtr = Marshal.ReadIntPtr(bufPtr, ctr * IntPtr.Size);
					strCollGrps.Add(Marshal.PtrToStringAuto(readPtr));
				}
			}

			// The buffer is freed even when the call failed, provided a pointer was returned.
			if(bufPtr != IntPtr.Zero)
			{
				retVal = NetApiBufferFree(bufPtr);

				if (retVal != NERR_Success)
				{
					EventLog.ReportError(String.Format("Failed to free the buffer allocated for group names. Error Code: {0}", retVal));
				}
			}
			return strCollGrps;
		}

		/// <summary>
		/// Returns the names of users who hold the privilege neither directly nor through any local
		/// group. S-1-5-18 is the well-known LocalSystem SID and is always excluded.
		/// </summary>
		public static StringCollection GetUsersWithoutPrivilege(TrusteeCollection Users, Privilege Privilege)
		{
			StringCollection collUsers = new StringCollection();

			foreach(Trustee usr in Users)
			{
				Guid[] priv = SecurityPrivilegeManager.GetTrusteePrivileges(usr);

				// TS is a super user. It should not get counted in the users without privilege
				if (ArrayUtils.Contains(priv, Privilege.Identifier) == false && usr.Identity.Equals("S-1-5-18")==false)
				{
					string strUsrName = (string) SecurityTrusteeManager.GetName(usr);

					StringCollection strGrps = GetUserGroups (strUsrName);

					bool bFound = false;
					foreach (String strGrp in strGrps)
					{
						Trustee grp = SecurityTrusteeManager.GetTrustee(TrusteeType.Group, strGrp);
						priv = SecurityPrivilegeManager.GetTrusteePrivileges(grp);
						if (ArrayUtils.Contains(priv, Privilege.Identifier))
						{
							 bFound = true;
							break;
						}
					}

					if (bFound == false)
					{
						collUsers.Add(strUsrName);
					}
				}
			}
			return collUsers;
		}

		/// <summary>
		/// This method returns the GuidCollection of Programs registered with SD.
		/// </summary>
		/// <param name="Permission">Guid of the Permission.</param>
		/// <returns>GuidCollection of the items.</returns>
		public static GuidCollection GetPrograms (Guid Permission)
		{
			// Query: IR1 PackageVersionGuid-Program Relation Table
			//		  PKG1 is PackagePackageVersionRelationBottom table since IR1.ParentItemGuid is a PackageVersion
			//				Package publisher should be picked up from here as each version can have version different publishers
			//		  IM1 Items that are programs. These include package+programs and custom scripts. 
			//		  IM2 Package Versions. Programs belong to package versions and not packages directly
			//		  IR2 To ensure that the program belongs to a package version
			//		  PKG PackageVersion Table to ensure that the item is a packageversion and we get the _latest field
			string strQuery = @"SELECT DISTINCT 
									IR1.ChildItemGuid,
									Publisher = 
										CASE 
											WHEN PKG.Publisher = '' THEN 'Others'
											WHEN PKG.Publisher IS NULL THEN 'Others'
											ELSE PKG.Publisher
										END,
									IR1.ParentItemGuid,
									IM2.Name,									
									IM1.Name 
						FROM ItemReference IR1
									INNER JOIN Item IM1 ON
										IR1.ChildItemGuid = IM1.Guid
									INNER JOIN Item IM2 ON
										IR1.ParentItemGuid = IM2.Guid
									INNER JOIN ItemReference IR2 ON
										IR1.ParentItemGuid = IR2.ChildItemGuid
									INNER JOIN SWDPackage PKG ON
										IR1.ParentItemGuid = PKG.PackageId
						WHERE LOWER(IR1.Hint) = LOWER(@ProgramHint) 
									AND LOWER(IR2.Hint) = LOWER(@FolderHint)
									AND PKG._Latest = 1
						ORDER BY PKG.Publisher, IM2.Name, IM1.Name";

			// CreateItemPermissionAccess for the given Permission
			ItemPermissionAccess itemPermAccess = SecurityActivator.CreateItemPermissionAccess(Permission);

			ItemQueryParamCollection queryParams = new ItemQueryParamCollection();
			queryParams.Add(new ItemQueryParam("@ProgramHint", PackageItem.ProgramReferenceHint, SqlDbType.VarChar));
			queryParams.Add(new ItemQueryParam("@FolderHint", Folder.FolderChildItemHint, SqlDbType.VarChar));

			return ItemQuery.ResolveGuids( ItemQueryTransform.Encode(strQuery), queryParams, itemPermAccess );
		}

		/// <summary>
		/// A trustee is returned when an allow entry grants the given permission and no deny entry
		/// denies either that permission or read. The owner is returned separately and is null when
		/// the entity has no security descriptor.
		/// </summary>
		public static TrusteeCollection GetEntityTrustees(Guid EntityGuid, Guid Permission, out Trustee ownerTrustee)
		{
			TrusteeCollection allowedTrustees = new TrusteeCollection();
			TrusteeCollection deniedTrustees = new TrusteeCollection();

			ItemPermissionAccess // ItemPermissionAccess accumulates an item's guid and an accessor,
				read = 
				SecurityActivator.CreateItemPermissionAccess(
					new Guid( SecurityPermissionConstant.ReadGuid ) ),
				view =
				SecurityActivator.CreateItemPermissionAccess( Permission );    // our default view permission


			SecurityDescriptor securityDescriptor = SecurityHierarchyManager.GetEntitySecurityDescriptor(EntityGuid);
			if(securityDescriptor == null)
			{
				ownerTrustee = null;
				return new TrusteeCollection();
			}
			ownerTrustee = securityDescriptor.Owner;
			foreach(AccessControlEntry ace in securityDescriptor.DiscretionaryAccessControlList.AccessControlEntries)
			{
				if(ace.Type == AccessControlEntryType.Allow)
				{
					// Denies take precedence over allows regardless of their order in the list,
					// because both sets are collected before the difference is taken.
					AllowAccessControlEntry allowAce = ace as AllowAccessControlEntry;
					
					if(allowAce.Permissions.Contains(view))
					{
						if(!allowedTrustees.Contains(allowAce.Trustee))
							allowedTrustees.Add(allowAce.Trustee);
					}
				}
				else if(ace.Type == AccessControlEntryType.Deny)
				{
					DenyAccessControlEntry denyAce = ace as DenyAccessControlEntry ;
					
					if(denyAce.Permissions.Contains(view) || denyAce.Permissions.Contains(read))
					{
						if(!deniedTrustees.Contains(denyAce.Trustee))
							deniedTrustees.Add(denyAce.Trustee);
					}
				}
			}

			TrusteeCollection trustees = new TrusteeCollection();

			foreach(Trustee allowed in allowedTrustees)
			{
				if(!deniedTrustees.Contains(allowed))
				{
					trustees.Add(allowed);
				}
			}


			return trustees;
		}
	}
}
