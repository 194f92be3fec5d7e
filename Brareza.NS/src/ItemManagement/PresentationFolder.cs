using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;

using System.Text;
using System.Web;
using Brareza.Common;
using Brareza.Common.Caching;
using Brareza.Common.Singletons;
using Brareza.Common.Collections.Generic;
using Brareza.Database;
using Brareza.Database.DataAccessLayer.Attributes;
using Brareza.Diagnostics.Utility;
using Brareza.NS.ContextManagement;
using Brareza.NS.DataAccessLayer;
using Brareza.NS.ItemManagement.DataAccessLayer;
using Brareza.NS.Logging;
using Brareza.NS.ResourceManagement.DataAccessLayer;
using Brareza.NS.Security;
using Brareza.NS.Security.Constructs;
using Brareza.NS.Utilities;
using Brareza.Profiling.CodeProfiling;
using System.Linq;
using System.Runtime.CompilerServices;

namespace Brareza.NS.ItemManagement
{
	/// <summary>
	/// The PresentationFolder is a <see cref="Item"/> presentation meant to be
    /// utilized by <see cref="SecurityContainerList"/>s and <see cref="ItemCollection"/>s.
    /// This class is meant to be the generic presentation class for Folder items in the tree and contains
    /// properties for standardized behavior with folders in the NS.
    /// </summary>
    /// <seealso cref="Brareza.NS.ItemManagement.PresentationItem"/>
    /// <seealso cref="Brareza.NS.Security.Constructs.Secureable"/>
    /// <seealso cref="Brareza.NS.Security.Constructs.SecurityContainerList"/>
    /// <seealso cref="Brareza.NS.ItemManagement.Item"/>
    /// <seealso cref="Brareza.NS.ItemManagement.ItemCollection"/>
    [Serializable]
    [System.Runtime.InteropServices.Guid("F1E8956A-A158-487f-8185-4C3B492734E7")]
    public class PresentationFolder : Folder, IItemPresentation, IItemContextHelp
    {
		private const string LogCategory = "PresentationFolder";

        [NonSerialized]
        private static BrarezaResourceManager _rm;

        private bool _allowCreateSubFolders = true;

        private bool _inheritedCreatableClasses = true;

        static class Guids
        {
            public static readonly Guid ConfigurationProductSettings = new Guid("0C5E386D-6DBE-49c9-B820-8ECDCDF53436");

            public static readonly Guid ConfigurationFolder = new Guid("5D9E00C1-146F-478b-A94D-CCBBE89E0347");
            public static readonly Guid ReportsFolder = new Guid("4D4D03C6-CB51-4502-886F-13F756198B1B");
            public static readonly Guid TasksFolder = new Guid("297171FD-395F-41d8-A482-EA4271BC9572");
            public static readonly Guid ResourcesFolder = new Guid("FEC994AE-1787-44c2-B5EC-E94D210838C9");
            public static readonly Guid DashboardFolder = new Guid("A2C54492-2B32-4d72-AD14-5FC40F518AF9");

            public static readonly Guid PresentationFolderItemMenuCallback = new Guid("{4D722171-9358-43e7-AC71-4550D6604D8C}");
            public static readonly Guid PresentationFolderItemTemplateMenuCallback = new Guid("{a7fe4fd5-8f2e-4727-9bf8-3fa20365bbca}");
        }

        /// <summary>
        /// Whether or not this folder has creatable classes that are inherited from its parents. This value
        /// is used by <see cref="GetCreatableItemClasses(Guid)"/>.
        /// </summary>
        /// <seealso cref="GetCreatableItemClasses(Guid)"/>
        public virtual bool InheritedCreatableClasses
        {
            get { return _inheritedCreatableClasses; }
            set { _inheritedCreatableClasses = value; }
        }

        /// <summary>
        /// Whether or not this folder allows sub folders to be created within it.
        /// </summary>
        public virtual bool AllowCreateSubFolders
        {
            get { return _allowCreateSubFolders; }
            set { _allowCreateSubFolders = value;  }
        }

		internal BrarezaResourceManager ResMgr
        {
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            [System.Runtime.TargetedPatchingOptOut("Performance critical")]
            get { return _rm ?? (_rm = new BrarezaResourceManager(typeof(PresentationFolder))); }
        }

        /// <summary>
        /// This method overrides <see cref="PresentationItem"/> and always returns true
        /// because folders always contain a presentation that may cross any browser
        /// boundaries.
        /// </summary>
        /// <returns>True</returns>
        public override bool SupportsDownLevelBrowser()
        {
            return true;
        }

        /// <summary>
        /// This method returns the list of classes that are valid to create within this folder.
        /// </summary>
        /// <param name="folderGuid">The folder for which to retrieve the list of classes.</param>
        /// <returns>A hashtable keyed off of the Guid of the ItemClass to create.</returns>
        public virtual Hashtable GetCreatableItemClasses(Guid folderGuid)
        {
            using (CodeProfiler profiler = CodeProfiler.StartProfiling(LogCategory, "GetCreatableItemClasses"))
            {
                if (profiler != null) CodeProfiler.AttachItemGuid(profiler, folderGuid);
                bool bypass = SecurityMonitor.IsBypassingDemands;
                GuidCollection privileges = bypass ? null : SecurityTrusteeManager.GetEffectivePrivileges().GuidCollection;
                // With demands bypassed no privilege filter applies; otherwise a caller with no
                // effective privileges gets an empty table and the data layer is never queried.
                if (!bypass && (privileges == null || privileges.Count <= 0))
                    return new Hashtable();
                // Both branches pass the current culture so the returned class names are
                // localized; only the non-bypass branch restricts rows to the caller's privileges.
                FolderCreatableItemClassesHash<CreatableItemClass> result = bypass ? DataAccessLayer<ItemHelperDal>.Instance.spGetFolderCreatableItemClassesAsHashtable
                    (folderGuid, InheritedCreatableClasses, System.Globalization.CultureInfo.CurrentCulture.ToString()) : 
                    DataAccessLayer<ItemHelperDal>.Instance.spGetFolderCreatableItemClassesAsHashtable(folderGuid, privileges, InheritedCreatableClasses, System.Globalization.CultureInfo.CurrentCulture.ToString());
                if (profiler != null)
                {
                    CodeProfiler.AttachTrue(profiler, "bypass", bypass);
                    CodeProfiler.AttachPositiveCount(profiler, "privileges", privileges);
                    CodeProfiler.AttachCount(profiler, "rows", result);
                }
                return result;
            }
        }

        /// <summary>
        /// This method has been deprecated. It is recommended that you use <see cref="Item.MakeNameReplicaDeterministic"/> 
        /// to gaurantee the uniqueness of your name.
        /// </summary>
        /// <param name="guidFolder">The Guid of the target folder where to grab a new item name.</param>
        /// <param name="sTemplateName">The template name to use as a base.</param>
        /// <returns>A unique item name for this folder based on the base name given to it.</returns>
        public static string GetNewItemName(Guid guidFolder, string sTemplateName)
        {
            // An empty folder guid has no siblings to clash with, so the template name is returned
            // unchanged.
            if (guidFolder == Guid.Empty)
                return sTemplateName;
            string result = sTemplateName;
            try
            {
                List<string> nameList = DataAccessLayer<ItemDataAccessLayer>.Instance.spGetItemNamesInFolder(guidFolder, result, System.Globalization.CultureInfo.CurrentUICulture.ToString());
                // A numeric suffix is only tried when the bare name is already taken in the
                // folder.
                if (nameList != null && nameList.Count > 0 && nameList.Contains(result))
                {
                    // Suffixes run from 1 to 999, for example "New Task" becomes "New Task 1" or
                    // "New Task 2"; if all are taken, the bare name comes back unchanged.
                    for (int i = 1; i < 1000; i++)
                    {
                        string numberedName = string.Format("{0} {1}", result, i);
                        if (!nameList.Contains(numberedName))
                            return numberedName;
                    }
                }
            }
            catch (Exception) { }
            // Any lookup failure also falls through to the bare template name, so the result may
            // not be unique.
            return result;
        }

        /// <summary>
        /// This method adds a menu item for each item template that can be created within this folder.
        /// </summary>
        /// <param name="args">A hashtable of naming/value pairs passed by the NS Tree View.</param>
        /// <param name="contextMenu">The top-most menu to attach this menu structure to.</param>
        protected void GetCreatableTemplatesMenu(Hashtable args, ContextMenu contextMenu)
        {
            using (CodeProfiler profiler = CodeProfiler.StartProfiling(LogCategory, "GetCreatableTemplatesMenu"))
            using (AdminDatabaseContext.GetTopContext())
            {
                // Computed once, this flag sets whether every template entry is enabled; it is not
                // a filter, so entries still appear when it is false.
                bool canCreateChildren = CanCreateChildren();
                List<GuidNameRow> creatables = DataAccessLayer<ItemHelperDal>.Instance.spGetCreatableItemTemplates(Guid, System.Globalization.CultureInfo.CurrentUICulture.ToString());
                if (profiler != null) CodeProfiler.AttachCount(profiler, "rows", creatables);
                if (creatables == null || creatables.Count <= 0)
                    return;
                Set<Guid> guidSet = new Set<Guid>(creatables.Count);
                List<ContextMenuItem> itemList = new List<ContextMenuItem>(creatables.Count);
                foreach (GuidNameRow creatable in creatables)
                {
                    // Templates without a name are logged and left out of both the guid set and
                    // the menu.
                    if (creatable.Name == null)
                    {
                        EventLog.ReportWarning("Item Template does not contain a name: " + creatable.Guid);
                        continue;
                    }
                    guidSet.Add(creatable.Guid);
                    // The callback string has the form "<template callback guid>:<template guid>",
                    // which OnMenuCallback splits on ':' to create items from that template.
                    itemList.Add(new ContextMenuItem(creatable.Guid, creatable.Name, 
                                                      string.Format("{0}:{1}", PresentationFolderItemTemplateMenuCallbackGuid, creatable.Guid), 
                                                      ContextMenuItemTarget.ItemCallback, canCreateChildren, Guid.ToString()));
                }
                // Read access is checked in one batch over all template guids rather than one
                // demand per entry.
                Brareza.Common.Collections.Generic.ISet<Guid> guidResult = SecurityCache.Demand(guidSet, SecurityConstantSets.Read);
                foreach (ContextMenuItem item in itemList)
                {
                    // Entries keep their database order; only those the caller may read are added.
                    if (guidResult[item.Guid])
                        contextMenu.Items.Add(item);
                }
            }
        }

        /// <summary>
        /// This method overrides <see cref="Item.OnGetCurrentContextMenu"/> and returns a list of menu items
        /// which states which classes this folder is capabile of creating and the callback action to perform
        /// when the NS Tree View invokes menu call-backs.
        /// </summary>
        /// <param name="args">A hashtable of naming/value pairs passed by the NS Tree View.</param>
        /// <param name="contextMenu">The top-most menu to attach this menu to. In this case, this method
        /// does not need to append values to it; it only returns a new sub-menu that will be used.</param>
        protected override void OnGetCurrentContextMenu(Hashtable args, ContextMenu contextMenu)
        {
            using (CodeProfiler profiler = CodeProfiler.StartProfiling(LogCategory, "OnGetCurrentContextMenu"))
            using (AdminDatabaseContext.GetTopContext())
            {
                // Base menu entries are added first, so the "New" submenu always comes after them
                // and after a separator.
                base.OnGetCurrentContextMenu(args, contextMenu);
                // Browsers without full support get only the base entries and no "New" submenu.
                if (!ItemPresentationHelper.IsFullSupportBrowser(args))
                    return;
                contextMenu.Items.Add(ContextMenuItem.CreateSeparator(true));
                ContextMenu createMenu = new ContextMenu(PresentationFolderContextMenuGuid, ResMgr.GetString("New"), true);
                bool canCreateChildren = CanCreateChildren();
                if (profiler != null) CodeProfiler.Attach(profiler, "canCreateChildren", canCreateChildren);
                if (AllowCreateSubFolders)
                {
                    // The folder entry uses this runtime type's guid as FolderClassGuid, so a new
                    // subfolder has the same class as the folder it is created in.
                    createMenu.Items.Add(new ContextMenuItem(GetType().GUID, ResMgr.GetString("Folder"),
                                                              string.Format("/Brareza/NS/Admin/Menu Items/NewFolder.aspx?ParentGuid={0}&TreeGuid={1}&FolderClassGuid={2}",
                                                              Guid, args["TreeGuid"], GetType().GUID), ContextMenuItemTarget.VirtualWindow, canCreateChildren, Guid.ToString()));
                }
                // ConsoleGuid is optional; without it the resource manager console check below
                // never matches and URL-based entries are always shown.
                Guid consoleGuid = args.Contains("ConsoleGuid") ? new Guid(args["ConsoleGuid"].ToString()) : Guid.Empty;
                Hashtable creatableItemClasses = GetCreatableItemClasses(Guid);
                if (profiler != null) CodeProfiler.AttachCount(profiler, "creatableClases", creatableItemClasses);
                if (creatableItemClasses != null && creatableItemClasses.Count > 0)
                {
                    List<CreatableItemClass> creatableItemList = new List<CreatableItemClass>(creatableItemClasses.Count);
                    foreach (object obj in creatableItemClasses.Values)
                    {
                        CreatableItemClass item = obj as CreatableItemClass;
                        // The null check is on obj, not on the cast result.
                        if (obj != null)
                            creatableItemList.Add(item);
                    }
                    // Entries are ordered by Ordinal, then by name ignoring case; see
                    // CreatableItemClassComparer.
                    creatableItemList.Sort(CreatableItemClassComparer);
                    foreach (CreatableItemClass item in creatableItemList)
                    {
                        ContextMenuItemTarget ciTarget = (ContextMenuItemTarget) item.ContextMenuTarget;
                        string ciUrl = item.ContextMenuData;
                        // A target of None (stored as 0, the default in
                        // ConfigureCreatableItemClasses) is treated as an item callback.
                        if (ciTarget == ContextMenuItemTarget.None)
                            ciTarget = ContextMenuItemTarget.ItemCallback;
                        if (ciTarget == ContextMenuItemTarget.ContentArea ||
                            ciTarget == ContextMenuItemTarget.ModalDialog ||
                            ciTarget == ContextMenuItemTarget.NewWindow ||
                            ciTarget == ContextMenuItemTarget.VirtualWindow)
                        {
                            // Page-opening targets get the tree arguments appended to their
                            // configured URL.
                            ciUrl = AppendArgsToUrl(ciUrl, args);
                        }
                        else if (ciTarget == ContextMenuItemTarget.ItemCallback)
                        {
                            // Callback entries ignore ContextMenuData and encode "<item callback
                            // guid>:<class guid in braces>:<name>", which OnMenuCallback splits
                            // back into three parts.
                            ciUrl = string.Format("{0}:{1}:{2}", PresentationFolderItemMenuCallbackGuid, item.ItemClassGuid.ToString("B"), item.Name);
                        }
                        // Only callback entries carry this folder's guid; URL-based entries are
                        // left out entirely when the menu is built for the resource manager
                        // console.
                        if (ciTarget == ContextMenuItemTarget.ItemCallback)
                        {
                            createMenu.Items.Add(new ContextMenuItem(item.ItemClassGuid, item.Name, ciUrl, ciTarget, canCreateChildren, Guid.ToString()));
                        }
                        else if (consoleGuid != ResourceInfo.ResourceManagerConsoleGuid)
                        {
                            createMenu.Items.Add(new ContextMenuItem(item.ItemClassGuid, item.Name, ciUrl, ciTarget, canCreateChildren));
                        }
                    }
                }
                // Templates are appended after the class entries within the same "New" submenu.
                GetCreatableTemplatesMenu(args, createMenu);
                contextMenu.Items.Add(createMenu);
            }
        }

        /// <summary>
        /// Lower Ordinal sorts first, for example ordinal 50 before the default 100; equal ordinals
        /// fall back to name order.
        /// </summary>
        private static int CreatableItemClassComparer(CreatableItemClass x, CreatableItemClass y)
        {
            int ordering = x.Ordinal.CompareTo(y.Ordinal);
            if (ordering != 0)
                return ordering;
            return string.Compare(x.Name, y.Name, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// This method will check whether the client calling has the appropriate roles to create the sub-item.
        /// </summary>
        /// <param name="classGuid">The item class that the client wishes to create a new item for.</param>
        /// <returns>True if the client has access to create. Otherwise, false. </returns>
        /// <seealso cref="GetCreatableItemClasses"/>
        protected virtual bool CanUserCreateChildItem(Guid classGuid)
        {
            bool result = false;
            // This rebuilds the full creatable-class table on each call, so it uses the same
            // privilege and inheritance rules as the menu.
            Hashtable createableClasses = GetCreatableItemClasses(Guid);
            if (createableClasses != null && createableClasses.Count > 0)
            {
                result = createableClasses.ContainsKey(classGuid);
            }
            return result;
        }

        #region IItemPresentation Members

        /// <summary>
        /// This method is called when the NS Tree View wants the application to run some application logic. This method
        /// is essentially the handler for the javascript methods placed inside <see cref="OnGetCurrentContextMenu"/>.
        /// </summary>
        /// <param name="arg">The argument to pass to the call-back item.</param>
        /// <returns>The guid of the item in question. This return value is almost always Guid.Empty since the item may call
        /// IItem.UpdateContents() on this folder.</returns>
        public override Guid OnMenuCallback(string arg)
        {
            using (CodeProfiler.StartProfiling(LogCategory, "OnMenuCallback"))
            using (AdminDatabaseContext.GetTopContext())
            {
                // The first part selects the handler; parts[1] and parts[2] are read only for the
                // layouts this class produces, and other arguments go to the base class.
                string[] parts = arg.Split(':');
                Guid itemMenuGuid = new Guid(parts[0]);
                if (PresentationFolderItemMenuCallbackGuid == itemMenuGuid)
                {
                    // Create a new item callback
                    Guid classGuid = new Guid(parts[1]);
                    if (!CanCreateChildren() || !CanUserCreateChildItem(classGuid))
                        return Guid.Empty;
                    IItem item = Item.CreateInstance(classGuid);
                    // A localized "creatableclass" string for the class takes precedence over the
                    // name that was carried in the callback.
                    string creatableClass = StringManager.GetString(classGuid, "creatableclass");
                    if (string.IsNullOrEmpty(creatableClass))
                        creatableClass = parts[2];
                    // The "NewItem" resource is a format string taking the class name; when it is
                    // missing, the class name alone is used.
                    item.Name = GetNewItemName(Guid, string.Format(ResMgr.GetString("NewItem") ?? "{0}", creatableClass));
                    // The item is created first and then moved into this folder, which needs its
                    // guid to exist.
                    item.Create(ProductGuid);
                    Folder.MoveToFolder(item.Guid, this.Guid);
                    return item.Guid;
                }
                else if (PresentationFolderItemTemplateMenuCallbackGuid == itemMenuGuid)
                {
                    Guid templateGuid = new Guid(parts[1]);
                    IItemTemplate template = (IItemTemplate) Item.GetItem(templateGuid);
                    ItemCollection collection = template.CreateTemplateItems(ProductGuid, Guid, null);
                    if (collection.Count > 0)
                        return collection.Count > 1 ? Guid : collection[0].Guid;
                    return Guid.Empty;
                }
                return base.OnMenuCallback(arg);
            }
        }

        #endregion

        public static Guid TasksFolderGuid
        {
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            [System.Runtime.TargetedPatchingOptOut("Performance critical")]
            get { return Guids.TasksFolder; }
        }
        
        public static Guid ResourcesFolderGuid
        {
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            [System.Runtime.TargetedPatchingOptOut("Performance critical")]
            get { return Guids.ResourcesFolder; }
        }
        
        public static Guid ReportsFolderGuid
        {
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            [System.Runtime.TargetedPatchingOptOut("Performance critical")]
            get { return Guids.ReportsFolder; }
        }

        public static Guid ConfigurationFolderGuid
        {
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            [System.Runtime.TargetedPatchingOptOut("Performance critical")]
            get { return Guids.ConfigurationFolder; }
        }

        public static Guid ConfigurationProductSettingsGuid
        {
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            [System.Runtime.TargetedPatchingOptOut("Performance critical")]
            get { return Guids.ConfigurationProductSettings; }
        }

        public static Guid DashboardFolderGuid
        {
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            [System.Runtime.TargetedPatchingOptOut("Performance critical")]
            get { return Guids.DashboardFolder; }
        }

        public static Guid PresentationFolderItemMenuCallbackGuid
        {
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            [System.Runtime.TargetedPatchingOptOut("Performance critical")]
            get { return Guids.PresentationFolderItemMenuCallback; }
        }

        public static Guid PresentationFolderItemTemplateMenuCallbackGuid
        {
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            [System.Runtime.TargetedPatchingOptOut("Performance critical")]
            get { return Guids.PresentationFolderItemTemplateMenuCallback; }
        }

        /// <summary>
        /// This is a <see cref="Guid"/> constant which represents the javascript call-back method that is used by
        /// folders to add new subitems.
        /// </summary>
		public static readonly Guid PresentationFolderShortCutContextMenuGuid = new Guid("{87349260-38C4-48dd-B627-D01F3824F818}");

        /// <summary>
        /// This is a <see cref="Guid"/> constant which represents the menu group that folders use to add new subitem menus to.
        /// </summary>
        public static readonly Guid PresentationFolderContextMenuGuid = new Guid("{678437C1-1AB4-4d0c-A40A-9391680B5C2C}");

        protected override void OnPostImport(System.Xml.XmlNode itemNode)
        {
            base.OnPostImport(itemNode);
            // Context help is imported only after the base import, so it is keyed by this item's
            // guid once the item exists.
            ImportContextHelp(itemNode);
        }

        /// <summary>
        /// Removes all creatable item classes from the specified product.
        /// </summary>
        /// <param name="productGuid">The guid of the target product.</param>
        /// <param name="nodeList">The collection of XML nodes to parse which will describe the new
        /// creatable item classes</param>
        public static void ConfigureCreatableItemClasses(Guid productGuid, System.Xml.XmlNodeList nodeList)
        {
            using (EventLog.MeasureOperation(EventLog.SEVERITY_INFORMATION,
                                              "Configuring creatable classes for product: " + productGuid,
                                              LogCategory, "ConfigureCreatableItemClasses"))
            {
                // Delete and reinsert run in one transaction that is retried on deadlock, so the
                // product never keeps a mix of old and new entries.
                AdminDatabaseContext.PerformTransactedDeadlockRetry(
                    delegate
                    {
                        try
                        {
                            // Every existing entry for the product is cleared first, so the node
                            // list replaces the configuration rather than merging with it.
                            UnconfigureCreatableItemClasses(productGuid);
                            foreach (System.Xml.XmlNode node in nodeList)
                            {
                                // A bad node, for example an unparsable guid or ordinal, is logged
                                // and skipped while the remaining nodes are still applied.
                                bool parsed = false;
                                try
                                {
                                    Guid folderGuid = new Guid(XmlUtils.GetXmlNodeText(node, "@folderGuid", Guid.Empty.ToString()));
                                    Guid creatableItemClassGuid = new Guid(XmlUtils.GetXmlNodeText(node, "@creatableItemClassGuid", Guid.Empty.ToString()));
                                    Guid privilegeClassGuid = XmlUtils.GetXmlNodeGuid(node, "securityPrivilegeGuid[1]", Guid.Empty);
                                    string nameRef = XmlUtils.GetXmlNodeText(node, "@nameRef", "creatableclass");
                                    int target = int.Parse(XmlUtils.GetXmlNodeText(node, "@contextMenuTarget", "0"));
                                    string data = XmlUtils.GetXmlNodeText(node, "@contextMenuData", string.Empty);
                                    // Ordinal defaults to 100, matching the default in
                                    // CreatableItemClass.
                                    int ordinal = int.Parse(XmlUtils.GetXmlNodeText(node, "@ordinal", "100"));
                                    parsed = true;

                                    DataAccessLayer<ItemDataAccessLayer>.Instance.spItemClassUserCreatableInsUpd(
                                        folderGuid, creatableItemClassGuid, productGuid, privilegeClassGuid, true, target, data, nameRef, ordinal);
                                }
                                catch (Exception inner)
                                {
                                    if (parsed)
                                        throw;
                                    EventLog.ReportError("Failed to configure an user creatable item class. Exception:" + inner);
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            EventLog.ReportError("Failed to configure the user creatable item classes. Exception:" + ex);
                            throw;
                        }
                    }, "Configuring creatable classes", LogCategory);
            }
        }

        /// <summary>
        /// This method removes all entries from the ItemClassUserCreatable table for
        /// the given product guid.
        /// </summary>
        /// <param name="productGuid">The guid of the target product.</param>
        public static void UnconfigureCreatableItemClasses(Guid productGuid)
        {
            DataAccessLayer<ItemDataAccessLayer>.Instance.spItemClassUserCreatableDelete(productGuid);
        }

        #region RSXml Import/Export

        /// <summary>
        /// This method overrides <see cref="Item.OnToXml(XmlTextWriter)"/> to add a method
        /// for serlizing and deserializing PresentationFolder information.
        /// </summary>
        /// <param name="xmlBuilder">The Xml builder to append information into.</param>
        protected override void OnToXml(System.Xml.XmlTextWriter xmlBuilder)
        {
            base.OnToXml(xmlBuilder);
            xmlBuilder.WriteStartElement("InheritedCreatableClasses");
            // Values are written with the invariant culture so bool.Parse in OnFromXml reads them
            // back as "True" or "False".
            xmlBuilder.WriteString(InheritedCreatableClasses.ToString(System.Globalization.CultureInfo.InvariantCulture));
            xmlBuilder.WriteEndElement();
            xmlBuilder.WriteStartElement("AllowCreateSubFolders");
            xmlBuilder.WriteString(AllowCreateSubFolders.ToString(System.Globalization.CultureInfo.InvariantCulture));
            xmlBuilder.WriteEndElement();
        }

        /// <summary>
        /// This method overrides <see cref="Item.OnFromXml(XmlNode)"/> to load 
        /// deserialized information about the folder.
        /// </summary>
        /// <param name="itemNode">The Xml node to load information from.</param>
        protected override void OnFromXml(System.Xml.XmlNode itemNode)
        {
            base.OnFromXml(itemNode);
            System.Xml.XmlNode node = itemNode.SelectSingleNode("InheritedCreatableClasses");
            // A missing element keeps the current value, which defaults to true for both flags.
            if (node != null)
            {
                InheritedCreatableClasses = bool.Parse(node.InnerText);
            }
            node = itemNode.SelectSingleNode("AllowCreateSubFolders");
            if (node != null)
            {
                AllowCreateSubFolders = bool.Parse(node.InnerText);
            }
        }

        #endregion

        /// <summary>
        /// The field order must match the result columns, because each field is bound by its
        /// ColumnNumber.
        /// </summary>
        public class CreatableItemClass
        {
            [ColumnNumber(0)]
            public Guid ItemClassGuid = Guid.Empty;

            [ColumnNumber(1)]
            public string Name = string.Empty;

            [ColumnNumber(2)]
            public int ContextMenuTarget = 0;

            [ColumnNumber(3)]
            public string ContextMenuData = string.Empty;

            [ColumnNumber(4)]
            public int Ordinal = 100;
        }

        #region Context-Help

        /// <summary>
        /// Loads the help-context pageId that was set by the authoring tool for the given item guid.
        /// </summary>
        /// <param name="itemGuid">Target item guid.</param>
        /// <param name="defaultPageId">Default help context pageId if the item does not have its own pageID associated.</param>
        /// <returns></returns>
        internal static string LoadContextHelpPageId(Guid itemGuid, string defaultPageId)
        {
            try
            {
                string pageId;
                // Misses are stored as string.Empty, so items without a page id are not queried
                // again until the entry expires after 15 minutes.
                if(!ItemContextHelpCache.Value.TryGetValue(itemGuid, out pageId))
                {
                    pageId = DataAccessLayer<ItemHelperDal>.Instance.spItemContextHelp(itemGuid);
                    ItemContextHelpCache.Value[itemGuid] = pageId ?? string.Empty; // caches null values as string.Empty
                }
                // An empty or null stored id yields the caller's default.
                return string.IsNullOrEmpty(pageId) ? defaultPageId : pageId;
            }
            catch (Exception ex)
            {
                EventLog.ReportException("Failed to perform help-context pageId check", ex);
            }
            // Any lookup failure is logged and the default page id is returned.
            return defaultPageId;
        }

        /// <summary>
        /// The cache holds at most 1000 item guids, and each entry expires 15 minutes after it is
        /// added.
        /// </summary>
        static readonly Singleton<Cache<Guid, string>> ItemContextHelpCache = new Singleton<Cache<Guid, string>>(true, () =>
            { return new Cache<Guid, string>(maxCacheSize: 1000, concurrencyLevel: 5) 
                { Name = "ItemContextHelpCache", AbsoluteExpiryInterval = TimeSpan.FromMinutes(15) }; });

        /// <summary>
        /// Gets a help-context pageId of the item.
        /// </summary>
        /// <param name="targetPage">Target page whose help-context pageId is to be retrieved.</param>
        /// <param name="defaultPageId">Default pageId returned if this page does not belong to an item or the item doesn't have its own pageId associated.</param>
        /// <returns></returns>
        public string GetContextHelpPageId(System.Web.UI.Page targetPage, string defaultPageId)
        {
            // The page argument is not used; the lookup is keyed only by this item's guid.
            return LoadContextHelpPageId(Guid, defaultPageId);
        }

        /// <summary>
        /// Imports the context help information from the given item node.
        /// </summary>
        /// <param name="itemNode"></param>
        private void ImportContextHelp(System.Xml.XmlNode itemNode)
        {
            try
            {
                string pageId = XmlUtils.GetXmlNodeText(itemNode, "contextHelp/@pageId");
                if (!string.IsNullOrEmpty(pageId))
                {
                    // Only the exact lowercase text "true" enables applyToChildren; any other
                    // value, such as "True", disables it.
                    bool applyToChildren = XmlUtils.GetXmlNodeText(itemNode, "contextHelp/@applyToChildren") == "true";
                    DataAccessLayer<ItemDataAccessLayer>.Instance.spItemContextHelpInsUpd(Guid, pageId, applyToChildren);
                }
            }
            catch (Exception ex)
            {
                EventLog.ReportException("Failed to import context help information", ex);
            }
        }
        #endregion
    }
}
