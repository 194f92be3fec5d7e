/*
 * Finds pairs of user resources that share either user ID and domain or given name and surname,
 * and merges each pair through ResourceMergeHelper. The chosen option and an optional exclusion
 * collection persist in a duplicateUserMergeSettings element through OnFromXml and OnToXml. A run
 * starts from the schedule (OnSchedule), from ItemTaskManager via ExecuteTask and OnExecuteTask,
 * or from Execute, which hands the item's Guid to ItemTaskManager.Start. During the run, progress
 * and the final status are reported through localized strings taken from a lazily created resource
 * manager that all instances share.
 */
using System;
using System.Collections;
using System.Data;
using System.Data.SqlClient;
using System.Globalization;
using System.Xml;
using System.Runtime.InteropServices;

using Brareza.AssetContractCommon.Interfaces;
using Brareza.AssetContractCommon.Utilities;
using Brareza.Common.Collections.Generic;
using Brareza.NS.ContextManagement;
using Brareza.NS.ItemManagement;
using Brareza.NS.ItemTaskManagement;
using Brareza.NS.Logging;
using Brareza.NS.Utilities;

namespace Brareza.AssetContractCommon.Settings
{
    [Guid("e6cbe772-c7f6-4632-8ef2-06da20344432"), Serializable]
    public class DuplicateUserMerge : ManagementItem, IItemPresentation, IItemScheduling, IItemTask, IAsynchronouslyExecuteAction
    {
        /// <summary>
        /// Guid.Empty means no collection is excluded from merging.
        /// </summary>
        private Guid m_excludeColGuid = Guid.Empty;


        [Guid("8bd64e0d-2e73-4f53-b53f-67348ecb0f44"), Serializable]
        protected class DuplicateUserMergeStrings : BrarezaResourceManager
        {
            public DuplicateUserMergeStrings()
                : base(typeof(DuplicateUserMerge))
            {
            }
        }

        public enum DuplicateUserMergeOptions
        {
            /// <summary>
            /// Stored in XML by name (see OnToXml), so renaming a member breaks settings that were
            /// saved earlier.
            /// </summary>
            MergeOptionNoMerge = 0, 
            MergeOptionByUsernameDomain = 1, 
            MergeOptionByFirstnameSurname = 2
        }

        /// <summary>
        /// Static, so one resource manager is created on first use and shared by all instances.
        /// </summary>
        private static DuplicateUserMergeStrings m_resMgr;

        private DuplicateUserMergeStrings ResMgr
        {
            get
            {
                if (m_resMgr == null)
                {
                    m_resMgr = new DuplicateUserMergeStrings();
                }
                return m_resMgr;
            }
        }

        /// <summary>	
        /// Returns the text of the specified enum element	
        /// </summary>	
        public string GetDuplicateUserMergeOptionString(DuplicateUserMergeOptions mergeOption)
        {	
            return ResMgr.GetString(mergeOption.ToString());
        }

        private DuplicateUserMergeOptions m_mergeOption;
        public DuplicateUserMergeOptions DuplicateUserMergeOptionSetting 
        {
             get { return m_mergeOption; } 
             set { m_mergeOption = value; }
        }
        public Guid ExcludeCollectionGuid 
        {
            get { return m_excludeColGuid; } 
            set { m_excludeColGuid = value; }
        }

        public bool ExecuteDuplicateUserMerge()
        {
            // Despite the name, this holds the table that is joined to itself in the query.
            string mergeColumn = string.Empty;
            ArrayList filterColumns = new ArrayList();
            Set<Guid> mergedResources = new Set<Guid>();

            // Processing logic determined by DuplicateMergeType
            DuplicateUserMergeOptions mergeOption = DuplicateUserMergeOptionSetting;
            switch (mergeOption)
            {
                case DuplicateUserMergeOptions.MergeOptionByUsernameDomain:
                    //Username & Domain matched Users
                    mergeColumn = "Inv_Global_Windows_Users";
                    filterColumns.Add("[UserId]");
                    filterColumns.Add("[Domain]");
                    break;
                case DuplicateUserMergeOptions.MergeOptionByFirstnameSurname:
                    //First Name & Surname matched Users
                    mergeColumn = "Inv_Global_User_General_Details";
                    filterColumns.Add("[Given Name]");
                    filterColumns.Add("[Surname]");
                    break;
                default:
                    // MergeOptionNoMerge and unknown values finish at once as a success, without
                    // touching the database.
                    return true;
            }

            string sql = String.Format(@"
				declare @T table(LGuid uniqueidentifier, RGuid uniqueidentifier)

				insert into @T
				select L._ResourceGuid, R._ResourceGuid
				from {0} L
					join {0} R
						on (L._ResourceGuid <> R._ResourceGuid)", mergeColumn);

            // Each filter column is ANDed into the join, e.g. "on (L._ResourceGuid <>
            // R._ResourceGuid) and (R.[UserId] = L.[UserId]) and (R.[Domain] = L.[Domain])"; under
            // default ANSI_NULLS, rows with NULL in a filter column never match.
            foreach (string column in filterColumns)
            {
                // The join is symmetric, so each matching pair A,B is returned twice, as (A,B) and
                // as (B,A).
                sql += String.Format(@" and (R.{0} = L.{0})", column);
            }

            if (ExcludeCollectionGuid != Guid.Empty)
            {
                // Drops every pair where either resource is a member of the excluded collection.
                sql += String.Format(@"
					delete @T
					from CollectionMembership cm
					where (cm.CollectionGuid = '{0}')
						and ((cm.ResourceGuid = LGuid) or (cm.ResourceGuid = RGuid))", ExcludeCollectionGuid);
            }

            sql += @"
				select *
				from @T";

            // The task's "Locale" setting picks the UI culture for progress text; the current
            // culture is the fallback.
            var cultureInfo = ItemTaskLocalizationHelper.GetItemTaskUICulture(Guid.ToString(), "Locale") ?? CultureInfo.CurrentCulture;

            try
            {
                EventLog.ReportInfo("Beginning to merge duplicate Users based on " + DuplicateUserMergeOptionSetting.ToString());
                int totalCount = 0;
                int exceptionCount = 0;

                using (DatabaseContext dbContext = DatabaseContext.GetContext())
                {
                    DataTable records = new DataTable();
                    SqlDataAdapter da = dbContext.CreateDataAdapter(sql) as SqlDataAdapter;
                    da.Fill(records);

                    totalCount = records.Rows.Count;
                    foreach (DataRow row in records.Rows)
                    {
                        Guid left = (Guid)row[0];
                        // Both Guids are added before the existence check, so mergedResources
                        // counts every distinct resource seen, including rows that are then
                        // skipped.
                        mergedResources.Add(left);
                        Guid right = (Guid)row[1];
                        mergedResources.Add(right);

                        // Rows whose resources no longer resolve are skipped without counting as
                        // errors and without reporting progress.
                        if ((Item.GetItem(left) != null) && (Item.GetItem(right) != null))
                        {
                            try
                            {
                                // Determine which record is older and do the merge based off that so the history is as accurate as possible
                                if (ResourceMergeHelper.CompareResourceModificationTimes(left, right) < 0)
                                {
                                    EventLog.ReportInfo(string.Format("Merging from User {{{0}}} to User {{{1}}}.", left, right));
                                    ResourceMergeHelper.ResourceMerge(left, right);
                                }
                                else
                                {
                                    EventLog.ReportInfo(string.Format("Merging from User {{{0}}} to User {{{1}}}.", right, left));
                                    ResourceMergeHelper.ResourceMerge(right, left);
                                }
                            }
                            catch (Exception ex)
                            {
                                // A failed merge is counted and logged, and the loop moves on to
                                // the next row.
                                ++exceptionCount;
                                EventLog.ReportError("An error occurred while running ResourceMerge" + DuplicateUserMergeOptionSetting.ToString() + ". " + ex.Message);
                            }

                            if (exceptionCount > 0)
                            {
                                // These keys are looked up through ResMgr in the task's UI locale.
                                // Example: 10 distinct users out of 40 rows
                                // reports 25 percent.
                                ProgressContext.ReportProgress(string.Format(ResMgr.GetString("status_message_with_errors", cultureInfo), mergedResources.Count, totalCount, exceptionCount),
                                    (mergedResources.Count * 100) / totalCount);
                            }
                            else
                            {
                                ProgressContext.ReportProgress(string.Format(ResMgr.GetString("status_message_successful", cultureInfo), mergedResources.Count, totalCount),
                                    (mergedResources.Count * 100) / totalCount);
                            }
                        }
                    }
                }

                string message = "";
                if (mergedResources.Count > 0)
                {
                    if (exceptionCount == 0)
                    {
                        message = string.Format(ResMgr.GetString("status_message_complete", cultureInfo), mergedResources.Count);
                        // The event log gets the invariant-culture text, while the progress
                        // message uses the task's culture.
                        EventLog.ReportInfo(string.Format(ResMgr.GetString("status_message_complete", CultureInfo.InvariantCulture), mergedResources.Count ));
                    }
                    else
                    {
                        // Example: 10 distinct resources and 2 failed merges give 8 and 2.
                        message = string.Format(ResMgr.GetString("status_message_complete_with_errors", cultureInfo), (mergedResources.Count - exceptionCount), exceptionCount);
                        EventLog.ReportInfo(string.Format(ResMgr.GetString("status_message_complete_with_errors", CultureInfo.InvariantCulture), (mergedResources.Count - exceptionCount), exceptionCount));
                    }
                }
                else
                {
                    message = ResMgr.GetString("no_records_processed", cultureInfo);
                }
                ProgressContext.ReportProgress(message, 100);

                EventLog.ReportInfo("Finished merging duplicate Users based on " + DuplicateUserMergeOptionSetting.ToString());

                return true;
            }
            catch (Exception ex)
            {
                // Reached only for failures outside the per-row merge, such as the query, the data
                // context or progress reporting; the run then reports 100% with an error message
                // and returns false.
                if (mergedResources.Count > 0)
                {
                    EventLog.ReportInfo(string.Format("Successfully merged {0} User(s).", mergedResources.Count));
                }
                EventLog.ReportError("An error occurred while merging duplicate Users based on " + DuplicateUserMergeOptionSetting.ToString() + ". " + ex.Message);
                ProgressContext.ReportProgress(string.Format(ResMgr.GetString("no_records_processed_error", cultureInfo), DuplicateUserMergeOptionSetting.ToString()), 100);
            }

            return false;
        }

        public override void OnSchedule(string identifier)
        {
            ExecuteDuplicateUserMerge();
        }

        protected override void OnFromXml(XmlNode itemNode)
        {
            // Always call the base class's virtual method first.
            base.OnFromXml(itemNode);

            XmlNode duplicateUserMergeSettings = itemNode.SelectSingleNode("duplicateUserMergeSettings");
            XmlNode node = null;

            if (duplicateUserMergeSettings != null)
            {
                // Merge type
                node = duplicateUserMergeSettings.SelectSingleNode("mergeOption");
                if (node != null)
                {
                    // Parsing ignores case, and an unknown name makes Enum.Parse throw.
                    DuplicateUserMergeOptionSetting = (DuplicateUserMergeOptions)Enum.Parse(typeof(DuplicateUserMergeOptions), node.InnerText, true);
                }
                // Exclusion Collection
                node = duplicateUserMergeSettings.SelectSingleNode("excludeCollectionGuid");
                if (node != null)
                {
                    // A missing element keeps the current value, while empty or malformed text
                    // makes the Guid constructor throw.
                    ExcludeCollectionGuid = new Guid(node.InnerText);
                }
            }
        }

        protected override void OnToXml(XmlTextWriter xmlBuilder)
        {
            // Always call the base class's virtual method.
            base.OnToXml(xmlBuilder);

            xmlBuilder.WriteStartElement("duplicateUserMergeSettings");

            xmlBuilder.WriteElementString("mergeOption", DuplicateUserMergeOptionSetting.ToString());
            // Written even when empty; reading it back gives Guid.Empty, which turns exclusion
            // off.
            xmlBuilder.WriteElementString("excludeCollectionGuid", ExcludeCollectionGuid.ToString());

            xmlBuilder.WriteEndElement();
        }

        protected virtual object OnExecuteTask(Hashtable taskArgs)
        {
            // The bool result is returned boxed as the task result.
            return ExecuteDuplicateUserMerge();
        }

        #region IAsynchronouslyExecuteAction members

        public object Execute()
        {
            // Starts this item as a task with an empty argument table and returns null rather than
            // the merge result.
            ItemTaskManager.Start(this.Guid, new Hashtable());
            return null;
        }

        #endregion IAsynchronouslyExecuteAction members

        #region IItemTask members

        public object ExecuteTask(Hashtable taskArgs, ItemTaskState state)
        {
            object result = null;

            try
            {
                result = OnExecuteTask(taskArgs);
            }
            catch (Exception ex)
            {
                EventLog.ReportError(String.Format("Error executing Task {0} ({1}). Exception: {2}",
                    Name, Guid.ToString(), ex.ToString()));
                // The full exception text is logged with the task name and Guid before it is
                // rethrown to the task manager.
                throw;
            }

            return result;
        }

        /// <summary>
        /// Does nothing; IsStoppable reports false, so a running merge cannot be stopped.
        /// </summary>
        public void Stop()
        {
        }

        public bool IsStoppable
        {
            get
            {
                return false;
            }
        }

        #endregion IITemTask members

    }
}
