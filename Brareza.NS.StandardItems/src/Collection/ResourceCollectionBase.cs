/*
 * Serves as the base for collections whose members are rows in CollectionMembership keyed by
 * CollectionGuid. Per-collection bookkeeping, namely the date of the last processed update event
 * and the last membership change, lives in a ResourceCollectionDataRow created on load and written
 * on save. UpdateMembership is the entry point: it skips messages no newer than the last event,
 * records the new event date, runs the overridable OnUpdateMembership under deadlock retry, and
 * stamps LastUpdated only when that hook reports a change. Deletion removes membership rows after
 * the base delete, and the UI overrides supply edit and summary pages plus a power-management menu
 * callback.
 */
using System;
using System.Collections;
using System.Data;
using System.Data.SqlClient;
using Brareza.Common;
using Brareza.NS.Configuration;
using Brareza.NS.ContextManagement;
using Brareza.NS.Exceptions;
using Brareza.NS.ItemManagement;
using Brareza.NS.Logging;
using Brareza.NS.Messaging;
using Brareza.NS.PowerManagement;
using Brareza.NS.StandardItems.Query;
using Brareza.NS.Utilities;
using Brareza.Profiling.CodeProfiling;
using Brareza.Database;

namespace Brareza.NS.StandardItems.Collection
{
    [Serializable]
    [System.Runtime.InteropServices.Guid("DA9EFAF8-8E0C-4bb7-9E71-8DE4EA2F9A37")]
    [Obsolete("6.0 Collections will be completely unsupported at some future date.")]
    public class ResourceCollectionBase : ManagementItem, IResourceCollection
    {
        public static readonly Guid ResourceCollectionEditCollectionContextMenuGuid = new Guid("{117677C9-364B-48c7-B5AC-94C72970170F}");
        public static readonly Guid ResourceCollectionPowerManagementContextMenuGuid = new Guid("{2523338F-8DC0-43AA-B58E-B8CEDC5804B7}");

        public static readonly Guid ResourceCollectionItemMenuCallbackGuid = new Guid("{385D18BB-E0BA-4a56-9405-E209CE6A8D85}");
        public const string CollectionTableName = "Collection";
        public const string MembershipTableName = "CollectionMembership";

        /// <summary>
        /// Created in OnLoad and replaced in OnSave for new items; UpdateMembership,
        /// LastUpdatedMembership and OnClone dereference it, so they rely on one of those having
        /// run.
        /// </summary>
        protected ResourceCollectionDataRow m_collectionDataRow = null;

        [NonSerialized]
        private BrarezaResourceManager m_resMgr = null;

        public ResourceCollectionBase()
        {
        }

        #region Item Interface

        protected override void OnLoad()
        {
            base.OnLoad();

            m_collectionDataRow = new ResourceCollectionDataRow(Guid);
        }

        /// <summary>
        /// The data row is written before the base save; if writing it fails, the error is wrapped
        /// and the base save is never reached.
        /// </summary>
        protected override void OnSave(bool bExistingItem)
        {
            try
            {
                using (DatabaseContext.GetContext())
                {
                    // A new item gets a fresh row built with the second argument true before it is
                    // written.
                    if (!bExistingItem)
                        m_collectionDataRow = new ResourceCollectionDataRow(Guid, true);
                    m_collectionDataRow.UpdateOrInsert(Guid);
                }
            }
            catch (Exception e)
            {
                throw new BrireRenException("Failed to update additional tables for persist of Collection Guid=" + Guid.ToString(), e);
            }

			base.OnSave(bExistingItem);

            if (!bExistingItem)
            {
                // Runs only for new collections, after both the data row and the base item have
                // been written.
                CollectionMembershipCache.Invalidate();     // invalidate collection membership cache after new collection has been persisted
            }
        }

        protected override void OnClone()
        {
            // Resetting LastUpdated makes the clone look never updated, so in
            // AggregateCollection's timestamp check any member that has updated counts as newer
            // than it.
            m_collectionDataRow.LastUpdated = Utils.SqlDataTimeMinValue;
            base.OnClone();
        }

        protected override void OnDelete()
        {
            base.OnDelete();
            // Membership rows are removed after the base delete; a failure here surfaces as an
            // BrireRenException.
            DeleteResourceCollectionMembership(Guid);
        }

        #endregion

        // Public interface
        public virtual Guid ResourceTypeGuid
        {
            // The base returns Guid.Empty; subclasses can override it.
            get { return Guid.Empty; }
        }

        #region Membership update and query

        public virtual bool UpdateMembership(INSMessage collectionUpdateMessage)
        {
            using (CodeProfiler p = CodeProfiler.StartProfiling(CollectionTableName, "UpdateMembership"))
            {
                if (p != null)
                {
                    CodeProfiler.AttachFunctionParameter(p, "itemGuid", Guid);
                }
                // LastUpdateEventDate of MinValue means no message has been processed yet, so work
                // always proceeds. Otherwise, with a last event at 10:00, a message created at
                // 09:59 or 10:00 returns false with no database work, while one at 10:01
                // continues.
                if (m_collectionDataRow.LastUpdateEventDate != DateTime.MinValue && collectionUpdateMessage.CreatedDate <= m_collectionDataRow.LastUpdateEventDate)
                {
                    // there's nothing to do - the data here is more recent than our last update
                    if (p != null)
                    {
                        CodeProfiler.AttachFunctionParameter(p, "updateType", "NoUpdate");
                    }
                    return false;
                }

                // save the latest update event date
                m_collectionDataRow.LastUpdateEventDate = collectionUpdateMessage.CreatedDate;
                m_collectionDataRow.UpdateOrInsert(Guid);

                bool bUpdated = false;
                // The delegate writes the captured bUpdated, so each deadlock retry overwrites the
                // result of the previous attempt.
                Action<IDatabaseContext> setResMembership = delegate(IDatabaseContext ctx)
                {
                    try
                    {
                        bUpdated = OnUpdateMembership(collectionUpdateMessage);
                    }
                    catch (BrireRenException ex)
                    {
                        // Throw EmptyParameterExceptions and BrireRenSqlExceptions if they occur.
                        if (ex is EmptyParameterException || ex is BrireRenSqlException)
                            throw;

                        // Any other BrireRenException is wrapped so callers see a membership-update
                        // failure; the two types rethrown above keep their own type.
                        throw new BrireRenCollectionUpdateFailedException("UpdateMembership of base collection failed, rolling back.", ex);
                    }
                };

                using (DatabaseContext context = DatabaseContext.GetContext())
                {
                    try
                    {
                        // The delay grows linearly with the retry count: with DBDeadlockDelayMSecs
                        // of 100, retries sleep 100, 200 and 300 ms.
                        DatabaseContext.PerformWithDeadlockRetry(Configuration.Core.DBDeadlockMaxRetries, setResMembership, delegate(DeadlockRetryArgs retryArgs)
                            {
                                System.Threading.Thread.Sleep(Configuration.Core.DBDeadlockDelayMSecs * retryArgs.RetryCount);
                            });
                    }
                    catch (Exception exc)
                    {
                        // A deadlock that survives all retries is logged and swallowed, so the
                        // method continues with bUpdated as last set; any other exception is
                        // rethrown.
                        if (context.IdentifyException(exc) == DatabaseExceptionType.TransactionCausedDeadlock)
                            EventLog.ReportError(string.Format("Membership update for collection '{0}' chosen as deadlock victim. Too many retries.", this.Guid));
                        else
                            throw;
                    }
                }

                // AggregateCollection compares this LastUpdated value against its own, so it must
                // change only when membership did.
                if (bUpdated)
                {
                    m_collectionDataRow.LastUpdated = DateTime.Now;
                    m_collectionDataRow.UpdateOrInsert(Guid);
                }

                if (p != null)
                {
                    CodeProfiler.AttachFunctionParameter(p, "updateType", bUpdated ? "Updated" : "NoUpdate");
                }

                // collection membership has changed since the last time the item was saved to the database
                // invalidate item cache
                if (IsCacheable) Item.RemoveFromItemCache(Guid);
                return bUpdated;
            }
        }

        public virtual DateTime LastUpdatedMembership
        {
            get
            {
                return m_collectionDataRow.LastUpdated;
            }
        }

        public virtual GuidCollection GetMembers()
        {
            return GetResourceCollectionMembership(Guid);
        }

        /// <summary>
        /// The base reports a change every time, so a plain collection stamps LastUpdated for each
        /// new message it processes.
        /// </summary>
        protected virtual bool OnUpdateMembership(INSMessage collectionUpdateMessage)
        {
            return true;
        }

        #endregion

        #region UI

        protected override string OnGetTreeNodeImage(TreeNodeImage image)
        {
            return "/Brareza/images/icn20Collections.gif";
        }

        protected override string OnGetBaseUrl(Hashtable args)
        {
            string url = "/Brareza/NS/";
            if (args.Contains("edit"))
                return url + "Admin/Collections/CollectionModify.aspx?Guid="
                    + Common.Escaping.Escape(Guid.ToString(), Common.EscapeFor.Uri);
            else
                return url + "Admin/Collections/collection_summary.aspx?Guid="
                    + Common.Escaping.Escape(Guid.ToString(), Common.EscapeFor.Uri);
        }

        /// <summary>
        /// A separator is inserted at the rename item and the edit item is inserted at that
        /// separator. AggregateCollection replaces the edit item by its Guid, so
        /// ResourceCollectionEditCollectionContextMenuGuid must stay stable.
        /// </summary>
        protected override void OnGetCurrentContextMenu(Hashtable args, ContextMenu contextMenu)
        {
            BrarezaResourceManager resMgr = ResMgr;

            bool canModify = CanModify();

            Guid PowerManagementRootGuid = new Guid("{DA98471B-919C-4d48-9E6D-0889F60860D1}");
            IContextMenuBase PowerManagementRoot = ContextMenuItem.CreateSeparator(PowerManagementRootGuid, true);

            contextMenu.Insert(Item.ItemRenameContextMenuGuid, PowerManagementRoot, true);

            contextMenu.Insert(PowerManagementRootGuid,
                new ContextMenuItem(ResourceCollectionEditCollectionContextMenuGuid,
                    resMgr.GetString("EditCollectionMenuItem"),
                    AppendArgsToUrl("/Brareza/NS/Admin/Collections/CollectionModify.aspx?Guid=" + Common.Escaping.Escape(Guid.ToString(), Common.EscapeFor.Uri), args),
                    ContextMenuItemTarget.Blank,
                    canModify), true);

            contextMenu.Items.Add(ContextMenuItem.CreateSeparator(canModify));
        }

        public override Guid OnMenuCallback(string arg)
        {
            // The argument is split on ':'; the first part must parse as a Guid and, for this
            // collection's callback, the third part names a Commands value. The second part is not
            // read here.
            string[] args = arg.Split(':');
            if (ResourceCollectionItemMenuCallbackGuid.Equals(new Guid(args[0])))
            {
                // Enum.Parse here is case-sensitive and throws on an unknown command name.
                Commands cmd = (Commands)Enum.Parse(typeof(Commands), args[2]);
                PowerManager.Interface.RunCommands(Guid, cmd);
                return Guid.Empty;
            }
            else
            {
                return base.OnMenuCallback(arg);
            }
        }

        #endregion

        #region Static Methods

        public static GuidCollection GetResourceCollectionMembership(Guid collectionGuid)
        {
            return GetResourceCollectionMembership(collectionGuid, MembershipTableName);
        }

        /// <summary>
        /// The table name is concatenated into the SQL, while the collection Guid is passed as a
        /// parameter; the only caller passes MembershipTableName.
        /// </summary>
        private static GuidCollection GetResourceCollectionMembership(Guid collectionGuid, string tableName)
        {
            DataTable dt = new DataTable();

            using (DatabaseContext context = DatabaseContext.GetContext())
            {
                SqlCommand cmd = (SqlCommand)context.CreateCommand();

                cmd.CommandText = "SELECT ResourceGuid FROM " + tableName + " WHERE CollectionGuid = @collectionGuid";
                cmd.Parameters.AddWithValue("@collectionGuid", collectionGuid);

                SqlDataAdapter af = new SqlDataAdapter(cmd);
                af.Fill(dt);

                GuidCollection resourceMembershipCollection = new GuidCollection();

                // Each ResourceGuid row becomes one entry, in the order the query returns them; no
                // rows give an empty collection.
                foreach (DataRow dr in dt.Rows)
                {
                    resourceMembershipCollection.Add((Guid)dr["ResourceGuid"]);
                }

                return resourceMembershipCollection;
            }
        }

        /// <summary>
        /// Any failure is wrapped in a BrireRenException, so callers such as OnDelete see a single
        /// exception type.
        /// </summary>
        public static void DeleteResourceCollectionMembership(Guid collectionGuid)
        {
            try
            {
                using (DatabaseContext context = DatabaseContext.GetContext())
                {
                    SqlCommand cmd = (SqlCommand)context.CreateCommand();
                    cmd.CommandText = string.Format("delete from {0} where CollectionGuid = @collectionGuid", MembershipTableName);
                    cmd.Parameters.Add(new SqlParameter("@collectionGuid", collectionGuid));

                    cmd.ExecuteNonQuery();
                }
            }
            catch (Exception exc)
            {
                throw new BrireRenException("Collection removal failed with an exception", exc);
            }
        }

        #endregion

        #region Private storage

        /// <summary>
        /// Built on first use under a lock on this instance, from the resources of
        /// ResourceCollection.
        /// </summary>
        private BrarezaResourceManager ResMgr
        {
            get
            {
                lock (this)
                {
                    if (m_resMgr == null)
                    {
                        m_resMgr = new BrarezaResourceManager(typeof(ResourceCollection));
                    }
                }
                return m_resMgr;
            }
        }

        #endregion
    }
}
