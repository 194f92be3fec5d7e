/*
 * Assigns a set of owner resources to a set of fixed asset items and reports the outcome as
 * localized status messages. CheckSecurity is a separate gate that either returns true or throws.
 * CommitChanges loads the assets, has ValidateOwners confirm that every owner has the same
 * resource type, then sets and saves the owners on each fixed asset. It tallies successes and
 * failures into the message list. A mixed-type owner list raises DifferingOwnerResourceTypes,
 * which CommitChanges catches and turns into an error message.
 */
using System;
using System.Security;
using System.Data;
using System.Text;
using System.Collections.Generic;
using System.Collections;
using System.Resources;
using System.Runtime.InteropServices;

using Brareza.Common;
using Brareza.DotNetLib.Collections;
using Brareza.TaskManagement;
using Brareza.TaskManagement.UI;
using Brareza.Resource.StandardResources;
using Brareza.NS.ResourceManagement;
using Brareza.NS.ItemManagement;
using Brareza.NS.Utilities;
using Brareza.WebControls;
using Brareza.TaskManagement.Data;
using Brareza.AssetContractCommon;
using Brareza.AssetContractCommon.Operation;
using Brareza.AssetContractCommon.Operation.PresentationAttributes;
using Brareza.NS.Security;
using Brareza.AssetContractCommon.Utilities;
using Brareza.NS.Logging;
using Brareza.Resource;
using Brareza.AssetContractCommon.Operation.DisplayType;




namespace Brareza.AssetContractCommon.Operation.ItemActions
{
    /// <summary>
    /// Thrown by ValidateOwners when the selected owners have more than one resource type;
    /// CommitChanges catches it by this type so it can report a dedicated localized message instead
    /// of the generic one.
    /// </summary>
    public class DifferingOwnerResourceTypes : ArgumentException
    {
        public DifferingOwnerResourceTypes(string msg) : base(msg) {}
    }

    [Guid("59bb4b19-e1f9-4e0e-988f-4ea6c6ae579b")]
    public class AssignAssetsOwners
    {
        [GuidAttribute("923759ff-50e8-4257-95d2-2d72043ae064")]
        protected class AssignAssetsOwnersStrings : BrarezaResourceManager
        {
            public AssignAssetsOwnersStrings() : base(typeof(AssignAssetsOwners)) { }
            public string EXCEPTIONOCCURED { get { return GetString("exceptionoccured"); } }
            public string LABELHEADINGMULTIPLE { get { return GetString("labelheadingmultiple"); } }
            public string TITLE { get { return GetString("title"); } }
            public string LABELACTIONPROMPTSINGLE { get { return GetString("labelactionpromptsingle"); } }
            public string LABALACTIONPROMPTMULTIPLE { get { return GetString("labalactionpromptmultiple"); } }
            public string MESSAGE_MULTIPLE_OWNERS { get { return GetString("message_multiple_owners"); } }
            public string MESSAGE_SUCCESS { get { return GetString("message_success"); } }
            public string ERRORUNABLETORETRIEVEITEMS {get { return GetString("errorunabletoretrieveitems"); } }
            public string MESSAGE_ERROR_DETAIL { get { return GetString("message_error_detail"); } }
            public string ERRORNORESOURCESELECTED { get { return GetString("errornoresourceselected"); } }
            public string DSHEADINGSINGLE1 { get { return GetString("dsheadingsingle1"); } }
            public string MESSAGE_ERROR_SINGLE_OWNER { get { return GetString("message_error_single_owner"); } }
            public string ERRORNOOBJECTS { get { return GetString("errornoobjects"); } }
            public string CHKSETOWNERSHIPRECUSIVELY_TEXT { get { return GetString("chksetownershiprecusively_text"); } }
            public string LABELHEADINGSINGLE { get { return GetString("labelheadingsingle"); } }
            public string DSHEADINGMULTIPLE1 { get { return GetString("dsheadingmultiple1"); } }
            public string MESSAGE_ERROR { get { return GetString("message_error"); } }
            public string LOCATION { get { return GetString("location"); } }
            public string DEFAULTMODIFIERS { get { return GetString("defaultmodifiers"); } }
            public string TEXT_MORE { get { return GetString("text_more"); } }
            public string WARNING_MSG { get { return GetString("WarningMessage"); } }
        }

        /// <summary>
        /// One static instance serves every call; each string property looks up its key at the
        /// moment it is read.
        /// </summary>
        protected static AssignAssetsOwnersStrings resMgr = new AssignAssetsOwnersStrings();

        /// <summary>
        /// Returns true or throws PermissionViolation with a localized message, so a caller never
        /// receives false.
        /// </summary>
        public static bool CheckSecurity(
            GuidCollection Assets, 
            GuidCollection Owners, 
            bool SetOwnershipRecursive,
            System.Collections.Generic.IList<string> UserRoles)
        {
            if(!SecurityHelper.CheckPermission(Assets, SecurityPermissionConstant.Write, UserRoles))
            {
                throw new PermissionViolation(resMgr.GetString("Unauthorisedmsg"));
            }

            return true;
        }

         /// <summary>
         /// Returns true only when at least one asset was saved and no error detail was recorded;
         /// Msgs is always replaced with a new list, even when an exception ends the call.
         /// </summary>
         public static bool CommitChanges(
            GuidCollection Assets, 
            GuidCollection Owners, 
            bool SetOwnershipRecursive,
            out List<StatusMsg> Msgs)
        {
            Msgs = new List<StatusMsg>();
            try
            {
           
                // Get the owner(s)
                // Check that all the owners are the same type

                // Assign owner(s) to each asset
                ItemCollection AssetItems = null;
                FixedAssetResource item = null;
                bool anySet = false;
                System.Text.StringBuilder errorDetails = new System.Text.StringBuilder();
                int successCount = 0;
                int failureCount = 0;
                Item.GetItem(AssetContractCommonConstants.AssetContractGlobalSettingsItemGuid, ItemLoadFlags.NoCache);
                // Assets are loaded and owners validated only when owners were given; with an
                // empty Owners collection AssetItems stays null and control goes to the else
                // branch.
                if (Owners.Count > 0)
                {
                    AssetItems = GeneralUtilities.GetItemsWithMaxAccess(Assets);
                    ValidateOwners(Owners);
                }
                GuidCollection colAssignedAssets = new GuidCollection();
                // Whenever owners were given, this condition is true and the loop runs.
                if ((AssetItems != null && AssetItems.GetLength() > 0) || Owners.Count != 0)
                {
                    foreach (ResourceItem resourceItem in AssetItems)
                    {
                        // A loaded item that is not a FixedAssetResource skips the try block and
                        // is counted as a failure with the no-objects message.
                        item = resourceItem as FixedAssetResource;
                        if (item != null)
                        {
                            try
                            {
                                // A throw from SetOwners or Save fails only this asset and the
                                // loop moves on. For example, with three assets where the second
                                // throws, successCount ends at 2 and failureCount at 1.
                                PercentageOwnershipHelpers.SetOwners(item, Owners, SetOwnershipRecursive);
                                item.Save();
                                colAssignedAssets.Add(item.Guid);
                                #region Assign owners to associated assets with assets that had ownership assigned
                                if (SetOwnershipRecursive)
                                {
                                    // For recursive assignment, the guids of fixed assets
                                    // associated with this asset are gathered and added to
                                    // colAssignedAssets alongside the asset itself.
                                    GuidCollection recursiveAssetCollection = GeneralHelpers.GetResourceAssociations(AssetConstants.constFixedAssetFixedAssetAssocTypeGuid, item.Guid, true);
                                    if (recursiveAssetCollection != null && recursiveAssetCollection.Count > 0)
                                    {
                                        colAssignedAssets.AddRange(recursiveAssetCollection);
                                    }
                                }
                                #endregion

                                successCount++;
                                continue;
                            }
                            catch (Exception ex)
                            {
                                failureCount++;
                                errorDetails.Append(string.Format(resMgr.MESSAGE_ERROR_DETAIL, item.Name, ex.Message));
                                continue;
                            }
                        }
                        failureCount++;
                        errorDetails.Append(string.Format(resMgr.MESSAGE_ERROR_DETAIL, resourceItem.Name, resMgr.ERRORNOOBJECTS));
                    }
                }
                else
                {
                    if (AssetItems != null)
                    {
                        errorDetails.Append(string.Format(resMgr.MESSAGE_ERROR_DETAIL, AssetItems.GetType().Name, resMgr.ERRORUNABLETORETRIEVEITEMS));
                    }
                    else
                    {
                        // Reached when no owners were selected; every requested asset is then
                        // counted as a failure.
                        errorDetails.Append(resMgr.ERRORNORESOURCESELECTED);
                    }
                    failureCount = Assets.Count;
                }
                if (successCount > 0)
                {
                    // Success is reported against the requested asset count rather than the loaded
                    // count. For example, 2 saved out of 3 requested gives 2 and 3 as the format
                    // arguments.
                    Msgs.Add(new StatusMsg(StatusType.Success, string.Format(resMgr.MESSAGE_SUCCESS, successCount.ToString(), Assets.Count.ToString())));
                    anySet = true;
                }
                if (errorDetails.Length > 0)
                {
                    Msgs.Add(new StatusMsg(StatusType.Error, string.Format(resMgr.MESSAGE_ERROR, failureCount) + errorDetails.ToString()));
                    // Any recorded error detail overrides success. A partial success adds both a
                    // success and an error message but returns false.
                    anySet = false;
                }
                return anySet;
            }
            catch(DifferingOwnerResourceTypes ex) 
            {
                EventLog.ReportError(ex.ToString(), "Assign Assets Owners");
                Msgs.Add(new StatusMsg(StatusType.Error,resMgr.GetString("Differing_ResourceType")));
                return false;
            }
            catch (Exception ex)
            {
                EventLog.ReportError(ex.ToString(), "Assign Assets Owners");
                Msgs.Add(new StatusMsg(StatusType.Error, resMgr.EXCEPTIONOCCURED));
                return false;
            }
        }

        /// <summary>
        /// Each owner's resource type is compared with the previous owner's; Guid.Empty marks that
        /// no owner has been seen yet, so the first owner only sets the type. For example, user,
        /// user, department throws at the third owner. An empty selection does nothing.
        /// </summary>
        private static void ValidateOwners(GuidCollection SelectedOwners)
        {
            ItemCollection OwnerItems = Item.GetItems(SelectedOwners);
            System.Guid guidType = Guid.Empty;

            foreach (ResourceItem item in OwnerItems)
            {
                if (guidType != item.ResourceTypeGuid && guidType!=Guid.Empty)
                {
                    throw new DifferingOwnerResourceTypes("Owners can only be users or departments not the 2");
                }
                guidType = item.ResourceTypeGuid;
            }
        }

    }
}
