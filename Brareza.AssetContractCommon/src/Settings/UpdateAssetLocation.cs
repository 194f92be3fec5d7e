/*
 * Asset locations are refreshed by joining the include and exclude collection guids into
 * comma-separated strings and passing them to a stored procedure that updates asset locations from
 * subnet locations, with log entries at the start and the end. Each collection set lives in a
 * ReferencedCollections helper that reads and writes its own XML element and adds item references
 * on save. The work runs from a direct Execute call, which lets exceptions propagate, or from
 * OnSchedule, which logs them instead.
 */
using System;
using System.Runtime.InteropServices;
using System.Xml.Serialization;
using System.Xml;
using System.Security.Principal;


using Brareza.NS;
using Brareza.NS.Exceptions;
using Brareza.NS.ItemManagement;
using Brareza.NS.Logging;
using Brareza.NS.StandardItems;
using Brareza.NS.Utilities;

using Brareza.Common;
using Brareza.Resource.StandardResources;
using Brareza.AssetContractCommon.Settings.DataAccessLayer;
using Brareza.AssetContractCommon.Utilities;
using Brareza.NS.DataAccessLayer;

namespace Brareza.AssetContractCommon.Settings
{
    [Guid("c205f32d-67df-4d26-a924-350c4b717bd2")]
    [Serializable()]
    public class UpdateAssetLocation : ManagementItem, IItemPresentation, IItemScheduling
    {

        /// <summary>
        /// Holds the include guids along with their XML element name; the property below only
        /// exposes its Collection.
        /// </summary>
        private ReferencedCollections m_includeCols = new ReferencedCollections("includeCollection");

        public GuidCollection IncludeCollections
        {
            get
            {
                return m_includeCols.Collection;
            }
            set
            {
                m_includeCols.Collection = value;
            }
        }

        private ReferencedCollections m_excludeCols = new ReferencedCollections("excludeCollection");
        public GuidCollection ExcludeCollections
        {
            get
            {
                return m_excludeCols.Collection;
            }
            set
            {
                m_excludeCols.Collection = value;
            }
        }

        /// <summary>
        /// This public entry does not catch exceptions, unlike OnSchedule.
        /// </summary>
        public void Execute()
        {
            Execute(IncludeCollections, ExcludeCollections);
        }

        private void Execute(GuidCollection includeCollections, GuidCollection excludeCollections)
        {
            EventLog.ReportInfo("Begining Asset's Location Update.");

             // The separator starts empty and becomes a comma after the first guid, so guids a, b
             // and c give "a,b,c" with no leading or trailing comma, and an empty collection gives
             // an empty string.
             string strComma= "";
            string strResult = "";
            //get the include guids into a string        
            foreach(Guid _guid in includeCollections)
            {
                strResult += strComma + _guid.ToString();
                strComma = ",";
            }
            
            // The separator is reset so the exclude list does not begin with the comma left over
            // from the include loop.
            strComma = "";
            string strExclude = "";
            //get the exclude guid into a string
            foreach(Guid _guid in excludeCollections)
            {
                strExclude += strComma + _guid.ToString();
                strComma = ",";
            }


            UpdateAssetLocationDAL.Instance.spUpdateAssetLocationUsingSubnetLocation(strResult, strExclude);
            EventLog.ReportInfo("Finished Asset's Location Update.");
        }

        /// <summary>
        /// Overridden method
        /// </summary>
        /// <param name="itemNode"></param>
        protected override void OnFromXml(System.Xml.XmlNode itemNode)
        {
            // Base state loads first, then each collection reads its own element from the same
            // node, in the same order that OnToXml writes them.
            base.OnFromXml(itemNode);
            m_includeCols.OnFromXml(itemNode);
            m_excludeCols.OnFromXml(itemNode);
        }

        /// <summary>
        /// Overridden method
        /// </summary>
        /// <param name="xmlBuilder"></param>
        protected override void OnToXml(System.Xml.XmlTextWriter xmlBuilder)
        {
            base.OnToXml(xmlBuilder);
            m_includeCols.OnToXml(xmlBuilder);
            m_excludeCols.OnToXml(xmlBuilder);
        }

        /// <summary>
        /// Overridden method
        /// </summary>
        /// <param name="identifier"></param>
        public override void OnSchedule(string identifier)
        {
            try
            {
                Execute(IncludeCollections, ExcludeCollections);
            }
            catch(System.Exception e)
            {
                // Only the exception message is logged, and OnSchedule returns normally
                // afterwards.
                Brareza.NS.Logging.EventLog.ReportError("Error occurred during updating the asset location. " + e.Message);
            }

        }

        protected override void OnSave(bool bExistingItem)
        {
            // References under ScheduleAppliesToCollectionHint are cleared and both collections
            // add theirs, all before base.OnSave runs.
            References.ClearReferences(ReferencedCollections.ScheduleAppliesToCollectionHint);
            m_includeCols.AddItemReferences(this);
            m_excludeCols.AddItemReferences(this);
            base.OnSave(bExistingItem);
        }
    }
}
