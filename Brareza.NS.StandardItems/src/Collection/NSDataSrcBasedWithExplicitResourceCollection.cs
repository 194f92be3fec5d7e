/*
 * Extends a data-source-based resource collection with four explicit GUID lists: included
 * resources, excluded resources, included collections and excluded collections. Before a
 * membership run it can refresh nested sub-collections, deepest first. After the base class fills
 * the data-source results, it adds the included resources and the stored members of included
 * collections, then removes the excluded ones. The lists are read from the database in OnLoad and
 * written back in OnSave inside one DatabaseContext that is committed after all four writes.
 * OnExport and OnImport round-trip them through XML, where a completeUpdate attribute decides
 * whether an import replaces the lists or merges into them.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Data.SqlClient;
using System.Runtime.InteropServices;
using System.Text;
using System.Xml;

using Brareza.NS;
using Brareza.NS.ItemManagement;
using Brareza.NS.DataAccessLayer;
using Brareza.NS.Logging;
using Brareza.NS.Utilities;
using Brareza.Common;
using Brareza.Common.Collections.Generic;
using Brareza.NS.ContextManagement;
using Brareza.NS.Serialization;
using Brareza.NS.Configuration;
using Brareza.NS.Exceptions;
using Brareza.NS.StandardItems.Collection.DataAccessLayer;

namespace Brareza.NS.StandardItems.Collection
{
    /// <summary>
    /// Resource collection using an explicitly supported data source.
    /// </summary>
    [Serializable]
    [Guid("AECA2D91-C615-4d99-BAD5-612CA159DA4F")]
    public class NSDataSrcBasedWithExplicitResourceCollection : NSDataSrcBasedResourceCollection
    {
        /// <summary>
        /// The four lists are created in the constructor and never reassigned. OnLoad and OnImport
        /// fill them, OnSave persists them, and UpdateDataSourceResults and OnExport read them.
        /// </summary>
        GuidCollection m_includedResources;
        GuidCollection m_excludedResources;
        GuidCollection m_includedCollections;
        GuidCollection m_excludedCollections;
        
        /// <summary>
        /// Allocating all four lists here means the properties below never return null, even before
        /// OnLoad runs.
        /// </summary>
        public NSDataSrcBasedWithExplicitResourceCollection()
        {
            m_includedResources = new GuidCollection();
            m_excludedResources = new GuidCollection();
            m_includedCollections = new GuidCollection();
            m_excludedCollections = new GuidCollection();
        }

        /// <summary>
        /// Returns the stored list itself, so callers edit it in place; their changes reach the
        /// database only when OnSave runs.
        /// </summary>
        public GuidCollection IncludedResources
        {
            get
            {
                return m_includedResources;
            }
        }

        public GuidCollection ExcludedResources
        {
            get
            {
                return m_excludedResources;
            }
        }

        public GuidCollection IncludedCollections
        {
            get
            {
                return m_includedCollections;
            }
        }

        public GuidCollection ExcludedCollections
        {
            get
            {
                return m_excludedCollections;
            }
        }

        /// <summary>
        /// The base pre-run step goes first. Sub-collections are then updated by default. Only a
        /// CollectionUpdateScheduleMessage whose UpdateSubCollections is false turns this off; any
        /// other message type keeps the default of true.
        /// </summary>
        protected override void UpdateMembershipCore_PreRun(ICollectionUpdateMessage updateMessage)
        {
            base.UpdateMembershipCore_PreRun(updateMessage);

            // Perform sub-collection membership update if necessary
            bool bUpdateSubCollections = true;

            CollectionUpdateScheduleMessage collectionUpdateScheduleMessage = updateMessage as CollectionUpdateScheduleMessage;
            if (collectionUpdateScheduleMessage != null)
            {
                bUpdateSubCollections = collectionUpdateScheduleMessage.UpdateSubCollections;
            }

            if (bUpdateSubCollections == true)
            {
                // The boolean returned by UpdateSubCollections is ignored here.
                UpdateSubCollections(updateMessage);
            }
        }

        /// <summary>
        /// Update all sub-collections that are included in this collection.
        /// </summary>
        /// <returns>Returns true if there is change to membership in sub-collections, otherwise false.</returns>
        protected bool UpdateSubCollections(ICollectionUpdateMessage collectionUpdateMessage)
        {
            // Deepest collections come first, so each sub-collection is updated after the
            // collections it includes. For example, if B includes A and A includes C, updating B
            // gives [C, A].
            GuidCollection subCollections = GetOrderedSubCollections(this.Guid, null);
            bool bResult = false;
            
            #region Update all sub-collections

            // GetItems can return fewer items than GUIDs requested, for example when a GUID does
            // not load as an INSResourceCollection.
            IList<INSResourceCollection> inits = Item.GetItems<INSResourceCollection>(subCollections, ItemLoadFlags.SkipRelationships);

            // A shortfall only produces a warning, and the loop still updates every item that did
            // load.
            if (subCollections.Count > inits.Count)
            {
                EventLog.ReportWarning(string.Format("Inconsistent number of child collections returned during sub-collections update process." +
                                                     " {0} expected but {1} is returned. Ensure that all included resource collections" +
                                                     " implements the INSResourceCollection interface." +
                                                     " Sub-collection membership update will continue with the remaining child collections.",
                                                     subCollections.Count, inits.Count));
            }

            // One sub-collection's failure is logged and skipped, so the rest are still updated.
            // bResult only reports the sub-collections that finished without throwing.
            foreach (INSResourceCollection subCollection in inits)
            {
                try
                {
                    // The result becomes true if any sub-collection reports a membership change.
                    if (subCollection.UpdateMembership(collectionUpdateMessage) == true)
                        bResult = true;

                    // It also becomes true if a sub-collection's membership is newer than this
                    // collection's, even when this call reported no change for it.
                    if (subCollection.LastUpdatedMembership > this.LastUpdatedMembership)
                        bResult = true;
                }
                catch (Exception e)
                {
                    EventLog.ReportException(string.Format("Error encountered during the membership update" +
                                                           " of sub-collection '{0}' of the resource collection '{1}'." +
                                                           " Continue with remaining sub-collection updates",
                                                           subCollection.Guid, this.Guid), e);
                }
            }
            
            #endregion

            return bResult;
        }

        /// <summary>
        /// Returns the ordered chain of subcollections by a topological order based on the 
        /// depth of inclusion.
        /// 
        /// For example, let say collection A is included in collection B and collection C is
        /// included in collection A respectively. For collection B this returns collection C first
        /// and then A. (lower depth first)
        /// </summary>
        /// <returns>Returns the subcollections in ascending order based on their depth in the topological tree, not including the initial collectionGuid</returns>
        protected static GuidCollection GetOrderedSubCollections(Guid collectionGuid, GuidCollection parents)
        {            
            // Callers pass null at the top level. The same list is then shared by every recursive
            // call and holds the current path from the root to the collection being visited.
            if (parents == null)
                parents = new GuidCollection();

            // A GUID already on the current path means a circular inclusion. For example, if A
            // includes B and B includes A, visiting A again with parents [A, B] throws. A diamond,
            // where C is reached through two different branches, does not throw, because only the
            // current path is checked.
            if(parents.Contains(collectionGuid))
                throw new BrireRenCollectionCircularRefException(collectionGuid, parents);

            parents.Add(collectionGuid);

            // The position of this collection on the path is remembered so it can be popped at the
            // end. Siblings must not see each other as ancestors.
            int parentIndex = parents.Count - 1;
            List<CollectionSubCollectionRow> rows;
            try
            {
                // Only a SqlException is wrapped with the collection GUID; other exceptions
                // propagate unchanged.
                rows = DataAccessLayer<NSResourceCollectionDAL>.Instance.spCollectionSubCollectionGet(collectionGuid);
            }
            catch (SqlException e)
            {
                throw new BrireRenException(string.Format("Failed to retrieve the subcollections" +
                                                     " for the collection '{0}'." +
                                                     " An unhandled SQL exception has occurred.",
                                                     collectionGuid), e);
            }


            GuidCollection subcollections = new GuidCollection();
            Guid subcollectionGuid;
            GuidCollection subsubcollections;
            // For each direct child, its descendants are added first and then the child itself.
            // Trace for B: GetOrderedSubCollections(C) returns []. A therefore yields [C]. B
            // receives A's [C], adds C, then appends A, giving [C, A].
            foreach (CollectionSubCollectionRow row in rows)
            {
                subcollectionGuid = row.SubCollectionGuid;

                subsubcollections = GetOrderedSubCollections(subcollectionGuid, parents);

                // Nested results are merged only when not already present, so a GUID keeps its
                // first, deepest-first position.
                for(int i = 0; i < subsubcollections.Count; i++)
                {
                    if (!subcollections.Contains(subsubcollections[i]))
                        subcollections.Add(subsubcollections[i]);
                }

                // The child itself is appended without a Contains check.
                subcollections.Add(subcollectionGuid);                
            }

            // Pops this collection so the shared path matches what the caller had before this
            // call.
            parents.RemoveAt(parentIndex);
            return subcollections;            
        }

        /// <summary>
        /// Update the DS results with all explicity included/excluded resources and collections.
        /// </summary>
        protected override void UpdateDataSourceResults(Set<Guid> dsResults)
        {
            // The base class produces the data-source results first. This method then adjusts the
            // same set in place.
            base.UpdateDataSourceResults(dsResults);

            if (null == dsResults)
            {
                throw new ArgumentNullException("dsResults");
            }

            // Sets merge duplicates coming from the explicit lists and from the memberships of
            // several collections.
            Set<Guid> setIncludes = new Set<Guid>();
            Set<Guid> setExcludes = new Set<Guid>();

            foreach (Guid includedResourceGuid in IncludedResources)
            {
                setIncludes.Add(includedResourceGuid);
            }

            foreach (Guid includedCollectionGuid in IncludedCollections)
            {
                // Included collections contribute their stored membership rows as read from the
                // database. They are not recomputed here.
                List<CollectionMembershipRow> includedCollMembershipRows = DataAccessLayer<NSResourceCollectionDAL>.Instance.spCollectionMembershipGet(includedCollectionGuid);
                foreach (CollectionMembershipRow ccmr in includedCollMembershipRows)
                {
                    setIncludes.Add(ccmr.ResourceGuid);
                }
            }

            foreach (Guid excludedResourceGuid in ExcludedResources)
            {
                setExcludes.Add(excludedResourceGuid);
            }

            foreach (Guid excludedCollectionGuid in ExcludedCollections)
            {
                List<CollectionMembershipRow> excludedCollMembershipRows = DataAccessLayer<NSResourceCollectionDAL>.Instance.spCollectionMembershipGet(excludedCollectionGuid);
                foreach (CollectionMembershipRow ccmr in excludedCollMembershipRows)
                {
                    setExcludes.Add(ccmr.ResourceGuid);
                }
            }

            // Includes are added before excludes are removed, so exclusion wins. Example:
            // dsResults {r1}, includes {r2, r3}, excludes {r3} gives {r1, r2}.
            dsResults.AddRange(setIncludes);
            dsResults.RemoveRange(setExcludes);
        }

        protected override void OnLoad()
        {
            base.OnLoad();

            // Rows are appended to the lists without clearing them first, so entries already in a
            // list stay there.
            List<CollectionIncludeExcludeResourceRow> incresrows = DataAccessLayer<NSResourceCollectionDAL>.Instance.spCollectionIncludeResourceGet(this.Guid);
            foreach (CollectionIncludeExcludeResourceRow row in incresrows)
            {
                IncludedResources.Add(row.ResourceGuid);
            }

            incresrows = DataAccessLayer<NSResourceCollectionDAL>.Instance.spCollectionExcludeResourceGet(this.Guid);
            foreach (CollectionIncludeExcludeResourceRow row in incresrows)
            {
                ExcludedResources.Add(row.ResourceGuid);
            }

            // Both the include and the exclude collection rows carry the collection GUID in
            // SubCollectionGuid.
            List<DataAccessLayer.CollectionIncludeExcludeCollectionRow> inccollrows = DataAccessLayer<NSResourceCollectionDAL>.Instance.spCollectionIncludeCollectionGet(this.Guid);
            foreach (DataAccessLayer.CollectionIncludeExcludeCollectionRow row in inccollrows)
            {
                IncludedCollections.Add(row.SubCollectionGuid);
            }

            inccollrows = DataAccessLayer<NSResourceCollectionDAL>.Instance.spCollectionExcludeCollectionGet(this.Guid);
            foreach (DataAccessLayer.CollectionIncludeExcludeCollectionRow row in inccollrows)
            {
                ExcludedCollections.Add(row.SubCollectionGuid);
            }
        }

        /// <summary>
        /// Each list is flattened into one comma-separated string and passed to its insert
        /// procedure. All four calls share one DatabaseContext. If an exception occurs before
        /// Commit, Commit is not reached.
        /// </summary>
        protected override void OnSave(bool bExistingItem)
        {
            base.OnSave(bExistingItem);

            using (DatabaseContext dbcontext = DatabaseContext.GetContext(true))
            {
                string idlist = GuidCollectionToString(IncludedResources);
                DataAccessLayer<NSResourceCollectionDAL>.Instance.spCollectionIncludesResourceInsert(this.Guid, idlist, true);

                idlist = GuidCollectionToString(ExcludedResources);
                DataAccessLayer<NSResourceCollectionDAL>.Instance.spCollectionExcludesResourceInsert(this.Guid, idlist, true);

                idlist = GuidCollectionToString(IncludedCollections);
                DataAccessLayer<NSResourceCollectionDAL>.Instance.spCollectionIncludesCollectionInsert(this.Guid, idlist, true);

                idlist = GuidCollectionToString(ExcludedCollections);
                DataAccessLayer<NSResourceCollectionDAL>.Instance.spCollectionExcludesCollectionInsert(this.Guid, idlist, true);

                dbcontext.Commit();
            }
        }

        /// <summary>
        /// Each GUID is written in "B" format, which is braces around the hyphenated digits. For
        /// example, two GUIDs give "{g1},{g2}" and an empty list gives an empty string.
        /// </summary>
        private string GuidCollectionToString(GuidCollection gc)
        {
            if (null == gc)
            {
                throw new ArgumentNullException("gc");
            }

            StringBuilder builder = new StringBuilder();

            foreach (Guid g in gc)
            {
                builder.Append(g.ToString("B"));
                builder.Append(",");
            }

            // Every GUID is followed by a comma, so the trailing one is trimmed off here.
            return builder.ToString().TrimEnd(new char[] {','});
        }

        /// <summary>
        /// Reverses GuidCollectionToString by splitting on commas and parsing each piece with the
        /// Guid constructor. A malformed piece throws FormatException, and empty input splits into
        /// one empty piece that the constructor also rejects.
        /// </summary>
        private GuidCollection StringToGuidCollection(string guidStr)
        {
            if (null == guidStr)
            {
                throw new ArgumentNullException("guidStr");
            }

            GuidCollection gc = new GuidCollection();

            string[] guids = guidStr.Split(new char[] { ',' });
            foreach (string gstr in guids)
            {
                gc.Add(new Guid(gstr));
            }

            return gc;
        }

        protected override void OnClone()
        {
            base.OnClone();
        }

        /// <summary>
        /// The base delete runs first, then the include and exclude rows for this collection are
        /// removed. A SQL failure is logged, and the bare throw rethrows it with its original
        /// stack.
        /// </summary>
        protected override void OnDelete()
        {
            base.OnDelete();

            try
            {
                DataAccessLayer<NSResourceCollectionDAL>.Instance.spCollectionIncludeExcludeDelete(this.Guid);
            }
            catch (SqlException e)
            {
                EventLog.ReportException(string.Format("Failed to delete the collection '{0}'. An unhandled exception has occurred.", this.Guid), e);
                throw;
            }
        }

        protected override void OnImport(XmlNode itemNode)
        {
            base.OnImport(itemNode);

            if (null == itemNode)
            {
                throw new ArgumentNullException("itemNode");
            }

            // A missing completeUpdate attribute reads as "false". In that case the imported GUIDs
            // are merged into the existing lists, and Contains checks skip duplicates.
            bool completeIncludeUpdate = false;
            bool completeExcludeUpdate = false;

            completeIncludeUpdate = StringUtils.IsTrueText(XmlUtils.GetXmlNodeText(itemNode, "include/@completeUpdate", "false"));
            completeExcludeUpdate = StringUtils.IsTrueText(XmlUtils.GetXmlNodeText(itemNode, "exclude/@completeUpdate", "false"));

            // Setting completeUpdate on the include element clears both include lists. The exclude
            // lists are handled separately by their own attribute.
            if (completeIncludeUpdate == true)
            {
                IncludedResources.Clear();
                IncludedCollections.Clear();
            }

            if (completeExcludeUpdate == true)
            {
                ExcludedResources.Clear();
                ExcludedCollections.Clear();
            }

            // Resource GUIDs are not checked against existing items. Text that does not parse is
            // logged, and that entry is skipped.
            System.Xml.XmlNodeList resources1 = itemNode.SelectNodes("include/resource");
            foreach (System.Xml.XmlNode node in resources1)
            {
                Guid guid = Guid.Empty;

                try
                {
                    guid = new Guid(node.InnerText);
                }
                catch (FormatException)
                {
                    EventLog.ReportError(
                        string.Format("Invalid GUID format found '{0}' during importing of included resources" +
                                      " for the resource collection '{1}'. Entry skipped and continue with the remaining import process.",
                                      node.InnerText, this.Guid));
                    continue;
                }

                if (!IncludedResources.Contains(guid))
                {
                    IncludedResources.Add(guid);
                }
            }

            System.Xml.XmlNodeList resources2 = itemNode.SelectNodes("exclude/resource");
            foreach (System.Xml.XmlNode node in resources2)
            {
                Guid guid = Guid.Empty;

                try
                {
                    guid = new Guid(node.InnerText);
                }
                catch (FormatException)
                {
                    EventLog.ReportError(
                        string.Format("Invalid GUID format found '{0}' during importing of excluded resources" +
                                      " for the resource collection '{1}'. Entry skipped and continue with the remaining import process.",
                                      node.InnerText, this.Guid));
                    continue;
                }                

                if (!ExcludedResources.Contains(guid))
                {
                    ExcludedResources.Add(guid);
                }
            }

            // Each collection GUID is looked up. When no item is found, the GUID is still kept and
            // a verbose entry is logged. A found item is kept only if it is an
            // NSResourceCollectionBase; anything else is warned about and dropped.
            System.Xml.XmlNodeList collections1 = itemNode.SelectNodes("include/collection");
            foreach (System.Xml.XmlNode node in collections1)
            {
                try
                {
                    Guid guid = new Guid(node.InnerText);

                    IItem item = Item.GetItem(guid);
                    if (item == null)
                    {
                        if (!IncludedCollections.Contains(guid))
                        {
                            IncludedCollections.Add(guid);
                        }

                        EventLog.ReportVerbose(
                            string.Format("Imported the GUID '{0}' defined in XML node 'include/collection'" +
                                          " for the collection '{1}'" +
                                          " where the Item is not defined in the NS during the import of this item.", guid, this.Guid));

                        continue;
                    }

                    if (item is NSResourceCollectionBase)
                    {
                        if (!IncludedCollections.Contains(guid))
                        {
                            IncludedCollections.Add(guid);
                        }
                    }
                    else
                    {
                        EventLog.ReportWarning(
                            string.Format("The item '{0}' defined in XML node 'include/collection' for the collection '{1}'" +
                                          " is not of type NSResourceCollectionBase. This included collection" +
                                          " has been skipped from being imported.", guid, this.Guid));
                    }
                }
                catch (FormatException)
                {
                    EventLog.ReportError(
                        string.Format("Invalid GUID format found '{0}' during importing of included resources" +
                                      " for the resource collection '{1}'. Entry skipped and continue with the remaining import process.",
                                      node.InnerText, this.Guid));
                }
                catch (Exception e)
                {
                    EventLog.ReportException(string.Format("An unexpected error is encountered during the importing of included" +
                                                           " collection '{0}'. It has been skipped from being included as a sub-collection.", node.InnerText), e);
                }
            }

            // This loop follows the same rules as the included-collection loop, applied to the
            // exclude lists.
            System.Xml.XmlNodeList collections2 = itemNode.SelectNodes("exclude/collection");
            foreach (System.Xml.XmlNode node in collections2)
            {
                try
                {
                    Guid guid = new Guid(node.InnerText);

                    IItem item = Item.GetItem(guid);
                    if (item == null)
                    {
                        if (!ExcludedCollections.Contains(guid))
                        {
                            ExcludedCollections.Add(guid);
                        }

                        EventLog.ReportVerbose(
                            string.Format("Imported the GUID '{0}' defined in XML node 'exclude/collection'" +
                                          " for the collection '{1}'" +
                                          " where the Item is not defined in the NS during the import of this item.", guid, this.Guid));

                        continue;
                    }

                    if (item is NSResourceCollectionBase)
                    {
                        if (!ExcludedCollections.Contains(guid))
                        {
                            ExcludedCollections.Add(guid);
                        }
                    }
                    else
                    {
                        EventLog.ReportWarning(
                            string.Format("The item '{0}' defined in XML node 'exclude/collection' for the collection '{1}'" +
                                          " is not of type NSResourceCollectionBase. This included collection" +
                                          " has been skipped from being imported.", guid, this.Guid));
                    }
                }
                catch (FormatException)
                {
                    EventLog.ReportError(
                        string.Format("Invalid GUID format found '{0}' during importing of excluded resources" +
                                      " for the resource collection '{1}'. Entry skipped and continue with the remaining import process.",
                                      node.InnerText, this.Guid));
                }
                catch (Exception e)
                {
                    EventLog.ReportException(string.Format("An unexpected error is encountered during the importing of excluded" +
                                                           " collection '{0}'. It has been skipped from being included as a sub-collection.", node.InnerText), e);

                }
            }

            // Save is called once, after all four lists are merged, so entries that passed are
            // kept even when others were skipped.
            Save();
        }

        /// <summary>
        /// Backup and Notification scopes set completeUpdate. Both elements are then always written
        /// with completeUpdate="true", even when the lists are empty, so a later import first
        /// clears the lists and reproduces them exactly. In other scopes, each element is written
        /// only when it has entries and carries no attribute, so importing it merges.
        /// </summary>
        protected override void OnExport(XmlTextWriter xw)
        {
            base.OnExport(xw);

            if (null == xw)
            {
                throw new ArgumentNullException("xw");
            }

            bool completeUpdate = false;
            SerializationContext serializationContext = SerializationContext.GetContext();

            if (serializationContext.Scope == SerializationScope.Backup || 
                serializationContext.Scope == SerializationScope.Notification)
            {
                completeUpdate = true;
            }

            // Example: in Backup scope with both include lists empty, this writes <include
            // completeUpdate="true"/>. Importing that empties the target's include lists.
            if (IncludedResources.Count > 0 || IncludedCollections.Count > 0 || completeUpdate == true)
            {
                xw.WriteStartElement("include");

                if (completeUpdate == true)
                {
                    xw.WriteAttributeString("completeUpdate", "true");
                }

                if (IncludedResources.Count > 0)
                {
                    foreach (Guid includedResource in IncludedResources)
                    {
                        // GUIDs are written with the default ToString format, which the Guid
                        // constructor in OnImport accepts.
                        xw.WriteElementString("resource", includedResource.ToString());
                    }
                }

                if (IncludedCollections.Count > 0)
                {
                    foreach (Guid includedCol in IncludedCollections)
                    {
                        xw.WriteElementString("collection", includedCol.ToString());
                    }
                }

                xw.WriteEndElement();
            }

            if (ExcludedResources.Count > 0 || ExcludedCollections.Count > 0 || completeUpdate == true)
            {
                xw.WriteStartElement("exclude");

                if (completeUpdate == true)
                {
                    xw.WriteAttributeString("completeUpdate", "true");
                }

                if (ExcludedResources.Count > 0)
                {
                    foreach (Guid excludedResource in ExcludedResources)
                    {
                        xw.WriteElementString("resource", excludedResource.ToString());
                    }
                }

                if (ExcludedCollections.Count > 0)
                {
                    foreach (Guid excludedCol in ExcludedCollections)
                    {
                        xw.WriteElementString("collection", excludedCol.ToString());
                    }
                }

                xw.WriteEndElement();
            }
        }   
    }    
}
