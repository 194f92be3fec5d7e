using System;
using System.Collections;
using System.Collections.Generic;
using System.Xml;
using System.Data.SqlClient;
using System.Globalization;
using System.Runtime.InteropServices;

using Brareza.Common;
using Brareza.NS;
using Brareza.NS.ContextManagement;
using Brareza.NS.ItemManagement;
using Brareza.NS.Logging;
using Brareza.NS.Exceptions;
using Brareza.NS.Messaging;
using Brareza.NS.Utilities;
using Brareza.NS.Configuration;

namespace Brareza.NS.StandardItems.Collection
{
    /// <summary>
    /// CollectionUpdateSchedule implements IItemScheduling. This class
    /// contains attributes common to all Collection Update Schedules
    /// </summary>
    [Guid("88C8CB37-09EC-4972-896D-C5F7B2D33717")]
    [Serializable]
    public abstract class CollectionUpdateSchedule : ManagementItem, IItemScheduling, IItem
    {
        /// <summary>
        /// Literal quoting keeps the separators fixed regardless of culture, for example
        /// "2024-03-05 14:07:09".
        /// </summary>
        private readonly String lastRunDateFormat = "yyyy'-'MM'-'dd HH':'mm':'ss";
       
         #region Constructor
        public CollectionUpdateSchedule()
        {
            // Update schedules are always created read-only.
            ItemAttributes |= ItemAttributes.ReadOnly;
        }
        #endregion

        #region Public Members

        /// <summary>
        /// Returns the last date the schedule item was run, this is stored
        /// in the currently running config database
        /// </summary>
        /// <returns></returns>
        public DateTime LastRunDate(String settingName)
        {
            DateTime lastRunDate;
            String rawLastRunDate = "";

            try
            {
                rawLastRunDate = Convert.ToString(Core.Settings[settingName]);
                // A missing or blank setting is read as 1 January 2000, so an unrun schedule
                // counts as long overdue.
                if (rawLastRunDate == null || rawLastRunDate.Trim().Length == 0)
                {
                    lastRunDate = new DateTime(2000, 1, 1);
                }
                else
                {
                    // Parsing must use exactly the format used when writing, or it fails and is
                    // rethrown with the raw value and format.
                    lastRunDate = DateTime.ParseExact(rawLastRunDate, lastRunDateFormat, new CultureInfo("en-US"));
                }

                return lastRunDate;
            }
            catch (Exception ex)
            {
                throw new BrireRenException(
                    String.Format("Error retrieving Collection Last Run Date or it has an invalid format. Value '{0}', Format '{1}'", rawLastRunDate, lastRunDateFormat),
                    ex);
            }
        }

        public void UpdateCollections(GuidCollection collectionGuids, String settingName)
        {
            UpdateCollections(collectionGuids, settingName, false);
        }

        public void UpdateCollections(GuidCollection collectionGuids, String settingName, bool bForce)
        {
            IList<IItem> collections = null;
            CollectionUpdateScheduleMessage message = new CollectionUpdateScheduleMessage();
            message.ForceUpdate = bForce;

            // A partial load failure is only logged; the items that did load are still updated.
            if (!Brareza.NS.ItemManagement.Item.TryGetItems(collectionGuids, out collections))
            {
                EventLog.ReportError("An error occured when loading the collections to update. Some collections will not be updated.");
            }

            foreach (IItem collection in collections)
            {
                // check the new Collection item type
                IResourceCollection newCollection = collection as IResourceCollection;
                if (newCollection != null)
                {
                    try
                    {
                        // One message object is reused, so its CollectionGuid is reset before each
                        // update.
                        message.CollectionGuid = ((IItem)newCollection).Guid;

                        // UpdateMembership() call is blocking
                        newCollection.UpdateMembership(message);
                    }
                    catch (Exception ex)
                    {
                        EventLog.ReportError(string.Format("Error updating collection '{0}': {1}", ((IItem)newCollection).Guid, ex.ToString()), GetType().FullName);
                    }
                }
                else
                {
                    // this is a legacy "new" collection (and if we get here IResourceCollection is not part of the new NSS.Store) - we'll have to handle it differently
                    INSResourceCollection legacyCollection = collection as INSResourceCollection; // if this cast fails we've got some other kind of new collection, do we know how to handle that?
                    if (legacyCollection != null)
                    {
                        try
                        {
                            message.CollectionGuid = legacyCollection.Guid;

                            // UpdateMembership() call is blocking
                            legacyCollection.UpdateMembership(message);
                        }
                        catch (Exception ex)
                        {
                            EventLog.ReportError(string.Format("Error updating collection '{0}': {1}", legacyCollection.Guid, ex.ToString()), GetType().FullName);
                        }

                    }
                    else
                    {
                        EventLog.ReportError(string.Format("Collection Update Schedule: Invalid collection type found. Type:'{0}'.", collection.GetType().ToString()));
                    }
                }
            }

            // update the date
            Core.Settings[settingName] = DateTime.Now.ToString(lastRunDateFormat);
        }

        /// <summary>
        /// This method was created because the collection update options still depend on this registry key
        /// but the item design of the schedule no longer works with the Product Registry. The Product Registry for
        /// the "Collections->Update all Collections" needs to be changed as well and until the Product Registry
        /// is fixed, this method needs to stay to support the collections UI. The change that will need to be made
        /// is is to just delete this method because the equivalent registry key has been created in INSStandardItems.xml
        /// </summary>
        public void WriteLegacyRegistryKey()
        {
            // Write the legacy registry key so the collections UpdateAll page works
            Core.Settings["CollectionsUpdateLastRunDate"] = "{ts'" + DateTime.Now.ToString(lastRunDateFormat) + "'}";
        }		
        #endregion

        #region ISerializable Operations
        /// <summary>
        /// Internal schema version. Increment if the schema changes.
        /// </summary>
        virtual protected int ItemSchemaVersion
        {
            get { return 1; }
        }

        /// <summary>
        /// Handles OnSaveState for collections update schedules.
        /// </summary>
        protected override void OnSaveState(XmlTextWriter xmlBuilder)
        {

            // The base state is wrapped in its own element so restoring reads it beneath
            // collectionUpdateScheduleItem.
            xmlBuilder.WriteStartElement("collectionUpdateScheduleItem");
            base.OnSaveState(xmlBuilder);
            xmlBuilder.WriteEndElement();
        }

        /// <summary>
        /// Handles OnRestoreState for collection update schedules.
        /// </summary>
        protected override void OnRestoreState(XmlElement restoreXmlElement)
        {
            base.OnRestoreState(restoreXmlElement);
        }
        #endregion
    }

}
