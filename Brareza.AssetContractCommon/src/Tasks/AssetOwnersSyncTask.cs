/*
 * Server task that updates the owners of child assets from CSV text passed in the @Data input
 * parameter. OnExecute hands the text to AssetOwnersSync, which parses it with csvToDataTable into
 * a table of string columns named from the header line. Every row whose child asset appears more
 * than once is skipped. For each remaining row, the pipe-separated owner GUIDs are set on the
 * child asset, which is saved at once. Any exception during the sync is wrapped in a
 * BrireRenException, so rows already saved stay saved and later rows are not processed.
 */
using System;
using System.Collections;
using System.Data;
using System.Data.Sql;
using System.Runtime.InteropServices;


using Brareza.NS;
using Brareza.NS.Exceptions;
using Brareza.NS.Logging;
using Brareza.NS.ItemManagement;
using Brareza.DotNetLib.Collections;

using Brareza.TaskManagement;
using Brareza.TaskManagement.ServerTasks;
using Brareza.TaskManagement.Common.Execution;
using Brareza.TaskManagement.UI.Attributes;

using Brareza.NS.Security;

using Brareza.Resource;
using Brareza.Common;
using Brareza.AssetContractCommon.Utilities;

using Brareza.NS.StandardItems;
using Brareza.AssetContractCommon.Tasks;

namespace Brareza.AssetContractCommon.Tasks
{
    [Guid("d915a8a4-097b-4614-bb85-24efe2dec610")]
    public class AssetOwnersSyncTask : BaseServerTask, IItemPresentation
    {
        private string m_data = string.Empty;

        public string Data
        {
            get { return m_data; }
            set { m_data = value; }
        }

        protected bool AssetOwnersSync(string data)
        {
            try
            {
                EventLog.ReportVerbose("Starting automatic update resoruce association (owners) for asset.");

                DataTable dataTable = csvToDataTable(data, true);

                // Empty input, or a header with no data lines, gives a table with no rows and only
                // a log entry.
                if(dataTable.Rows.Count > 0)
                {
                    int totalRows = dataTable.Rows.Count;
                    int numUpdatedAssets = 0;
                    
                    if(totalRows == 0)
                    {
                        EventLog.ReportInfo("No asset(s) owner's required change. Automatic Owners change action terminated.");
                        return false;
                    }

                    // The columns _childAssetGuid, _rowId, _ResourceGuid and _ownerGuids are read
                    // by name, but only the first is checked here. A missing other column throws
                    // inside the row loops.
                    if(dataTable.Columns.Contains("_childAssetGuid"))
                    {
                        ArrayList alDuplicateRows = new ArrayList();
                        Hashtable htUniqueChildAssets = new Hashtable();

                        // In this first pass, when a child asset GUID is seen again, both the
                        // current row id and the first row id for that asset are recorded. For
                        // rows r1 (child A), r2 (child B) and r3 (child A), r1 and r3 are
                        // recorded, so only r2 is updated.
                        for(int i = 0; i < totalRows; i++) {
                            DataRow dataRow = dataTable.Rows[i];
                            Guid childAssetGuid = new Guid(dataRow["_childAssetGuid"].ToString());
                            object rowId = dataRow["_rowId"];
                            if (htUniqueChildAssets.ContainsKey(childAssetGuid))
                            {
                                alDuplicateRows.Add(rowId);
                                alDuplicateRows.Add(htUniqueChildAssets[childAssetGuid]);
                            } else
                            {
                                htUniqueChildAssets.Add(childAssetGuid, rowId);
                            }
                        }

                        foreach (DataRow dataRow in dataTable.Rows)
                        {
                            // construct our needed data
                            Guid GuidResource = new Guid(dataRow["_ResourceGuid"].ToString());
                            Guid GuidChildAsset = new Guid(dataRow["_childAssetGuid"].ToString());
                            // Skipping is matched by the _rowId value with string equality. Rows
                            // therefore need distinct _rowId values, or an unrelated row sharing
                            // one is skipped too.
                            object rowId = dataRow["_rowId"];

                            // If the row that has this agent managed to duplicate the child asset item, skip it so that we don't 
                            // remove someone's ownership in vain
                            if (alDuplicateRows.Contains(rowId))
                            {
                                EventLog.ReportInfo(String.Format("Asset item {0} has more than one associated Parent Asset items, its owner's would not be updated.", GuidChildAsset));
                            }
                            else
                            {
                                // construct Guid collection from pipe-delimited guids
                                GuidCollectionUnique gc = new GuidCollectionUnique();
                                if (dataRow["_ownerGuids"] != DBNull.Value)
                                {
                                    // Each piece is trimmed and empty pieces are ignored, so "g1|
                                    // g2||" keeps "g1" and "g2". Any non-empty piece that is not a
                                    // GUID throws.
                                    string SourceString = dataRow["_ownerGuids"].ToString();
                                    string[] guids = SourceString.Split(new Char[] { '|' });
                                    foreach (string strGuid in guids)
                                    {
                                        if (strGuid != null)
                                        {
                                            string trimmedGuid = strGuid.Trim();
                                            if (!String.IsNullOrEmpty(trimmedGuid))
                                                gc.Add(new Guid(trimmedGuid));
                                        }
                                    }
                                }

                                // A row whose owner list ends up empty leaves the child asset
                                // untouched rather than clearing its owners.
                                if (gc.Count > 0)
                                {
                                    numUpdatedAssets++;

                                    // The child asset is loaded, given the new owners and saved
                                    // within this row, not in one batch at the end.
                                    Resource.ResourceItem resourceItem = Item.GetItem(GuidChildAsset, ItemLoadFlags.Default) as Resource.ResourceItem;
                                    PercentageOwnershipHelpers.SetOwners(resourceItem, gc, false);
                                    resourceItem.Save();
                                } else
                                {
                                    EventLog.ReportInfo(String.Format("Owner's for Asset item {0} would not be updated, since its associated parent Asset item {1} without Owner's.", GuidChildAsset, GuidResource));
                                }
                            }
                        }
                        EventLog.ReportInfo(String.Format("Automatic Owners change action completed. {0} asset(s) owner's changed.", numUpdatedAssets));
                    } else
                    {
                        EventLog.ReportInfo("Automatic Owners change action does not perform, since the data resource is incorrect in this NP. ");
                    }
                } else
                {
                    EventLog.ReportInfo(String.Format("Nothing to change."));
                }
            }
            catch (Exception e)
            {
                throw new BrireRenException(String.Format("The message handler \"{0}\" was unable to process a message", GetType().ToString()), e);
            }
            return true;
        }

        /// <summary>
        /// This is a plain comma split with no quoting support: a field containing a comma shifts
        /// every later column. Lines are split on '\r' and '\n', and empty lines are dropped.
        /// </summary>
        public static DataTable csvToDataTable(string data, bool isRowOneHeader)
        {
            DataTable dt = new DataTable();
            string[] lines = data.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);

            if (lines.Length == 0)
                return dt;

            // The first line fixes the column count for every row: extra fields on later lines are
            // ignored, and a line with fewer fields throws IndexOutOfRangeException. With
            // isRowOneHeader false, the columns are named col1, col2 and so on, and the first line
            // is also read as data.
            string[] headers = lines[0].Split(new char[] { ',' });
            int start = 0;

            if (isRowOneHeader)
            {
                start = 1;
                for (int i = 0; i < headers.Length; i++)
                {
                    // Header names become column names, so a repeated name throws
                    // DuplicateNameException.
                    dt.Columns.Add(headers[i], typeof(string));
                }
            }
            else
            {
                for (int i = 0; i < headers.Length; i++)
                {
                    dt.Columns.Add("col" + (i + 1), typeof(string));
                }
            }
            for (var i = start; i < lines.Length; i++)
            {
                DataRow dataRow = dt.NewRow();
                for (int j = 0; j < headers.Length; j++)
                {
                    dataRow[j] = lines[i].Split(new char[] { ',' })[j];
                }
                dt.Rows.Add(dataRow);
            }
            return dt;
        }

        protected override TaskManagement.Common.Execution.ExecutionResult OnExecute(IServerTaskExecutionInstance instance)
        {
            ParameterValueCollection OutParm = new ParameterValueCollection();
            // Reads the parameter by the same "@Data" name that OnGetInputParameters registers.
            string SourceData = instance.InputParameterValues["@Data"].ToString();
            bool retVal = AssetOwnersSync(SourceData);

            // The output parameter collection is always empty, and the sync result is passed as
            // the second argument.
            return ExecutionResult.Completed(0, retVal, OutParm);
        }

        protected override void OnGetInputParameters(TaskManagement.TaskPropertyInfoCollection inputParams)
        {
            base.OnGetInputParameters(inputParams);

            int id = 501;
            // Passes the Data text and the "%!" marker to the base token helper, with ids starting
            // at 501 and advanced by reference, before @Data itself is added.
            Brareza.TaskManagement.BaseTask.AddInputParameterTokens(Data, "%!", ref id, inputParams);

            // Declares @Data as a text-box-edited input, which is how the CSV reaches OnExecute.
            TaskPropertyInfo data = new TaskPropertyInfo(
                "@Data",
                new Guid("4214fea8-a996-4ef6-ae1d-28c00adf6d66"),
                new InputParamPresentationAttribute(
                    new Guid("DAF6CF7F-A35A-44D2-94F1-2BFEA660C1A7"),
                    typeof(TextboxParamEditControl).GUID
                )
            );
            inputParams.Add(data);
        }

        public override Brareza.TaskManagement.Common.TaskEditControlClassGuid TaskEditControl
        {
            get { return new Brareza.TaskManagement.Common.TaskEditControlClassGuid(typeof(TextboxTaskControl).GUID); }
        }

        public override Brareza.TaskManagement.Common.TaskTypeItemGuid TaskTypeItem
        {
            get { return new Brareza.TaskManagement.Common.TaskTypeItemGuid("f085925d-edd9-4762-b130-cf65f73559b9"); }
        }

        string IItemPresentation.GetTreeNodeImage(TreeNodeImage image)
        {
            return "/Brareza/TaskManagement/TaskServerTasks/Images/email.gif";
        }
    }
}
