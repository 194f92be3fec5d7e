/*
 * Moves assets to a location through a stored procedure and turns the outcome into status messages
 * for the user. CommitChangesInternal checks that a location and at least one asset were given,
 * then hands the list to SetAssetsLocation. That method first checks that the target is of a
 * location type. Then, asset by asset, it checks the asset's type, calls the procedure, audits and
 * commits inside a database context of its own. Failures on single assets are gathered in a shared
 * StringBuilder so the loop goes on, while a type mismatch aborts the run. CheckSecurity works on
 * its own: it demands write permission on the assets and read permission on the location, and
 * throws on refusal.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text;
using Brareza.Common;
using Brareza.NS.ItemManagement;
using Brareza.NS.Logging;
using Brareza.NS.ResourceManagement;
using Brareza.NS.ResourceManagement.Database;
using Brareza.NS.Security;
using Brareza.NS.Utilities;
using Brareza.AssetContractCommon.Operation.Controls;
using Brareza.AssetContractCommon.Utilities;
using Brareza.DotNetLib;
using Brareza.TaskManagement.UI;
using Brareza.TaskManagement.UI.Attributes;
using Brareza.WebControls;
using Brareza.AssetContractCommon.Controls.Pickers;
using Brareza.AssetContractCommon.Exceptions;
using Brareza.AssetContractCommon.DataAccessLayer;
using Brareza.NS.DataAccessLayer;

namespace Brareza.AssetContractCommon.Operation.ItemActions
{
    /// <summary>
    /// Summary description for Assign assets to location.
    /// </summary>
    [Guid("c039183b-db65-4f13-abb4-97c351f46783")]
    public class AssignAssetToLocation
    {
        /// <summary>
        /// Returns how many assets passed the stored procedure call; text for each asset that
        /// failed is appended to oErrMsg for the caller to report.
        /// </summary>
        private static int SetAssetsLocation(GuidCollection resourceItemGuids, bool moveAssociatedAssets, Guid assetLocation, StringBuilder oErrMsg)
        {
            int succeededRequests = 0;
            // One-slot collection passed to InvalidResourceItem: it holds the location type guid
            // for the location check, and before each asset check its slot is overwritten with the
            // asset type guid.
            GuidCollectionUnique requestGuids = new GuidCollectionUnique();
            requestGuids.Add(GeneralConstants.constLocationTypeGuid);
            Guid resourceType = Brareza.NS.ResourceManagement.Resource.GetResourceType(assetLocation);
            // The location is checked before any asset, so a target that is not based on the
            // location type throws before anything is written.
            if (!ResourceModelHelpers.IsBaseOf(GeneralConstants.constLocationTypeGuid,
                        resourceType))
            {
                throw new InvalidResourceItem(requestGuids);
            }
            foreach (Guid guid in resourceItemGuids)
            {
                requestGuids[0] = AssetConstants.constAssetTypeGuid;
                resourceType = Brareza.NS.ResourceManagement.Resource.GetResourceType(guid);
                if (!ResourceModelHelpers.IsBaseOf(AssetConstants.constAssetTypeGuid,
                            resourceType))
                {
                    // Throwing here leaves the loop; assets handled earlier were already committed
                    // in their own contexts and are not undone here.
                    throw new InvalidResourceItem(requestGuids);
                }
                try
                {
                    // Each asset is written, audited and committed in its own context, so one
                    // asset's exception does not prevent the next asset's commit.
                    using (ResourceDatabaseContext oContext = ResourceDatabaseContext.GetContext(true))
                    {
                        // moveAssociatedAssets is passed straight to the stored procedure.
                        DataAccessLayer<AssignAssetsToLocationDAL>.Instance.spSetAssetLocation(guid, assetLocation, moveAssociatedAssets);
                        succeededRequests++;
                        //Replicate the changes in the audit trail
                        oContext.AuditResourceChanges(guid);
                        oContext.Commit();
                    }
                }
                catch (Exception ex)
                {
                    // Errors from the procedure, the audit or the commit are recorded with the
                    // asset's name and the exception message and logged, and the loop goes on with
                    // the next asset.
                    oErrMsg.Append(string.Format(
                                       resMgr.MESSAGE_ERROR_DETAIL
                                       , Item.GetName(guid)
                                       , ex.Message));
                    EventLog.ReportException("SetAssetsLocation:", ex);
                }
            }
            return succeededRequests;
        }

        /// <summary>
        /// Commit the changes to the database and report the outcome as status messages
        /// for the user.
        /// </summary>
        /// <param name="CurrentAssets">The assets to move</param>
        /// <param name="SelectedLocation">The location the assets are moved to</param>
        /// <param name="IncludeAssociatedAssets">Whether associated assets are moved as well</param>
        /// <param name="Msgs">Messages that are generated (feedback for the user)</param>
        /// <returns>true when succesfull to the DB, false when exceptions occured</returns>
        public static bool CommitChangesInternal(GuidCollection CurrentAssets, Guid SelectedLocation, bool IncludeAssociatedAssets, out List<StatusMsg> Msgs)
        {
            // Msgs is created before the try, so the caller gets a list even when an exception is
            // caught below.
            Msgs = new List<StatusMsg>();
            try
            {
                StringBuilder oErrMsg = new StringBuilder();
                int updatedAssetsCount = 0;
                Guid selectedLocation = System.Guid.Empty;
                GuidCollection tempAssetGuids = CurrentAssets;
                // An empty location or an empty asset list writes nothing and yields only the
                // ERRORNORESOURCESELECTED error; a null CurrentAssets throws here and ends in the
                // EXCEPTIONOCCURED message.
                if (SelectedLocation != System.Guid.Empty && CurrentAssets.Count > 0)
                {
                    selectedLocation = SelectedLocation;
                    if (tempAssetGuids.Count != 0)
                    {
                        updatedAssetsCount = SetAssetsLocation(tempAssetGuids, IncludeAssociatedAssets, selectedLocation, oErrMsg);
                        GuidCollection allResources = new GuidCollection();
                        allResources = tempAssetGuids.Copy();
                        // collect the associated fixed assets
                        if (IncludeAssociatedAssets)
                        {
                            foreach (Guid fixedAsset in tempAssetGuids)
                            {
                                GuidCollection associatedArray = GeneralHelpers.GetResourceAssociations(AssetConstants.constFixedAssetFixedAssetAssocTypeGuid, fixedAsset, true);
                                if (associatedArray != null && associatedArray.Count > 0)
                                {
                                    allResources.AddRange(associatedArray);
                                }
                            }
                        }
                    }
                    else
                    {
                        oErrMsg.Append(resMgr.ERRORNORESOURCESELECTED);
                    }
                }
                else
                {
                    oErrMsg.Append(resMgr.ERRORNORESOURCESELECTED);
                }
                // Success wording depends on IncludeAssociatedAssets; both forms take the moved
                // count and the requested count, so with 5 assets of which 3 moved they get "3"
                // and "5".
                if (updatedAssetsCount > 0)
                {
                    if (IncludeAssociatedAssets)
                        Msgs.Add(new StatusMsg(StatusType.Success, string.Format(
                                                   resMgr.MESSAGE_SUCCESS_ASSOC_ASSETS
                                                   , updatedAssetsCount.ToString(), tempAssetGuids.Count.ToString())));
                    else
                        Msgs.Add(new StatusMsg(StatusType.Success, string.Format(
                                                   resMgr.MESSAGE_SUCCESS
                                                   , updatedAssetsCount.ToString(), tempAssetGuids.Count.ToString())));
                }
                // The error text gets the number of assets not moved, 5 − 3 = 2 in that example,
                // followed by the collected per-asset details.
                if (oErrMsg.Length > 0)
                {
                    Msgs.Add(new StatusMsg(StatusType.Error, string.Format(
                                               resMgr.MESSAGE_ERROR,
                                               (tempAssetGuids.Count - updatedAssetsCount)) + oErrMsg.ToString()));
                }
                // true only means no exception escaped; assets that failed one by one show up
                // solely as the error message in Msgs.
                return true;
            }
            catch (InvalidResourceItem iEx)
            {
                // A type mismatch from SetAssetsLocation ends here before any status message was
                // built, so Msgs holds only the InvalidResourceType error.
                EventLog.ReportError(iEx.ToString(), "Assign Asset to Location");
                Msgs.Add(new StatusMsg(StatusType.Error, resMgr.GetString("InvalidResourceType")));
                return false;
            }
            catch (Exception ex)
            {
                EventLog.ReportError(ex.ToString(), "Assign Asset to Location");
                Msgs.Add(new StatusMsg(StatusType.Error, resMgr.EXCEPTIONOCCURED));
                return false;
            }
        }

        /// <summary>
        /// Never returns false: either both checks pass or PermissionViolation is thrown, with the
        /// assets checked before the location and both judged against UserRoles.
        /// </summary>
        public static bool CheckSecurity(GuidCollection CurrentAssets, Guid SelectedLocation, bool IncludeAssociatedAssets, IList<string> UserRoles)
        {
            // check permissions
            if (!SecurityHelper.CheckPermission(CurrentAssets,
                                                SecurityPermissionConstant.Write,
                                                UserRoles))
            {
                throw new PermissionViolation(resMgr.GetString("Unauthorisedmsg"));
            }

            if (!SecurityHelper.CheckPermission(SelectedLocation,
                                                SecurityPermissionConstant.Read,
                                                UserRoles))
            {
                throw new PermissionViolation(resMgr.GetString("Unauthorisedmsg"));
            }
            return true;
        }

        /// <summary>
        /// Static, so the static methods of this class share one string table instance.
        /// </summary>
        protected static AssignAssetsToLocationTaskStrings resMgr = new AssignAssetsToLocationTaskStrings();


        /// <summary>
        /// The strings for this operation
        /// </summary>
        [Guid("eea13287-32c0-42bd-aa9a-6be71ba71b00")]
        protected class AssignAssetsToLocationTaskStrings : BrarezaResourceManager
        {
            /// <summary>
            /// Each property looks up its key at call time, so the text follows the resource
            /// table's current culture handling in BrarezaResourceManager.
            /// </summary>
            public string EXCEPTIONOCCURED
            {
                get { return GetString("exceptionOccured"); }
            }
            public string STRINGLOCALIZATION_DEFAULTMODIFIERS
            {
                get { return GetString("stringlocalization_defaultmodifiers"); }
            }
            public string STRINGLOCALIZATION_LOCATION
            {
                get { return GetString("stringlocalization_location"); }
            }
            public string MESSAGE_ERROR
            {
                get { return GetString("message_error"); }
            }
            public string MESSAGE_SUCCESS
            {
                get { return GetString("message_success"); }
            }
            public string MESSAGE_SUCCESS_ASSOC_ASSETS
            {
                get { return GetString("message_success_assoc_assets"); }
            }
            public string DSHEADINGMULTIPLE1
            {
                get { return GetString("dsheadingmultiple1"); }
            }
            public string ERRORNOOBJECTS
            {
                get { return GetString("errornoobjects"); }
            }
            public string DSHEADINGSINGLE1
            {
                get { return GetString("dsheadingsingle1"); }
            }
            public string ERRORNORESOURCESELECTED
            {
                get { return GetString("errornoresourceselected"); }
            }
            public string MESSAGE_ERROR_DETAIL
            {
                get { return GetString("message_error_detail"); }
            }
            public string LABELACTIONPROMPTMULTIPLE
            {
                get { return GetString("labelactionpromptmultiple"); }
            }
            public string LABELHEADINGSINGLE
            {
                get { return GetString("labelheadingsingle"); }
            }
            public string LABELACTIONPROMPTSINGLE
            {
                get { return GetString("labelactionpromptsingle"); }
            }
            public string TITLE
            {
                get { return GetString("title"); }
            }
            public string ERRORUNABLETORETRIEVEITEMS
            {
                get { return GetString("errorunabletoretrieveitems"); }
            }
            public string LABELHEADINGMULTIPLE
            {
                get { return GetString("labelheadingmultiple"); }
            }
            public string MOVE_ASSOCIATED_ASSETS
            {
                get { return GetString("move_associated_assets"); }
            }
            public string ERRORSELECTIONMUSTBEDIFFERENT
            {
                get { return GetString("errorselectionmustbedifferent"); }
            }

            /// <summary>
            /// The table is bound to the AssignAssetToLocation type, not to this nested class.
            /// </summary>
            public AssignAssetsToLocationTaskStrings() : base(typeof(AssignAssetToLocation))
            {
            }
        }
    }
}
