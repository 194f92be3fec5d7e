/*
 * Offers resource groups below one root of the resource tree as prefix-matched search-select
 * items. On first read of Groups, the tree is loaded once and flattened into a guid-to-name map,
 * where each name carries its parent path. GetMatches scans that cached map, while GetMatchByValue
 * asks the item store directly.
 */
using System;
using System.Collections.Generic;

using Brareza.DotNetLib;
using Brareza.DotNetLib.Collections;
using Brareza.NS.ItemManagement;
using Brareza.NS.Logging;
using Brareza.TaskManagement.Common;
using Brareza.WebControls;

namespace Brareza.TaskManagement.UI.DataProviders
{
    [System.Runtime.InteropServices.Guid("05ce396a-a79f-4b35-90a6-17095bb4b8ef")]
    public class ResourceGroupSearchSelectProvider : ISearchSelectProvider
    {
        /// <summary>
        /// Default class filter and root for the tree load. Changing them through the properties
        /// only has an effect before Groups is first read, because the map is cached after that.
        /// </summary>
        protected NSClassGuid m_baseClassFilterGuid = new NSClassGuid("BA71450C-9CD5-4FC5-9A3F-42512DC8FFD0");
        protected NSItemGuid m_rootItemGuid = new NSItemGuid("42441bee-bc0f-469c-8a66-06288cb1b8af");

        public NSClassGuid BaseClassFilterGuid
        {
            get { return m_baseClassFilterGuid; }
            set { m_baseClassFilterGuid = value; }
        }
        public NSItemGuid RootItemGuid
        {
            get { return m_rootItemGuid; }
            set { m_rootItemGuid = value; }
        }

        protected Dictionary<Guid, string> m_groups;
        public Dictionary<Guid, string> Groups
        {
            get
            {
                // The map is cached for the life of this instance. If GetGroups throws, m_groups
                // stays null and the next read tries again.
                if (m_groups == null)
                {
                    m_groups = GetGroups();
                }

                return m_groups;
            }
        }

        public ResourceGroupSearchSelectProvider()
        {
        }

        public virtual Dictionary<Guid, string> GetGroups()
        {
            Dictionary<Guid, string> items = new Dictionary<Guid, string>();
            BrarezaItemTreeNode rootNode;

            rootNode = GenericItemTree.Load(
                Trees.Resources,
                String.Empty,
                BaseClassFilterGuid,
                NSInterfaceGuid.EmptyInterface,
                NSInterfaceGuid.EmptyInterface,
                RootItemGuid,
                new Guid[0],
                false,
                false,
                true);

            if (rootNode != null)
            {
                // The root's direct children are not added themselves; each one only starts the
                // path for its descendants.
                foreach (BrarezaItemTreeNode child in rootNode.SubItems)
                {
                    AddItems(items, child, String.Empty);
                }
            }

            return items;
        }

        protected virtual void AddItems(Dictionary<Guid, string> items, BrarezaItemTreeNode node, string basePath)
        {
            if (String.Empty != basePath)
            {
                // Builds the parent path. For example, for Computers > Servers > Web the entries
                // are "Servers (Computers)" and "Web (Computers\Servers)".
                basePath = String.Format("{0}\\{1}", basePath, node.Name);
            }
            else
            {
                basePath = node.Name;
            }

            foreach (BrarezaItemTreeNode child in node.SubItems)
            {
                string name = String.Format("{0} ({1})", child.Name, basePath);
                // Dictionary.Add throws ArgumentException if the same guid occurs twice in the
                // tree. GetMatches catches it, logs it and returns an empty list.
                items.Add(child.ItemGuid, name);
                AddItems(items, child, basePath);
            }
        }

        [CallbackControlPermissible(true)]
        public ISearchSelectItem GetMatchByValue(string value)
        {
            try
            {
                // Any failure, such as a malformed guid or a failed lookup, returns null without
                // logging.
                return new SearchSelectItem(Item.GetName(new Guid(value)), value);
            }
            catch (Exception)
            {
                return null;
            }
        }

        [CallbackControlPermissible(true)]
        public IList<ISearchSelectItem> GetMatches(string searchString, string maxResults, string type)
        {
            IList<ISearchSelectItem> items = new List<ISearchSelectItem>();

            try
            {
                int maximum = 10;
                // A missing or non-numeric limit falls back to 10.
                if (!int.TryParse(maxResults, out maximum))
                {
                    maximum = 10;
                }

                foreach (Guid guid in Groups.Keys)
                {
                    string name = Groups[guid];
                    // A case-insensitive prefix test against the whole display name, so the search
                    // matches the group's own name, not its path suffix. An empty search matches
                    // every entry, in dictionary order.
                    if (name.IndexOf(searchString, StringComparison.CurrentCultureIgnoreCase) == 0)
                    {
                        items.Add(new SearchSelectItem(name, guid.ToString()));

                        if (items.Count >= maximum)
                        {
                            break;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                EventLog.ReportException(String.Format("Error getting matches for \"{0}\"", searchString), ex);
            }

            return items;
        }
    }
}
