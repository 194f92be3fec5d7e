/*
 * Represents a tree node whose two hierarchy-editable properties decide whether data classes and
 * resource association types may have their keep-history setting edited. Export and import carry
 * each item's keep-history flag and retention days as XML through the configuration data access
 * layer. On save, each editable flag that differs from the value loaded from XML is pushed onto
 * the matching property of each updatable item. Data classes are handled in parallel batches of
 * 100.
 */
using System;
using System.Xml;
using System.Globalization;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Threading;
using Brareza.Common.Collections.Generic;
using Brareza.Database;
using Brareza.Diagnostics.Utility;
using Brareza.NS.Caching;
using Brareza.NS.Serialization;
using Brareza.NS.ItemManagement;
using Brareza.NS.Replication;
using Brareza.NS.Utilities;
using Brareza.Resource;
using Brareza.NS.DataAccessLayer;
using Brareza.NS.Logging;
using Brareza.NS.ContextManagement;
using Brareza.Profiling;
using Brareza.Profiling.CodeProfiling;
using Brareza.NS.Configuration.DataAccessLayer;
using Brareza.NS.ResourceManagement;

namespace Brareza.NS.UI.Resources
{
    /// <summary>
    /// The class GUID is read back through typeof(ResourceHistoryNode).GUID to tag the two
    /// properties this node adds.
    /// </summary>
    [Guid("FD6D9A56-1E02-440C-8430-BABFE8EAEDC7")]
    public class ResourceHistoryNode : TreeNode, IItemHierarchyEditable
    {
        /// <summary>
        /// Captured in OnFromXml and compared in OnSave; a node never loaded from XML starts with
        /// false, so a true flag counts as a change.
        /// </summary>
        private bool _loadedDataClassHistory;
        private bool _loadedResourceAssociationsHistory;

        public static readonly Guid ItemGuid = new Guid("518029B5-EBB6-406f-9213-4A710A5BDDED");
        public static readonly string DataClassHistoryHEPName = "DataClassHistory";
        public static readonly string ResourceAssociationsHistoryHEPName = "ResourceAssociationsHistory";

        /// <summary>
        /// Only the data-class name is checked, so both properties are added together, each created
        /// with true as its last argument.
        /// </summary>
        public override HierarchyEditablePropertyCollection HierarchyEditableProperties
        {
            get
            {
                HierarchyEditablePropertyCollection rval = base.HierarchyEditableProperties;
                if (rval.All(h => h.Name != DataClassHistoryHEPName))
                {
                    rval.Add(new HierarchyEditableProperty(typeof(ResourceHistoryNode).GUID, DataClassHistoryHEPName, DataClassHistoryHEPName, true));
                    rval.Add(new HierarchyEditableProperty(typeof(ResourceHistoryNode).GUID, ResourceAssociationsHistoryHEPName, ResourceAssociationsHistoryHEPName, true));
                }
                return rval;
            }
        }

        protected override void OnFromXml(System.Xml.XmlNode xmlNode)
        {
            base.OnFromXml(xmlNode);
            // First would throw on a missing property, but the getter above always adds both.
            _loadedDataClassHistory = HierarchyEditableProperties.First(h => h.Name == DataClassHistoryHEPName).Editable;
            _loadedResourceAssociationsHistory = HierarchyEditableProperties.First(h => h.Name == ResourceAssociationsHistoryHEPName).Editable;
        }

        /// <summary>
        /// Writes ras/ra and dcs/dc elements with g, k and d attributes in the form OnImport reads
        /// back; nothing is written without a serialization context.
        /// </summary>
        protected override void OnExport(XmlTextWriter xmlBuilder)
        {
            base.OnExport(xmlBuilder);

            SerializationContext context = SerializationContext.GetContext();
            if (context != null)
            {
                // A server backup always includes the section; otherwise it is written only when
                // this node's property value is to be emitted.
                if (context.Scope == SerializationScope.ServerBackup || this.EmitValueOfHep(ResourceAssociationsHistoryHEPName))
                {
                    ICollection<KeepHistoryInfo> allResAssocHistory = ConfigurationDataAccessLayer.Instance.spGetUpdatableAssociations();
                    xmlBuilder.WriteStartElement("ras");
                    foreach (KeepHistoryInfo di in allResAssocHistory)
                    {
                        xmlBuilder.WriteStartElement("ra");
                        xmlBuilder.WriteAttributeString("g", di.Guid.ToString());
                        xmlBuilder.WriteAttributeString("k", di.KeepHistory.ToString(CultureInfo.InvariantCulture));
                        xmlBuilder.WriteAttributeString("d", di.KeepHistoryDays.ToString(CultureInfo.InvariantCulture));
                        xmlBuilder.WriteEndElement();
                    }
                    xmlBuilder.WriteEndElement();   // </ras>
                }

                if (context.Scope == SerializationScope.ServerBackup || this.EmitValueOfHep(DataClassHistoryHEPName))
                {
                    ICollection<KeepHistoryInfo> allDataClassHistory = ConfigurationDataAccessLayer.Instance.spGetUpdatableDataClasses();
                    xmlBuilder.WriteStartElement("dcs");
                    foreach (KeepHistoryInfo di in allDataClassHistory)
                    {
                        xmlBuilder.WriteStartElement("dc");
                        xmlBuilder.WriteAttributeString("g", di.Guid.ToString());
                        xmlBuilder.WriteAttributeString("k", di.KeepHistory.ToString(CultureInfo.InvariantCulture));
                        xmlBuilder.WriteAttributeString("d", di.KeepHistoryDays.ToString(CultureInfo.InvariantCulture));
                        xmlBuilder.WriteEndElement();
                    }
                    xmlBuilder.WriteEndElement();   // </dcs>
                }
            }
        }

        /// <summary>
        /// Parses ras/ra and dcs/dc back into KeepHistoryInfo records and stores them, except where
        /// the property's value is preserved outside a server backup.
        /// </summary>
        protected override void OnImport(XmlNode itemNode)
        {
            base.OnImport(itemNode);

            SerializationContext context = SerializationContext.GetContext();
            if (context != null)
            {
                if (context.Scope == SerializationScope.ServerBackup || !this.PreservValueOfHep(ResourceAssociationsHistoryHEPName))
                {
                    XmlNodeList nlRA = itemNode.SelectNodes("ras/ra");
                    if (nlRA != null)
                    {
                        // The Select is lazy, so the set call and the GUID projection below each
                        // rebuild the records from the XML nodes. A missing d attribute gives 0
                        // days.
                        IEnumerable<KeepHistoryInfo> resAssocHistory = nlRA.Cast<XmlNode>().Select(n => new KeepHistoryInfo
                        {
                            Guid = n.GetAttrGuid("g"),
                            KeepHistory = n.GetAttrBool("k"),
                            KeepHistoryDays = n.GetAttrInt("d", 0)
                        });
                        ConfigurationDataAccessLayer.Instance.spSetUpdatableAssociations(resAssocHistory);
                        Item.InvalidateCachedItems(resAssocHistory.Select(i => i.Guid));
                    }
                }

                if (context.Scope == SerializationScope.ServerBackup || !this.PreservValueOfHep(DataClassHistoryHEPName))
                {
                    XmlNodeList nlDC = itemNode.SelectNodes("dcs/dc");
                    if (nlDC != null)
                    {
                        IEnumerable<KeepHistoryInfo> dataClassHistory = nlDC.Cast<XmlNode>().Select(n => new KeepHistoryInfo
                        {
                            Guid = n.GetAttrGuid("g"),
                            KeepHistory = n.GetAttrBool("k"),
                            KeepHistoryDays = n.GetAttrInt("d", 0)
                        });
                        Set<KeepHistoryInfo> changedItems = ConfigurationDataAccessLayer.Instance.spSetUpdatableDataClasses(dataClassHistory);
                        Item.InvalidateCachedItems(dataClassHistory.Select(i => i.Guid));
                        // Each record returned by the set call is copied onto its DataClass item
                        // and saved, so the item fields match the stored configuration.
                        foreach (KeepHistoryInfo di in changedItems)
                        {
                            DataClass dc = Item.GetItem<DataClass>(di.Guid, ItemLoadFlags.SkipLoadOnServer);
                            dc.KeepHistory = di.KeepHistory;
                            dc.KeepHistoryDays = di.KeepHistoryDays;
                            dc.Save();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Lazily cuts the list into Skip/Take chunks, looping Count/count + 1 times. With 250
        /// GUIDs and count 100 the chunks hold 100, 100 and 50. With 200 GUIDs they hold 100, 100
        /// and an empty chunk. An empty list gives one empty chunk.
        /// </summary>
        private IEnumerable<IEnumerable<Guid>> SplitEnumerable(ICollection<Guid> enumerable, int count)
        {
            for (int i = 0; i <= enumerable.Count / count; i++)
            {
                yield return enumerable.Skip(i * count).Take(count);
            }
        }

        /// <summary>
        /// Item updates are skipped in backup and replication scopes; otherwise only a flag that
        /// changed since load triggers writes.
        /// </summary>
        protected override void OnSave(bool bExistingItem)
        {
            if (!SerializationContext.IsScope(SerializationScope.ServerBackup, SerializationScope.ServerReplication))
            {
                Action<IEnumerable<Guid>> action = null;
                bool dcEditable = HierarchyEditableProperties.First(h => h.Name == DataClassHistoryHEPName).Editable;
                bool resAssocEditable = HierarchyEditableProperties.First(h => h.Name == ResourceAssociationsHistoryHEPName).Editable;

                using (AdminDatabaseContext ctx = AdminDatabaseContext.GetContext())
                {
                    if (_loadedResourceAssociationsHistory != resAssocEditable)
                    {
                        ICollection<KeepHistoryInfo> allResAssocHistory = ConfigurationDataAccessLayer.Instance.spGetUpdatableAssociations();
                        foreach (KeepHistoryInfo di in allResAssocHistory)
                        {
                            SaveHep(di.Guid, resAssocEditable, ResourceAssociationType.KeepHistoryHEPName);
                        }

                        EventLog.ReportProfile("Set HEP[" + ResourceAssociationType.KeepHistoryHEPName + "] to [" + resAssocEditable + "] for " + allResAssocHistory.Count + " resource association types");
                    }

                    if (_loadedDataClassHistory != dcEditable)
                    {
                        ICollection<KeepHistoryInfo> allDataClassHistory = ConfigurationDataAccessLayer.Instance.spGetUpdatableDataClasses();

                        // Suppressing execution-context flow keeps the caller's context off the
                        // Parallel.ForEach worker threads. Each batch therefore sets up its own
                        // impersonation and database context inside the delegate.
                        using (ExecutionContext.SuppressFlow())
                        {
                            // ToList gives SplitEnumerable a Count and a stable list to skip
                            // through.
                            IEnumerable<IEnumerable<Guid>> splitResult = SplitEnumerable(allDataClassHistory.Select(d => d.Guid).ToList(), 100);
                            if (action == null)
                            {
                                action = delegate(IEnumerable<Guid> coll)
                                {
                                    // Runs as the service identity with a fresh admin context
                                    // opened on the worker thread.
                                    using (Impersonate.ImpersonateAsSvc())
                                    {
                                        using (AdminDatabaseContext claimedContext = AdminDatabaseContext.GetContext())
                                        {
                                            foreach (Guid resource in coll)
                                            {
                                                SaveHep(resource, dcEditable, DataClass.KeepHistoryHEPName);
                                            }
                                        }
                                    }

                                };
                            }
                            // Batches may run concurrently in any order; ForEach returns after all
                            // finish and surfaces batch exceptions as an AggregateException.
                            Parallel.ForEach(splitResult, action);
                        }
                        EventLog.ReportProfile("Set HEP[" + DataClass.KeepHistoryHEPName + "] to [" + dcEditable + "] for " + allDataClassHistory.Count + " data classes");
                    }
                }
            }

            // The base save runs after any item updates, and in backup or replication scopes it is
            // the only step.
            base.OnSave(bExistingItem);
        }

        /// <summary>
        /// Sets the named property's Editable flag on one item and saves its properties. Items
        /// marked HierarchyFixed are left untouched, as are items that are not hierarchy-editable
        /// and items lacking the property.
        /// </summary>
        private static void SaveHep(Guid guid, bool editable, string hepName)
        {
            Item item = Item.GetItem<Item>(guid, ItemLoadFlags.SkipLoadOnServer);
            if ((item.ItemAttributes & ItemAttributes.HierarchyFixed) != ItemAttributes.None) return;

            IItemHierarchyEditable itemNode = item as IItemHierarchyEditable;
            if (itemNode == null) return;

            HierarchyEditableProperty historyHep = itemNode.HierarchyEditableProperties.FirstOrDefault(h => h.Name == hepName);
            if (historyHep == null) return;

            historyHep.Editable = editable;

            item.SaveHEP();
        }
    }
}
