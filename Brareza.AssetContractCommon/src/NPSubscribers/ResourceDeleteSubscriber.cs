/*
 * Deletes the resources named in a notification policy's result set when a message arrives. Items
 * that are not a ResourceItem, or that carry a factory, built-in or system attribute, are skipped.
 * OnNPMessage reads an item guid from each row of the first table and loads all the items in one
 * call. It runs each item through CanDelete, writes a verbose log line per item and ends with a
 * summary. CheckMandatory throws unless the current user's token groups include the administrators
 * role identity. The configuration XML holds no settings: the getter always yields an empty
 * ResourceDeleteHandler element.
 */
using System;
using System.Data;
using System.IO;
using System.Runtime.InteropServices;
using System.Security.Principal;
using System.Xml;
using Brareza.Common;
using Brareza.NS;
using Brareza.NS.Exceptions;
using Brareza.NS.ItemManagement;
using Brareza.NS.Logging;
using Brareza.NS.Security;
using Brareza.NS.StandardItems.Messaging;
using Brareza.NS.StandardItems.NSMessaging;
using Brareza.NS.StandardItems.NSMessaging.Subscribers;
using Brareza.NS.Utilities;
using Brareza.Resource;

namespace Brareza.AssetContractCommon.NPSubscribers
{
    [Guid("0c7ad249-726d-4b53-9532-67c9d3da86bd")]
    public class ResourceDeleteSubscriber : NPMessageSubscriber
    {
        /// <summary>
        /// Localized strings, looked up through this subscriber's type; only NOT_ADMIN is read
        /// here.
        /// </summary>
        protected ResourceDeleteSubscriberStrings resMgr = new ResourceDeleteSubscriberStrings();

        public override string ConfigurationXml
        {
            get
            {
                StringWriter sw = null;
                XmlTextWriter xtw = null;

                sw = new StringWriter();
                xtw = new XmlTextWriter(sw);
                xtw.Formatting = System.Xml.Formatting.Indented;

                // A single element with no attributes or children is written, so the result is one
                // self-closing ResourceDeleteHandler tag.
                xtw.WriteStartElement("ResourceDeleteHandler");

                xtw.WriteEndElement();

                return sw.ToString();
            }
            set
            {
                System.Xml.XmlDocument cfgDoc = new System.Xml.XmlDocument();
                // A null resolver stops LoadXml from fetching external DTDs or entities named in
                // the value; malformed XML still makes LoadXml throw XmlException.
                cfgDoc.XmlResolver = null;

                cfgDoc.LoadXml(value);
            }
        }

        protected override void OnNPMessage(Brareza.NS.StandardItems.Policies.NotificationPolicy policy, NPMessage message)
        {
            try
            {
                EventLog.ReportVerbose(
                    "Starting automatic delete action.");
                int resourceGuidCnt = 0;
                int deleteCnt = 0;

                DataSet ds = message.ResultsData;
                // With no tables only "Nothing to delete." is logged; a null ResultsData throws
                // here instead and is rewrapped by the catch below.
                if (ds.Tables.Count > 0)
                {
                    GuidCollection rGuids = new GuidCollection();
                    Guid guidParsed;
                    bool valid;
                    foreach (DataRow dr in ds.Tables[0].Rows)
                    {
                        // parse the row and extract the resource guid
                        valid = ItemHelper.GetItemGuidFromDataRow(dr, out guidParsed);
                        // Rows that yield no guid are skipped, so with 3 rows of which 2 parse,
                        // the summary reports 3 rows and 2 resource guids.
                        if (valid)
                        {
                            rGuids.Add(guidParsed);
                            resourceGuidCnt++;
                        }
                    }
                    // All collected guids are loaded in one call rather than one load per row.
                    ItemCollection items = Item.GetItems(rGuids);
                    foreach (Item item in items)
                    {
                        // An item that fails CanDelete is only logged and left in place; deleteCnt
                        // counts just the items actually deleted.
                        if (CanDelete(item))
                        {
                            EventLog.ReportVerbose(
                                String.Format("Deleting '{0}' {1}", item.Name, item.Guid));

                            // An exception here ends the loop; items deleted before it stay
                            // deleted and the error surfaces through the catch below.
                            item.Delete();
                            deleteCnt++;
                        }
                        else
                        {
                            EventLog.ReportVerbose(
                                String.Format("Not Deleting '{0}' {1}", item.Name, item.Guid));
                        }
                    }
                    EventLog.ReportInfo(
                        String.Format(
                            "Automatic delete action completed. {0} rows in result set. {1} resource guids found. {2} resources deleted.",
                            ds.Tables[0].Rows.Count,
                            resourceGuidCnt,
                            deleteCnt));
                }
                else
                {
                    EventLog.ReportInfo(
                        String.Format("Nothing to delete."));

                }
            }
            catch (Exception ex)
            {
                // Any failure, from parsing, loading or deleting, leaves as BrireRenException
                // naming the runtime type of this subscriber, with the original as the inner
                // exception.
                throw new BrireRenException(
                    String.Format("The message handler \"{0}\" was unable to process a message", this.GetType().ToString()), ex);
            }
        }

        private bool CanDelete(Item item)
        {
            // A ResourceItem whose attributes include BuiltIn, Factory or SystemObject still
            // returns false; only items with none of the three flags are deleted.
            if (!(item is ResourceItem))
                return false;
            if ((item.ItemAttributes & ItemAttributes.Factory) == ItemAttributes.Factory ||
                    (item.ItemAttributes & ItemAttributes.BuiltIn) == ItemAttributes.BuiltIn ||
                    (item.ItemAttributes & ItemAttributes.SystemObject) == ItemAttributes.SystemObject)
            {
                return false;
            }
            return true;
        }
        public override void CheckMandatory()
        {
            // The message text comes from the not_admin string of this subscriber's resource
            // table.
            if (!CurrentUserCanCreate())
            {
                throw new BrireRenException(
                    resMgr.NOT_ADMIN);
            }

        }
        public static bool CurrentUserCanCreate()
        {
            string[] groupsInAccessToken = SecurityContextManager.GetTokenGroupsFromContext();
            Role adminRole = SecurityRoleManager.Get(
                SecurityRoleConstant.BrarezaAdministratorsGuid);

            string tokenAdmin = adminRole.Trustee.Identity;
            bool not_found = false;
            // Group names are compared case-insensitively with the administrators role's trustee
            // identity; an empty token group list returns false.
            foreach (string group in groupsInAccessToken)
            {
                if (String.Compare(group, tokenAdmin, true) == 0)
                {
                    // not_found becomes true on the first match and the search stops there.
                    not_found = true;
                    break;
                }
            }
            return not_found;
        }

        /// <summary>
        /// The strings for the subscriber class
        /// </summary>
        [Guid("ba37ada0-26ca-46bc-9025-9b0e5fa9ad73")]
        protected class ResourceDeleteSubscriberStrings : BrarezaResourceManager
        {

            public string NOT_ADMIN
            {
                get { return GetString("not_admin"); }
            }


            public ResourceDeleteSubscriberStrings()
                : base(typeof(ResourceDeleteSubscriber))
            { }

        }
    }
}
