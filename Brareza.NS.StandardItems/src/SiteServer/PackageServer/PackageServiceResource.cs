/*
 * A site service resource for package serving. It has a fixed resource type and an IsPrimary flag
 * kept in the first row of its Inv_Package_Service_Details table. Saving makes sure that row
 * exists, with IsPrimary defaulting to true. After the save commits, two follow-up actions are
 * queued once per bulk context: a refresh of the package server package assignments, and a rewrite
 * of two fixed advertisement items' schedules so they run now. Deleting clears the cached package
 * data for this service.
 */
using System;
using System.Xml;
using System.IO;
using System.Runtime.InteropServices;
using System.Data;

using Brareza.NS;
using Brareza.NS.Logging;
using Brareza.NS.Exceptions;
using Brareza.NS.ItemManagement;
using Brareza.NS.Messaging;
using Brareza.NS.Configuration;
using Brareza.NS.ResourceManagement;
using Brareza.NS.StandardItems.Collection;
using Brareza.NS.StandardItems.SiteServer.Resources;
using Brareza.NS.StandardItems.Query;
using Brareza.NS.Utilities;
using Brareza.NS.ContextManagement;
using Brareza.NS.StandardItems.SoftwareDelivery;

namespace Brareza.NS.StandardItems.SiteServer.PackageServer
{
    [Guid("BCB1C36C-D60B-47d1-A8A6-5AA281A33373")]
    public class PackageServiceResource : SiteServiceResource
    {

        /// <summary>
        /// Every instance uses this type. The setter accepts only this value.
        /// </summary>
        public static readonly Guid PackageServiceResourceTypeGuid = new Guid("{72363B04-5794-42ef-A930-17A97D695F6E}");

        public override Guid ResourceTypeGuid
        {
            get
            {
                return PackageServiceResourceTypeGuid;
            }

            set
            {
                // Setting the same Guid does nothing, and any other value throws.
                if (value != PackageServiceResourceTypeGuid)
                    throw new BrireRenException("Resource type guid can not be set in package service instance");
            }
        }

        protected override void OnSave(bool bExistingItem)
        {
            // The default row is added only when the table is empty, and before base save so that
            // it gets saved with the rest of the data.
            DataTable table = Data.Tables["Inv_Package_Service_Details"];
            if (table.Rows.Count == 0)
            {
                DataRow row = table.NewRow();
                row["IsPrimary"] = true;
                table.Rows.Add(row);
            }

            base.OnSave(bExistingItem);
        }

        protected override void OnSaveCommit()
        {
            // Base commit finishes before the actions are queued.
            base.OnSaveCommit();

            // queue an action to update all of the SFiles->Package tables based on our scope
            // Using a bulkActionContext will ensure that this method will be called, at most, a
            // single time even if this item is modified multiple times during this save commit.
            using (BulkActionContext actionContext = BulkActionContext.Use("SiteServiceAddOrRemove"))
            {
                // Each action has its own key, so the two are tracked separately within the
                // context.
                actionContext.RunOnceLater("UpdateAllPackageAssignment", new ActionCallback(SWDSupport.UpdateAllPkgSvrPackages));
                actionContext.RunOnceLater("UpdatePackage", new ActionCallback(UpdateDeliveryPackageASAPStatus));
            }
        }

        /// <summary>
        /// Notify all existing "Run NOW! " Delivery packages to get the Package's hash
        /// updated through new task posting.
        /// </summary> 
        private void UpdateDeliveryPackageASAPStatus()
        {
            string xmlSchedule = GetRunNowASAPScheduleXml();
            // Loaded with NoCache so the latest stored item is changed. The item is skipped when
            // GetItem yields null.
            AdvertisementItem item = (AdvertisementItem)Item.GetItem(new Guid("66A6E2E1-C227-4F80-8148-3D0D3CC15D6D"), ItemLoadFlags.NoCache);

            if (null != item)
            {
                item.ClientScheduleXml = xmlSchedule;
                item.Save();
            }

            // The second advertisement item gets the same schedule XML.
            item = (AdvertisementItem)Item.GetItem(new Guid("6BFA29EE-4EF0-44c1-8F3A-D3965A805C6C"), ItemLoadFlags.NoCache);

            if (null != item)
            {
                item.ClientScheduleXml = xmlSchedule;
                item.Save();
            }
        }

        /// <summary>
        /// Generates a "Run NOW! " schedule
        /// </summary>
        private string GetRunNowASAPScheduleXml()
        {
            string executeDate = string.Empty;
            using (StringWriter stream = new StringWriter())
            {
                using (XmlWriter writer = XmlWriter.Create(stream))
                {
                    // All five trigger attributes are written as "0".
                    int iType = 0;
                    int iDuration = 0;
                    int iInterval = 0;
                    int iKillAtEnd = 0;
                    int iDisabled = 0;

                    writer.WriteStartElement("Schedule");
                    writer.WriteAttributeString("IndependentExecution", "true");

                    writer.WriteStartElement("Trigger");
                    writer.WriteAttributeString("Type", iType.ToString());
                    writer.WriteAttributeString("Duration", iDuration.ToString());
                    writer.WriteAttributeString("Interval", iInterval.ToString());
                    writer.WriteAttributeString("KillAtEnd", iKillAtEnd.ToString());
                    writer.WriteAttributeString("Disabled", iDisabled.ToString());

                    DateTime now = DateTime.Now;

                    // Get the friendly executeDate string.
                    executeDate = string.Format("{0}:{1}:{2} {3}",
                        now.Hour > 12 ? (now.Hour - 12).ToString() : now.Hour.ToString(),
                        now.Minute < 10 ? string.Format("0{0}", now.Minute) : now.Minute.ToString(),
                        now.Second < 10 ? string.Format("0{0}", now.Second) : now.Second.ToString(),
                        now.Hour > 12 ? "PM" : "AM");
                    // executeDate is a hand-built 12-hour time with minutes and seconds padded to
                    // two digits. At 14:05:09 it is "2:05:09 PM", giving "At 2:05:09 PM on "
                    // followed by the long date in the current culture.
                    writer.WriteAttributeString("Description", string.Format("At {0} on {1}", executeDate, now.ToString("D")));

                    // Uses the sortable "s" format with the T replaced by a space, giving the
                    // pattern yyyy-MM-dd HH:mm:ss.
                    writer.WriteElementString("BeginDate", now.ToString("s").Replace("T", " "));

                    writer.WriteEndElement();

                    writer.WriteEndElement();
                }

                // The inner using has already disposed the XmlWriter, so its output is flushed
                // into the StringWriter before it is read.
                return stream.ToString();
            }
        }

        protected override void OnDeleteCommit()
        {
            base.OnDeleteCommit();

            // Runs after base delete commits and drops cached package data tied to this service's
            // Guid.
            PackageCodebaseCache.InvalidateAllPackageServicePackages( Guid );
        }

        #region Custom Methods

        public bool IsPrimary
        {
            get
            {
                DataTable table = Data.Tables["Inv_Package_Service_Details"];

                // When there is no row yet, the service counts as primary, which matches the
                // default row that OnSave adds.
                if (table.Rows.Count == 0)
                {
                    return true;
                }

                return (bool)table.Rows[0]["IsPrimary"];
            }

            set
            {
                DataTable table = Data.Tables["Inv_Package_Service_Details"];

                // Creates the row when none exists, so the value is kept and OnSave does not add
                // its default row.
                if (table.Rows.Count == 0)
                {
                    DataRow newRow = table.NewRow();
                    newRow["IsPrimary"] = value;
                    table.Rows.Add(newRow);
                }
                else
                {
                    table.Rows[0]["IsPrimary"] = value;
                }
            }
        }

        #endregion
    }
}
