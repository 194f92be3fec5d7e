/*
 * Models a collection whose members are built in the database from two sets of other collections.
 * The two sets are held as RelatedChild item references under the hints "collset1" and "collset2",
 * and the aggregate type selects whether they are intersected. OnUpdateMembership first brings
 * every member collection up to date, then runs a stored procedure to rebuild the aggregate only
 * if a member changed now or is newer than this aggregate. The type is saved to item XML and
 * defaults to Intersection. Static helpers find existing items whose two reference sets match
 * given sets exactly, optionally filtered by type, and the UI overrides send editing to the
 * aggregate editor page.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Xml;
using System.Data;
using System.Data.SqlClient;
using Brareza.Common;
using Brareza.NS.ContextManagement;
using Brareza.NS.ItemManagement;
using Brareza.NS.Messaging;
using Brareza.NS.Utilities;

namespace Brareza.NS.StandardItems.Collection
{
    [Serializable]
    [System.Runtime.InteropServices.Guid("801513CC-C8C8-4e5f-A3F3-A5ABCC3C8531")]
    public class AggregateCollection : ResourceCollectionBase, ILegacyItemConversion
    {
        /// <summary>
        /// These hint strings label the reference sets in References and are also passed to the
        /// stored procedure and the lookup query, so all three must use the same values.
        /// </summary>
        public static string FirstCollectionSetHint { get { return "collset1"; } }
        public static string SecondCollectionSetHint { get { return "collset2"; } }

        /// <summary>
        /// Starts as Intersection, and OnFromXml resets it to Intersection when the XML has no type
        /// element.
        /// </summary>
        private AggregateCollectionType m_type = AggregateCollectionType.Intersection;

        /// <summary>
        /// Excluded from serialization and rebuilt on demand by ResMgr.
        /// </summary>
        [NonSerialized]
        private BrarezaResourceManager m_resMgr = null;

        public AggregateCollection()
        {
        }

        #region Public Interface
        public AggregateCollectionType AggregateCollectionType
        {
            get
            {
                return m_type;
            }
            set
            {
                m_type = value;
            }
        }

        /// <summary>
        /// The getter reads the Guids stored under FirstCollectionSetHint on each access; the
        /// setter replaces them as RelatedChild references under that hint.
        /// </summary>
        public GuidCollection FirstCollectionSet
        {
            get
            {
                return References[FirstCollectionSetHint].ToGuidCollection();
            }
            set
            {
                References[FirstCollectionSetHint].FromGuidCollection(value, FirstCollectionSetHint, ItemReferenceType.RelatedChild);
            }
        }

        public GuidCollection SecondCollectionSet
        {
            get
            {
                return References[SecondCollectionSetHint].ToGuidCollection();
            }
            set
            {
                References[SecondCollectionSetHint].FromGuidCollection(value, SecondCollectionSetHint, ItemReferenceType.RelatedChild);
            }
        }
        #endregion

        #region Xml Serialization

        /// <summary>
        /// Enum.Parse is called with ignoreCase true, so "union" and "Union" give the same value;
        /// text that names no member makes Enum.Parse throw.
        /// </summary>
        protected override void OnFromXml(XmlNode itemNode)
        {
            base.OnFromXml(itemNode);
            XmlNode aggregateCollectionTypeNode = itemNode.SelectSingleNode("aggregateCollectionType");
            if (aggregateCollectionTypeNode != null)
                m_type = (AggregateCollectionType)Enum.Parse(typeof(AggregateCollectionType), aggregateCollectionTypeNode.InnerText, true);
            else
                m_type = AggregateCollectionType.Intersection;
        }

        protected override void OnToXml(XmlTextWriter xmlBuilder)
        {
            base.OnToXml(xmlBuilder);
            // The element name must match the one OnFromXml selects, or a saved type reads back as
            // Intersection.
            xmlBuilder.WriteElementString("aggregateCollectionType", m_type.ToString());
        }
        #endregion

        #region Legacy Item Interface
        [Obsolete("5_5 item xml is not supported.  This function has been changed to throw an exception.")]
        protected override void OnFromLegacyXml(XmlNode itemNode)
        {
            // Every call throws, so legacy XML can never load into this type.
            throw new NotSupportedException("5_5 item xml is not supported.");
        }
        #endregion

        #region UI
        /// <summary>
        /// The base menu is built first so its edit item exists as the anchor for Insert; the
        /// replacement is placed at that position before the base item is removed by its Guid.
        /// </summary>
        protected override void OnGetCurrentContextMenu(Hashtable args, ContextMenu contextMenu)
        {
            base.OnGetCurrentContextMenu(args, contextMenu);

            BrarezaResourceManager resMgr = ResMgr;
            bool canModify = CanModify();

            // override "edit" menu item directing it to the proper aggregate collection set editor
            contextMenu.Insert(ResourceCollectionBase.ResourceCollectionEditCollectionContextMenuGuid,
                new ContextMenuItem(AggregateResourceCollectionEditCollectionContextMenuGuid,
                    resMgr.GetString("EditCollectionMenuItem"),
                    AppendArgsToUrl("/Brareza/NS/Admin/Collections/AggregateCollectionModify.aspx?Guid=" + Common.Escaping.Escape(Guid.ToString(), Common.EscapeFor.Uri), args),
                    ContextMenuItemTarget.Blank,
                    canModify), true);
            
            // remove menu item from base class
            contextMenu.Items.Remove(ResourceCollectionBase.ResourceCollectionEditCollectionContextMenuGuid);
        }

        /// <summary>
        /// Only the presence of the "edit" key is checked; its value is ignored.
        /// </summary>
        protected override string OnGetBaseUrl(Hashtable args)
        {
            string url = "/Brareza/NS/";
            if (args.Contains("edit"))
                return url + "Admin/Collections/AggregateCollectionModify.aspx?Guid="
                    + Common.Escaping.Escape(Guid.ToString(), Common.EscapeFor.Uri);
            else
                return base.OnGetBaseUrl(args);
        }

        #endregion

        #region Membership Updates
        /// <summary>
        /// Returns true only when the stored procedure ran; member updates alone never make it
        /// true.
        /// </summary>
        protected override bool OnUpdateMembership(INSMessage collectionUpdateMessage)
        {
            bool bUpdated = false;
            bool bUpdateAggregate = false;

            GuidCollection FirstCollectionSet = this.FirstCollectionSet;
            GuidCollection SecondCollectionSet = this.SecondCollectionSet;
            // Every member collection is updated first, so the aggregate is rebuilt from current
            // data. One that changed now, or was updated after this aggregate, triggers the
            // rebuild. A Guid that does not resolve to an IResourceCollection is skipped.
            foreach (Guid g in FirstCollectionSet)
            {
                IResourceCollection ru = Item.GetItem(g) as IResourceCollection;
                if (ru == null)
                    continue;
                if (ru.UpdateMembership(collectionUpdateMessage))
                    bUpdateAggregate = true;
                // Example: a member last updated at 10:05 and this aggregate at 10:00 forces a
                // rebuild even if the member's own update just returned false.
                if (ru.LastUpdatedMembership > LastUpdatedMembership)
                    bUpdateAggregate = true;
            }
            foreach (Guid g in SecondCollectionSet)
            {
                IResourceCollection ru = Item.GetItem(g) as IResourceCollection;
                if (ru == null)
                    continue;
                if (ru.UpdateMembership(collectionUpdateMessage))
                    bUpdateAggregate = true;
                if (ru.LastUpdatedMembership > LastUpdatedMembership)
                    bUpdateAggregate = true;
            }

            if (bUpdateAggregate)
            {
                using (DatabaseContext context = DatabaseContext.GetContext())
                using (SqlCommand cmd = (SqlCommand)context.CreateCommand("spUpdateAggregateCollection"))
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.Parameters.AddWithValue("@collectionGuid", Guid);
                    cmd.Parameters.AddWithValue("@createdDate", DateTime.Now);
                    cmd.Parameters.AddWithValue("@firstCollectionSetHint", FirstCollectionSetHint);
                    cmd.Parameters.AddWithValue("@secondCollectionSetHint", SecondCollectionSetHint);
                    // True only for Intersection; any other type is passed as false.
                    cmd.Parameters.AddWithValue("@intersect", m_type == AggregateCollectionType.Intersection);
                    cmd.ExecuteNonQuery();
                    bUpdated = true;
                }
            }

            return bUpdated;
        }
        #endregion

        #region Static Methods
        /// <summary>
        /// Joins the Guids in brace format as quoted SQL literals, for example two Guids give
        /// "'{…}' ,'{…}'"; an empty collection gives an empty string.
        /// </summary>
        private static string BuildSqlStringGuidArray(GuidCollection gc)
        {
            string Result = string.Empty;

            foreach (Guid g in gc)
            {
                if (Result.Length == 0)
                    Result = string.Format("'{0}'", g.ToString("b"));
                else
                    Result += string.Format(" ,'{0}'", g.ToString("b"));
            }

            return Result;
        }
        public static GuidCollection GetExistingAggregateCollections(GuidCollection FirstCollectionSet, GuidCollection SecondCollectionSet)
        {
            GuidCollection Result = new GuidCollection();

            string FirstCollectionStr = BuildSqlStringGuidArray(FirstCollectionSet);
            string SecondCollectionStr = BuildSqlStringGuidArray(SecondCollectionSet);

            // An empty set would leave the NOT IN list empty, which SQL Server rejects, so one
            // placeholder literal keeps the list non-empty.
            if (string.IsNullOrEmpty(FirstCollectionStr))
                FirstCollectionStr = "'" + Guid.Empty.ToString("b") + "'";
            if (string.IsNullOrEmpty(SecondCollectionStr))
                SecondCollectionStr = "'" + Guid.Empty.ToString("b") + "'";

            // For each hint, an item matches when its reference count under that hint equals the
            // given set size and none of those references points outside the set. Example: sets
            // {A,B} and {C} match an item with collset1 refs A,B and collset2 ref C; refs A,B,D
            // fail the count and refs A,D fail NOT EXISTS. The query reads vNonResourceItem, so
            // matches are not limited to aggregates.
            string sql = string.Format(@"
select * from vNonResourceItem where 
	(@collSet1Count = (select count(*) as ItemRefCount from ItemReference where ItemReference.ParentItemGuid = vNonResourceItem.Guid and Hint = @collSet1Hint)) 
		AND NOT EXISTS ( select 1 from ItemReference where ItemReference.ParentItemGuid = vNonResourceItem.Guid and Hint = @collSet1Hint and ItemReference.ChildItemGuid NOT IN ({0}) ) 
	AND (@collSet2Count = (select count(*) as ItemRefCount from ItemReference where ItemReference.ParentItemGuid = vNonResourceItem.Guid and Hint = @collSet2Hint))
		AND NOT EXISTS ( select 1 from ItemReference where ItemReference.ParentItemGuid = vNonResourceItem.Guid and Hint = @collSet2Hint and ItemReference.ChildItemGuid NOT IN ({1}) )"
            , FirstCollectionStr, SecondCollectionStr
            );

            using (DatabaseContext context = DatabaseContext.GetContext())
            {
                SqlCommand cmd = (SqlCommand)context.CreateCommand(sql);
                cmd.Parameters.Add(new SqlParameter("@collSet1Count", FirstCollectionSet.Count));
                cmd.Parameters.Add(new SqlParameter("@collSet1Hint", FirstCollectionSetHint));
                cmd.Parameters.Add(new SqlParameter("@collSet2Count", SecondCollectionSet.Count));
                cmd.Parameters.Add(new SqlParameter("@collSet2Hint", SecondCollectionSetHint));

                using (SqlDataAdapter sda = new SqlDataAdapter(cmd))
                {
                    DataTable dt = new DataTable();
                    sda.Fill(dt);
                    // The first column of each row is read as the item Guid.
                    foreach (DataRow dr in dt.Rows)
                        Result.Add((Guid)dr[0]);
                }
            }

            return Result;
        }

        /// <summary>
        /// Filters the exact-set matches, dropping rows that do not load as an AggregateCollection
        /// and those whose type differs from Type.
        /// </summary>
        public static GuidCollection GetExistingAggregateCollections(AggregateCollectionType Type, GuidCollection FirstCollectionSet, GuidCollection SecondCollectionSet)
        {
            GuidCollection Result = new GuidCollection();
            GuidCollection AllExisting = GetExistingAggregateCollections(FirstCollectionSet, SecondCollectionSet);
            foreach (Guid Existing in AllExisting)
            {
                AggregateCollection Item = Brareza.NS.ItemManagement.Item.GetItem(Existing) as AggregateCollection;
                if (Item != null && Item.AggregateCollectionType == Type)
                    Result.Add(Existing);
            }

            return Result;
        }

        #endregion
        #region Private Storage

        /// <summary>
        /// Created once under a lock on this instance and loaded with the resources of
        /// ResourceCollection, which also supply the "EditCollectionMenuItem" string.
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

        /// <summary>
        /// Identifies the edit menu item that takes the place of the base class's edit item.
        /// </summary>
        public static readonly Guid AggregateResourceCollectionEditCollectionContextMenuGuid = new Guid("E4B02303-9484-4dea-8490-0F4FDF56C5EC");
    }
}
