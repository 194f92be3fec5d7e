/*
 * Applies asset state changes to resource items. CommitChangesInternal removes duplicate Guids,
 * loads the items and sets each one's state association. It then writes the state-specific fields
 * into the Inv_Accounting_Information table and optionally removes attached asset, cost center,
 * location and owner links. Only assets whose removals all succeeded are saved, and the method
 * returns localized status messages. SetAssetState instead sets the AssetState property on each
 * fixed asset and saves it. CheckSecurity throws unless the roles hold write permission on the
 * assets. All messages come from one static resource manager keyed to this class.
 */
using System;
using System.Data;
using Brareza.Common;
using Brareza.WebControls;
using Brareza.NS.Logging;
using Brareza.NS.ItemManagement;
using Brareza.Resource;
using Brareza.Resource.StandardResources;
using System.Collections.Generic;
using Brareza.NS;
using Brareza.TaskManagement;
using Brareza.AssetContractCommon.Utilities;
using System.Resources;
using System.Text;
using Brareza.NS.Utilities;
using Brareza.NS.Security;
using System.Reflection;
using System.Collections;
using System.Runtime.InteropServices;

namespace Brareza.AssetContractCommon.Operation.ItemActions
{
    /// <summary>
    /// Summary description for AssetStateItemActionsCommon.
    /// </summary>
    [Guid("6876d010-a2e2-4ea6-a256-359aced65661")]   
    public class AssetStateItemActionsCommon
    {
         /// <summary>
         /// Returns false only when something outside the per-asset loop fails, such as
         /// deduplicating or loading the items. A failure on one asset is counted, its name and
         /// message are appended to errorMsg, and the loop goes on. Only the fields of the chosen
         /// state are written, so for a state Guid outside the five checked ones, just the
         /// association and the removals apply.
         /// </summary>
         static public bool CommitChangesInternal(GuidCollection Assets, DateTime DisposalDate, double CashFromDisposal, String DisposalReason
            , string StockRoomDetails, bool Reserved, DateTime DateOfReservation
            , DateTime DateDiscoveredMissing
            , DateTime DateOfReturn, string TrackingNumber
            , string RMANumber, DateTime ReturnDate, string WorkOrder
            , bool RemoveAttachedAsset, bool RemoveOwner, bool RemoveCostCenter
            , bool RemoveLocation
            , Guid AssetStateGuid, out List<StatusMsg> Msgs)
        {
            // Assigned first, so the out parameter is set on every return path, including the
            // outer catch.
            Msgs = new List<StatusMsg>();
            try
            {
                StringBuilder errorMsg = new StringBuilder();
                int assetCountSuccess = 0;
                int assetCountError = 0;
                GuidCollection assetList = new GuidCollection();                
                //remove duplicate                
                foreach (Guid item in Assets)
                {
                    try
                    {
                        if (!assetList.Contains(item))
                        {
                            assetList.Add(item);
                        }
                    }
                    catch
                    {
                        // Any exception while checking or adding a Guid becomes
                        // InvalidResourceGuidException, which the outer catch turns into a false
                        // return.
                        throw new Brareza.Resource.Exceptions.InvalidResourceGuidException();
                    }
                }
                ItemCollection collection = ResourceItem.GetItems(assetList, ItemLoadFlags.Shallow);
                foreach (ResourceItem ResItem in collection)
                {                    
                    try
                    {
                        // Snapshot of the running error total. RemoveAssociationByType returns
                        // failure counts, so a change in the total after the removals means this
                        // asset had at least one failure.
                        int assetErrorsBefore = assetCountError;
                        // Sets the state association to only AssetStateGuid before any accounting
                        // fields are written.
                        Brareza.AssetContractCommon.Utilities.GeneralHelpers.SetResourceAssociationsVolatile(AssetConstants.constFixedAssetStateAssociationItemGuid, ResItem, new GuidCollection(AssetStateGuid), true, true);
                       
                        //update accounting info tab
                        if (AssetStateGuid == AssetConstants.constFixedAssetStateGuidDisposed)
                        {
                            AccInfoDisposed(ResItem, DisposalDate, CashFromDisposal, DisposalReason);
                        }
                        else if (AssetStateGuid == AssetConstants.constFixedAssetStateGuidInStock)
                        {
                            AccInfoInStock(ResItem, StockRoomDetails, Reserved, DateOfReservation);
                        }
                        else if (AssetStateGuid == AssetConstants.constFixedAssetStateGuidMissing)
                        {
                            AccInfoMissing(ResItem, DateDiscoveredMissing);
                        }
                        else if (AssetStateGuid == AssetConstants.constFixedAssetStateGuidReturnedToLessor)
                        {
                            AccInfoReturnToLessor(ResItem, DateOfReturn, TrackingNumber);
                        }
                        else if (AssetStateGuid == AssetConstants.constFixedAssetStateGuidRMA)
                        {
                            AccInfoRMA(ResItem, RMANumber, ReturnDate, WorkOrder);
                        }          
             
                        //Remove association according to use choice
                        if (RemoveAttachedAsset)
                        {
                            // Each removal adds its own failure count, which can exceed one, so
                            // assetCountError counts failed removals plus failed assets, not
                            // assets alone. Two failed removal kinds on one asset add two.
                            assetCountError += RemoveAssociationByType(ResItem, AssetConstants.constFixedAssetFixedAssetAssocTypeGuid);
                        }
                        if (RemoveCostCenter)
                        {
                            assetCountError += RemoveAssociationByType(ResItem, AssetConstants.constBaseAssetToCostCenterAssocTypeGuid);
                        }
                        if (RemoveLocation)
                        {
                            assetCountError += RemoveAssociationByType(ResItem, AssetConstants.constBaseAssetToLocationAssocTypeGuid);
                        }
                        if (RemoveOwner)
                        {
                            assetCountError += RemoveAssociationByType(ResItem, AssetConstants.constFixedAssetUserAssocTypeGuid);
                        }

                        // A removal failure on this asset leaves it unsaved, and the loop goes on
                        // to the next asset.
                        if (assetCountError != assetErrorsBefore)
                        {
                            String.Format(resMgr.DSRESULTCOUNTMSG4, assetCountError);
                            continue;
                        }
                        ResItem.Save();
                        assetCountSuccess++;
                        
                    }
                    catch (Exception ex)
                    {
                        // A failure anywhere in this asset's work, including Save, adds one error
                        // and a formatted line naming the item, and the asset's remaining steps
                        // are skipped.
                        assetCountError++;
                        errorMsg.Append(String.Format(resMgr.DSERRORLINEMSG2, ResItem.Name, ex.Message));
                    }
                }
                
                // The total uses Assets.Count, the input before duplicates were removed. For
                // example, input A, B, A with one failure reports 1 success, 1 error and a total
                // of 3.
                Msgs.Add(new StatusMsg(StatusType.Success, String.Format(resMgr.DSRESULTCOUNTMSG3, assetCountSuccess.ToString(), assetCountError.ToString(), Assets.Count.ToString())));

                if (errorMsg.Length > 0)
                {
                    Msgs.Add(new StatusMsg(StatusType.Error, String.Format(resMgr.DSERRORINFOMSG1, errorMsg.ToString())));
                }
                return true;
            }
            catch (Exception ex)
            {
                // Logged under the category "Add To Filter"; the caller gets only the generic
                // EXCEPTIONOCCURED message, not the exception text.
                EventLog.ReportError(ex.ToString(), "Add To Filter");
                Msgs.Add(new StatusMsg(StatusType.Error, resMgr.EXCEPTIONOCCURED));
                return false;
            }

        }        

        /// <summary>
        /// Returns the table's first row to be edited in place, or a new detached row from NewRow
        /// when the table is empty. Each AccInfo caller adds that row only when the table had no
        /// rows. Example: an empty table gets a new row, which is filled and then added; a table
        /// with one row has row 0 overwritten.
        /// </summary>
        private static DataRow GetRow(DataTable table)
        {
            DataRow row = null;
            if (table.Rows.Count > 0)
            {
                row = table.Rows[0];
            }
            else
            {
                row = table.NewRow();
            }
            return row;
        }
        /// <summary>
        /// Like the other AccInfo methods, this writes named columns into ResItem's
        /// Inv_Accounting_Information table and returns that same table.
        /// </summary>
        static public System.Data.DataTable AccInfoDisposed(Brareza.Resource.ResourceItem ResItem, DateTime DisposalDate, double CashFromDisposal, string DisposalReason)
        {
            DataTable sourceTable = ResItem.Data.Tables["Inv_Accounting_Information"];
            DataRow dr = GetRow(sourceTable);

            dr["Disposal Date"] = DisposalDate;
            dr["Disposal Reason"] = DisposalReason;
            dr["Cash from Disposal"] = CashFromDisposal;

            // Checked after the fields are set. A row from NewRow is still detached, so Rows.Count
            // is still zero here and the row gets added.
            if (sourceTable.Rows.Count < 1)
            {
                sourceTable.Rows.Add(dr);
            }
            return sourceTable;
        }
        static public System.Data.DataTable AccInfoInStock(Brareza.Resource.ResourceItem ResItem, string StockRoomDetails, bool Reserved, DateTime DateOfReservation)
        {
            DataTable sourceTable = ResItem.Data.Tables["Inv_Accounting_Information"];
            DataRow dr = GetRow(sourceTable);

            dr["Stock Room Details"] = StockRoomDetails;
            dr["Reserved"] = Reserved;
            dr["Date of Reservation"] = DateOfReservation;

            if (sourceTable.Rows.Count < 1)
            {
                sourceTable.Rows.Add(dr);
            }
            return sourceTable;
        }
        static public System.Data.DataTable AccInfoMissing(Brareza.Resource.ResourceItem ResItem, DateTime DateDiscoveredMissing)
        {
            DataTable sourceTable = ResItem.Data.Tables["Inv_Accounting_Information"];
            DataRow dr = GetRow(sourceTable);
            dr["Date Discovered Missing"] = DateDiscoveredMissing;

            if (sourceTable.Rows.Count < 1)
            {
                sourceTable.Rows.Add(dr);
            }

            return sourceTable;
        }
        static public System.Data.DataTable AccInfoReturnToLessor(Brareza.Resource.ResourceItem ResItem, DateTime DateOfReturn, string TrackingNumber)
        {
            DataTable sourceTable = ResItem.Data.Tables["Inv_Accounting_Information"];
            DataRow dr = GetRow(sourceTable);
            dr["Date Of Return"] = DateOfReturn;
            dr["Tracking Number"] = TrackingNumber;

            if (sourceTable.Rows.Count < 1)
            {
                sourceTable.Rows.Add(dr);
            }

            return sourceTable;
        }
        static public System.Data.DataTable AccInfoRMA(Brareza.Resource.ResourceItem ResItem, string RMANumber, DateTime ReturnDate, string WorkOrder)
        {
            DataTable sourceTable = ResItem.Data.Tables["Inv_Accounting_Information"];
            DataRow dr = GetRow(sourceTable);
            dr["RMA Number"] = RMANumber;
            dr["Return Date"] = ReturnDate;
            dr["Work Order"] = WorkOrder;
            if (sourceTable.Rows.Count < 1)
            {
                sourceTable.Rows.Add(dr);
            }
            return sourceTable;
        }

        /// <summary>
        /// Returns how many removal failures were recorded for one association type, 0 on success.
        /// Owner and cost center links are cleared through the ownership helper, so the result
        /// there can only be 0 or 1, from the catch. Other types go through RemoveAssociations, and
        /// the size of its returned table is the count.
        /// </summary>
        private static int RemoveAssociationByType(ResourceItem ResItm, Guid AssocTypeGuid)
        {
            Hashtable table = new Hashtable();
            // Read before removal, so the generic path knows which linked Guids to remove and the
            // error text can include them.
            GuidCollection oldChildsAssetsGuids = Brareza.AssetContractCommon.Utilities.GeneralHelpers.GetResourceAssociations(AssocTypeGuid, ResItm.Guid, true);

            try
            {
                if (AssocTypeGuid == AssetConstants.constFixedAssetUserAssocTypeGuid)
                {
                    PercentageOwnershipHelpers.RemoveAllOwnership(ResItm, PercentageOwnershipHelpers.OwnershipTypes.User_Department);
                }
                else if (AssocTypeGuid == AssetConstants.constBaseAssetToCostCenterAssocTypeGuid)
                {
                    PercentageOwnershipHelpers.RemoveAllOwnership(ResItm, PercentageOwnershipHelpers.OwnershipTypes.CostCenter);
                }
                else
                {
                    table = Brareza.AssetContractCommon.Utilities.GeneralHelpers.RemoveAssociations(ResItm, oldChildsAssetsGuids, AssocTypeGuid, true);
                }
            }
            catch (Exception Ex)
            {
                // Keyed by item name, with the exception text kept as the value; only the entry
                // count reaches the caller.
                table.Add(ResItm.Name, Ex.ToString());
            }

            if (table.Count != 0)
                EventLog.ReportError("Fail to remove Resource Association Type " + oldChildsAssetsGuids + " from Resource Item " + ResItm.Guid);

            return table.Count;
        }

        /// <summary>
        /// Resource lookups keyed to the outer class's type; each property returns the string for
        /// one lowercase key.
        /// </summary>
        [Guid("8364a7cb-6de3-486f-8315-d9d61f069da1")]
        protected class AssetStateItemActionsCommonStrs : Brareza.NS.Utilities.BrarezaResourceManager
        {
            public string DSRESULTCOUNTMSG4
            {
                get
                {
                    return GetString("dsresultcountmsg4");
                }
            }
            public string DSERRORLINEMSG2
            {
                get
                {
                    return GetString("dserrorlinemsg2");
                }
            }
            public string DSERRORINFOMSG1
            {
                get
                {
                    return GetString("dserrorinfomsg1");
                }
            }
            public string DSHEADINGSINGLE1
            {
                get
                {
                    return GetString("dsheadingsingle1");
                }
            }
            public string DSRESULTCOUNTMSG3
            {
                get
                {
                    return GetString("dsresultcountmsg3");
                }
            }
            public string EXCEPTIONOCCURED
            {
                get
                {
                    return GetString("exceptionOccured");
                }
            }
            public AssetStateItemActionsCommonStrs()
                : base(typeof(AssetStateItemActionsCommon))
            {
            }
        }
        /// <summary>
        /// One shared instance, used by every static method here, including keys read directly with
        /// GetString.
        /// </summary>
        private static AssetStateItemActionsCommonStrs resMgr = new AssetStateItemActionsCommonStrs();


        /// <summary>
        /// Unlike CommitChangesInternal, this sets only the AssetState property, with no accounting
        /// fields and no association removals. A failed asset logs the exception, adds an error
        /// message naming it and makes the result false, but later assets still run. The success
        /// message with the saved count is added in every case, even when the count is 0.
        /// </summary>
        public static bool SetAssetState(GuidCollection Assets, Guid AssetState, out List<StatusMsg> Msgs)
        {
            bool returnVal = true;            
            Msgs = new List<StatusMsg>();
            int assetCount = 0;
            #region Set Asset State
            ItemCollection itemCol = Item.GetItems(Assets, ItemLoadFlags.Shallow);
            foreach (Brareza.Resource.StandardResources.FixedAssetResource fixedAssetRes in itemCol)
            {
                try
                {
                    fixedAssetRes.AssetState = AssetState;
                    fixedAssetRes.Save();
                    assetCount++;
                }
                catch (Exception ex)
                {
                    returnVal = false;
                    EventLog.ReportError(ex.ToString(), "Set Asset State");
                    Msgs.Add(new StatusMsg(StatusType.Error, String.Format(resMgr.GetString("Error_Setting_Asset_State"), fixedAssetRes.Name)));
                }
            }
            Msgs.Add(new StatusMsg(StatusType.Success, String.Format(resMgr.GetString("Set_Asset_State_Success"), assetCount)));
            #endregion
            return returnVal;
        }     

        /// <summary>
        /// Returns true or throws PermissionViolation, never false. Write permission is checked for
        /// the whole Assets collection in a single call.
        /// </summary>
        public static bool CheckSecurity(GuidCollection Assets, Guid AssetState, IList<string> UserRoles)
        {
            // check if user has permission to Asset State Given
            if (!SecurityHelper.CheckPermission(Assets, SecurityPermissionConstant.Write, UserRoles))
            {
                throw new PermissionViolation(resMgr.GetString("Unauthorisedmsg"));
            }

            return true;
        }
    }
}
