// Stand-in for the ComponentArt.Web.UI Grid's columns, levels, items, templates, enums and event
// arguments that the web parts call; written from their callers.
using System;
using System.Collections;
using System.Data;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace ComponentArt.Web.UI
{
    public enum GridColumnType { Default, CheckBox, Image, Text }
    public enum GridColumnEditControlType { Default, Custom, EditCommand, TextBox, TextArea }
    public enum GridSortDirection { Ascending, Descending }
    public enum GridScrollBarMode { Off, On, Auto }
    public enum GridRunningMode { Callback, Client, Server, WebService }
    public enum GridGroupingMode { Default, OnDemandManual, ConstantRecords, ConstantGroups }
    public enum GridRelativePosition { TopCenter, MiddleCenter, BottomCenter }
    public enum GridPagerStyle { Numbered, Buttons, Slider }
    public enum GridItemType { Data, Group }

    public class GridColumn
    {
        public GridColumn() { Visible = true; AllowSorting = InheritBool.Inherit; Align = TextAlign.Left; }
        public string DataField { get; set; }
        public string HeadingText { get; set; }
        public bool Visible { get; set; }
        public int Width { get; set; }
        public bool FixedWidth { get; set; }
        public TextAlign Align { get; set; }
        public GridColumnType ColumnType { get; set; }
        public GridColumnEditControlType EditControlType { get; set; }
        public GridSortDirection DefaultSortDirection { get; set; }
        public string FormatString { get; set; }
        public Type DataType { get; set; }
        public InheritBool AllowSorting { get; set; }
        public InheritBool AllowReordering { get; set; }
        public InheritBool AllowHtmlContent { get; set; }
        public InheritBool AllowGrouping { get; set; }
        public InheritBool AllowEditing { get; set; }
        public bool TextWrap { get; set; }
        public bool IsSearchable { get; set; }
        public bool SortImageJustify { get; set; }
        public string HeadingTextCssClass { get; set; }
        public string HeadingCellCssClass { get; set; }
        public string HeadingImageUrl { get; set; }
        public string HeadingGripImageUrl { get; set; }
        public string DataCellCssClass { get; set; }
        public string EditCellCssClass { get; set; }
        public string EditFieldCssClass { get; set; }
        public string DataCellServerTemplateId { get; set; }
        public string DataCellClientTemplateId { get; set; }
        public string EditCellServerTemplateId { get; set; }
        public string CustomEditGetExpression { get; set; }
        public string CustomEditSetExpression { get; set; }
        public string ForeignTable { get; set; }
        public string ForeignDataKeyField { get; set; }
        public string ForeignDisplayField { get; set; }
    }

    public class GridColumnCollection : CollectionBase
    {
        public GridColumn this[int index] { get { return (GridColumn)List[index]; } set { List[index] = value; } }
        public GridColumn this[string dataField]
        {
            get { foreach (GridColumn c in List) if (c.DataField == dataField) return c; return null; }
        }
        public int Add(GridColumn column) { return List.Add(column); }
        public void Insert(int index, GridColumn column) { List.Insert(index, column); }
        public void Remove(GridColumn column) { List.Remove(column); }
        public bool Contains(GridColumn column) { return List.Contains(column); }
        public int IndexOf(GridColumn column) { return List.IndexOf(column); }
    }

    public class GridLevel
    {
        private readonly GridColumnCollection columns = new GridColumnCollection();
        public GridColumnCollection Columns { get { return columns; } }
        public string DataKeyField { get; set; }
        public string DataMember { get; set; }
        public string HeadingCellCssClass { get; set; }
        public string HeadingRowCssClass { get; set; }
        public string HeadingTextCssClass { get; set; }
        public string DataCellCssClass { get; set; }
        public string RowCssClass { get; set; }
        public string AlternatingRowCssClass { get; set; }
        public string SelectedRowCssClass { get; set; }
        public string HoverRowCssClass { get; set; }
        public string GroupHeadingCssClass { get; set; }
        public string EditCellCssClass { get; set; }
        public string EditFieldCssClass { get; set; }
        public string SortAscendingImageUrl { get; set; }
        public string SortDescendingImageUrl { get; set; }
        public bool ShowTableHeading { get; set; }
        public bool ShowHeadingCells { get; set; } = true;
        public string ColumnDisplayOrder { get; set; }
        public string ColumnReorderIndicatorImageUrl { get; set; }
        public string HeadingCellHoverCssClass { get; set; }
        public string HeadingCellActiveCssClass { get; set; }
        public string HeadingSelectorCellCssClass { get; set; }
        public string SelectorCellCssClass { get; set; }
        public int SortImageWidth { get; set; }
        public int SortImageHeight { get; set; }
        public bool ShowSelectorCells { get; set; }
        public bool AllowGrouping { get; set; }
        public bool AllowSorting { get; set; }
        public bool AllowReordering { get; set; }
    }

    public class GridLevelCollection : CollectionBase
    {
        public GridLevel this[int index] { get { return (GridLevel)List[index]; } set { List[index] = value; } }
        public int Add(GridLevel level) { return List.Add(level); }
    }

    /// <summary>A bound row: the source row (DataRow or object[]) and its values by column.</summary>
    public class GridItem
    {
        private readonly Hashtable values = new Hashtable(StringComparer.OrdinalIgnoreCase);
        private readonly ArrayList ordered = new ArrayList();
        private readonly System.Web.UI.AttributeCollection attributes = new System.Web.UI.AttributeCollection(new StateBag());
        public object DataItem { get; set; }
        public int ItemIndex { get; set; }
        public GridItemType ItemType { get; set; }
        public System.Web.UI.AttributeCollection Attributes { get { return attributes; } }
        public object this[string field] { get { return values[field]; } set { if (!values.ContainsKey(field)) ordered.Add(field); values[field] = value; } }
        public object this[int index] { get { return values[(string)ordered[index]]; } set { values[(string)ordered[index]] = value; } }
        public object[] ToArray() { object[] a = new object[ordered.Count]; for (int i = 0; i < a.Length; i++) a[i] = this[i]; return a; }
    }

    public class GridItemCollection : CollectionBase
    {
        public GridItem this[int index] { get { return (GridItem)List[index]; } set { List[index] = value; } }
        public int Add(GridItem item) { return List.Add(item); }
        public void Insert(int index, GridItem item) { List.Insert(index, item); }
        public void Remove(GridItem item) { List.Remove(item); }
        public bool Contains(GridItem item) { return List.Contains(item); }
        public int IndexOf(GridItem item) { return List.IndexOf(item); }
    }

    /// <summary>A client template of a grid (loading panel, cells).</summary>
    public class GridClientTemplate : ClientTemplate { }

    /// <summary>A server-side template for grid cells.</summary>
    [ParseChildren(false)]
    public class GridServerTemplate : Control
    {
        [PersistenceMode(PersistenceMode.InnerProperty), TemplateContainer(typeof(GridServerTemplateContainer))]
        public ITemplate Template { get; set; }
    }

    public class GridServerTemplateContainer : Control, INamingContainer
    {
        public GridServerTemplateContainer(GridItem item) { DataItem = item; }
        public GridItem DataItem { get; private set; }
    }

    public class GridServerTemplateCollection : CollectionBase
    {
        public GridServerTemplate this[int index] { get { return (GridServerTemplate)List[index]; } set { List[index] = value; } }
        public GridServerTemplate this[string id] { get { foreach (GridServerTemplate t in List) if (t.ID == id) return t; return null; } }
        public int Add(GridServerTemplate template) { return List.Add(template); }
        public void Remove(GridServerTemplate template) { List.Remove(template); }
    }

    /// <summary>A where clause the grid hands to group handlers.</summary>
    public class GridWhereClause
    {
        private readonly string text;
        public GridWhereClause(string text) { this.text = text ?? string.Empty; }
        public bool IsEmpty { get { return text.Length == 0; } }
        public string ToSqlString() { return text; }
    }

    public class GridSortCommandEventArgs : EventArgs
    {
        public GridSortCommandEventArgs(string sortExpression) { SortExpression = sortExpression; }
        public string SortExpression { get; set; }
    }
    public class GridFilterCommandEventArgs : EventArgs
    {
        public GridFilterCommandEventArgs(string filterExpression) { FilterExpression = filterExpression; }
        public string FilterExpression { get; set; }
    }
    public class GridGroupCommandEventArgs : EventArgs
    {
        public GridGroupCommandEventArgs(string groupExpression) { GroupExpression = groupExpression; }
        public string GroupExpression { get; set; }
    }
    public class GridPageIndexChangedEventArgs : EventArgs
    {
        public GridPageIndexChangedEventArgs(int newIndex) { NewIndex = newIndex; }
        public int NewIndex { get; set; }
    }
    public class GridScrollEventArgs : EventArgs
    {
        public GridScrollEventArgs(int recordOffset) { RecordOffset = recordOffset; }
        public int RecordOffset { get; set; }
    }
    public class GridItemEventArgs : EventArgs
    {
        public GridItemEventArgs(GridItem item) { Item = item; }
        public GridItem Item { get; set; }
    }
    public class GridItemCheckChangedEventArgs : EventArgs
    {
        public GridItemCheckChangedEventArgs() { }
        public GridItemCheckChangedEventArgs(GridItem item, GridColumn column, bool isChecked) { Item = item; Column = column; Checked = isChecked; }
        public GridItem Item { get; set; }
        public GridColumn Column { get; set; }
        public bool Checked { get; set; }
    }
    public class GridItemContentCreatedEventArgs : EventArgs
    {
        public GridItemContentCreatedEventArgs(GridItem item, GridColumn column, Control content) { Item = item; Column = column; Content = content; }
        public GridItem Item { get; set; }
        public GridColumn Column { get; set; }
        public Control Content { get; set; }
    }
    public class GridItemCommandEventArgs : EventArgs
    {
        public GridItemCommandEventArgs(GridItem item, Control control) { Item = item; Control = control; }
        public GridItem Item { get; set; }
        public Control Control { get; set; }
    }
    public class GridItemDataBoundEventArgs : EventArgs
    {
        public GridItemDataBoundEventArgs(GridItem item, object dataItem) { Item = item; DataItem = dataItem; }
        public GridItem Item { get; set; }
        public object DataItem { get; set; }
    }
    public class GridColumnReorderEventArgs : EventArgs
    {
        public GridColumnReorderEventArgs(int oldIndex, int newIndex) { OldIndex = oldIndex; NewIndex = newIndex; }
        public int OldIndex { get; set; }
        public int NewIndex { get; set; }
    }
    public class GridNeedChildDataSourceEventArgs : EventArgs
    {
        public GridNeedChildDataSourceEventArgs(GridItem item) { Item = item; }
        public GridItem Item { get; set; }
        public object DataSource { get; set; }
    }
    public class GridNeedGroupsEventArgs : EventArgs
    {
        public GridWhereClause Where { get; set; }
        public string GroupColumn { get; set; }
        public string GroupDirection { get; set; }
        public int Offset { get; set; }
        public int Count { get; set; }
        public ArrayList Groups { get; } = new ArrayList();
        public int TotalCount { get; set; }
    }
    public class GridNeedGroupDataEventArgs : EventArgs
    {
        public GridWhereClause Where { get; set; }
        public string SortExpression { get; set; }
        public object DataSource { get; set; }
    }
}
