/*
 * Bulk-installs resource items together with the extra data in each item's resourceData element.
 * Per row, OnInsertNode reads the resource type's attributes to cancel rows that don't belong to a
 * partitioned type's own table and to set icons on presentation rows. Per item, OnPreInsertNode
 * records the node and, on the Item table pass, buffers data class rows and resource associations
 * in dictionaries keyed by guid. Nothing is written until Commit, which runs the base commit,
 * writes the buffered data in batches and always empties the buffers. Resource type attributes and
 * default folders stay cached for the life of the instance.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Xml;
using Brareza.NS.ContextManagement;
using Brareza.NS.Database;
using Brareza.NS.ItemManagement;
using Brareza.NS.Logging;
using Brareza.NS.ResourceManagement;
using Brareza.NS.ResourceManagement.Database;

namespace Brareza.NS.Installation.Bulk.Installers.Core.Item.Specialized
{
    public class ResourceItemInstaller : ItemMappedTableBulkInstaller
    {
        /// <summary>
        /// Guards only the lazy load of the default folder dictionary.
        /// </summary>
        private readonly object _syncRoot = new object();
        /// <summary>
        /// Maps a data class guid to that class's buffered rows, grouped by resource. Filled while
        /// items are processed and emptied by Commit.
        /// </summary>
        private readonly Dictionary<Guid, DataClassDataPerResource> _dataClassDataRowsDictionary = new Dictionary<Guid, DataClassDataPerResource>();
        /// <summary>
        /// Data class items loaded once per guid, so a class shared by many resources is fetched
        /// once per commit cycle. CommitDataClassData skips any class missing here.
        /// </summary>
        private readonly Dictionary<Guid, DataClass> _dataClassDictionary = new Dictionary<Guid, DataClass>();
        /// <summary>
        /// Maps an association type guid to entries keyed by parent resource guid, so all items
        /// naming the same parent under the same type merge into one entry.
        /// </summary>
        private readonly Dictionary<Guid, ResourceAssociationDataPerResource> _resourceAssociationDataRowsDictionary = new Dictionary<Guid, ResourceAssociationDataPerResource>();
        /// <summary>
        /// Per-instance memo of resource type attributes. Unlike the buffers, Commit does not clear
        /// it.
        /// </summary>
        private readonly Dictionary<Guid, ResourceTypeAttributes> _resourceTypeAttributesDictionary = new Dictionary<Guid, ResourceTypeAttributes>();

        private Dictionary<Guid, Guid> _resourceTypeDefaultFolderDictionary;
        /// <summary>
        /// Loads every resource type's default folder in one query on first use, under the lock so
        /// a single load builds the map. The field is assigned only after the reader is fully read,
        /// so a failed query leaves it null and the next access retries.
        /// </summary>
        private Dictionary<Guid, Guid> ResourceTypeDefaultFolderDictionary
        {
            get
            {
                lock (_syncRoot)
                {
                    if (_resourceTypeDefaultFolderDictionary == null)
                    {
                        Dictionary<Guid, Guid> dictionary = new Dictionary<Guid, Guid>();
                        using (var adb = AdminDatabaseContext.GetContext())
                        {
                            var cmd = (SqlCommand)adb.CreateCommand("select Guid, DefaultFolderGuid from ResourceType");
                            using (var rdr = cmd.ExecuteReader())
                            {
                                while (rdr.Read())
                                {
                                    Guid resourceTypeGuid = rdr.GetGuid(0);
                                    Guid resourceTypeFolder = rdr.GetGuid(1);
                                    dictionary[resourceTypeGuid] = resourceTypeFolder;
                                }
                            }
                        }

                        _resourceTypeDefaultFolderDictionary = dictionary;
                    }

                    return _resourceTypeDefaultFolderDictionary;
                }
            }
        }

        /// <summary>
        /// Item node from the latest OnPreInsertNode call. ProcessIsManaged and
        /// GetDefaultResourceParentFolder read it, so they only see the right item after that hook
        /// has run for it.
        /// </summary>
        private XmlNode _currentItemNode;

        #region Constructors

        public ResourceItemInstaller(XmlNode mapping) : base(mapping)
		{
		}
        public ResourceItemInstaller(XmlNode mapping, Tree<ItemMappedTableBulkInstaller>.TreeNode parentNode) : base(mapping, parentNode)
        {
        }

        #endregion

        /// <summary>
        /// Acts only on rows whose item XML gives a non-empty resource/typeGuid. Without one, the
        /// row is left as it is and is not cancelled.
        /// </summary>
        protected override void OnInsertNode(RowInsertEventArgs e)
        {
            var args = e as ItemRowInsertEventArgs;
            string tableName = args.DataTable.TableName;
            if (tableName == "Item" || tableName == "ItemResource_NonPartitioned" || tableName.StartsWith("RM_Resource"))
            {
                var resourceTypeGuidNode = args.Node.SelectSingleNode("resource/typeGuid");
                if ((resourceTypeGuidNode == null) || String.IsNullOrEmpty(resourceTypeGuidNode.InnerText))
                    return;

                Guid resourceTypeGuid = new Guid(resourceTypeGuidNode.InnerText);
                ResourceTypeAttributes resourceTypeAttributes = GetResourceTypeAttributes(resourceTypeGuid);

                // A partitioned type keeps only the row for its own partitioned table. The Item
                // row, the non-partitioned resource row and every other RM_Resource table row are
                // cancelled. For a type whose partitioned table is RM_ResourceA, a row bound for
                // RM_ResourceB is cancelled and one for RM_ResourceA passes. Non-partitioned types
                // are not filtered here.
                if (resourceTypeAttributes.IsPartitioned)
                {
                    if (tableName == "Item" || tableName == "ItemResource_NonPartitioned" || string.CompareOrdinal(tableName, resourceTypeAttributes.PartitionedResourceTableName) != 0)
                    {
                        args.Cancel = true;
                        return;
                    }
                }
            }

            if (tableName == "ItemPresentation")
            {
                var resourceTypeGuidNode = args.Node.SelectSingleNode("resource/typeGuid");
                if ((resourceTypeGuidNode == null) || String.IsNullOrEmpty(resourceTypeGuidNode.InnerText))
                    return;

                Guid resourceTypeGuid = new Guid(resourceTypeGuidNode.InnerText);
                ResourceTypeAttributes resourceTypeAttributes = GetResourceTypeAttributes(resourceTypeGuid);

                // Partitioned types get no presentation row either.
                if (resourceTypeAttributes.IsPartitioned)
                {
                    args.Cancel = true;
                    return;
                }

                // Only items of this one class guid get the asset icon in columns 2 and 3; other
                // classes keep what the mapping supplied.
                if (args.ClassGuid != Guid.Empty && args.ClassGuid == new Guid("E69F216F-78E8-44E4-94EF-F306A5B7C7B9"))
                {
                    args.Row[2] = "/Brareza/Images/icn20Asset.gif";
                    args.Row[3] = "/Brareza/Images/icn20Asset.gif";
                }
            }
        }

        /// <summary>
        /// Records the node before collecting resource data, because later helpers read the current
        /// item from the field. Collection itself happens only on the Item table pass.
        /// </summary>
        protected override void OnPreInsertNode(InsertEventArgs e)
        {
            _currentItemNode = e.Node;
            ProcessResourceData(e.Node, e.DataTable);
        }

        /// <summary>
        /// Asks ResourceTypeAttributesCache once per type guid, then serves the local copy.
        /// Whatever the cache returns is stored.
        /// </summary>
        private ResourceTypeAttributes GetResourceTypeAttributes(Guid resourceTypeGuid)
        {
            ResourceTypeAttributes resourceTypeAttributes = null;

            if (!_resourceTypeAttributesDictionary.TryGetValue(resourceTypeGuid, out resourceTypeAttributes))
            {
                resourceTypeAttributes = ResourceTypeAttributesCache.Get(resourceTypeGuid);
                _resourceTypeAttributesDictionary[resourceTypeGuid] = resourceTypeAttributes;
            }

            return resourceTypeAttributes;
        }

        /// <summary>
        /// Reads resource/managed of the current item as a flag. Returns 1 when it parses as true;
        /// Boolean.TryParse ignores case, so "TRUE" counts. Returns 0 when the element is missing,
        /// empty, false or unparsable.
        /// </summary>
        private int ProcessIsManaged()
        {
            bool isManaged = false;

            XmlNode isManagedNode = _currentItemNode.SelectSingleNode("resource/managed");
            if (isManagedNode != null && !String.IsNullOrEmpty(isManagedNode.InnerText))
            {
                Boolean.TryParse(isManagedNode.InnerText, out isManaged);
            }

            if (!isManaged)
                return 0;

            return 1;
        }

        /// <summary>
        /// Commits the base rows first, then buffered data class rows, then associations. The
        /// finally block empties these three buffers even when a write throws, so a failed commit's
        /// buffered data is not kept for a later commit.
        /// </summary>
        public override void Commit()
        {
            base.Commit();

            try
            {
                CommitDataClassData();
                CommitResourceAssociationData();
            }
            finally
            {
                _dataClassDataRowsDictionary.Clear();
                _dataClassDictionary.Clear();
                _resourceAssociationDataRowsDictionary.Clear();
            }
        }

        public override void Clear()
        {
            base.Clear();
        }

        /// <summary>
        /// Collects only when the item has a resourceData child and a non-empty guid attribute. An
        /// empty guid value skips both data class and association collection.
        /// </summary>
        private void ProcessResourceData(XmlNode xmlNode, MappedBulkDataTable mappedBulkDataTable)
        {
            if (mappedBulkDataTable.TableName == "Item")
            {
                XmlNode resourceDataNode = xmlNode.SelectSingleNode("resourceData");
                if (resourceDataNode != null)
                {
                    XmlAttribute attr = xmlNode.Attributes["guid"];
                    if (attr == null || String.IsNullOrEmpty(attr.Value))
                        return;

                    Guid resourceGuid = new Guid(attr.Value);
                    if (resourceGuid != Guid.Empty)
                    {
                        ProcessResourceDataClassData(resourceGuid, resourceDataNode);
                        ProcessResourceAssociationData(resourceGuid, resourceDataNode);
                    }
                }
            }
        }

        /// <summary>
        /// Maps the current item's resource type to its default folder. It tries the preloaded map
        /// first, then runs a single-row query when the map has no entry or holds an empty guid,
        /// caching what the query returns. A missing typeGuid looks up Guid.Empty, and when nothing
        /// is found the result is Guid.Empty.
        /// </summary>
        private Guid GetDefaultResourceParentFolder()
        {
            Guid resourceTypeGuid = Guid.Empty;
            var typeGuidNode = _currentItemNode.SelectSingleNode("resource/typeGuid");
            if (typeGuidNode != null && !String.IsNullOrEmpty(typeGuidNode.InnerText))
            {
                resourceTypeGuid = new Guid(typeGuidNode.InnerText);
            }

            Guid resourceTypeFolderGuid;
            ResourceTypeDefaultFolderDictionary.TryGetValue(resourceTypeGuid, out resourceTypeFolderGuid);
            if (resourceTypeFolderGuid == Guid.Empty)
            {
                using (var adb = AdminDatabaseContext.GetContext())
                {
                    var cmd = (SqlCommand)adb.CreateCommand("select Guid, DefaultFolderGuid from ResourceType where Guid = @guid");
                    cmd.Parameters.AddWithValue("@guid", resourceTypeGuid);

                    using (var rdr = cmd.ExecuteReader())
                    {
                        while (rdr.Read())
                        {
                            ResourceTypeDefaultFolderDictionary[rdr.GetGuid(0)] = rdr.GetGuid(1);
                            resourceTypeFolderGuid = rdr.GetGuid(1);
                        }
                    }
                }
            }
            return resourceTypeFolderGuid;
        }

        private void ProcessResourceAssociationData(Guid resourceGuid, XmlNode resourceDataNode)
        {
            ProcessParentResourceAssociationData(resourceGuid, resourceDataNode);
            ProcessChildResourceAssociationData(resourceGuid, resourceDataNode);
        }

        /// <summary>
        /// Here the current resource is the child: each listed resourceGuid is a parent, and this
        /// resource is added to that parent's entry. If items A and B both list parent P under type
        /// T, T's map ends with one entry for P holding children A and B.
        /// </summary>
        private void ProcessChildResourceAssociationData(Guid resourceGuid, XmlNode resourceDataNode)
        {
            XmlNode childResourceAssociationsNode = resourceDataNode.SelectSingleNode("childResourceAssociations");
            if (childResourceAssociationsNode != null)
            {
                // The XPath already requires a guid attribute; the check below still skips an
                // empty one.
                var assocNodes = childResourceAssociationsNode.SelectNodes("resourceAssociations[@guid]");
                foreach (XmlNode assocNode in assocNodes)
                {
                    ResourceAssociationDataPerResource assocDataPerResource = null;

                    XmlAttribute attr = assocNode.Attributes["guid"];
                    if (attr != null && !String.IsNullOrEmpty(attr.Value))
                    {
                        Guid resourceAssociationType = new Guid(attr.Value);
                        if (!_resourceAssociationDataRowsDictionary.TryGetValue(resourceAssociationType, out assocDataPerResource))
                        {
                            assocDataPerResource = new ResourceAssociationDataPerResource();
                            _resourceAssociationDataRowsDictionary[resourceAssociationType] = assocDataPerResource;
                        }

                        var resourceAssocNodes = assocNode.SelectNodes("resourceAssociation[@resourceGuid]");
                        foreach (XmlNode resourceNode in resourceAssocNodes)
                        {
                            Guid parentResourceGuid = Guid.Empty;
                            XmlAttribute attr2 = resourceNode.Attributes["resourceGuid"];
                            if (attr2 != null && !String.IsNullOrEmpty(attr2.Value))
                            {
                                parentResourceGuid = new Guid(attr2.Value);
                                ResourceAssociationData resourceAssociationDataRow = null;
                                if (!assocDataPerResource.ResourceAssociations.TryGetValue(parentResourceGuid, out resourceAssociationDataRow))
                                {
                                    resourceAssociationDataRow = new ResourceAssociationData
                                    {
                                        ParentResourceGuid = parentResourceGuid,
                                        OperationType = ResourceAssociationOperationType.Update,
                                        ResourceAssociationTypeGuid = resourceAssociationType
                                    };
                                    assocDataPerResource.ResourceAssociations[parentResourceGuid] = resourceAssociationDataRow;
                                }

                                resourceAssociationDataRow.ChildResourceGuids.Add(resourceGuid);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Here the current resource is the parent: it gets one entry per association type, keyed
        /// by its own guid, and each listed resourceGuid is added as a child. The child-side path
        /// uses the same keys, so a link named from both ends lands in the same entry.
        /// </summary>
        private void ProcessParentResourceAssociationData(Guid resourceGuid, XmlNode resourceDataNode)
        {
            XmlNode parentResourceAssociationsNode = resourceDataNode.SelectSingleNode("parentResourceAssociations");
            if (parentResourceAssociationsNode != null)
            {
                var assocNodes = parentResourceAssociationsNode.SelectNodes("resourceAssociations[@guid]");
                foreach (XmlNode assocNode in assocNodes)
                {
                    XmlAttribute attr = assocNode.Attributes["guid"];
                    if (attr != null && !String.IsNullOrEmpty(attr.Value))
                    {
                        Guid resourceAssociationType = new Guid(attr.Value);
                        ResourceAssociationDataPerResource assocDataPerResource = null;
                        if (!_resourceAssociationDataRowsDictionary.TryGetValue(resourceAssociationType, out assocDataPerResource))
                        {
                            assocDataPerResource = new ResourceAssociationDataPerResource();
                            _resourceAssociationDataRowsDictionary[resourceAssociationType] = assocDataPerResource;
                        }
                        ResourceAssociationData resourceAssociationData = null;
                        if (!assocDataPerResource.ResourceAssociations.TryGetValue(resourceGuid, out resourceAssociationData))
                        {
                            resourceAssociationData = new ResourceAssociationData();
                            resourceAssociationData.ParentResourceGuid = resourceGuid;
                            // Every entry is marked Update, whichever side created it.
                            resourceAssociationData.OperationType = ResourceAssociationOperationType.Update;
                            resourceAssociationData.ResourceAssociationTypeGuid = resourceAssociationType;
                            assocDataPerResource.ResourceAssociations[resourceGuid] = resourceAssociationData;
                        }
                        var resourceAssocNodes = assocNode.SelectNodes("resourceAssociation[@resourceGuid]");
                        foreach (XmlNode resourceNode in resourceAssocNodes)
                        {
                            Guid childResourceGuid = Guid.Empty;
                            XmlAttribute attr2 = resourceNode.Attributes["resourceGuid"];
                            if (attr2 != null && !String.IsNullOrEmpty(attr2.Value))
                            {
                                childResourceGuid = new Guid(attr2.Value);
                                resourceAssociationData.ChildResourceGuids.Add(childResourceGuid);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Sends entries to ResourceAssociationImporter in batches sized by child count. Once the
        /// summed children of the gathered entries exceed BatchSize, they are loaded and a new
        /// collection starts. With BatchSize 100 and entries of 60 and 50 children, the second
        /// brings the sum to 110 and both load together. A BatchSize of zero or less loads
        /// everything in one call at the end.
        /// </summary>
        private void CommitResourceAssociationData()
        {
            int associationsCount = 0;
            ResourceAssociationDataCollection resourceAssociationDataCollection = new ResourceAssociationDataCollection();
            foreach (ResourceAssociationDataPerResource assocDataPerResource in _resourceAssociationDataRowsDictionary.Values)
            {
                foreach (ResourceAssociationData resourceAssociationData in assocDataPerResource.ResourceAssociations.Values)
                {
                    associationsCount += resourceAssociationData.ChildResourceGuids.Count;
                    resourceAssociationDataCollection.Add(resourceAssociationData);

                    if (BatchSize > 0 && associationsCount > BatchSize)
                    {
                        ResourceAssociationImporter.Load(resourceAssociationDataCollection, false, false);
                        resourceAssociationDataCollection = new ResourceAssociationDataCollection();
                        associationsCount = 0;
                    }
                }

            }
            // Loads whatever is left after the last full batch.
            if (resourceAssociationDataCollection.Count > 0)
            {
                ResourceAssociationImporter.Load(resourceAssociationDataCollection, false, false);
            }
        }

        /// <summary>
        /// Selects only dataclass elements that have a guid attribute and at least one row child.
        /// The data class item is looked up once per guid. If it cannot be loaded, a warning is
        /// logged and that element's rows are skipped, so no rows are buffered for a class without
        /// a loaded item.
        /// </summary>
        private void ProcessResourceDataClassData(Guid resourceGuid, XmlNode resourceDataNode)
        {
            var dataClassNodes = resourceDataNode.SelectNodes("dataclasses/dataclass[@guid][row]");
            foreach (XmlNode dataClassNode in dataClassNodes)
            {
                DataClass dataClass;
                XmlAttribute attr = dataClassNode.Attributes["guid"];
                if (attr != null && !String.IsNullOrEmpty(attr.Value))
                {
                    Guid dataClassGuid = new Guid(attr.Value);
                    if (!_dataClassDictionary.TryGetValue(dataClassGuid, out dataClass))
                    {
                        if (!Brareza.NS.ItemManagement.Item.TryGetItem(dataClassGuid, out dataClass))
                        {
                            EventLog.ReportWarning(string.Format("Failed to load data class item {0}. Data for this data class will not be loaded.", dataClassGuid));
                            continue;
                        }
                        _dataClassDictionary[dataClassGuid] = dataClass;
                    }
                    
                    DataClassDataPerResource dataClassRowsPerResource;
                    if (!_dataClassDataRowsDictionary.TryGetValue(dataClassGuid, out dataClassRowsPerResource))
                    {
                        dataClassRowsPerResource = new DataClassDataPerResource();
                        _dataClassDataRowsDictionary[dataClassGuid] = dataClassRowsPerResource;
                    }

                    List<DataClassRow> resourceDataClassRows;
                    if (!dataClassRowsPerResource.ResourceDataRows.TryGetValue(resourceGuid, out resourceDataClassRows))
                    {
                        resourceDataClassRows = new List<DataClassRow>();
                        dataClassRowsPerResource.ResourceDataRows[resourceGuid] = resourceDataClassRows;
                    }

                    var rowNodes = dataClassNode.SelectNodes("row");
                    foreach (XmlNode rowNode in rowNodes)
                    {
                        // Rows from repeated dataclass elements for the same resource and class
                        // are appended to the same list.
                        DataClassRow dataClassRow = CreateNewRow(dataClass, resourceGuid, rowNode);
                        resourceDataClassRows.Add(dataClassRow);
                    }
                }
            }
        }

        /// <summary>
        /// Copies every attribute of the row element into a same-named column as a string. Matching
        /// those names to real columns happens at commit.
        /// </summary>
        private static DataClassRow CreateNewRow(DataClass dataClass, Guid resourceGuid, XmlNode rowNode)
        {
            DataClassRow dataClassRow = new DataClassRow { ResourceGuid = resourceGuid };
            foreach (XmlAttribute colAttr in rowNode.Attributes)
            {
                string columnName = colAttr.Name;
                string columnValue = colAttr.Value;
                dataClassRow.SetColumn(columnName, columnValue);
            }
            return dataClassRow;
        }

        /// <summary>
        /// Writes each data class's buffered rows through a DataClassRowCollection, opening one
        /// BatchSqlClientConnection per flush.
        /// </summary>
        private void CommitDataClassData()
        {
            if (_dataClassDataRowsDictionary.Count <= 0)
                return;

            foreach (var item in _dataClassDataRowsDictionary)
            {
                Guid dataClassGuid = item.Key;
                DataClassDataPerResource dataClassPerResource = item.Value;

                DataClass dataClass;

                if (_dataClassDictionary.TryGetValue(dataClassGuid, out dataClass))
                {
                    int rowsCount = 0;
                    DataClassRowCollection dataClassRows = new DataClassRowCollection(dataClass);
                    // A row attribute name is matched either directly against the class's
                    // comma-separated short names, or as c followed by a 1-based index into them.
                    // With short names "Name,Size", an attribute c2="10" sets Size to 10. A name
                    // matching neither form is ignored.
                    var shortNames = new List<string>(dataClass.Attributes.shortNames.Split(new [] { ',' }, StringSplitOptions.RemoveEmptyEntries));
                    foreach (var item2 in dataClassPerResource.ResourceDataRows)
                    {
                        Guid guid = item2.Key;
                        List<DataClassRow> list = item2.Value;
                        // Each resource is registered before its rows, and AddRow closes each row
                        // after its columns are set.
                        dataClassRows.AddResource(guid, false);
                        foreach (var row in list)
                        {
                            foreach (var column in row)
                            {
                                if (shortNames.Contains(column.Name))
                                {
                                    dataClassRows.SetColumn(column.Name, column.Value);
                                    continue;
                                }
                                if (column.Name.StartsWith("c"))
                                {
                                    string name = column.Name.Substring(1);
                                    int nameIndex = 0;
                                    if (Int32.TryParse(name, out nameIndex))
                                    {
                                        dataClassRows.SetColumn(shortNames[nameIndex - 1], column.Value);
                                    }
                                }
                            }
                            dataClassRows.AddRow();
                        }

                        // The counter counts resources, not rows. A batch is flushed once more
                        // than BatchSize resources have been added, however many rows each had,
                        // and a fresh collection then starts for the same class.
                        rowsCount++;
                        if (BatchSize > 0 && rowsCount > BatchSize)
                        {
                            using (var cnn = new BatchSqlClientConnection())
                            {
                                dataClassRows.CommitData(cnn);
                            }
                            dataClassRows = new DataClassRowCollection(dataClass);
                            rowsCount = 0;
                        }
                    }
                    // Commits the remainder. When the last resource triggered a flush, the counter
                    // is zero and nothing more is written.
                    if (rowsCount > 0)
                    {
                        using (var cnn = new BatchSqlClientConnection())
                        {
                            dataClassRows.CommitData(cnn);
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Rows for one data class, keyed by resource guid.
        /// </summary>
        private class DataClassDataPerResource
        {
            private readonly Dictionary<Guid, List<DataClassRow>> _resourceDataRows = new Dictionary<Guid, List<DataClassRow>>();

            public Dictionary<Guid, List<DataClassRow>> ResourceDataRows
            {
                get { return _resourceDataRows; }
            }
        }

        /// <summary>
        /// Entries for one association type, keyed by parent resource guid.
        /// </summary>
        private class ResourceAssociationDataPerResource
        {
            private readonly Dictionary<Guid, ResourceAssociationData> _resourceAssociations = new Dictionary<Guid, ResourceAssociationData>();

            public Dictionary<Guid, ResourceAssociationData> ResourceAssociations
            {
                get { return _resourceAssociations; }
            }
        }
    }
}
