namespace Brareza.NS.ItemManagement
{
    using System;
    using System.Collections.Generic;
    using Brareza.Common;
    using Brareza.Common.Collections.Generic;
    using Brareza.NS.DataAccessLayer;
    using Brareza.NS.ItemManagement.DataAccessLayer;

    /// <summary>
    /// Items by class and interface (the Class, ClassBaseClass and ClassInterface tables), and whether an item is managed by a parent server.
    /// </summary>
    public partial class ItemHelper
    {
        private const string ClassOrDerived = "(ClassGuid = @class or ClassGuid in (select ClassGuid from ClassBaseClass where BaseClassGuid = @class))";

        /// <summary>
        /// The items whose class is the class or derives from it.
        /// </summary>
        public static GuidCollection GetGuidsByClass(Guid classGuid)
        {
            return DatabaseAbilities.ExecuteContainer("select [Guid] from [Item] where " + ClassOrDerived, new GuidCollection(),
                (reader, list) => list.Add(reader.GetGuid(0)), "@class", classGuid);
        }

        public static GuidCollection GetItemGuidsByClass(Guid classGuid)
        {
            return GetGuidsByClass(classGuid);
        }

        public static Brareza.Common.Collections.Generic.ISet<Guid> GetItemGuidsByClassAsSet(Guid classGuid)
        {
            return new Set<Guid>(GetGuidsByClass(classGuid));
        }

        public static ItemCollection GetItemsByClass(Guid classGuid)
        {
            return Item.GetItems(GetGuidsByClass(classGuid));
        }

        public static IList<T> GetItemsByClass<T>() where T : class, IItem
        {
            return GetItemsByClass<T>(ItemLoadFlags.Default);
        }

        public static IList<T> GetItemsByClass<T>(ItemLoadFlags flags) where T : class, IItem
        {
            var items = new List<T>();
            foreach (IItem item in GetItemsByClass(typeof(T).GUID, flags))
                if (item is T)
                    items.Add((T)item);
            return items;
        }

        public static bool TryGetItemsByClass<T>(ItemLoadFlags flags, out IList<T> items) where T : class, IItem
        {
            items = GetItemsByClass<T>(flags);
            return items.Count > 0;
        }

        public static ItemCollection GetItemsByClass(Guid classGuid, ItemLoadFlags flags)
        {
            return Item.GetItems(GetGuidsByClass(classGuid), flags);
        }

        /// <summary>
        /// The items whose class implements the interface.
        /// </summary>
        public static ItemCollection GetItemsByInterface(Guid interfaceGuid)
        {
            var guids = DatabaseAbilities.ExecuteContainer(
                "select i.[Guid] from [Item] i join [ClassInterface] ci on ci.ClassGuid = i.ClassGuid where ci.InterfaceGuid = @interface",
                new GuidCollection(), (reader, list) => list.Add(reader.GetGuid(0)), "@interface", interfaceGuid);
            return Item.GetItems(guids);
        }

        public static bool ItemGuidImplementsInterfaceGuid(Guid itemGuid, Guid interfaceGuid)
        {
            return DatabaseAbilities.ExecuteScalarInt(
                "select count(*) from [Item] i join [ClassInterface] ci on ci.ClassGuid = i.ClassGuid where i.[Guid] = @item and ci.InterfaceGuid = @interface",
                0, "@item", itemGuid, "@interface", interfaceGuid) > 0;
        }

        public static bool IsItemInstanceOfClass(Guid itemGuid, Guid classGuid)
        {
            return DatabaseAbilities.ExecuteScalarInt("select count(*) from [Item] where [Guid] = @item and " + ClassOrDerived,
                0, "@item", itemGuid, "@class", classGuid) > 0;
        }

        /// <summary>
        /// The given classes and every class that derives from one of them.
        /// </summary>
        public static GuidCollection GetChildClassGuids(GuidCollection rootClassGuids)
        {
            var result = new GuidCollection();
            foreach (Guid root in rootClassGuids)
            {
                if (!result.Contains(root))
                    result.Add(root);
                foreach (Guid child in DatabaseAbilities.ExecuteContainer(
                    "select b.ClassGuid from [ClassBaseClass] b where b.BaseClassGuid = @root",
                    new GuidCollection(), (reader, list) => list.Add(reader.GetGuid(0)), "@root", root))
                {
                    if (!result.Contains(child))
                        result.Add(child);
                }
            }
            return result;
        }

        /// <summary>
        /// The item's class and every class it derives from.
        /// </summary>
        public static GuidCollection GetItemBaseClassGuids(Guid itemGuid)
        {
            return DatabaseAbilities.ExecuteContainer(
                "select i.ClassGuid from [Item] i where i.[Guid] = @item union select b.BaseClassGuid from [Item] i join [ClassBaseClass] b on b.ClassGuid = i.ClassGuid where i.[Guid] = @item",
                new GuidCollection(), (reader, list) => list.Add(reader.GetGuid(0)), "@item", itemGuid);
        }

        private static HierarchyEditableProperty GetHierarchyEditableProperty(IItem item, string name)
        {
            var editable = item as IItemHierarchyEditable;
            return editable != null && editable.HierarchyEditableProperties != null ? editable.HierarchyEditableProperties[name] : null;
        }

        /// <summary>
        /// True when the item declares the property as hierarchy editable.
        /// </summary>
        public static bool IsHierarchyEditableProperty(IItem item, string name)
        {
            return GetHierarchyEditableProperty(item, name) != null;
        }

        /// <summary>
        /// Whether child servers may edit the property of this item; false for a property the item does not declare.
        /// </summary>
        public static bool IsHierarchyEditablePropertyEnabled(IItem item, string name)
        {
            HierarchyEditableProperty property = GetHierarchyEditableProperty(item, name);
            return property != null && property.Editable;
        }

        public static bool GetHierarchyEditablePropertyDefaultValue(IItem item, string name)
        {
            HierarchyEditableProperty property = GetHierarchyEditableProperty(item, name);
            return property != null && property.DefaultEditable;
        }

        /// <summary>
        /// The editable state an item element carries for the property, else the default.
        /// </summary>
        public static bool IsHierarchyEditablePropertyEnabled(System.Xml.XmlNode itemNode, string name, bool defaultValue)
        {
            foreach (System.Xml.XmlElement property in itemNode.SelectNodes("hierarchyEditableProperties/property"))
                if (string.Equals(property.GetAttribute("name"), name, StringComparison.OrdinalIgnoreCase))
                    return property.GetAttribute("editable") == "true";
            return defaultValue;
        }

        /// <summary>
        /// True when the item is managed by a parent server in the hierarchy (it may then only be edited there).
        /// </summary>
        public static bool IsHierarchyManaged(Guid itemGuid)
        {
            return itemGuid != Guid.Empty && DataAccessLayer<ItemHelperDal>.Instance.spIsHierarchyManagedItem1(itemGuid);
        }

        public static bool IsHierarchyManaged(IItem item)
        {
            return item != null && IsHierarchyManaged(item.Guid);
        }
    }
}
