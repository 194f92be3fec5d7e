/*
 * Handles a notification policy message whose first result table lists child assets, each with a
 * parent resource, a row id and a pipe-separated owner list, and copies those owners onto each
 * child asset. CheckMandatory, through CurrentUserCanCreate, allows the task only for users whose
 * token groups include the administrators role identity. Processing makes two passes over the
 * table. The first marks every row whose child asset appears more than once, and the second skips
 * those rows and writes owners to the rest. Any failure inside the message handler is rethrown
 * wrapped in BrireRenException, with the original as the inner exception.
 */
using System;
using System.Collections;
using System.Data;
using System.Runtime.InteropServices;

using Brareza.Common;
using Brareza.AssetContractCommon;
using Brareza.AssetContractCommon.Utilities;
using Brareza.AssetContractCommon.DataAccessLayer;
using Brareza.Database.DataAccessLayer;
using Brareza.DataSource;
using Brareza.DataSource.Exceptions;
using Brareza.NS;
using Brareza.NS.Exceptions;
using Brareza.NS.Logging;
using Brareza.NS.ItemManagement;
using Brareza.NS.Security;
using Brareza.NS.StandardItems;
using Brareza.NS.StandardItems.NSMessaging;
using Brareza.NS.StandardItems.NSMessaging.Subscribers;
using Brareza.NS.StandardItems.Policies;
using Brareza.Resource;
using Brareza.Resource.StandardResources;
using Brareza.NS.Utilities;

namespace Brareza.AssetContractCommon.NPSubscribers
{
    /// <summary>
    /// Summary description for UpdateAssetOwnersSubscriber.
    /// </summary>
    [Guid("066b090e-a1e7-417a-b03b-7daaafbfabb6")]
    public class UpdateAssetOwnersSubscriber : NPMessageSubscriber
    {
        #region ICheckMandatoryUtilized Members

        /// <summary>
        /// Reports a failed check by throwing, not by returning a flag.
        /// </summary>
        public override void CheckMandatory()
        {
            if (!CurrentUserCanCreate())
            {
                throw new BrireRenException("Current User has not got permission to run the task.");
            }
        }

        #endregion

        /// <summary>
        /// Check if the "Current User" belongs to the administrators role.
        /// </summary>
        /// <returns>True if the current user is an administrator.</returns>
        public static bool CurrentUserCanCreate()
        {
            // Compares each token group of the current security context with the administrators
            // role identity. The match ignores case, and the loop stops at the first hit. An empty
            // group list gives false.
            string[] userRoles = SecurityContextManager.GetTokenGroupsFromContext();
            string administratorIdentity = SecurityRoleManager.Get(SecurityRoleConstant.BrarezaAdministratorsGuid).Trustee.Identity;
            bool canCreateItem = false;

            // Check if the user is an Brareza Administrator
            foreach (string tokenrole in userRoles)
            {
                if (String.Compare(tokenrole, administratorIdentity, true) == 0)
                {
                    canCreateItem = true;
                    break;
                }
            }
            return canCreateItem;
        }

        /// <summary>
        /// The getter returns the fixed string &lt;owners/&gt; whatever is assigned.
        /// </summary>
        public override string ConfigurationXml
        {
            get
            {
                return "<owners/>";
            }
            set
            {
                value = "<owners/>";
            }
        }

        protected override void OnNPMessage(Brareza.NS.StandardItems.Policies.NotificationPolicy policy, Brareza.NS.StandardItems.NSMessaging.NPMessage message)
        {
            try
            {
                EventLog.ReportVerbose("Starting automatic update resoruce association (owners) for asset.");
                
                DataSet resultsData = message.ResultsData;
                
                // If the result set has no tables, only a "Nothing to change" info entry is
                // logged. An empty first table also returns early, at the next check.
                if (resultsData.Tables.Count > 0)
                {
                    DataTable resultTable = resultsData.Tables[0];
                    int rowCount = resultTable.Rows.Count;
                    int successCount = 0;
                    if (rowCount == 0)
                    {
                        EventLog.ReportInfo("No asset(s) owner's required change. Automatic Owners change action terminated.");
                        return;
                    }                    
                    // Without a _childAssetGuid column, the table is not treated as owner data and
                    // nothing is updated. Each row is also read for _rowId, _ResourceGuid and
                    // _ownerGuids.
                    if (resultTable.Columns.Contains("_childAssetGuid"))
                    {
                        ArrayList duplicateRowIdList = new ArrayList();
                        //find out items which associated to multiple parent items in item results
                        Hashtable childAssetGuidTable = new Hashtable();
                        // First pass: childAssetGuidTable maps each child Guid to the row id where
                        // it first appeared. A repeat adds both the repeating row id and that
                        // first row id to duplicateRowIdList. Example: rows r1 (child A), r2
                        // (child B) and r3 (child A) give A→r1 and B→r2, and at r3 the list gets
                        // r3 and r1, so only r2 is updated later.
                        for (int index = 0; index < rowCount; index++)
                        {
                            DataRow rowItem = resultTable.Rows[index];
                            Guid childAssetGuid = new Guid(rowItem["_childAssetGuid"].ToString());
                            object rowId = rowItem["_rowId"];
                            if (childAssetGuidTable.ContainsKey(childAssetGuid))
                            {
                                duplicateRowIdList.Add(rowId);
                                duplicateRowIdList.Add(childAssetGuidTable[childAssetGuid]);
                            }
                            else
                            {
                                childAssetGuidTable.Add(childAssetGuid, rowId);
                            }
                        }

                        foreach (DataRow row in resultTable.Rows)
                        {
                            Guid parentAssetGuid = new Guid(row["_ResourceGuid"].ToString());
                            Guid childAssetGuid = new Guid(row["_childAssetGuid"].ToString());
                            object rowId = row["_rowId"];
                            // ArrayList.Contains compares with Equals, so boxed row ids match by
                            // value.
                            if (duplicateRowIdList.Contains(rowId))
                            {
                                EventLog.ReportInfo(String.Format("Asset item {0} has more than one associated Parent Asset items, its owner's would not be updated.", childAssetGuid));
                            }
                            else
                            {
                                GuidCollectionUnique owners = new GuidCollectionUnique();
                                if (row["_ownerGuids"] != DBNull.Value)
                                {
                                    String ownersString = row["_ownerGuids"].ToString();
                                    // Owner Guids are split on '|', trimmed, and blank pieces are
                                    // dropped. For example, " g1 | |g2" yields g1 and g2. A piece
                                    // that is not a Guid throws, which aborts the whole message
                                    // through the outer catch.
                                    String[] ownerArr = ownersString.Split('|');
                                    foreach (String ownerGuidString in ownerArr)
                                    {
                                        if (ownerGuidString != null)
                                        {
                                            String ownerGuidStringTrim = ownerGuidString.Trim();
                                            if (ownerGuidStringTrim != String.Empty)
                                            {
                                                owners.Add(new Guid(ownerGuidStringTrim));
                                            }
                                        }
                                    }
                                }
                                // A row whose owner field is null or holds only blanks is logged
                                // with its child and parent asset and left unchanged.
                                if (owners.Count > 0)
                                {
                                    // successCount rises before the item is loaded and saved. If
                                    // either step throws, the outer catch rethrows and the
                                    // completion count is never logged.
                                    successCount++;
                                    ResourceItem ri = Item.GetItem(childAssetGuid, ItemLoadFlags.Shallow) as ResourceItem;
                                    //set owner
                                    PercentageOwnershipHelpers.SetOwners(ri, owners, false);
                                    ri.Save();
                                }
                                else
                                {
                                    EventLog.ReportInfo(String.Format("Owner's for Asset item {0} would not be updated, since its associated parent Asset item {1} without Owner's.", childAssetGuid, parentAssetGuid));
                                }
                            }
                        }
                        EventLog.ReportInfo(String.Format("Automatic Owners change action completed. {0} asset(s) owner's changed.", successCount));
                    }
                    else
                    {
                        EventLog.ReportInfo(String.Format("Automatic Owners change action does not perform, since the data resource is incorrect in this NP. "));
                    }
                }
                else
                {
                    EventLog.ReportInfo(String.Format("Nothing to change.", new Object[0]));
                }
            }
            catch (Exception ex)
            {
                // Wraps any failure, including Guid parse errors and save failures, in an
                // exception that names this subscriber's runtime type.
                throw new BrireRenException(String.Format("The message handler \"{0}\" was unable to process a message", this.GetType().ToString()), ex);
            }
        }

    }
}
