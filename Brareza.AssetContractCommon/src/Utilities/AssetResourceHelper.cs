/*
 * Answers resource type hierarchy questions through UtilitiesDAL and files newly created resources
 * into a per-user scope collection. IsBasedOnType is built on GetResourceSubTypes.
 * AssignNewResourceToScopeCollection looks, under a fixed scope set, for a collection named after
 * the current user that the user owns and can write. If none exists, it creates one, adds the
 * resource, and registers the collection under the service account's security context.
 */
using System;
using Brareza.NS;
using Brareza.Common;
using Brareza.NS.Security;
using Brareza.AssetContractCommon.DataAccessLayer;
using Brareza.AssetContractCommon.Utilities.DataAccessLayer;
using Brareza.NS.DataAccessLayer;
using Brareza.NS.ItemManagement;
using Brareza.NS.ResourceManagement;
using Brareza.NS.Scoping;
using Brareza.Resource;
using Brareza.Database.DataAccessLayer;
using Brareza.NS.Utilities;
using Brareza.NS.StandardItems.Collection.Scoping;

namespace Brareza.AssetContractCommon.Utilities
{
	/// <summary>
	/// This class finds resource subtypes ie
	/// all resourcetypes derived from a base type,
	/// finds ResourceTypeGuid for configuration items (ci),
	/// does a check to see if a particular type is derived from a base type
	/// </summary>
	public sealed class AssetResourceHelper
	{
		public static GuidCollection GetResourceSubTypes(Guid resourceTypeGuid)
		{
            return DataAccessLayer<UtilitiesDAL>.Instance.spCMDB_GetInheritedResTypesByBaseType(resourceTypeGuid);
		}
		
		/// <summary>
		/// Copies the ResourceTypeGuid of each returned row into a new collection. An empty
		/// recordset yields an empty collection.
		/// </summary>
		public static GuidCollection GetCiTypes()
		{
			GuidCollection ciGuidCollection = new GuidCollection();
            TypedRecordset<CiResTypeRow> tr = DataAccessLayer<UtilitiesDAL>.Instance.spp_CMDB_GetCiTypes();
            foreach(CiResTypeRow ciResTypeRow in tr)
 			{
				ciGuidCollection.Add(ciResTypeRow.ResourceTypeGuid);
			}
			return ciGuidCollection;
		}
		
		/// <summary>
		/// True only if the check type appears in the collection returned for the base. Whether a
		/// type counts as based on itself depends on whether that collection includes the base.
		/// </summary>
		public static bool IsBasedOnType(Guid resTypeGuidToCheck, Guid baseResTypeGuid)
		{
			return GetResourceSubTypes(baseResTypeGuid).Contains(resTypeGuidToCheck);
		}

        public static void AssignNewResourceToScopeCollection(ResourceItem tempItem)
        {
            try
            {
                bool added = false;
                string currentAuthenticationName = SecurityContextManager.GetAuthenticationNameFromContext();
                Trustee currentTrustee = SecurityTrusteeManager.GetTrustee(currentAuthenticationName);
                ItemPermissionAccess baseWritePermission = SecurityPermissionManager.GetPermission(SecurityPermissionConstant.Write);
                // If this item is missing or is not a ScopeSet, the loop below throws
                // NullReferenceException, which the catch at the end wraps and rethrows.
                ScopeSet scopeSetOrg = Item.GetItem(GeneralConstants.constUserCreatedResourcesOrgView, ItemLoadFlags.Writeable | ItemLoadFlags.NoCache) as ScopeSet;
                foreach (ScopeCollection scopeCollection in scopeSetOrg.Children)
                {
                    // Names are compared case-insensitively. A collection is used only if the
                    // current trustee owns it and the Write demand on its SecurityGuid succeeds;
                    // otherwise the search moves on.
                    if (scopeCollection != null
                        && String.Compare(scopeCollection.Name, currentAuthenticationName, true) == 0)
                    {
                        SecurityDescriptor securityDescriptor = SecurityHierarchyManager.GetEntitySecurityDescriptor(scopeCollection.Guid);
                        bool currentTrusteeCanWrite = SecurityCache.Demand(scopeCollection.SecurityGuid, SecurityPermissionConstant.Write);
                        if (securityDescriptor.Owner.Identity == currentTrustee.Identity && currentTrusteeCanWrite)
                        {
                            // Reloaded by Guid with Writeable so the new item can be added and
                            // saved. The break stops at the first collection that qualifies.
                            ScopeCollection trusteeScopeCollection = Item.GetItem(scopeCollection.Guid, ItemLoadFlags.Writeable) as ScopeCollection;
                            trusteeScopeCollection.Add(tempItem);
                            trusteeScopeCollection.Save();
                            added = true;
                            break;
                        }
                    }
                }
                // Reached when no owned, writable collection exists, including when one with the
                // user's name exists but belongs to someone else. In that case a second collection
                // with the same name is created.
                if (!added)
                {
                    // The collection is constructed with scopeSetOrg as its constructor argument
                    // and then created under the product Guid.
                    ScopeCollection trusteeScopeCollection = (ScopeCollection)Item.CreateInstance(typeof(ScopeCollection).GUID, new object[] { scopeSetOrg });
                    trusteeScopeCollection.Create(AssetContractCommonConstants.CMDBProductGuid);
                    //invalidate this trustee's cached security privileges
                    SecurityCache.InvalidateTrustee(currentTrustee.Identity);
                    InvalidatingSecurityCacheHack spinner = new InvalidatingSecurityCacheHack();
                    Brareza.GroupCommunications.Channel nsChannel = Server.GetNSChannel();
                    nsChannel.SendObject(spinner);

                    // Naming the collection after the authentication name lets later calls find it
                    // through the name match above. BuiltIn is OR-ed in, so attributes already set
                    // are kept.
                    trusteeScopeCollection.Name = currentAuthenticationName;
                    trusteeScopeCollection.Add(tempItem);
                    trusteeScopeCollection.ItemAttributes |= ItemAttributes.BuiltIn;
                    trusteeScopeCollection.Save();

                    // The caller's raw context is saved and freed, and the service account's
                    // context is set in its place. The finally block frees that service context
                    // and restores the caller's data even if Save throws; without it, later code
                    // would keep running with service-account rights.
                    using (ImpersonationContext context = Impersonate.ImpersonateAsSvc())
                    {
                        byte[] callerContextData = SecurityContextManager.GetRawContextData();
                        try
                        {
                            SecurityContextManager.FreeContextData(); //get rid of whatever impersonation context we had
                            SecurityContextManager.SetContextData(); //set svcAccount ctx

                            //add privileges for this Trustee on the Console.ResourceView
                            ScopeSet scopeSet = Item.GetItem(GeneralConstants.constUserCreatedResourcesOrgView, ItemLoadFlags.Writeable | ItemLoadFlags.NoCache) as ScopeSet;
                            scopeSet.Add(trusteeScopeCollection, (IScopeCollection)null);

                            scopeSet.Save();
                        }
                        finally
                        {
                            SecurityContextManager.FreeContextData(); //get rid of svcContext
                            SecurityContextManager.SetRawContextData(callerContextData);
                        }
                    }
                }
            }
            catch (Exception exp)
            {
                // Every failure is rethrown as a plain Exception with the same message. The
                // original exception and its stack trace are kept as InnerException.
                throw new Exception(exp.Message, exp);
            }
        }
	}
}
