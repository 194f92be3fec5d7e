// Stand-in for the ComponentArt.Web.UI navigation controls (Menu, TreeView, TabStrip, MultiPage,
// Calendar) and their items as the web parts call them: nested items rendered as plain HTML lists,
// item looks picked by id, server templates instantiated per item, and selection by postback.
// Written from the web parts' callers.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace ComponentArt.Web.UI
{
    public enum GroupOrientation { Horizontal, Vertical }
    public enum ContextMenuType { None, Custom, ControlSpecific, Simple }
    public enum CalendarControlType { Calendar, Picker }
    public enum DateTimeFormatType { Short, Long, Time }
    public enum CalendarPopUpType { None, Manual, Auto }
    public enum SlideType { None, Linear, ExponentialAccelerate, ExponentialDecelerate, Random }

    /// <summary>The CSS classes and images of an item in one state.</summary>
    public class ItemLook
    {
        public string LookId { get; set; }
        public string CssClass { get; set; }
        public string HoverCssClass { get; set; }
        public string ExpandedCssClass { get; set; }
        public string ImageUrl { get; set; }
        public string HoverImageUrl { get; set; }
        public Unit ImageWidth { get; set; }
        public Unit ImageHeight { get; set; }
        public string LeftIconUrl { get; set; }
        public string RightIconUrl { get; set; }
        public string HoverLeftIconUrl { get; set; }
        public string HoverRightIconUrl { get; set; }
        public Unit LeftIconWidth { get; set; }
        public Unit LeftIconHeight { get; set; }
        public Unit RightIconWidth { get; set; }
        public Unit RightIconHeight { get; set; }
        public Unit LabelPaddingLeft { get; set; }
        public Unit LabelPaddingRight { get; set; }
        public Unit LabelPaddingTop { get; set; }
        public Unit LabelPaddingBottom { get; set; }
        public object Clone() { return MemberwiseClone(); }
    }

    public class ItemLookCollection : CollectionBase
    {
        public ItemLook this[int index] { get { return (ItemLook)List[index]; } }
        public ItemLook this[string lookId] { get { foreach (ItemLook l in List) if (l.LookId == lookId) return l; return null; } }
        public int Add(ItemLook look) { return List.Add(look); }
    }

    /// <summary>Template used by navigation items with a ServerTemplateId.</summary>
    [ParseChildren(false)]
    public class NavigationCustomTemplate : Control
    {
        [PersistenceMode(PersistenceMode.InnerProperty), TemplateContainer(typeof(Control))]
        public ITemplate Template { get; set; }
    }

    public class NavigationCustomTemplateCollection : CollectionBase
    {
        public NavigationCustomTemplate this[int index] { get { return (NavigationCustomTemplate)List[index]; } }
        public NavigationCustomTemplate this[string id] { get { foreach (NavigationCustomTemplate t in List) if (t.ID == id) return t; return null; } }
        public int Add(NavigationCustomTemplate template) { return List.Add(template); }
    }

    /// <summary>
    /// An item of a menu, tree or tab strip; holds child items of the same kind. It is a control so
    /// callers can hold it in their own control tree, but it renders only through its navigator.
    /// </summary>
    public abstract class NavigationNode : WebControl
    {
        internal NavigationNode parent;
        internal NavigationControl navigator;

        protected NavigationNode() : base(HtmlTextWriterTag.Li) { }
        public string Text { get; set; }
        public string Value { get; set; }
        public string NavigateUrl { get; set; }
        public string ClientSideCommand { get; set; }
        public string ServerTemplateId { get; set; }
        public string ClientTemplateId { get; set; }
        public string LookId { get; set; }
        public string DisabledLookId { get; set; }
        public string ImageUrl { get; set; }
        public bool AutoPostBackOnSelect { get; set; }
        public ItemLook Look { get; set; } = new ItemLook();
        public ItemLook SelectedLook { get; set; } = new ItemLook();
        public ItemLook DisabledLook { get; set; } = new ItemLook();

        /// <summary>0 for a root item, one more for each level below.</summary>
        public int Depth { get { int d = 0; for (NavigationNode n = parent; n != null; n = n.parent) d++; return d; } }

        /// <summary>The navigator holding this item's root.</summary>
        internal NavigationControl Navigator { get { NavigationNode n = this; while (n.parent != null) n = n.parent; return n.navigator; } }

        internal abstract IList ChildItems { get; }

        protected override void Render(HtmlTextWriter writer) { }
    }

    /// <summary>Items of a navigator or of a parent item; items added here learn their parent.</summary>
    public abstract class NavigationNodeCollection<T> : CollectionBase where T : NavigationNode
    {
        private readonly object owner;
        protected NavigationNodeCollection(object owner) { this.owner = owner; }
        public T this[int index] { get { return (T)List[index]; } set { List[index] = value; } }
        public int Add(T item) { return List.Add(item); }
        public void AddRange(T[] range) { foreach (T item in range) List.Add(item); }
        public void Insert(int index, T item) { List.Insert(index, item); }
        public void Remove(T item) { List.Remove(item); }
        public bool Contains(T item) { return List.Contains(item); }
        public int IndexOf(T item) { return List.IndexOf(item); }
        protected override void OnInsertComplete(int index, object value)
        {
            NavigationNode node = (NavigationNode)value;
            node.parent = owner as NavigationNode;
            node.navigator = owner as NavigationControl;
        }
        protected override void OnRemoveComplete(int index, object value)
        {
            NavigationNode node = (NavigationNode)value;
            node.parent = null;
            node.navigator = null;
        }
    }

    /// <summary>
    /// Base of Menu, TreeView and TabStrip: renders the items as nested lists, picks each item's
    /// look by id, fills items that name a server template, and raises selection on postback
    /// (the event argument is the item's index path, e.g. "0.2").
    /// </summary>
    public abstract class NavigationControl : BaseControl, IPostBackEventHandler
    {
        private readonly ItemLookCollection itemLooks = new ItemLookCollection();
        private readonly NavigationCustomTemplateCollection serverTemplates = new NavigationCustomTemplateCollection();
        private readonly ClientTemplateCollection clientTemplates = new ClientTemplateCollection();
        private readonly Dictionary<NavigationNode, Control> templateContents = new Dictionary<NavigationNode, Control>();

        [PersistenceMode(PersistenceMode.InnerProperty)] public ItemLookCollection ItemLooks { get { return itemLooks; } }
        [PersistenceMode(PersistenceMode.InnerProperty)] public NavigationCustomTemplateCollection ServerTemplates { get { return serverTemplates; } }
        [PersistenceMode(PersistenceMode.InnerProperty)] public ClientTemplateCollection ClientTemplates { get { return clientTemplates; } }
        public string DefaultItemLookId { get; set; }
        public string DefaultSelectedItemLookId { get; set; }
        public string DefaultDisabledItemLookId { get; set; }
        public string ImagesBaseUrl { get; set; }
        public bool KeyboardEnabled { get; set; }
        public bool AutoPostBackOnSelect { get; set; }

        internal abstract IList RootItems { get; }
        internal virtual bool IsSelected(NavigationNode node) { return false; }
        internal virtual void OnItemSelected(NavigationNode node) { }
        internal virtual void RenderItemStart(HtmlTextWriter writer, NavigationNode node, string path) { }
        internal virtual bool ChildrenHidden(NavigationNode node) { return false; }

        internal NavigationNode FindByPath(string path)
        {
            IList list = RootItems;
            NavigationNode node = null;
            foreach (string part in (path ?? string.Empty).Split('.'))
            {
                int i;
                if (list == null || !int.TryParse(part, out i) || i < 0 || i >= list.Count) return null;
                node = (NavigationNode)list[i];
                list = node.ChildItems;
            }
            return node;
        }

        public void RaisePostBackEvent(string eventArgument)
        {
            NavigationNode node = FindByPath(eventArgument);
            if (node != null) OnItemSelected(node);
        }

        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);
            templateContents.Clear();
            AddTemplateContents(RootItems);
        }

        private void AddTemplateContents(IList items)
        {
            foreach (NavigationNode node in items)
            {
                NavigationCustomTemplate template = string.IsNullOrEmpty(node.ServerTemplateId) ? null : serverTemplates[node.ServerTemplateId];
                if (template != null && template.Template != null)
                {
                    Control container = new Control();
                    template.Template.InstantiateIn(container);
                    Controls.Add(container);
                    templateContents[node] = container;
                }
                AddTemplateContents(node.ChildItems);
            }
        }

        private ItemLook LookOf(NavigationNode node)
        {
            string id = !node.Enabled ? node.DisabledLookId ?? DefaultDisabledItemLookId
                : IsSelected(node) ? DefaultSelectedItemLookId
                : null;
            ItemLook look = id == null ? null : itemLooks[id];
            return look ?? itemLooks[node.LookId ?? DefaultItemLookId ?? string.Empty] ?? node.Look;
        }

        internal void RenderList(HtmlTextWriter writer, IList items, string path, bool hidden)
        {
            if (items.Count == 0) return;
            if (hidden) writer.AddStyleAttribute(HtmlTextWriterStyle.Display, "none");
            writer.RenderBeginTag(HtmlTextWriterTag.Ul);
            for (int i = 0; i < items.Count; i++) RenderItem(writer, (NavigationNode)items[i], path == null ? i.ToString() : path + "." + i);
            writer.RenderEndTag();
        }

        private void RenderItem(HtmlTextWriter writer, NavigationNode node, string path)
        {
            if (!node.Visible) return;
            ItemLook look = LookOf(node);
            string css = !string.IsNullOrEmpty(node.CssClass) ? node.CssClass : node.Look.CssClass ?? look.CssClass;
            writer.AddAttribute(HtmlTextWriterAttribute.Id, ClientID + "_" + (string.IsNullOrEmpty(node.ID) ? path.Replace('.', '_') : node.ID));
            if (!string.IsNullOrEmpty(css)) writer.AddAttribute(HtmlTextWriterAttribute.Class, css);
            if (!string.IsNullOrEmpty(node.ToolTip)) writer.AddAttribute(HtmlTextWriterAttribute.Title, node.ToolTip);
            if (!node.Enabled) writer.AddAttribute(HtmlTextWriterAttribute.Disabled, "disabled");
            string click = !node.Enabled ? null : !string.IsNullOrEmpty(node.ClientSideCommand) ? node.ClientSideCommand
                : (node.AutoPostBackOnSelect || AutoPostBackOnSelect) && Page != null ? Page.ClientScript.GetPostBackEventReference(this, path) : null;
            if (click != null) writer.AddAttribute(HtmlTextWriterAttribute.Onclick, click);
            foreach (string key in node.Attributes.Keys) writer.AddAttribute(key, node.Attributes[key]);
            writer.RenderBeginTag(HtmlTextWriterTag.Li);
            RenderItemStart(writer, node, path);
            string icon = node.ImageUrl ?? look.ImageUrl ?? look.LeftIconUrl;
            if (!string.IsNullOrEmpty(icon))
            {
                writer.AddAttribute(HtmlTextWriterAttribute.Src, (ImagesBaseUrl ?? string.Empty) + icon);
                writer.AddAttribute(HtmlTextWriterAttribute.Alt, string.Empty);
                writer.RenderBeginTag(HtmlTextWriterTag.Img);
                writer.RenderEndTag();
            }
            Control content;
            if (templateContents.TryGetValue(node, out content)) content.RenderControl(writer);
            else
            {
                if (!string.IsNullOrEmpty(node.NavigateUrl) && node.Enabled) { writer.AddAttribute(HtmlTextWriterAttribute.Href, node.NavigateUrl); writer.RenderBeginTag(HtmlTextWriterTag.A); }
                else writer.RenderBeginTag(HtmlTextWriterTag.Span);
                writer.WriteEncodedText(node.Text ?? string.Empty);
                writer.RenderEndTag();
            }
            RenderList(writer, node.ChildItems, path, ChildrenHidden(node));
            writer.RenderEndTag();
        }

        protected override void Render(HtmlTextWriter writer)
        {
            AddAttributesToRender(writer);
            writer.RenderBeginTag(HtmlTextWriterTag.Div);
            RenderList(writer, RootItems, null, false);
            writer.RenderEndTag();
            RenderClientObject(writer, null);
        }
    }

    public class MenuItem : NavigationNode
    {
        private readonly MenuItemCollection items;
        public MenuItem() { items = new MenuItemCollection(this); }
        public MenuItemCollection Items { get { return items; } }
        public MenuItem ParentItem { get { return parent as MenuItem; } }
        public InheritBool CausesValidation { get; set; }
        public string KeyboardShortcut { get; set; }
        public TextAlign TextAlign { get; set; }
        public bool TextWrap { get; set; }
        public bool IsSelected { get { Menu menu = Navigator as Menu; return menu != null && menu.SelectedItem == this; } }
        public bool IsChildSelected { get { foreach (MenuItem child in items) if (child.IsSelected || child.IsChildSelected) return true; return false; } }
        internal override IList ChildItems { get { return items; } }
    }

    public class MenuItemCollection : NavigationNodeCollection<MenuItem>
    {
        public MenuItemCollection() : base(null) { }
        internal MenuItemCollection(object owner) : base(owner) { }
    }

    public class MenuItemEventArgs : EventArgs
    {
        public MenuItemEventArgs(MenuItem item) { Item = item; }
        public MenuItem Item { get; set; }
    }

    [ParseChildren(true), PersistChildren(false)]
    public class Menu : NavigationControl
    {
        public delegate void ItemSelectedEventHandler(object sender, MenuItemEventArgs e);
        private readonly MenuItemCollection items;
        public Menu() { items = new MenuItemCollection(this); }
        public event ItemSelectedEventHandler ItemSelected;
        [PersistenceMode(PersistenceMode.InnerProperty)] public MenuItemCollection Items { get { return items; } }
        public MenuItem SelectedItem { get; set; }
        public GroupOrientation Orientation { get; set; }
        public ContextMenuType ContextMenu { get; set; }
        public string ContextControlId { get; set; }
        public ItemLook DefaultItemLook { get; set; } = new ItemLook();
        public string DefaultGroupCssClass { get; set; }
        public Unit DefaultGroupItemSpacing { get; set; }
        public bool ExpandOnClick { get; set; }
        public bool ScrollingEnabled { get; set; }
        public bool CausesValidation { get; set; }
        public int ExpandDuration { get; set; }
        public int ExpandDelay { get; set; }
        internal override IList RootItems { get { return items; } }
        internal override bool IsSelected(NavigationNode node) { return node == SelectedItem; }
        internal override void OnItemSelected(NavigationNode node)
        {
            SelectedItem = (MenuItem)node;
            if (ItemSelected != null) ItemSelected(this, new MenuItemEventArgs(SelectedItem));
        }
    }

    public class TreeViewNode : NavigationNode
    {
        private readonly TreeViewNodeCollection nodes;
        public TreeViewNode() { nodes = new TreeViewNodeCollection(this); Selectable = true; }
        public TreeViewNodeCollection Nodes { get { return nodes; } }
        public TreeViewNode ParentNode { get { return parent as TreeViewNode; } }
        public bool Expanded { get; set; }
        public bool Checked { get; set; }
        public bool ShowCheckBox { get; set; }
        public bool Selectable { get; set; }
        public bool DraggingEnabled { get; set; }
        public bool DroppingEnabled { get; set; }
        public bool IsMultipleSelected { get; set; }
        public int LabelPadding { get; set; }
        public int Indent { get; set; }
        public string ContentCallbackUrl { get; set; }
        public string ExpandedImageUrl { get; set; }
        public bool IsSelected { get { TreeView tree = Navigator as TreeView; return tree != null && tree.SelectedNode == this; } }
        internal override IList ChildItems { get { return nodes; } }
    }

    public class TreeViewNodeCollection : NavigationNodeCollection<TreeViewNode>
    {
        public TreeViewNodeCollection() : base(null) { }
        internal TreeViewNodeCollection(object owner) : base(owner) { }
    }

    public class TreeViewNodeEventArgs : EventArgs
    {
        public TreeViewNodeEventArgs(TreeViewNode node) { Node = node; }
        public TreeViewNode Node { get; set; }
    }

    /// <summary>A tree of nodes; checkboxes post back as form values (the node paths) and raise NodeCheckChanged.</summary>
    [ParseChildren(true), PersistChildren(false)]
    public class TreeView : NavigationControl, IPostBackDataHandler
    {
        public delegate void NodeSelectedEventHandler(object sender, TreeViewNodeEventArgs e);
        public delegate void NodeCheckChangedEventHandler(object sender, TreeViewNodeEventArgs e);
        private readonly TreeViewNodeCollection nodes;
        private readonly List<TreeViewNode> checkChanged = new List<TreeViewNode>();
        public TreeView() { nodes = new TreeViewNodeCollection(this); }
        public event NodeSelectedEventHandler NodeSelected;
        public event NodeCheckChangedEventHandler NodeCheckChanged;
        [PersistenceMode(PersistenceMode.InnerProperty)] public TreeViewNodeCollection Nodes { get { return nodes; } }
        public TreeViewNode SelectedNode { get; set; }
        public string NodeCssClass { get; set; }
        public string SelectedNodeCssClass { get; set; }
        public string MultipleSelectedNodeCssClass { get; set; }
        public string HoverNodeCssClass { get; set; }
        public string NodeEditCssClass { get; set; }
        public string DropChildCssClass { get; set; }
        public string LineImagesFolderUrl { get; set; }
        public string ParentNodeImageUrl { get; set; }
        public string LeafNodeImageUrl { get; set; }
        public string ExpandImageUrl { get; set; }
        public string CollapseImageUrl { get; set; }
        public string DefaultTarget { get; set; }
        public string ExternalDropTargets { get; set; }
        public bool ShowLines { get; set; }
        public bool AutoScroll { get; set; }
        public bool ExpandNodeOnSelect { get; set; }
        public bool CollapseNodeOnSelect { get; set; }
        public bool DragAndDropEnabled { get; set; }
        public bool DragAndDropAcrossTreesEnabled { get; set; }
        public bool DropRootEnabled { get; set; }
        public bool DropSiblingEnabled { get; set; }
        public bool DropChildEnabled { get; set; }
        public bool NodeEditingEnabled { get; set; }
        public bool MultipleSelectEnabled { get; set; }
        public bool AutoPostBackOnNodeMove { get; set; }
        public bool AutoPostBackOnNodeRename { get; set; }
        public int NodeIndent { get; set; }
        public int NodeLabelPadding { get; set; }
        public int LineImageWidth { get; set; }
        public int LineImageHeight { get; set; }
        public int ExpandCollapseImageWidth { get; set; }
        public int ExpandCollapseImageHeight { get; set; }
        public int DefaultImageWidth { get; set; }
        public int DefaultImageHeight { get; set; }
        public string ClientSideOnNodeSelect { get { return ClientEvents.Handler("NodeSelect"); } set { ClientEvents.SetHandler("NodeSelect", value); } }
        public string ClientSideOnNodeExpand { get { return ClientEvents.Handler("NodeExpand"); } set { ClientEvents.SetHandler("NodeExpand", value); } }
        public string ClientSideOnNodeMove { get { return ClientEvents.Handler("NodeMove"); } set { ClientEvents.SetHandler("NodeMove", value); } }
        public string ClientSideOnNodeRename { get { return ClientEvents.Handler("NodeRename"); } set { ClientEvents.SetHandler("NodeRename", value); } }
        public string ClientSideOnNodeMouseDoubleClick { get { return ClientEvents.Handler("NodeMouseDoubleClick"); } set { ClientEvents.SetHandler("NodeMouseDoubleClick", value); } }
        public string ClientSideOnNodeExternalDrop { get { return ClientEvents.Handler("NodeExternalDrop"); } set { ClientEvents.SetHandler("NodeExternalDrop", value); } }
        public string OnContextMenu { get { return ClientEvents.Handler("ContextMenu"); } set { ClientEvents.SetHandler("ContextMenu", value); } }

        /// <summary>The nodes marked multiply selected, in tree order.</summary>
        public TreeViewNode[] MultipleSelectedNodes
        {
            get { List<TreeViewNode> list = new List<TreeViewNode>(); Walk(nodes, n => { if (n.IsMultipleSelected) list.Add(n); }); return list.ToArray(); }
        }

        public TreeViewNode FindNodeById(string id) { TreeViewNode found = null; Walk(nodes, n => { if (found == null && n.ID == id) found = n; }); return found; }
        public void ExpandAll() { Walk(nodes, n => n.Expanded = true); }
        public void CollapseAll() { Walk(nodes, n => n.Expanded = false); }

        private static void Walk(TreeViewNodeCollection list, Action<TreeViewNode> action)
        {
            foreach (TreeViewNode n in list) { action(n); Walk(n.Nodes, action); }
        }

        internal override IList RootItems { get { return nodes; } }
        internal override bool IsSelected(NavigationNode node) { return node == SelectedNode; }
        internal override bool ChildrenHidden(NavigationNode node) { return !((TreeViewNode)node).Expanded; }
        internal override void OnItemSelected(NavigationNode node)
        {
            TreeViewNode treeNode = (TreeViewNode)node;
            if (!treeNode.Selectable) return;
            SelectedNode = treeNode;
            if (ExpandNodeOnSelect) treeNode.Expanded = true;
            else if (CollapseNodeOnSelect) treeNode.Expanded = false;
            if (NodeSelected != null) NodeSelected(this, new TreeViewNodeEventArgs(treeNode));
        }

        internal override void RenderItemStart(HtmlTextWriter writer, NavigationNode node, string path)
        {
            TreeViewNode treeNode = (TreeViewNode)node;
            if (!treeNode.ShowCheckBox) return;
            writer.AddAttribute(HtmlTextWriterAttribute.Type, "checkbox");
            writer.AddAttribute(HtmlTextWriterAttribute.Name, UniqueID);
            writer.AddAttribute(HtmlTextWriterAttribute.Value, path);
            if (treeNode.Checked) writer.AddAttribute(HtmlTextWriterAttribute.Checked, "checked");
            writer.RenderBeginTag(HtmlTextWriterTag.Input);
            writer.RenderEndTag();
        }

        protected override void OnInit(EventArgs e) { base.OnInit(e); if (Page != null) Page.RegisterRequiresPostBack(this); }

        public bool LoadPostData(string postDataKey, NameValueCollection postCollection)
        {
            string[] posted = postCollection.GetValues(postDataKey) ?? new string[0];
            checkChanged.Clear();
            CollectCheckChanges(nodes, null, posted);
            return checkChanged.Count > 0;
        }

        private void CollectCheckChanges(TreeViewNodeCollection list, string path, string[] posted)
        {
            for (int i = 0; i < list.Count; i++)
            {
                string p = path == null ? i.ToString() : path + "." + i;
                TreeViewNode n = list[i];
                bool isChecked = Array.IndexOf(posted, p) >= 0;
                if (n.ShowCheckBox && n.Checked != isChecked) { n.Checked = isChecked; checkChanged.Add(n); }
                CollectCheckChanges(n.Nodes, p, posted);
            }
        }

        public void RaisePostDataChangedEvent()
        {
            if (NodeCheckChanged != null) foreach (TreeViewNode n in checkChanged) NodeCheckChanged(this, new TreeViewNodeEventArgs(n));
        }
    }

    public class TabStripTab : NavigationNode
    {
        private readonly TabStripTabCollection tabs;
        public TabStripTab() { tabs = new TabStripTabCollection(this); }
        public TabStripTabCollection Tabs { get { return tabs; } }
        internal override IList ChildItems { get { return tabs; } }
    }

    public class TabStripTabCollection : NavigationNodeCollection<TabStripTab>
    {
        public TabStripTabCollection() : base(null) { }
        internal TabStripTabCollection(object owner) : base(owner) { }
    }

    /// <summary>Tabs whose client selectTabById(id) marks the tab and shows the same-numbered page view of the MultiPage.</summary>
    [ParseChildren(true), PersistChildren(false)]
    public class TabStrip : NavigationControl
    {
        private readonly TabStripTabCollection tabs;
        public TabStrip() { tabs = new TabStripTabCollection(this); }
        [PersistenceMode(PersistenceMode.InnerProperty)] public TabStripTabCollection Tabs { get { return tabs; } }
        public string MultiPageId { get; set; }
        public TabStripTab SelectedTab { get; set; }
        public ItemLook DefaultItemLook { get; set; } = new ItemLook();
        public string DefaultGroupCssClass { get; set; }
        public Unit DefaultGroupTabSpacing { get; set; }
        public bool ScrollingEnabled { get; set; }
        public string ClientSideOnTabSelect { get { return ClientEvents.Handler("TabSelect"); } set { ClientEvents.SetHandler("TabSelect", value); } }
        internal override IList RootItems { get { return tabs; } }
        internal override bool IsSelected(NavigationNode node) { return node == SelectedTab; }
        internal override void OnItemSelected(NavigationNode node) { SelectedTab = (TabStripTab)node; }

        protected override void Render(HtmlTextWriter writer)
        {
            foreach (TabStripTab tab in tabs)
                if (string.IsNullOrEmpty(tab.ClientSideCommand) && !string.IsNullOrEmpty(tab.ID)) tab.ClientSideCommand = "window['" + ClientID + "'].selectTabById('" + tab.ID + "')";
            base.Render(writer);
            Control multiPage = string.IsNullOrEmpty(MultiPageId) || NamingContainer == null ? null : NamingContainer.FindControl(MultiPageId);
            writer.Write("<script type=\"text/javascript\">(function(o){o.selectTabById=function(id){var e=o.events.TabSelect;if(e&&e(o,{id:id})===false)return;"
                + "var ul=document.getElementById(o.id).getElementsByTagName('ul')[0],i,n=0,k=-1;for(i=0;i<ul.children.length;i++){if(ul.children[i].id==o.id+'_'+id)k=n;n++;}"
                + "var m=document.getElementById(" + JsString(multiPage == null ? string.Empty : multiPage.ClientID) + ");if(m&&k>=0){n=0;for(i=0;i<m.children.length;i++){if(m.children[i].tagName=='DIV'){m.children[i].style.display=n==k?'':'none';n++;}}}};})(window['" + ClientID + "']);</script>");
        }
    }

    /// <summary>One page of a MultiPage.</summary>
    [ParseChildren(false), PersistChildren(true)]
    public class PageView : Panel { }

    /// <summary>The page views of a MultiPage: its child controls that are page views.</summary>
    public class PageViewCollection
    {
        private readonly MultiPage owner;
        internal PageViewCollection(MultiPage owner) { this.owner = owner; }
        private List<PageView> Views() { List<PageView> views = new List<PageView>(); foreach (Control c in owner.Controls) if (c is PageView) views.Add((PageView)c); return views; }
        public PageView this[int index] { get { return Views()[index]; } }
        public int Count { get { return Views().Count; } }
        public void Add(PageView view) { owner.Controls.Add(view); }
    }

    /// <summary>Shows the selected PageView of its child page views.</summary>
    [ParseChildren(false), PersistChildren(true)]
    public class MultiPage : BaseControl
    {
        public MultiPage() { PageViews = new PageViewCollection(this); }
        public int SelectedIndex { get; set; }
        public PageViewCollection PageViews { get; private set; }
        protected override void Render(HtmlTextWriter writer)
        {
            AddAttributesToRender(writer);
            writer.RenderBeginTag(HtmlTextWriterTag.Div);
            int index = 0;
            foreach (Control c in Controls)
            {
                if (c is PageView)
                {
                    if (index != SelectedIndex) ((PageView)c).Style[HtmlTextWriterStyle.Display] = "none";
                    index++;
                }
                c.RenderControl(writer);
            }
            writer.RenderEndTag();
            RenderClientObject(writer, null);
        }
    }

    /// <summary>A date field: renders an input holding the date in the picker's format (in Culture) and reads it back on postback.</summary>
    public class Calendar : BaseControl, IPostBackDataHandler
    {
        private CultureInfo culture;
        private DateTimeFormatInfo dateTimeFormat;
        public DateTime SelectedDate { get; set; } = DateTime.Today;
        public DateTime VisibleDate { get; set; }
        public DateTime MinDate { get; set; } = DateTime.MinValue;
        public DateTime MaxDate { get; set; } = DateTime.MaxValue;
        public CalendarControlType ControlType { get; set; }
        public DateTimeFormatType PickerFormat { get; set; }
        public CalendarPopUpType PopUp { get; set; }
        public string PopUpExpandControlId { get; set; }
        public string PickerCssClass { get; set; }
        public string CalendarCssClass { get; set; }
        public string TitleCssClass { get; set; }
        public string DayCssClass { get; set; }
        public string DayHeaderCssClass { get; set; }
        public string DayHoverCssClass { get; set; }
        public string MonthCssClass { get; set; }
        public string NextPrevCssClass { get; set; }
        public string OtherMonthDayCssClass { get; set; }
        public string SelectedDayCssClass { get; set; }
        public string SelectMonthCssClass { get; set; }
        public string SelectWeekCssClass { get; set; }
        public string SelectMonthText { get; set; }
        public string SelectWeekText { get; set; }
        public string NextImageUrl { get; set; }
        public string PrevImageUrl { get; set; }
        public string ImagesBaseUrl { get; set; }
        public DayNameFormat DayNameFormat { get; set; }
        public int SwapDuration { get; set; }
        public SlideType SwapSlide { get; set; }
        public bool AllowMultipleSelection { get; set; }
        public bool AllowMonthSelection { get; set; }
        public bool AllowWeekSelection { get; set; }
        public CultureInfo Culture { get { return culture ?? CultureInfo.CurrentCulture; } set { culture = value; dateTimeFormat = null; } }
        public DateTimeFormatInfo DateTimeFormat
        {
            get { return dateTimeFormat ?? (dateTimeFormat = (DateTimeFormatInfo)Culture.DateTimeFormat.Clone()); }
            set { dateTimeFormat = value; }
        }
        public string ClientSideOnSelectionChanged { get { return ClientEvents.Handler("SelectionChanged"); } set { ClientEvents.SetHandler("SelectionChanged", value); } }

        private string Format
        {
            get
            {
                if (ControlType == CalendarControlType.Calendar) return "d";
                switch (PickerFormat)
                {
                    case DateTimeFormatType.Long: return "D";
                    case DateTimeFormatType.Time: return "t";
                    default: return "d";
                }
            }
        }

        protected override void OnInit(EventArgs e) { base.OnInit(e); if (Page != null) Page.RegisterRequiresPostBack(this); }

        public bool LoadPostData(string postDataKey, NameValueCollection postCollection)
        {
            DateTime value;
            string posted = postCollection[UniqueID];
            if (posted == null || !DateTime.TryParseExact(posted, Format, DateTimeFormat, DateTimeStyles.None, out value)) return false;
            if (ControlType == CalendarControlType.Picker && PickerFormat == DateTimeFormatType.Time) value = SelectedDate.Date + value.TimeOfDay;
            if (value == SelectedDate) return false;
            SelectedDate = value;
            return true;
        }
        public void RaisePostDataChangedEvent() { }

        protected override void Render(HtmlTextWriter writer)
        {
            writer.AddAttribute(HtmlTextWriterAttribute.Id, ClientID);
            writer.AddAttribute(HtmlTextWriterAttribute.Name, UniqueID);
            writer.AddAttribute(HtmlTextWriterAttribute.Type, "text");
            string css = ControlType == CalendarControlType.Picker ? PickerCssClass : CalendarCssClass;
            if (!string.IsNullOrEmpty(css)) writer.AddAttribute(HtmlTextWriterAttribute.Class, css);
            writer.AddAttribute(HtmlTextWriterAttribute.Value, SelectedDate.ToString(Format, DateTimeFormat));
            writer.RenderBeginTag(HtmlTextWriterTag.Input);
            writer.RenderEndTag();
            RenderClientObject(writer, null);
        }
    }
}
