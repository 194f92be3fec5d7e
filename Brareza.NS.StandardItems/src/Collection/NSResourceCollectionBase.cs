using System;
using System.Collections.Generic;
using System.Data;
using System.Xml;
using System.Runtime.InteropServices;
using Brareza.Common;
using Brareza.Common.Collections.Generic;
using Brareza.NS;
using Brareza.NS.ItemManagement;
using Brareza.NS.ItemManagement.DelayLoad;

using Brareza.NS.Security;
using Brareza.NS.Exceptions;
using Brareza.NS.DataAccessLayer;
using Brareza.NS.ContextManagement;
using Brareza.Database;
using Brareza.NS.StandardItems.Collection.Scoping;
using Brareza.NS.StandardItems.Collection.DataAccessLayer;
using Brareza.NS.Utilities;
using Brareza.NS.ResourceManagement;
using Brareza.NS.Configuration;
using Brareza.NS.Logging;
using Brareza.Profiling.CodeProfiling;

namespace Brareza.NS.StandardItems.Collection
{
    /// <summary>
    /// Represents a collection of resources. This class represents a collection of resources based on the scoping tree query of the collection.
    /// In order to run a query, call either ResourceCollectionBase.GetMembers, or UpdateMembership followed by a direct 
    /// lookup in the Resource.Command_Collection view.
    /// </summary>
    [Guid("36F5962C-32CA-4959-9163-A5179EDA55AA")]
    [Serializable]
    public abstract class NSResourceCollectionBase : ManagementItem, INSResourceCollection, Brareza.NS.ItemManagement.IResourceCollection
    {
        /// <summary>
        /// Represents the name of the column within the managed dependency table,
        /// Signifies the dependant dataclass that the collection is dependant on.
        /// The value is stored as a string representation of the DataClass Guid.
        /// </summary>
        public static readonly string ITEMREF_HINT_DEPENDANT_DATACLASS = "dependant_dataclass";
        #region Database fields

        /// <summary>
        /// Represents the name of the database table, 'Collection', which holds collection serialized XML.
        /// </summary>
        public static readonly string DB_COLLECTION_TABLE = "Collection";

        /// <summary>
        /// Represents the name of the database table, 'CollectionMembership', which holds the memberships
        /// </summary>
        public static readonly string DB_MEMBERSHIP_TABLE = "CollectionMembership";

        /// <summary>
        /// Represents an event class guid for the notification when filter duration update occurs.
        /// </summary>
        public static readonly System.Guid FilterUpdateDurationEventClassGuid = new System.Guid("FCF38687-FAD1-48AF-97DC-914AA7C41237");

        #endregion
        #region Member Variables

        private string m_manufacturer = string.Empty;
        private string m_version = string.Empty;
        private bool m_isManualUpdate = false;
        private System.Guid m_resourceTypeGuid = Guid.Empty;
        private DateTime? m_lastUpdate = null;
        private DateTime? m_lastUpdateEvent = null;

        #endregion

        /// <summary>
        /// Initializes a new instance of the NSResourceCollectionBase class.
        /// This constructor is protected to prevent
        /// instantiation of this abstract class.
        /// </summary>
        protected NSResourceCollectionBase()
        {
        }
        /// <summary>
        /// Gets or sets the manufacturer of the collection.
        /// </summary>
        public string Manufacturer
        {
            get
            {
                return m_manufacturer;
            }
            set
            {
                if (value == null)
                {
                    throw new System.ArgumentNullException("Manufacturer");
                }
                m_manufacturer = value;
            }
        }
        /// <summary>
        /// Gets or sets the version of the collection.
        /// </summary>
        public string Version
        {
            get
            {
                return m_version;
            }
            set
            {
                if (value == null)
                {
                    throw new System.ArgumentNullException("Version");
                }
                m_version = value;
            }
        }
        /// <summary>
        /// Indicates whether or not the collection should be updated manually (True), or
        /// automatically (False).
        /// </summary>
        public bool IsManualUpdate
        {
            get
            {
                return m_isManualUpdate;
            }
            set
            {
                m_isManualUpdate = value;
            }
        }

        /// <summary>
        /// Gets the date of the last collection update.
        /// </summary>
        public virtual System.DateTime LastUpdateEvent
        {
            get
            {
                if (m_lastUpdateEvent == null)
                {
                    return Utils.SqlDataTimeMinValue;
                }
                else
                {
                    return m_lastUpdateEvent.Value;
                }
            }
            protected set
            {
                if (value < Utils.SqlDataTimeMinValue)
                {
                    throw new System.ArgumentOutOfRangeException("LastUpdateEvent", "The LastUpdateEvent date must be greater than or equal to Brareza.Common.Utils.SqlDataTimeMinValue.");
                }
                m_lastUpdateEvent = value;
            }
        }
        /// <summary>
        /// Gets a value that indicates whether or not the collection has been previously updated, or ever has been updated.
        /// </summary>
        public virtual bool NeverBeenUpdated
        {
            get
            {
                return this.LastUpdatedMembership == Utils.SqlDataTimeMinValue;
            }
        }
        /// <summary>
        /// Gets the Resource Type Guid that the Collection holds.
        /// </summary>
        public Guid ResourceTypeGuid
        {
            get
            {
                return m_resourceTypeGuid;
            }
            protected set
            {
                m_resourceTypeGuid = value;
            }
        }
        /// <summary>
        /// Gets the date of the last collection update.
        /// </summary>
        public virtual DateTime LastUpdatedMembership
        {
            get
            {
                if (m_lastUpdate == null)
                {
                    return Utils.SqlDataTimeMinValue;
                }
                else
                {
                    return m_lastUpdate.Value;
                }
            }
            protected set
            {
                if (value < Utils.SqlDataTimeMinValue)
                {
                    throw new System.ArgumentOutOfRangeException("LastUpdatedMembership", "The LastUpdatedMembership date must be greater than or equal to Brareza.Common.Utils.SqlDataTimeMinValue.");
                }
                m_lastUpdate = value;
            }
        }
        /// <summary>
        /// Executes the collection update by executing the collection's query.
        /// </summary>
        /// <returns>Returns true if the collection's members have changed.</returns>
        /// <remarks>An exception will be thrown if the collection update does not succeed.</remarks>
        public bool UpdateMembership()
        {
            CollectionUpdateUserRequestMessage reqMsg = new CollectionUpdateUserRequestMessage(false);
            return UpdateMembership(reqMsg);
        }
        /// <summary>
        /// Executes the collection update by executing the collection's query.
        /// </summary>
        /// <param name="forceUpdate">Forces to update the collection even if it is a maually update collection.</param>
        /// <returns>Returns true if the collection's members have changed.</returns>
        /// <remarks>An exception will be thrown if the collection update does not succeed.</remarks>
        public bool UpdateMembership(bool forceUpdate)
        {
            CollectionUpdateUserRequestMessage reqMsg = new CollectionUpdateUserRequestMessage(true);
            reqMsg.ForceUpdate = forceUpdate;
            return UpdateMembership(reqMsg);
        }
        /// <summary>
        /// Executes the collection update by executing the collection's query.
        /// </summary>
        /// <param name="updateMessage">The update request to submit.</param>
        /// <returns>True if the collection membership changes, false otherwise.</returns>
        public bool UpdateMembership(ICollectionUpdateMessage updateMessage)
        {
            if (updateMessage == null)
                throw new System.ArgumentNullException("updateMessage");

            //Start Profiling
            CodeProfiler profiler = CodeProfiler.StartProfiling("NSResourceCollectionBase", "UpdateMembership");
            try
            {
                if (profiler != null)
                    CodeProfiler.AttachFunctionParameter(profiler, "itemGuid", this.Guid);

                #region check for duplicate update
                // Do we really need to update this collection?
                if (LastUpdateEvent != Utils.SqlDataTimeMinValue)
                {
                    if (updateMessage.CreatedDate <= LastUpdateEvent)
                    {
                        CodeProfiler.AttachFunctionParameter(profiler, "updateType", "NoUpdate");

                        return false;
                    }
                }
                #endregion

                #region setup update
                // Environment.TickCount is in milliseconds and wraps about every 24.9 days, which
                // is why the duration calculation below has to handle the stop value being smaller
                // than the start.
                int startTimeTC = System.Environment.TickCount;
                // The request time is recorded and saved before the manual-update check. A skipped
                // manual collection still counts this request as handled, so an older or equal
                // request will not be processed later.
                LastUpdateEvent = updateMessage.CreatedDate;

                NSResourceCollectionDAL.Instance.spNSResourceCollectionBaseSave(this.Guid,
                                                                                this.LastUpdatedMembership,
                                                                                this.LastUpdateEvent);
                bool shouldForceUpdate = false;
                if (updateMessage != null)
                {
                    shouldForceUpdate = updateMessage.ForceUpdate;
                }

                // Manual collections refresh only when the request forces it; parameterless
                // UpdateMembership never forces, while UpdateMembership(true) does.
                if (this.IsManualUpdate == true && !shouldForceUpdate)
                {
                    // The cache entry is dropped even on a skip, because the saved LastUpdateEvent
                    // has changed in the database.
                    if (this.IsCacheable)
                        Brareza.NS.ItemManagement.Item.RemoveFromItemCache(this.Guid);

                    CodeProfiler.AttachFunctionParameter(profiler, "updateType", "NoUpdate");

                    EventLog.ReportVerbose(string.Format("Skipped automated collection membership update for '{0}'. Manual update is set.", this.Guid));
                    return false;
                }
                #endregion

                #region Update
                try
                {
                    EventLog.ReportVerbose(string.Format("Starts collection membership update for the collection '{0}'.", this.Guid));
                    using (DatabaseContext dc = DatabaseContext.GetContext())
                    {
                        try
                        {
                            //Attempt to perform a complete refresh.                        
                            DatabaseContext.PerformWithDeadlockRetry(Core.DBDeadlockMaxRetries,
                                delegate(IDatabaseContext ctx)
                                {
                                    LastUpdatedMembership = UpdateMembershipCore(updateMessage);
                                },
                                delegate(DeadlockRetryArgs retryArgs)
                                {
                                    EventLog.ReportProfile(string.Format("Collection membership update for '{0}' encountered a SQL deadlock. Retry...", this.Guid));
                                    // The wait grows linearly with the attempt number, for example
                                    // 3 × DBDeadlockDelayMSecs before the third retry.
                                    System.Threading.Thread.Sleep(Core.DBDeadlockDelayMSecs * retryArgs.RetryCount);                                    
                                });
                        }
                        catch (Exception ex)
                        {
                            // When retries run out on a deadlock, the error is logged and the
                            // exception is thrown again, since membership was not refreshed.
                            if (dc.IdentifyException(ex) == DatabaseExceptionType.Deadlock)
                            {
                                EventLog.ReportError(string.Format(@"Membership update for the collection '{0}' has been chosen as the deadlock victim. 
                                          Too many retries. Adjust the CoreSettings.config file if you wish to extend the number of retries.", this.Guid));
                                throw;
                            }
                            else
                            {
                                throw;
                            }
                        }
                    }//using
                }
                catch (BrireRenCollectionCircularRefException ex)
                {
                    EventLog.ReportException(string.Format(@"Circular Reference detected during collection membership update. Membership update aborted.", this.Guid), ex);
                    throw;
                }
                catch (BrireRenInvalidCollectionQueryException)
                {
                    throw;
                }
                catch (Exception ex)
                {
                    string statusMessage = string.Format("Failed to perform a collection membership update on the collection '{0}'. An unhandled exception has occurred.", this.Guid);
                    EventLog.ReportException(statusMessage, ex);
                    throw new BrireRenCollectionUpdateFailedException(statusMessage, ex);
                }
                #endregion

                #region calculate update duration
                int stopTimeTC = System.Environment.TickCount;
                int updateDurationMS = 0;
                // If the tick counter wraps, the smaller-minus-larger difference is used, giving a
                // positive but not necessarily accurate duration.
                if (stopTimeTC < startTimeTC)
                    updateDurationMS = startTimeTC - stopTimeTC;
                else
                    updateDurationMS = stopTimeTC - startTimeTC;
                #endregion

                #region Delta update or full update
                // Only scheduled messages that have delta enabled count as delta updates; user
                // requests are always reported as full updates.
                bool isDeltaUpdate = updateMessage != null && updateMessage is CollectionUpdateScheduleMessage
                                     && (updateMessage as CollectionUpdateScheduleMessage).EnableDeltaUpdate;
                #endregion

                #region Notification on filter duration update
                //Notify filter duration update
                DataClassRow cloneRow = new DataClassRow();
                // This row feeds the filter-duration event class; the column names and the "0"/"1"
                // UpdateType codes are what that event expects.
                cloneRow.AddColumn(new DataClassColumn("CollectionGuid", this.Guid.ToString()));
                cloneRow.AddColumn(new DataClassColumn("UpdateDuration", updateDurationMS.ToString()));
                cloneRow.AddColumn(new DataClassColumn("UpdateType", isDeltaUpdate ? "1" : "0"));//0: full update. 1: delta update.
                EventLog.ReportEvent(FilterUpdateDurationEventClassGuid, cloneRow);
                #endregion
                //We need to remove it from the cache, since lazy loading uses this information from the database.
                if (this.IsCacheable)
                    Brareza.NS.ItemManagement.Item.RemoveFromItemCache(this.Guid);
                return true;
            }
            finally
            {
                if (profiler != null)
                    profiler.Dispose();
            }
        }
        /// <summary>
        /// Updates the collection members based on the current query, and returns the update date.
        /// </summary>
        /// <returns>The date the refresh has completed.</returns>
        protected virtual DateTime UpdateMembershipCore(ICollectionUpdateMessage updateMessage)
        {
            if (updateMessage == null)
                throw new System.ArgumentNullException("updateMessage");

            // The base implementation changes no membership and only stamps the time; derived
            // collections override this to run their query.
            return DateTime.Now;
        }
        /// <summary>
        /// Obtains the members of the collection. If the collection has never been updated before, it will update it
        /// before returning the members.
        /// </summary>
        /// <returns>A set of members.</returns>
        public Brareza.Common.Collections.Generic.ISet<System.Guid> GetMembers()
        {
            return GetMembers(false);
        }
        /// <summary>
        /// Obtains the members of the collection.
        /// </summary>
        /// <param name="updateMembership">Indicates whether or not the membership should be updated before obtaining the members.</param>
        /// <returns>A set of members.</returns>
        public Brareza.Common.Collections.Generic.ISet<System.Guid> GetMembers(bool updateMembership)
        {
            //Do not remove any of the item from cache as the update membership will take care of this.
            if (this.NeverBeenUpdated || updateMembership)
            {
                // The request is unforced, so a manual collection will not actually refresh here.
                UpdateMembership(false);
            }
            Set<System.Guid> membership = new Set<System.Guid>();
            List<CollectionMembershipRow> rows = NSResourceCollectionDAL.Instance.spCollectionMembershipGet(this.Guid);
            foreach (CollectionMembershipRow row in rows)
            {
                membership.Add(row.ResourceGuid);
            }
            return membership;
        }
        /// <summary>
        /// Gets the collection members as a DataTable
        /// </summary>
        /// <returns>The DataSet containing the collection members</returns>
        public DataSet GetMembersAsDataSet()
        {
            return GetMembersAsDataSet(false);
        }
        /// <summary>
        /// Gets the collection members as a DataSet
        /// </summary>
        /// <param name="updateMembership">Indicates whether or not the collection should be updated.</param>
        /// <returns>The DataSet containing the collection members</returns>
        public DataSet GetMembersAsDataSet(bool updateMembership)
        {
            //Do not remove any of the item from cache as the update membership will take care of this.
            if (this.NeverBeenUpdated || updateMembership)
            {
                UpdateMembership(false);
            }

            // The context stays open while the table is read; the DataSet is returned as it stands
            // after the context is disposed.
            using (DatabaseContext ctx = DatabaseContext.GetContext())
            {                
                DataTable t = NSResourceCollectionDAL.Instance.spCollectionMembershipGetAsDataTable(this.Guid);
                return t.DataSet;
            }
        }
        /// <summary>
        /// The handler that loads the object state from the database.
        /// </summary>
        protected override void OnLoad()
        {
            base.OnLoad(); // this loads mandatory and optional fields

            // load the collection specific data
            List<CollectionDBRow> rows;

            try
            {
                rows = NSResourceCollectionDAL.Instance.spNSResourceCollectionBaseLoad(this.Guid);
            }
            catch (Exception e)
            {
                throw new BrireRenException(string.Format("Failed to load the collection '{0}'. An unhandled exception as occurred:", this.Guid), e);
            }

            // Exactly one row is expected per collection; zero rows or duplicate rows are both
            // treated as load failures.
            if (rows.Count == 1)
            {
                // The fields are set directly, bypassing the property range checks, so null
                // database values stay null and read back as SqlDataTimeMinValue.
                this.m_lastUpdate = rows[0].LastUpdated;
                this.m_lastUpdateEvent = rows[0].LastUpdateEventDate;
                this.m_CreatedDate = rows[0].CreatedDate;
                this.m_ModifiedDate = rows[0].ModifiedDate;
            }
            else if (rows.Count == 0)
            {
                throw new BrireRenException(string.Format("Failed to load the collection '{0}'. Unable to find the specific collection within the database.", this.Guid));
            }
            else
            {
                throw new BrireRenException(string.Format("Failed to load the collection '{0}'. More than one record of the collection is found with the specified GUID.", this.Guid));
            }
        }
        /// <summary>
        /// The handler that saves the object state into the database.
        /// </summary>
        /// <param name="bExistingItem">Indicates whether or not the item
        /// currently exists in the database (True), or whether the item
        /// is a new item (False).</param>
        protected override void OnSave(bool bExistingItem)
        {
            base.OnSave(bExistingItem); // this saves mandatory and optional fields

            // Saving the timestamps keeps the collection's update state with its item record, the
            // same call UpdateMembership makes.
            NSResourceCollectionDAL.Instance.spNSResourceCollectionBaseSave(this.Guid,
                                                                            this.LastUpdatedMembership,
                                                                            this.LastUpdateEvent);
        }
        /// <summary>
        /// The handler that processes clone requests.
        /// </summary>
        protected override void OnClone()
        {
            base.OnClone();
            // A clone starts out never-updated and automatic, so its first GetMembers triggers a
            // refresh of its own.
            m_lastUpdate = null;
            m_lastUpdateEvent = null;
            IsManualUpdate = false;
        }
        /// <summary>
        /// The handler that processes the object being deleted in the database.
        /// </summary>
        protected override void OnDelete()
        {
            base.OnDelete();
            // The delete runs in its own transaction; on failure it is rolled back before the
            // exception is wrapped and thrown again.
            using (DatabaseContext dc = DatabaseContext.GetContext(true))
            {
                try
                {
                    NSResourceCollectionDAL.Instance.spNSResourceCollectionBaseDelete(this.Guid);
                    dc.Commit();
                }
                catch (Exception ex)
                {
                    dc.Rollback();
                    string errorMessage = string.Format(@"Error occurred during the deletion the collection item '{0}'. An unhandled exception has occurred.", this.Guid.ToString());
                    EventLog.ReportException(errorMessage, ex);
                    throw new BrireRenException(errorMessage, ex);
                }
            }
        }

        #region OnFromXml, OnToXml
        /// <summary>
        /// This method is called when items are being deserialized from XML.
        /// </summary>
        protected override void OnFromXml(XmlNode itemNode)
        {
            base.OnFromXml(itemNode);

            // The null check happens only after the base call, so the base class sees a null node
            // first.
            if (itemNode == null)
            {
                throw new System.ArgumentNullException("itemNode");
            }
            XmlNode versionNode = itemNode.SelectSingleNode("version");
            if (versionNode != null)
            {
                this.Version = versionNode.InnerText;
            }

            // A missing isManualUpdate element defaults to automatic updating.
            this.IsManualUpdate = StringUtils.IsTrueText(XmlUtils.GetXmlNodeText(itemNode, "isManualUpdate", "false"));

            XmlNode manufacturerNode = itemNode.SelectSingleNode("manufacturer");
            if (manufacturerNode != null)
            {
                this.Manufacturer = manufacturerNode.InnerText;
            }
        }
        /// <summary>
        /// This method is called when items are being serialized to XML.
        /// </summary>
        protected override void OnToXml(XmlTextWriter xmlBuilder)
        {
            base.OnToXml(xmlBuilder);

            // validate the parameters
            if (xmlBuilder == null)
            {
                throw new System.ArgumentNullException("xmlBuilder");
            }

            xmlBuilder.WriteElementString("isManualUpdate", (this.IsManualUpdate ? "true" : "false"));

            if (this.Manufacturer != null)
            {
                xmlBuilder.WriteElementString("manufacturer", this.Manufacturer);
            }

            // An empty version is not written, and OnFromXml leaves Version unchanged when the
            // element is absent.
            if ((this.Version != null) && (this.Version.Length > 0))
            {
                xmlBuilder.WriteElementString("version", this.Version);
            }
        }

        #endregion
        #region OnImport
        /// <summary>
        /// This method is called when the collection is imported
        /// </summary>
        /// <param name="itemNode">The XML node, from which to import.</param>
        /// <remarks>When a collection is imported, its memberships must be reset.</remarks>
        protected override void OnImport(XmlNode itemNode)
        {
            base.OnImport(itemNode);

            //Reset the memberships for the collection.
            NSResourceCollectionDAL.Instance.spCollectionMembershipDelete(this.Guid);
        }

        #endregion

        #region INSResourceCollection (explicit interface implementation)

        Brareza.Common.GuidCollection Brareza.NS.ItemManagement.IResourceCollection.GetMembers()
        {
            Brareza.Common.Collections.Generic.ISet<Guid> members = this.GetMembers();
            Brareza.Common.GuidCollection guidCollection = new Brareza.Common.GuidCollection();
            foreach (Guid guid in members)
            {
                guidCollection.Add(guid);
            }
            return guidCollection;
        }
        DateTime Brareza.NS.ItemManagement.IResourceCollection.LastUpdatedMembership
        {
            get { return this.LastUpdatedMembership; }
        }
        Guid Brareza.NS.ItemManagement.IResourceCollection.ResourceTypeGuid
        {
            get { return this.ResourceTypeGuid; }
        }
        bool Brareza.NS.ItemManagement.IResourceCollection.UpdateMembership(Brareza.NS.Messaging.INSMessage UpdateMessage)
        {
            // Any other message type falls back to a normal unforced update and its creation time
            // is ignored.
            if (UpdateMessage is ICollectionUpdateMessage)
            {
                return this.UpdateMembership((ICollectionUpdateMessage)UpdateMessage);
            }
            else
            {
                return this.UpdateMembership(false);
            }
        }
        #endregion
    }
}
