/*
 * Holds global settings for asset and contract management: two security flags and four guid lists.
 * The flags carry XmlPersist, so the base class writes and reads them and also saves them to the
 * AC_GlobalSettings table. The guid lists are not marked that way, so OnToXml appends each one as
 * its own element group and OnFromXml refills them in place. The static accessors load the same
 * stored item, either read-only or writable.
 */
using System;
using System.Collections.Specialized;
using System.Runtime.InteropServices;
using System.Xml;
using Brareza.Common;
using Brareza.NS.ItemManagement;

namespace Brareza.AssetContractCommon.Settings
{
    /// <summary>
    /// CMDBGlobalSettings
    /// </summary>
    [Serializable]
    [Guid("BECD537E-38B5-4ce6-A158-45954733794E")]
    public class CMDBGlobalSettings : GlobalSettings
    {
        #region Private Members
        private bool m_enablePermissionSecurity;
        /// <summary>
        /// Raw stored flag; the public getter also takes the size of the association list into
        /// account.
        /// </summary>
        private bool m_enableAssociatedSecurity;
        private StringDictionary m_Items = new StringDictionary();
        private GuidCollection m_associatedSecurity = new GuidCollection();
        private GuidCollection m_ignoredDataClassesForEditing = new GuidCollection();
        private GuidCollection m_ignoredResourceTypesForEditing = new GuidCollection();
        private GuidCollection m_ignoredAssociationsForEditing = new GuidCollection();
        #endregion

        #region Constructor
        /// <summary>
        /// CMDBGlobalSettings
        /// </summary>
        public CMDBGlobalSettings()
        {
        }

        /// <summary>
        /// Returns a read-only instance of the CMDB global settings.
        /// </summary>
        /// <returns>The requested instance.</returns>
        public static CMDBGlobalSettings GetReadOnlyInstance()
        {
            return Item.GetItem<CMDBGlobalSettings>(AssetConstants.ResourceItemsIgnoredforEditing, ItemLoadFlags.Default);
        }

        /// <summary>
        /// Returns a writable instance of the CMDB global settings.
        /// </summary>
        /// <returns>The requested instance.</returns>
        public static CMDBGlobalSettings GetWritableInstance()
        {
            // Uses the same item key as GetReadOnlyInstance; only the load flags differ.
            return Item.GetItem<CMDBGlobalSettings>(AssetConstants.ResourceItemsIgnoredforEditing, ItemLoadFlags.Writeable);
        }
        #endregion

        #region Properties
        /// <summary>
        /// EnablePermissionSecurity
        /// </summary>
        [XmlPersist]
        public bool EnablePermissionSecurity
        {
            get { return m_enablePermissionSecurity; }
            set { m_enablePermissionSecurity = value; }
        }

        /// <summary>
        /// Enables or disables item-based security based on resource associations.
        /// Changing this value affects the way item-based security is implemented for items.
        /// </summary>
        [XmlPersist]
        public bool EnableAssociatedSecurity
        {
            // Reports true only when the flag is set and at least one association type is listed.
            // For example, flag true with an empty list reads as false. The base OnSave reads
            // properties through reflection, so in that case it stores "False".
            get { return m_enableAssociatedSecurity && AssociatedSecurity.Count > 0; }
            set { m_enableAssociatedSecurity = value; }
        }

        /// <summary>
        /// AssociatedSecurity
        /// </summary>
        public GuidCollection AssociatedSecurity
        {
            get { return m_associatedSecurity; }
            set { m_associatedSecurity = value; }
        }

        /// <summary>
        /// There is no setter, so OnFromXml fills the existing collection in place and references
        /// held by callers stay current.
        /// </summary>
        public GuidCollection IgnoredResourceTypesForEditing
        {
            get { return m_ignoredResourceTypesForEditing; }
        }

        public GuidCollection IgnoredDataClassesForEditing
        {
            get { return m_ignoredDataClassesForEditing; }
        }

        public GuidCollection IgnoredAssociationsForEditing
        {
            get { return m_ignoredAssociationsForEditing; }
        }

        #endregion
        #region Private Methods

        /// <summary>
        /// Writes nothing for a null or empty list, so no group element appears. For two guids it
        /// writes one groupName element with two guidName children, each holding a guid string.
        /// </summary>
        private void WriteGuidListToXml(XmlTextWriter xmlBuilder, GuidCollection guids, string groupName, string guidName)
        {
            if (guids != null && guids.Count > 0)
            {
                xmlBuilder.WriteStartElement(groupName);
                foreach (Guid guid in guids)
                {
                    xmlBuilder.WriteElementString(guidName, guid.ToString());
                }
                xmlBuilder.WriteEndElement();
            }

        }

        #endregion
        #region Overridden Item Members

        /// <summary>
        /// On to xml.
        /// </summary>
        /// <param name="xmlBuilder"></param>
        protected override void OnToXml(XmlTextWriter xmlBuilder)
        {
            // The base writes the XmlPersist properties first, and the lists are appended after
            // them.
            base.OnToXml(xmlBuilder);

            // Two groups use the child name "associationType", but their parent elements differ,
            // so the XPaths in OnFromXml keep them apart.
            WriteGuidListToXml(xmlBuilder, m_associatedSecurity, "associatedSecurity", "associationType");
            WriteGuidListToXml(xmlBuilder, IgnoredResourceTypesForEditing, "ignoredResourceTypesForEditing", "resourceType");
            WriteGuidListToXml(xmlBuilder, IgnoredAssociationsForEditing, "ignoredAssociationsForEditing", "associationType");
            WriteGuidListToXml(xmlBuilder, IgnoredDataClassesForEditing, "ignoredDataClassesForEditing", "dataClass");
        }

        private void GetGuidListFromXml(GuidCollection guids, XmlNode itemNode, string guidXPath)
        {
            // Clearing first makes a reload replace the list rather than merge into it. A missing
            // group leaves the list empty.
            guids.Clear();

            XmlNodeList nodes = itemNode.SelectNodes(guidXPath);
            if (nodes != null)
            {
                Guid guid;
                foreach (XmlNode guidNode in nodes)
                {
                    // The Guid constructor throws FormatException on text not in a guid format. A
                    // guid that appears twice is added only once.
                    guid = new Guid(guidNode.InnerText);
                    if (!guids.Contains(guid))
                    {
                        guids.Add(guid);
                    }
                }
            }

        }
        /// <summary>
        /// On from xml.
        /// </summary>
        /// <param name="itemNode"></param>
        protected override void OnFromXml(XmlNode itemNode)
        {
            // The base restores the XmlPersist properties before the lists are refilled.
            base.OnFromXml(itemNode);
            GetGuidListFromXml(m_associatedSecurity, itemNode, "associatedSecurity/associationType");
            GetGuidListFromXml(IgnoredResourceTypesForEditing, itemNode, "ignoredResourceTypesForEditing/resourceType");
            GetGuidListFromXml(IgnoredAssociationsForEditing, itemNode, "ignoredAssociationsForEditing/associationType");
            GetGuidListFromXml(IgnoredDataClassesForEditing, itemNode, "ignoredDataClassesForEditing/dataClass");
        }
        /// <summary>
        /// OnGetBaseUrl.
        /// </summary>
        /// <param name="args"></param>
        protected override string OnGetBaseUrl(System.Collections.Hashtable args)
        {
            object guid = args["ItemGuid"];

            // Object.Equals against a string matches only when the argument is a string in
            // Guid.ToString() form, which is lowercase with hyphens. A Guid value or an uppercase
            // string goes to the general settings page.
            if (guid.Equals(AssetConstants.AssetGlobalReportSecurityItemGuid.ToString()))
            {
                return "/Brareza/AssetContractCommon/Settings/AssetGlobalReportSecurity.aspx";
            }
            else
            {
                return "/Brareza/AssetContractCommon/Settings/AssetGlobalSettingsPage.aspx";
            }
        }
        /// <summary>
        /// OnGetTreeNodeImage
        /// </summary>
        /// <param name="treeNodeImage"></param>
        protected override string OnGetTreeNodeImage(TreeNodeImage treeNodeImage)
        {
            return AssetContractCommon.AssetContractCommonConstants.ImageURL + "cmdb_settings16.png";
        }

        #endregion
    }
}
