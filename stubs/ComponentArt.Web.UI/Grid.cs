// Stand-in for the ComponentArt.Web.UI Grid: binds a DataSet/DataTable/DataView (filtered and sorted
// by Filter and Sort), renders the current page as a plain HTML table, keeps the selection posted by
// the client, and answers its own callbacks (command + parameter) by raising its events and
// re-rendering. Written from the web parts' callers.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace ComponentArt.Web.UI
{
    [ParseChildren(true), PersistChildren(false)]
    public class Grid : BaseControl
    {
        public delegate void SortCommandEventHandler(object sender, GridSortCommandEventArgs e);
        public delegate void FilterCommandEventHandler(object sender, GridFilterCommandEventArgs e);
        public delegate void GroupCommandEventHandler(object sender, GridGroupCommandEventArgs e);
        public delegate void PageIndexChangedEventHandler(object sender, GridPageIndexChangedEventArgs e);
        public delegate void ScrollEventHandler(object sender, GridScrollEventArgs e);
        public delegate void NeedRebindEventHandler(object sender, EventArgs e);
        public delegate void NeedDataSourceEventHandler(object sender, EventArgs e);
        public delegate void BeforeCallbackEventHandler(object sender, EventArgs e);
        public delegate void AfterCallbackEventHandler(object sender, EventArgs e);
        public delegate void NeedGroupsEventHandler(object sender, GridNeedGroupsEventArgs e);
        public delegate void NeedGroupDataEventHandler(object sender, GridNeedGroupDataEventArgs e);
        public delegate void GridItemEventHandler(object sender, GridItemEventArgs e);
        public delegate void ItemCheckChangedEventHandler(object sender, GridItemCheckChangedEventArgs e);
        public delegate void ItemContentCreatedEventHandler(object sender, GridItemContentCreatedEventArgs e);
        public delegate void ColumnReorderEventHandler(object sender, GridColumnReorderEventArgs e);
        public delegate void ItemCommandEventHandler(object sender, GridItemCommandEventArgs e);
        public delegate void ItemDataBoundEventHandler(object sender, GridItemDataBoundEventArgs e);
        public delegate void NeedChildDataSourceEventHandler(object sender, GridNeedChildDataSourceEventArgs e);

        /// <summary>Form field naming a grid command sent with a callback: "Sort", "Page", "Scroll", "Filter", "Group".</summary>
        internal const string CommandField = "ca_gc";
        /// <summary>Form field with the keys of the selected rows, one value per key.</summary>
        internal const string SelectionSuffix = "_sel";

        private readonly GridLevelCollection levels = new GridLevelCollection();
        private readonly GridItemCollection items = new GridItemCollection();
        private readonly GridServerTemplateCollection serverTemplates = new GridServerTemplateCollection();
        private readonly ClientTemplateCollection clientTemplates = new ClientTemplateCollection();
        private readonly Dictionary<string, Control> templateContents = new Dictionary<string, Control>();
        private string[] selectedKeys = new string[0];
        private readonly HashSet<GridItem> expanded = new HashSet<GridItem>();
        private int pageSize = 20;

        public event SortCommandEventHandler SortCommand;
        public event FilterCommandEventHandler FilterCommand;
        public event GroupCommandEventHandler GroupCommand;
        public event PageIndexChangedEventHandler PageIndexChanged;
        public event ScrollEventHandler Scroll;
        public event NeedRebindEventHandler NeedRebind;
        public event NeedDataSourceEventHandler NeedDataSource;
        public event BeforeCallbackEventHandler BeforeCallback;
        public event AfterCallbackEventHandler AfterCallback;
        public event NeedGroupsEventHandler NeedGroups;
        public event NeedGroupDataEventHandler NeedGroupData;
        public event GridItemEventHandler DeleteCommand;
        public event GridItemEventHandler UpdateCommand;
        public event ItemCheckChangedEventHandler ItemCheckChanged;
        public event ItemContentCreatedEventHandler ItemContentCreated;
        public event ColumnReorderEventHandler ColumnReorder;
        public event ItemCommandEventHandler ItemCommand;
        public event ItemDataBoundEventHandler ItemDataBound;
        public event NeedChildDataSourceEventHandler NeedChildDataSource;

        public Grid() { RunningMode = GridRunningMode.Callback; AllowPaging = true; Filter = string.Empty; Sort = string.Empty; }

        [PersistenceMode(PersistenceMode.InnerProperty)] public GridLevelCollection Levels { get { return levels; } }
        [PersistenceMode(PersistenceMode.InnerProperty)] public GridServerTemplateCollection ServerTemplates { get { return serverTemplates; } }
        [PersistenceMode(PersistenceMode.InnerProperty)] public ClientTemplateCollection ClientTemplates { get { return clientTemplates; } }
        public GridItemCollection Items { get { return items; } }
        public object DataSource { get; set; }
        public string DataMember { get; set; }
        public string Sort { get; set; }
        public string Filter { get; set; }
        public string GroupBy { get; set; }
        public int PageSize { get { return pageSize; } set { pageSize = value; } }
        public int CurrentPageIndex { get; set; }
        public int RecordOffset { get; set; }
        public int RecordCount { get; set; }
        public bool ManualPaging { get; set; }
        public bool AllowPaging { get; set; }
        public GridRunningMode RunningMode { get; set; }
        public GridGroupingMode GroupingMode { get; set; }
        public GridScrollBarMode ScrollBar { get; set; }
        public GridPagerStyle PagerStyle { get; set; }
        public GridRelativePosition LoadingPanelPosition { get; set; }
        public string EmptyGridText { get; set; }
        public bool AutoGenerateColumns { get; set; }
        public bool AllowMultipleSelect { get; set; }
        public bool AllowEditing { get; set; }
        public bool AllowHtmlContent { get; set; }
        public bool AllowActiveX { get; set; }
        public bool AllowDoubleClickPostBack { get; set; }
        public bool AllowDownlevelAutoPostBack { get; set; }
        public bool AutoCallBackOnUpdate { get; set; }
        public bool AutoCallBackOnDelete { get; set; }
        public bool AutoAdjustPageSize { get; set; }
        public bool EditOnClickSelectedItem { get; set; }
        public bool FillContainer { get; set; }
        public bool IsSelectable { get; set; }
        public bool KeyboardEnabled { get; set; }
        public bool LoadingPanelEnabled { get; set; }
        public string LoadingPanelClientTemplateId { get; set; }
        public bool SearchOnKeyPress { get; set; }
        public bool ShowHeader { get; set; }
        public bool ShowFooter { get; set; }
        public bool ShowSearchBox { get; set; }
        public int GroupingPageSize { get; set; }
        public string GroupingNotificationText { get; set; }
        public string GroupContinuedText { get; set; }
        public string GroupContinuingText { get; set; }
        public string GroupByTextCssClass { get; set; }
        public string ScrollBarCssClass { get; set; }
        public string ScrollGripCssClass { get; set; }
        public string ScrollPopupClientTemplateId { get; set; }
        public string ScrollImagesFolderUrl { get; set; }
        public bool ScrollTopBottomImagesEnabled { get; set; }
        public int ScrollTopBottomImageWidth { get; set; }
        public int ScrollTopBottomImageHeight { get; set; }
        public int ScrollButtonWidth { get; set; }
        public int ScrollButtonHeight { get; set; }
        public int ScrollBarWidth { get; set; }
        public string TreeLineImagesFolderUrl { get; set; }
        public string ExpandImageUrl { get; set; }
        public string CollapseImageUrl { get; set; }
        public string ImagesBaseUrl { get; set; }
        public bool AllowHorizontalScrolling { get; set; }
        public bool AllowTextSelection { get; set; }
        public bool AutoCallBackOnCheckChanged { get; set; }
        public bool AutoFocusSearchBox { get; set; }
        public bool AutoPostBackOnSelect { get; set; }
        public bool PreloadLevels { get; set; }
        public bool PreExpandOnGroup { get; set; }
        public bool SelfReferencing { get; set; }
        public int CellSpacing { get; set; }
        public int GroupBySortImageWidth { get; set; }
        public int GroupBySortImageHeight { get; set; }
        public int IndentCellWidth { get; set; }
        public int PagerButtonWidth { get; set; }
        public int PagerButtonHeight { get; set; }
        public int SliderWidth { get; set; }
        public int SliderHeight { get; set; }
        public int SliderGripWidth { get; set; }
        public int SliderPopupOffsetX { get; set; }
        public int TreeLineImageWidth { get; set; }
        public int TreeLineImageHeight { get; set; }
        public string DataSourceID { get; set; }
        public string HeaderCssClass { get; set; }
        public string FooterCssClass { get; set; }
        public string GroupByCssClass { get; set; }
        public string GroupByClientTemplateId { get; set; }
        public string GroupBySortAscendingImageUrl { get; set; }
        public string GroupBySortDescendingImageUrl { get; set; }
        public string GroupingNotificationTextCssClass { get; set; }
        public string PagerImagesFolderUrl { get; set; }
        public string PagerTextCssClass { get; set; }
        public string SearchBoxCssClass { get; set; }
        public string SearchText { get; set; }
        public string SearchTextCssClass { get; set; }
        public string SliderPopupClientTemplateId { get; set; }
        /// <summary>A term the shown rows must contain in one of their text columns.</summary>
        public string Search { get; set; }
        public int PageCount { get { return PageSize > 0 ? (RecordCount + PageSize - 1) / PageSize : 1; } }
        public string ClientSideOnLoad { get { return ClientEvents.Handler("Load"); } set { ClientEvents.SetHandler("Load", value); } }
        public string ClientSideOnSelect { get { return ClientEvents.Handler("ItemSelect"); } set { ClientEvents.SetHandler("ItemSelect", value); } }
        public string ClientSideOnDoubleClick { get { return ClientEvents.Handler("ItemDoubleClick"); } set { ClientEvents.SetHandler("ItemDoubleClick", value); } }
        public string ClientSideOnCheckChanged { get { return ClientEvents.Handler("ItemCheckChange"); } set { ClientEvents.SetHandler("ItemCheckChange", value); } }
        public string ClientSideOnBeforeCallback { get { return ClientEvents.Handler("BeforeCallback"); } set { ClientEvents.SetHandler("BeforeCallback", value); } }
        public string ClientSideOnAfterCallback { get { return ClientEvents.Handler("CallbackComplete"); } set { ClientEvents.SetHandler("CallbackComplete", value); } }
        public string ClientSideOnCallbackError { get { return ClientEvents.Handler("CallbackError"); } set { ClientEvents.SetHandler("CallbackError", value); } }
        public string ClientSideOnSort { get { return ClientEvents.Handler("Sort"); } set { ClientEvents.SetHandler("Sort", value); } }
        public string ClientSideOnPage { get { return ClientEvents.Handler("Page"); } set { ClientEvents.SetHandler("Page", value); } }
        public string ClientSideOnGroup { get { return ClientEvents.Handler("Group"); } set { ClientEvents.SetHandler("Group", value); } }
        public string OnContextMenu { get { return ClientEvents.Handler("ContextMenu"); } set { ClientEvents.SetHandler("ContextMenu", value); } }

        /// <summary>The parameters of the current callback, joined with CallBackEventArgs.ParameterSeparator.</summary>
        public string CallbackParameter { get; set; }
        public bool IsCallback { get { return CallBack.RequestedCallback(Context) != null; } }
        public bool CausedCallback { get { return CallBack.RequestedCallback(Context) == UniqueID; } }

        public string[] SelectedKeys { get { return selectedKeys; } }

        /// <summary>The bound rows whose key (level 0 DataKeyField) is among the selected keys.</summary>
        public GridItemCollection SelectedItems
        {
            get
            {
                GridItemCollection selected = new GridItemCollection();
                string keyField = levels.Count > 0 ? levels[0].DataKeyField : null;
                if (string.IsNullOrEmpty(keyField)) return selected;
                foreach (GridItem item in items)
                {
                    if (Array.IndexOf(selectedKeys, Convert.ToString(item[keyField], CultureInfo.InvariantCulture)) >= 0) selected.Add(item);
                }
                return selected;
            }
        }

        public void SelectAllKeys(object[] keys)
        {
            selectedKeys = Array.ConvertAll(keys ?? new object[0], k => Convert.ToString(k, CultureInfo.InvariantCulture));
        }

        public bool Select(GridItem item)
        {
            string keyField = levels.Count > 0 ? levels[0].DataKeyField : null;
            if (string.IsNullOrEmpty(keyField) || item == null) return false;
            List<string> keys = new List<string>(selectedKeys);
            keys.Add(Convert.ToString(item[keyField], CultureInfo.InvariantCulture));
            selectedKeys = keys.ToArray();
            return true;
        }

        public void Unselect() { selectedKeys = new string[0]; }
        public void UnSelectAll() { Unselect(); }

        /// <summary>The rows whose value in the (check box) column is true.</summary>
        public GridItemCollection GetCheckedItems(GridColumn column)
        {
            GridItemCollection list = new GridItemCollection();
            foreach (GridItem item in items) if (column != null && item[column.DataField] is bool && (bool)item[column.DataField]) list.Add(item);
            return list;
        }

        /// <summary>Clears the values of every check box column.</summary>
        public void UnCheckAll()
        {
            foreach (GridLevel level in levels)
                foreach (GridColumn column in level.Columns)
                    if (column.ColumnType == GridColumnType.CheckBox) foreach (GridItem item in items) item[column.DataField] = false;
        }

        public bool IsExpanded(GridItem item) { return expanded.Contains(item); }
        public bool Expand(GridItem item, int level) { return item != null && expanded.Add(item); }
        public bool Collapse(GridItem item, int level) { return item != null && expanded.Remove(item); }
        public void ExpandAll() { foreach (GridItem item in items) expanded.Add(item); }
        public void ExpandAll(int depth) { ExpandAll(); }
        public void CollapseAll() { expanded.Clear(); }

        /// <summary>Finds a control in the server template content of one cell.</summary>
        public Control FindControl(int level, int column, int row, string id)
        {
            Control content;
            return templateContents.TryGetValue(level + "_" + column + "_" + row, out content) ? content.FindControl(id) : null;
        }

        public Control FindControl(int column, int row, string id) { return FindControl(0, column, row, id); }

        /// <summary>The rows of the data source after Filter and Sort.</summary>
        private DataView SourceView()
        {
            DataTable table = null;
            if (DataSource is DataSet)
            {
                DataSet ds = (DataSet)DataSource;
                if (ds.Tables.Count == 0) return null;
                table = string.IsNullOrEmpty(DataMember) ? ds.Tables[0] : ds.Tables[DataMember];
            }
            else if (DataSource is DataTable) table = (DataTable)DataSource;
            else if (DataSource is DataView) table = ((DataView)DataSource).Table;
            if (table == null) return null;
            string filter = Filter ?? string.Empty;
            if (!string.IsNullOrEmpty(Search))
            {
                List<string> terms = new List<string>();
                string like = "'%" + Search.Replace("'", "''").Replace("[", "[[]").Replace("*", "[*]").Replace("%", "[%]") + "%'";
                foreach (DataColumn dc in table.Columns) if (dc.DataType == typeof(string)) terms.Add("[" + dc.ColumnName.Replace("]", "\\]") + "] LIKE " + like);
                if (terms.Count > 0) filter = (filter.Length > 0 ? "(" + filter + ") AND " : string.Empty) + "(" + string.Join(" OR ", terms.ToArray()) + ")";
            }
            return new DataView(table, filter, Sort ?? string.Empty, DataViewRowState.CurrentRows);
        }

        public override void DataBind()
        {
            OnDataBinding(EventArgs.Empty);
            if (DataSource == null && NeedDataSource != null) NeedDataSource(this, EventArgs.Empty);
            items.Clear();
            templateContents.Clear();
            DataView view = SourceView();
            if (view != null)
            {
                if (AutoGenerateColumns && levels.Count > 0 && levels[0].Columns.Count == 0)
                {
                    foreach (DataColumn dc in view.Table.Columns) levels[0].Columns.Add(new GridColumn { DataField = dc.ColumnName, HeadingText = dc.ColumnName, DataType = dc.DataType });
                }
                foreach (DataRowView rowView in view)
                {
                    GridItem item = new GridItem();
                    item.DataItem = rowView.Row;
                    item.ItemIndex = items.Count;
                    foreach (DataColumn dc in view.Table.Columns) item[dc.ColumnName] = rowView[dc.ColumnName];
                    items.Add(item);
                }
                if (!ManualPaging) RecordCount = items.Count;
            }
            else if (DataSource is IEnumerable)
            {
                foreach (object o in (IEnumerable)DataSource)
                {
                    GridItem item = new GridItem();
                    item.DataItem = o;
                    item.ItemIndex = items.Count;
                    object[] values = o as object[];
                    if (values != null && levels.Count > 0)
                        for (int i = 0; i < values.Length && i < levels[0].Columns.Count; i++) item[levels[0].Columns[i].DataField ?? i.ToString()] = values[i];
                    items.Add(item);
                }
                if (!ManualPaging) RecordCount = items.Count;
            }
            if (ItemDataBound != null) foreach (GridItem item in items) ItemDataBound(this, new GridItemDataBoundEventArgs(item, item.DataItem));
            CreateTemplateContents();
        }

        private void CreateTemplateContents()
        {
            if (levels.Count == 0) return;
            for (int c = 0; c < levels[0].Columns.Count; c++)
            {
                GridServerTemplate template = string.IsNullOrEmpty(levels[0].Columns[c].DataCellServerTemplateId) ? null : serverTemplates[levels[0].Columns[c].DataCellServerTemplateId];
                if (template == null || template.Template == null) continue;
                foreach (GridItem item in PageItems())
                {
                    GridServerTemplateContainer container = new GridServerTemplateContainer(item);
                    template.Template.InstantiateIn(container);
                    container.ID = "t" + c + "_" + item.ItemIndex;
                    Controls.Add(container);
                    container.DataBind();
                    templateContents["0_" + c + "_" + item.ItemIndex] = container;
                    if (ItemContentCreated != null) ItemContentCreated(this, new GridItemContentCreatedEventArgs(item, levels[0].Columns[c], container));
                }
            }
        }

        /// <summary>The rows shown now: all of them under manual paging, else the current page.</summary>
        private IEnumerable<GridItem> PageItems()
        {
            int start = 0, count = items.Count;
            if (!ManualPaging && PageSize > 0)
            {
                start = ScrollBar == GridScrollBarMode.Off && AllowPaging ? CurrentPageIndex * PageSize : RecordOffset;
                count = PageSize;
            }
            for (int i = Math.Max(0, start); i < items.Count && i < start + count; i++) yield return items[i];
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            if (Context == null) return;
            string[] posted = Context.Request.Form.GetValues(UniqueID + SelectionSuffix);
            if (posted != null) selectedKeys = posted;
            if (CausedCallback)
            {
                string[] parameters = CallBack.RequestedParameters(Context);
                CallbackParameter = string.Join(CallBackEventArgs.ParameterSeparator, parameters);
                if (BeforeCallback != null) BeforeCallback(this, EventArgs.Empty);
                RunCommand(Context.Request.Form[CommandField], parameters.Length > 0 ? parameters[0] : string.Empty);
                if (AfterCallback != null) AfterCallback(this, EventArgs.Empty);
                StringWriter sw = new StringWriter();
                HtmlTextWriter writer = new HtmlTextWriter(sw);
                RenderControl(writer);
                writer.Flush();
                Context.Response.Clear();
                Context.Response.ContentType = "text/html";
                Context.Response.Write(sw.ToString());
                Context.Response.End();
            }
        }

        /// <summary>Raises the event for a command the client sent with the callback, then asks for a rebind.</summary>
        internal void RunCommand(string command, string argument)
        {
            int number;
            switch (command)
            {
                case "Sort": if (SortCommand != null) SortCommand(this, new GridSortCommandEventArgs(argument)); else Sort = argument; break;
                case "Filter": if (FilterCommand != null) FilterCommand(this, new GridFilterCommandEventArgs(argument)); else Filter = argument; break;
                case "Group": if (GroupCommand != null) GroupCommand(this, new GridGroupCommandEventArgs(argument)); else GroupBy = argument; break;
                case "Page":
                    if (int.TryParse(argument, out number)) { if (PageIndexChanged != null) PageIndexChanged(this, new GridPageIndexChangedEventArgs(number)); else CurrentPageIndex = number; }
                    break;
                case "Scroll":
                    if (int.TryParse(argument, out number)) { if (Scroll != null) Scroll(this, new GridScrollEventArgs(number)); else RecordOffset = number; }
                    break;
                default: return;
            }
            if (NeedDataSource != null) NeedDataSource(this, EventArgs.Empty);
            if (NeedRebind != null) NeedRebind(this, EventArgs.Empty);
        }

        protected override void Render(HtmlTextWriter writer)
        {
            AddAttributesToRender(writer);
            writer.RenderBeginTag(HtmlTextWriterTag.Div);
            writer.AddAttribute(HtmlTextWriterAttribute.Cellspacing, CellSpacing.ToString(CultureInfo.InvariantCulture));
            writer.RenderBeginTag(HtmlTextWriterTag.Table);
            GridLevel level = levels.Count > 0 ? levels[0] : new GridLevel();
            List<int> shown = new List<int>();
            for (int c = 0; c < level.Columns.Count; c++) if (level.Columns[c].Visible) shown.Add(c);
            if (level.ShowHeadingCells)
            {
                if (!string.IsNullOrEmpty(level.HeadingRowCssClass)) writer.AddAttribute(HtmlTextWriterAttribute.Class, level.HeadingRowCssClass);
                writer.RenderBeginTag(HtmlTextWriterTag.Tr);
                foreach (int c in shown)
                {
                    GridColumn column = level.Columns[c];
                    if (!string.IsNullOrEmpty(level.HeadingCellCssClass)) writer.AddAttribute(HtmlTextWriterAttribute.Class, level.HeadingCellCssClass);
                    if (column.Width > 0) writer.AddStyleAttribute(HtmlTextWriterStyle.Width, column.Width + "px");
                    writer.RenderBeginTag(HtmlTextWriterTag.Th);
                    writer.WriteEncodedText(column.HeadingText ?? column.DataField ?? string.Empty);
                    writer.RenderEndTag();
                }
                writer.RenderEndTag();
            }
            int rowNumber = 0;
            bool any = false;
            foreach (GridItem item in PageItems())
            {
                any = true;
                string key = string.IsNullOrEmpty(level.DataKeyField) ? null : Convert.ToString(item[level.DataKeyField], CultureInfo.InvariantCulture);
                string css = key != null && Array.IndexOf(selectedKeys, key) >= 0 ? level.SelectedRowCssClass : (rowNumber % 2 == 1 && !string.IsNullOrEmpty(level.AlternatingRowCssClass) ? level.AlternatingRowCssClass : level.RowCssClass);
                if (!string.IsNullOrEmpty(css)) writer.AddAttribute(HtmlTextWriterAttribute.Class, css);
                if (key != null) writer.AddAttribute("data-key", key);
                writer.RenderBeginTag(HtmlTextWriterTag.Tr);
                foreach (int c in shown)
                {
                    GridColumn column = level.Columns[c];
                    if (!string.IsNullOrEmpty(level.DataCellCssClass)) writer.AddAttribute(HtmlTextWriterAttribute.Class, level.DataCellCssClass);
                    writer.RenderBeginTag(HtmlTextWriterTag.Td);
                    Control content;
                    if (templateContents.TryGetValue("0_" + c + "_" + item.ItemIndex, out content)) content.RenderControl(writer);
                    else RenderValue(writer, column, column.DataField == null ? null : item[column.DataField]);
                    writer.RenderEndTag();
                }
                writer.RenderEndTag();
                rowNumber++;
            }
            if (!any && !string.IsNullOrEmpty(EmptyGridText))
            {
                writer.RenderBeginTag(HtmlTextWriterTag.Tr);
                writer.AddAttribute(HtmlTextWriterAttribute.Colspan, Math.Max(1, shown.Count).ToString());
                writer.RenderBeginTag(HtmlTextWriterTag.Td);
                writer.WriteEncodedText(EmptyGridText);
                writer.RenderEndTag();
                writer.RenderEndTag();
            }
            writer.RenderEndTag();
            foreach (string key in selectedKeys)
            {
                writer.AddAttribute(HtmlTextWriterAttribute.Type, "hidden");
                writer.AddAttribute(HtmlTextWriterAttribute.Name, UniqueID + SelectionSuffix);
                writer.AddAttribute(HtmlTextWriterAttribute.Value, key);
                writer.RenderBeginTag(HtmlTextWriterTag.Input);
                writer.RenderEndTag();
            }
            writer.RenderEndTag();
            RenderClientObject(writer, "{uniqueId:" + JsString(UniqueID) + ",recordCount:" + RecordCount + ",pageSize:" + PageSize + "}");
        }

        private void RenderValue(HtmlTextWriter writer, GridColumn column, object value)
        {
            if (column.ColumnType == GridColumnType.CheckBox)
            {
                writer.AddAttribute(HtmlTextWriterAttribute.Type, "checkbox");
                if (value is bool && (bool)value) writer.AddAttribute(HtmlTextWriterAttribute.Checked, "checked");
                writer.RenderBeginTag(HtmlTextWriterTag.Input);
                writer.RenderEndTag();
                return;
            }
            string text = value == null || value is DBNull ? string.Empty
                : !string.IsNullOrEmpty(column.FormatString) && value is IFormattable ? ((IFormattable)value).ToString(column.FormatString, CultureInfo.CurrentCulture)
                : Convert.ToString(value, CultureInfo.CurrentCulture);
            if (AllowHtmlContent && column.AllowHtmlContent != InheritBool.False) writer.Write(text);
            else writer.WriteEncodedText(text);
        }
    }
}
