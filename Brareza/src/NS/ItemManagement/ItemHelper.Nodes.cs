namespace Brareza.NS.ItemManagement
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Data;
    using System.Linq;
    using System.Xml;
    using Brareza.Common;
    using Brareza.Common.Collections.Generic;
    using Brareza.NS.DataAccessLayer;
    using Brareza.NS.Utilities;

    /// <summary>
    /// Item types and interfaces of stored items, and the product guid of the item elements of installation XML.
    /// </summary>
    public partial class ItemHelper
    {
        /// <summary>
        /// The item guid of a tree node key, which may also hold the parent's guid after it (else Guid.Empty).
        /// </summary>
        public static Guid GetNodeGuid(string key, out Guid parentGuid)
        {
            var guids = System.Text.RegularExpressions.Regex.Matches(key ?? string.Empty, "[0-9a-fA-F]{8}-[0-9a-fA-F]{4}-[0-9a-fA-F]{4}-[0-9a-fA-F]{4}-[0-9a-fA-F]{12}");
            parentGuid = guids.Count > 1 ? new Guid(guids[1].Value) : Guid.Empty;
            return guids.Count > 0 ? new Guid(guids[0].Value) : Guid.Empty;
        }

        /// <summary>
        /// The item guid of a result row (its Guid or ItemGuid column); false when the row has none.
        /// </summary>
        public static bool GetItemGuidFromDataRow(DataRow row, out Guid itemGuid)
        {
            foreach (string column in new[] { "Guid", "ItemGuid" })
            {
                if (row.Table.Columns.Contains(column) && !row.IsNull(column))
                {
                    object value = row[column];
                    if (value is Guid)
                    {
                        itemGuid = (Guid)value;
                        return true;
                    }
                    if (Guid.TryParse(value.ToString(), out itemGuid))
                        return true;
                }
            }
            itemGuid = Guid.Empty;
            return false;
        }

        /// <summary>
        /// The registered type of the item's class.
        /// </summary>
        public static Type GetItemType(Guid itemGuid)
        {
            object classGuid = DatabaseAbilities.ExecuteScalar("select [ClassGuid] from [Item] where [Guid] = @item", "@item", itemGuid);
            return classGuid == null ? null : ClassActivator.GetType((Guid)classGuid);
        }

        public static Brareza.Common.Collections.Generic.ISet<Guid> GetItemInterfaceGuids(Guid itemGuid)
        {
            return DatabaseAbilities.ExecuteContainer(
                "select ci.InterfaceGuid from [Item] i join [ClassInterface] ci on ci.ClassGuid = i.ClassGuid where i.[Guid] = @item",
                new Set<Guid>(), (reader, set) => set.Add(reader.GetGuid(0)), "@item", itemGuid);
        }

        /// <summary>
        /// The guids of items that are of the type: implementing it when it is an interface, of it or derived when a class.
        /// </summary>
        public static IEnumerable<Guid> FilterItemGuidsByType(IEnumerable<Guid> itemGuids, Type type)
        {
            foreach (Guid guid in itemGuids)
            {
                bool matches = type.IsInterface ? ItemGuidImplementsInterfaceGuid(guid, type.GUID) : IsItemInstanceOfClass(guid, type.GUID);
                if (matches)
                    yield return guid;
            }
        }

        /// <summary>
        /// Replaces each name (value) of the guid-keyed table with the item's name in the current UI culture, where it has one.
        /// </summary>
        public static void GetLocalisedItemNames(ref Hashtable items)
        {
            foreach (Guid guid in new ArrayList(items.Keys))
            {
                string name = StringManager.GetString(guid, Item.NAMEREF);
                if (!string.IsNullOrEmpty(name))
                    items[guid] = name;
            }
        }

        /// <summary>
        /// The items of the class (or derived) on which the user holds every permission given (none given: all), guid to name;
        /// with localized, names in the current UI culture where there is one.
        /// </summary>
        public static Hashtable GetItemsGuidNameByClass(Guid classGuid, bool localized, IEnumerable<Guid> permissions)
        {
            var names = new Hashtable();
            DatabaseAbilities.ExecuteContainer(
                "select [Guid], [Name] from [Item] where (ClassGuid = @class or ClassGuid in (select ClassGuid from ClassBaseClass where BaseClassGuid = @class))",
                names, (reader, table) => table[reader.GetGuid(0)] = reader.IsDBNull(1) ? string.Empty : reader.GetString(1), "@class", classGuid);
            if (permissions != null && new List<Guid>(permissions).Count > 0)
            {
                Brareza.Common.Collections.Generic.ISet<Guid> allowed = Brareza.NS.Security.SecurityCache.Demand(new List<Guid>(names.Keys.Cast<Guid>()), permissions);
                foreach (Guid guid in new ArrayList(names.Keys))
                    if (!allowed.Contains(guid))
                        names.Remove(guid);
            }
            if (localized)
                GetLocalisedItemNames(ref names);
            return names;
        }

        /// <summary>
        /// Deletes the items the elements name (guid attribute); an item already gone is skipped.
        /// </summary>
        public static void DeleteItemNodes(XmlNodeList itemNodes)
        {
            foreach (XmlNode node in itemNodes)
            {
                Guid guid;
                if (node.Attributes != null && node.Attributes["guid"] != null && Guid.TryParse(node.Attributes["guid"].Value, out guid))
                    Item.DeleteItem(guid);
            }
        }

        /// <summary>
        /// Gives every item element without a productGuid child the product's guid.
        /// </summary>
        public static void AddDefaultProductGuidToItems(ref XmlNode installationNode, Guid productGuid)
        {
            SetProductGuid(installationNode, productGuid, false);
        }

        /// <summary>
        /// Sets the productGuid child of every item element to the product's guid.
        /// </summary>
        public static void SubstituteProductGuidForItems(ref XmlNode installationNode, Guid productGuid)
        {
            SetProductGuid(installationNode, productGuid, true);
        }

        private static void SetProductGuid(XmlNode installationNode, Guid productGuid, bool replace)
        {
            if (installationNode == null)
                return;
            foreach (XmlElement item in installationNode.SelectNodes(".//item"))
            {
                XmlNode product = item.SelectSingleNode("productGuid");
                if (product == null)
                    product = item.AppendChild(item.OwnerDocument.CreateElement("productGuid"));
                else if (!replace)
                    continue;
                product.InnerText = productGuid.ToString("B");
            }
        }
    }
}
