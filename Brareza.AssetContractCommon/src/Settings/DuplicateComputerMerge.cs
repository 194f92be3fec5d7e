using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Runtime.InteropServices;
using System.Xml;

using Brareza.AssetContractCommon.Interfaces;
using Brareza.AssetContractCommon.Utilities;
using Brareza.Common;
using Brareza.NS.ItemManagement;
using Brareza.NS.ItemTaskManagement;
using Brareza.NS.StandardItems;
using Brareza.NS.Logging;
using Brareza.NS.Utilities;
using Brareza.NS;

namespace Brareza.AssetContractCommon.Settings
{
	/// <summary>
	/// Settings page for merging computer resources.
	/// </summary>
	[Serializable, Guid("b96cd8a4-179e-497d-92de-a01eb899016f")]
	public class DuplicateComputerMerge : ManagementItem, IItemPresentation, IItemScheduling, IItem, IItemTask, IAsynchronouslyExecuteAction
	{
        #region DuplicateComputerMergeStrings
        /// <summary>
        /// The settings page is a resource manager for Type=DuplicateComputerMerge.
        /// This manages the string resource ONLY.
        /// </summary>
        protected class DuplicateComputerMergeStrings : BrarezaResourceManager
        {
            /// <summary>
            /// Initializes a new instance of the <see cref="DuplicateComputerMergeStrings"/> class.
            /// </summary>
            public DuplicateComputerMergeStrings() : base(typeof(DuplicateComputerMerge))
            { }

            /// <summary>
            /// Gets the merge computer message.
            /// </summary>
            /// <value>The merge computer message.</value>
            public string mergeComputerMessage
            {
                get { return GetString("merge_computer_message"); }
            }

            /// <summary>
            /// Gets the status message successful.
            /// </summary>
            /// <value>The status message successful.</value>
            public string statusMessageSuccessful
            {
                get { return GetString("status_message_successful"); }
            }

            /// <summary>
            /// Gets the status message with errors.
            /// </summary>
            /// <value>The status message with errors.</value>
            public string statusMessageWithErrors
            {
                get { return GetString("status_message_with_errors"); }
            }

        }
        #endregion DuplicateComputerMergeStrings

        #region private variables
        /// <summary>
		/// Used to manage the string resource(s) for the DuplicateComputerMerge class
		/// </summary>
		private DuplicateComputerMergeStrings m_resMgr;
        /// <summary>
        /// The m_ asset to inventory computer merge setting
        /// </summary>
        private DuplicateComputerMergeCondition m_AssetToInventoryComputerMergeSetting;

        /// <summary>
        /// The m_resources to exclude
        /// </summary>
        private GuidCollection m_resourcesToExclude = new GuidCollection();
        #endregion

        #region properties
        /// <summary>
        /// Gets the res MGR.
        /// </summary>
        /// <value>The res MGR.</value>
        private DuplicateComputerMergeStrings ResMgr
		{
			get
			{
				if(m_resMgr == null)
				{
					m_resMgr = new DuplicateComputerMergeStrings();
				}
				return m_resMgr;
			}
        }

        /// <summary>
        /// Gets or sets the asset to inventory computer merge setting.
        /// </summary>
        /// <value>The asset to inventory computer merge setting.</value>
        public DuplicateComputerMergeCondition AssetToInventoryComputerMergeSetting
        {
            get
            {
                return(m_AssetToInventoryComputerMergeSetting);
            }
            set
            {
                m_AssetToInventoryComputerMergeSetting = value;
            }
        }

        /// <summary>
        /// Gets the filter strings collection.
        /// </summary>
        /// <value>The filter strings collection.</value>
        public StringCollection FilterStringsCollection
        {
            get
            {
                return(m_FilterStringsCollection);
            }
        }

        /// <summary>
        /// Gets the resources to exclude.
        /// </summary>
        /// <value>The resources to exclude.</value>
        public GuidCollection ResourcesToExclude
        {
            get
            {
                return(m_resourcesToExclude);
            }
        }

        /// <summary>
        /// The m_filter strings
        /// </summary>
        private StringCollection m_FilterStringsCollection = new StringCollection();

        #endregion
		
		#region public methods
        /// <summary>
        /// This method will execute the duplicate computer merge.
        /// </summary>
        /// <returns></returns>
        public bool ExecuteDuplicateComputerMerge()
        {
            // Stays false unless every enabled merge finishes, so any exception is reported as a
            // failed run rather than thrown to the caller.
            bool isSuccessful = false;

            try
            {
                EventLog.ReportInfo("Beginning to merge Asset Computers with Inventory Computers");

                // where asset tags are identical, the inventory record is preferred
                if (((AssetToInventoryComputerMergeSetting & DuplicateComputerMergeCondition.AssetTag) != 0))
                {
                    // create a merge rule on the fly to handle matching asset tags
                    ResourceMergeRuleItem assetTagMergeRule = new ResourceMergeRuleItem();

                    // create a resource item merge rule
                    assetTagMergeRule.ResourceType = AssetConstants.constComputerTypeGuid;

                    // set the resource's key to asset tag
                    assetTagMergeRule.ResourceTypeKey = AssetConstants.rTKSystemNumber;

                    // The rule is built fresh on every run, so its filter strings and exclusions
                    // are cleared and then copied from this item's current settings.
                    assetTagMergeRule.FilterStringsCollection.Clear();
                    foreach (string entry in FilterStringsCollection)
                    {
                        assetTagMergeRule.FilterStringsCollection.Add(entry);
                    }
                    assetTagMergeRule.ResourcesToExclude.Clear();
                    // Excluded computers are copied into every rule, so an excluded resource is
                    // left out of all three key matches, not just the first.
                    assetTagMergeRule.ResourcesToExclude.AddRange(ResourcesToExclude);

                    // execute that merge
                    assetTagMergeRule.ExecuteSchedule();
                }

                // where SNs are identical, the newest record is preferred
                if ((AssetToInventoryComputerMergeSetting & DuplicateComputerMergeCondition.SerialNumber) != 0)
                {
                    // create a merge rule on the fly to handle matching serial numbers
                    ResourceMergeRuleItem snMergeRule = new ResourceMergeRuleItem();

                    // create a resource item merge rule
                    snMergeRule.ResourceType = AssetConstants.constComputerTypeGuid;

                    // set the resource's key to serial number
                    snMergeRule.ResourceTypeKey = AssetConstants.rTKSerialNumber;

                    snMergeRule.FilterStringsCollection.Clear();
                    foreach (string entry in FilterStringsCollection)
                    {
                        snMergeRule.FilterStringsCollection.Add(entry);
                    }
                    snMergeRule.ResourcesToExclude.Clear();
                    snMergeRule.ResourcesToExclude.AddRange(ResourcesToExclude);

                    // execute that merge
                    snMergeRule.ExecuteSchedule();
                }

                // where barcodes are identical, the newest record is preferred
                if ((AssetToInventoryComputerMergeSetting & DuplicateComputerMergeCondition.Barcode) != 0)
                {
                    ResourceMergeRuleItem barcodeMergeRule = new ResourceMergeRuleItem();

                    // create a resource item merge rule
                    barcodeMergeRule.ResourceType = AssetConstants.constComputerTypeGuid;

                    // set the resource's key to barcode
                    barcodeMergeRule.ResourceTypeKey = AssetConstants.rTKBarcode;

                    barcodeMergeRule.FilterStringsCollection.Clear();
                    foreach (string entry in FilterStringsCollection)
                    {
                        barcodeMergeRule.FilterStringsCollection.Add(entry);
                    }
                    barcodeMergeRule.ResourcesToExclude.Clear();
                    barcodeMergeRule.ResourcesToExclude.AddRange(ResourcesToExclude);

                    // execute that merge
                    barcodeMergeRule.ExecuteSchedule();
                }

                EventLog.ReportInfo("Finished merging Asset Computers with Inventory Computers");
                isSuccessful = true;
            } 
            catch(Exception e)
            {
                // Only the message is logged, not the stack trace. A failure in one merge also
                // stops the merges that come after it.
                EventLog.ReportError("An error occurred while merging Asset Computers with Inventory Computers. " + e.Message);                
            }

            return (isSuccessful);
        }

        /// <summary>
        /// This method will be called when a schedule executes. This method should
        /// use the identifier parameter to determine which schedule triggered the action.
        /// </summary>
        /// <param name="identifier">The identifier of a schedule that triggered this task.</param>
        public override void OnSchedule(string identifier)
        {            
            // The identifier is ignored, so every schedule attached to this item runs the same
            // full merge.
            ExecuteDuplicateComputerMerge();
        }
		#endregion public methods

		#region protected methods
		/// <summary>Called by the system to allow a managed item to initialize itself from an XML fragment.</summary>
		/// <param name="itemNode">The XML fragment that this item can use to initialize itself.</param>
		protected override void OnFromXml(XmlNode itemNode)
		{
			base.OnFromXml (itemNode);

            // duplicate computer merge rule setting
            XmlNode node = itemNode.SelectSingleNode("assetToInventoryComputerMergeSetting");
            if (node != null)
            {
                // Parsing ignores case and accepts comma-separated flag names, as written by
                // OnToXml (for example "AssetTag, Barcode"). An unknown name throws. If the
                // element is missing, the previous setting is kept.
                AssetToInventoryComputerMergeSetting = (DuplicateComputerMergeCondition) Enum.Parse(typeof(DuplicateComputerMergeCondition), node.InnerText, true);
            }

            // list of strings that need to be filtered out
            FilterStringsCollection.Clear();
            XmlNodeList filterStringNodes = itemNode.SelectNodes("mergeFilterStringsSetting/filter");
            if(null != filterStringNodes)
            {
                foreach(XmlNode filterStringNode in filterStringNodes)
                {
                    if (!FilterStringsCollection.Contains(filterStringNode.InnerText))
                    {
                        FilterStringsCollection.Add(filterStringNode.InnerText);
                    }
                }
            }

            // list of computers to exclude from the merge
            ResourcesToExclude.Clear();
            XmlNodeList excludedResourceNodes = itemNode.SelectNodes("resourcesToExclude/exclude");
            Guid tempGuid;
            if (null != excludedResourceNodes)
            {
                foreach (XmlNode excludedResourceNode in excludedResourceNodes)
                {
                    // Each entry must be a GUID string. A malformed entry throws and stops the
                    // load partway through.
                    tempGuid = new Guid(excludedResourceNode.InnerText);
                    if (!ResourcesToExclude.Contains(tempGuid))
                    {
                        ResourcesToExclude.Add(tempGuid);
                    }
                }
            }
        }

		/// <summary>Called by the system to allow the managed item to store parts of itself in an XML fragment.</summary>
		/// <param name="xmlBuilder"></param>
		protected override void OnToXml(XmlTextWriter xmlBuilder)
		{
			base.OnToXml (xmlBuilder);

            // duplicate computer merge rule settings
            xmlBuilder.WriteStartElement("assetToInventoryComputerMergeSetting");
            // Flags with more than one bit set are written as comma-separated names, which
            // OnFromXml parses back into the same value.
            xmlBuilder.WriteString(AssetToInventoryComputerMergeSetting.ToString());
            xmlBuilder.WriteEndElement();

            xmlBuilder.WriteStartElement("mergeFilterStringsSetting");
            foreach (string filterString in FilterStringsCollection)
            {
                xmlBuilder.WriteElementString("filter", filterString);
            }
            xmlBuilder.WriteEndElement();

            xmlBuilder.WriteStartElement("resourcesToExclude");
            foreach (Guid excludeResource in ResourcesToExclude)
            {
                xmlBuilder.WriteElementString("exclude", excludeResource.ToString());
            }
            xmlBuilder.WriteEndElement();
        }

        /// <summary>
        /// Executes the task method. This method will be called when the task should be executed
        /// outside of a schedule.
        /// </summary>
        /// <param name="taskArgs">This Hashtable will contain task specific data that can be used to 
        /// help determine how the task should be executed.</param>
        protected virtual object OnExecuteTask(Hashtable taskArgs)
        {
            // Returns a boxed bool that reports success. Merge errors are caught inside the merge
            // and come back as false, not as an exception.
            return(ExecuteDuplicateComputerMerge());
        }
        #endregion protected methods
		
		#region IItemTask Members

        /// <summary>
        /// Executes the action asynchronously using the ItemTaskManager
        /// </summary>        
        public object Execute()
        {
            // Returns before the merge runs. The task manager later calls ExecuteTask, so this
            // always returns null and gives no result.
            ItemTaskManager.Start(Guid, new Hashtable());
            return (null);
        }

        /// <summary>
        /// Executes the task method. This method will be called when the task should be executed
        /// outside of a schedule.
        /// </summary>
        /// <param name="taskArgs">This Hashtable will contain task specific data that can be used to 
        /// help determine how the task should be executed.</param>
        public object ExecuteTask(Hashtable taskArgs, ItemTaskState state)
        {
            object returnObject = null;
            try
            {
                returnObject = OnExecuteTask(taskArgs);
            }
            catch (Exception e)
            {
                // Logs the item name and guid and then rethrows, so the task manager still sees
                // the failure.
                EventLog.ReportError(string.Format("Error executing Task {0} ({1}). Exception: {2}", Name, Guid.ToString(), e.ToString()));
                //Indicate that we got an error. This may provide better task feedback in interative sessions.
                throw;
            }
            return (returnObject);
        }

        /// <summary>
        /// Stops the task.
        /// </summary>
        public void Stop()
        {
        }

        /// <summary>
        /// Determines whether this instance is can be stopped mid-execution.
        /// </summary>
        /// <value>
        /// 	<c>true</c> if this instance is stoppable; otherwise, <c>false</c>.
        /// </value>
        public bool IsStoppable
        {
            get
            {
                // Stop does nothing, so callers must not expect a running merge to be interrupted.
                return false;
            }
        }

        #endregion IItemTask Members

        #region enum DuplicateComputerMergeCondition
        /// <summary>
        /// This Enum is used to define how asset records and inventory records should be merged.
        /// </summary>
        [Flags]
        public enum DuplicateComputerMergeCondition
        {
            /// <summary>
            /// Signifies that duplicate computer records are not merged.
            /// </summary>
            NoMerge = 0x0,

            /// <summary>
            /// Signifies that duplicate computer records should be matched on
            /// the record's asset tag.
            /// <remarks>
            /// If the duplicate computer merge method is set to AssetTag
            /// the inventory record is preferred.  This means that if a matching
            /// asset tag is found for two records, then the inventory record
            /// is kept and the asset record is deleted.
            /// </remarks>
            /// </summary>
            AssetTag = 0x1,

            /// <summary>
            /// Signifies that duplicate computer records should be 
            /// checked.
            /// <remarks>
            /// If the duplicate computer merge method
            /// is set to SerialNumber, the newest record is preferred.
            /// </remarks>
            /// </summary>
            SerialNumber = 0x2,

            /// <summary>
            /// Defines that duplicate computer records should be checked.
            /// </summary>
            /// <remarks>
            /// If the duplicate computer merge method is set to Barcode the newest record is preferred.
            /// </remarks>
            Barcode = 0x4,
        };
        #endregion enum DuplicateComputerMergeCondition
    }
}
