/*
 * A notification-policy message subscriber that sets one configured asset status on the fixed
 * assets named in a message's results. The status Guid is stored in ConfigurationXml as a
 * statusPolicyAction element with a statusGuid child, and the setter parses it back. When a
 * message arrives, OnNPMessage collects item guids from the rows of the first results table, loads
 * those items, and sets AssetState on each one that CanChange accepts, logging per-item and
 * summary counts. CheckMandatory throws unless the current security context's token groups include
 * the identity of the administrators role's trustee.
 */
using System;
using System.Xml;
using System.Data;
using System.IO;
using System.Runtime.InteropServices;
using System.Security.Principal;
using Brareza.Common;
using Brareza.NS;
using Brareza.NS.Exceptions;
using Brareza.NS.ItemManagement;
using Brareza.NS.Logging;
using Brareza.NS.Security;
using Brareza.NS.StandardItems;
using Brareza.NS.Utilities;
using Brareza.Resource.StandardResources;

using Brareza.NS.StandardItems.NSMessaging.Subscribers;
using Brareza.NS.StandardItems.Policies;
using Brareza.NS.StandardItems.NSMessaging;
using ItemAttribute = Brareza.NS.ItemManagement.ItemAttributes;

namespace Brareza.AssetContractCommon.NPSubscribers
{
    [Guid("fd42dedb-5541-47e7-ac85-15d7cebf5b1e")]
    public class AssetStatusSubscriber : NPMessageSubscriber
    {
        /// <summary>
        /// Stays Guid.Empty until configured, and OnNPMessage assigns this value as the new
        /// AssetState either way, so an unconfigured subscriber would write Guid.Empty.
        /// </summary>
        private Guid m_statusGuid = Guid.Empty;
        public Guid StatusGuid
        {
            get { return m_statusGuid; }
            set { m_statusGuid = value; }
        }

        #region user interface
        public override string ConfigurationXml
        {
            get
            {
                StringWriter stringWriter = null;
                XmlTextWriter xmlBuilder = null;

                stringWriter = new StringWriter();
                xmlBuilder = new XmlTextWriter(stringWriter);
                xmlBuilder.Formatting = Formatting.Indented;


                // write start element
                xmlBuilder.WriteStartElement("statusPolicyAction");
                // Guid.ToString() uses the hyphenated "D" format, which the setter below reads
                // back through the Guid constructor.
                xmlBuilder.WriteElementString("statusGuid", m_statusGuid.ToString());

                // this closes the root element
                xmlBuilder.WriteEndElement();
                return stringWriter.ToString();
            }
            set
            {
                XmlDocument xmlDoc = new XmlDocument();
                // With no resolver, LoadXml does not fetch external DTDs or entities referenced by
                // the configuration text.
                xmlDoc.XmlResolver = null;
                xmlDoc.LoadXml(value);
                string strStatusGuid = XmlUtils.GetXmlNodeText(xmlDoc.DocumentElement, "statusGuid");
                // If the text is not a valid Guid, the constructor throws and m_statusGuid keeps
                // its previous value.
                m_statusGuid = new Guid(strStatusGuid);
            }
        }

        /// <summary>
        /// Supplies the localized NOT_ADMIN message that CheckMandatory throws.
        /// </summary>
        protected AssetStatusSubscriberStrings resMgr =
            new AssetStatusSubscriberStrings();

        [Guid("46202caf-cd83-4a2a-a387-d14a592ec7ee")]
        protected class AssetStatusSubscriberStrings : BrarezaResourceManager
        {
            public string NOT_ADMIN { get { return GetString("not_admin"); } }

            public AssetStatusSubscriberStrings()
                : base(typeof(AssetStatusSubscriber))
            { }
        }
        #endregion

        #region processing

        /// <summary>
        /// Sets the configured asset status on the fixed assets found in the message results
        /// </summary>
        /// <param name="policy"></param>
        /// <param name="message"></param>
        protected override void OnNPMessage(NotificationPolicy policy, NPMessage message)
        {
            try
            {
                EventLog.ReportVerbose("Starting automatic set asset status action.");

                int countGuids = 0;
                int countSupported = 0;
                DataSet results = message.ResultsData;
                // Only the first table is read. A DataSet with no tables just logs "Nothing to
                // change", while an empty first table still runs and reports zero counts.
                if (results.Tables.Count > 0)
                {
                    GuidCollection collGuids = new GuidCollection();
                    Guid itemGuid;
                    bool foundGuid;

                    // get list of guids
                    foreach (DataRow row in results.Tables[0].Rows)
                    {
                        // Rows without an item guid are skipped. countGuids counts each row that
                        // yields one, so a guid repeated in three rows counts three times.
                        foundGuid = ItemHelper.GetItemGuidFromDataRow(row, out itemGuid);
                        if (foundGuid)
                        {
                            collGuids.Add(itemGuid);
                            countGuids++;
                        }
                    }

                    // get items
                    ItemCollection items = Item.GetItems(collGuids);
                    foreach (Item item in items)
                    {
                        // Items that are not fixed assets, or that the user may not modify, are
                        // logged and left unchanged.
                        if (CanChange(item))
                        {
                            EventLog.ReportVerbose(string.Format("Changing status of  '{0}' {1} to {2}", item.Name, item.Guid, this.m_statusGuid));
                            // This cast cannot fail because CanChange has already confirmed the
                            // type.
                            FixedAssetResource asset = (FixedAssetResource)item;
                            asset.AssetState = this.m_statusGuid;
                            countSupported++;
                        }
                        else
                        {
                            EventLog.ReportVerbose(string.Format("Not changing '{0}' {1}", item.Name, item.Guid));
                        }
                    }
                    // For example, 5 rows, 4 of them carrying a guid, with 3 changeable assets,
                    // are reported as "5 rows ... 4 resource guids ... 3 resources changed."
                    EventLog.ReportInfo(string.Format("Automatic status change action completed. {0} rows in result set. {1} resource guids found. {2} resources changed.",
                        results.Tables[0].Rows.Count, countGuids, countSupported));
                }
                else
                {
                    EventLog.ReportInfo(string.Format("Nothing to change."));
                }
            }
            catch (Exception ex)
            {
                // Any failure, including one from loading items or logging, is rethrown with this
                // subscriber's runtime type name and the original exception as the inner
                // exception.
                throw new BrireRenException(string.Format("The message handler \"{0}\" was unable to process a message", this.GetType().ToString()), ex);
            }
        }

        /// <summary>
        /// Item is a non-FA
        /// </summary>
        /// <param name="item"></param>
        /// <returns></returns>
        private bool CanChange(Item item)
        {
            if (!(item is FixedAssetResource))
                return false;

            // Masking each flag set tests whether every bit in it is present. Ownership alone is
            // enough, and so is CanModify alone, whether or not CanRead is also set.
            if ((int)(item.ItemAttributes & ItemAttribute.UserIsOwner) == (int)ItemAttribute.UserIsOwner ||
                (int)(item.ItemAttributes & (ItemAttribute.CanRead | ItemAttribute.CanModify)) == (int)(ItemAttribute.CanRead | ItemAttribute.CanModify) ||
                (int)(item.ItemAttributes & ItemAttribute.CanModify) == (int)ItemAttribute.CanModify)
                return true;

            return false;
        }

        #endregion

        #region check mandatory
        public override void CheckMandatory()
        {
            // Runs when the subscriber's configuration is checked, so only administrators can set
            // it up.
            if (!CurrentUserCanCreate())
            {
                throw new BrireRenException(resMgr.NOT_ADMIN);
            }
        }

        public static bool CurrentUserCanCreate()
        {
            string[] tokenGroups = SecurityContextManager.GetTokenGroupsFromContext();
            Role roleBrarezaAdministrator = SecurityRoleManager.Get(SecurityRoleConstant.BrarezaAdministratorsGuid);
            // The role's trustee identity is what the caller's token groups must contain.
            string strIdentity = roleBrarezaAdministrator.Trustee.Identity;

            bool bFound = false;
            foreach (string tokenGroup in tokenGroups)
            {
                // The comparison ignores case and stops at the first match. An empty token group
                // list leaves bFound false.
                if (string.Compare(tokenGroup, strIdentity, true) == 0)
                {
                    bFound = true;
                    break;
                }
            }
            return bFound;
        }

        #endregion
    }
}
