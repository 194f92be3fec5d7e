/*
 * Scheduled management item that copies inventoried computers into the CMDB as asset resources,
 * limited by one list of collections to include and one to exclude. Both lists live in
 * ReferencedCollections wrappers, which are read from and written to the item's XML and turned
 * into item references on save. When the schedule fires, the stored lists are flattened into
 * comma-separated GUID strings and handed to a single stored-procedure call. Failures go to the
 * event log instead of being thrown.
 */
using System;
using System.Runtime.InteropServices;
using System.Xml;

using Brareza.Common;
using Brareza.NS;
using Brareza.NS.Logging;
using Brareza.NS.ItemManagement;
using Brareza.AssetContractCommon.Utilities;
using Brareza.AssetContractCommon.Settings.DataAccessLayer;

namespace Brareza.AssetContractCommon.Settings
{
    /// <summary>
    /// Configuration item to set the scheduled synchronization of inventoried computer objects that will be moved into the CMDB as Asset Resources
    /// </summary>
    [Serializable]
    [Guid("a9809d7c-9491-40ca-a3b7-8b8852f9a7fa")]
    public class InventoryToAssetSync : ManagementItem
    {
        // keep track of collections allowed to be synchronized
        private ReferencedCollections m_includeCols = new ReferencedCollections("includeCollection");

        // keep track of collections that are NOT to be synchronized
        private ReferencedCollections m_excludeCols = new ReferencedCollections("excludeCollection");

        /// <summary>
        /// Allowed inventoried collections
        /// </summary>
        public GuidCollection IncludeCollections
        {
            get
            {
                return m_includeCols.Collection;
            }
            set
            {
                this.m_includeCols.Collection = value;
            }
        }

        /// <summary>
        /// Blocked inventoried collections
        /// </summary>
        public GuidCollection ExcludeCollections
        {
            get
            {
                return m_excludeCols.Collection;
            }
            set
            {
                this.m_excludeCols.Collection = value;
            }
		}

		/// <summary>
		/// Runs the sync with the lists stored on this item, as the scheduler does.
		/// </summary>
		public void ExecuteComputerInventorySync()
		{
			ExecuteComputerInventorySync(IncludeCollections, ExcludeCollections);
		}

        /// <summary>
        /// Executes the InventoryToAssetSync operation.
        /// </summary>
        public void ExecuteComputerInventorySync( GuidCollection includeCollections, GuidCollection excludeCollections )
        {
            try {
                EventLog.ReportInfo("Begining Asset's Inventory Synchronization.");

                string prefix = "";
                string includeCSV = "";

                // The prefix is empty only before the first GUID, so GUIDs a and b give "a,b", and
                // an empty collection gives an empty string.
                foreach ( Guid includeGuid in includeCollections )
                {
                    includeCSV = includeCSV + prefix + includeGuid.ToString();
                    prefix = ",";
                }

                // Reset so the exclude string does not start with the comma left over from the
                // include loop.
                prefix = "";
                string excludeCSV = "";
                foreach ( Guid excludeGuid in excludeCollections )
                {
                    excludeCSV = excludeCSV + prefix + excludeGuid.ToString();
                    prefix = ",";
                }

                // Only the two lists vary between runs; every other argument is always an empty
                // GUID or null.
                InventoryToAssetSyncDAL.Instance.spAssetInventorySync( Guid.Empty, Guid.Empty, null, null, Guid.Empty, includeCSV, excludeCSV );
                EventLog.ReportInfo("Finished Asset's Inventory Synchronization.");
			} catch ( Exception ex ) {
				// Only the message is logged; callers, the scheduler included, see no exception.
				EventLog.ReportError("Error occurred during Inventory to Asset synchronization. " + ex.Message);
			}
        }

        /// <summary>
        /// The identifier is ignored; every run uses the stored lists.
        /// </summary>
        public override void OnSchedule(string identifier)
        {
			ExecuteComputerInventorySync();
        }

        protected override void OnFromXml(XmlNode itemNode)
        {
            base.OnFromXml(itemNode);

            // Base fields are read first, then both wrappers from the same node.
            this.m_includeCols.OnFromXml(itemNode);
            this.m_excludeCols.OnFromXml(itemNode);
        }

        protected override void OnToXml(XmlTextWriter xmlBuilder)
        {
            base.OnToXml(xmlBuilder);

            this.m_includeCols.OnToXml(xmlBuilder);
            this.m_excludeCols.OnToXml(xmlBuilder);
        }

        protected override void OnSave(bool bExistingItem)
        {
            // Clear the previous save's collection references first, so collections removed from
            // either list stop being referenced, then add the current ones.
            base.References.ClearReferences(ReferencedCollections.ScheduleAppliesToCollectionHint);
            this.m_includeCols.AddItemReferences(this);
            this.m_excludeCols.AddItemReferences(this);

            base.OnSave(bExistingItem);
        }
    }
}
