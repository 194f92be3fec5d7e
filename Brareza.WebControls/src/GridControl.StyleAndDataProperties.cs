using System;
using System.ComponentModel;
using System.Data;
using System.Reflection;
using System.Web.UI;
using ComponentArt.Web.UI;

namespace Brareza.WebControls
{
    public partial class GridControl : BrarezaCompositeControl, IPersonalization
    {
        #region Declarations and Properties

        /// <summary>
        /// Timeout value for the search box's searching callback.
        /// </summary>
        [Description("Gets or sets the timeout value for the search textbox's searching callback."),
        Localizable(false),
        DefaultValue(500),
        Category("Brareza"),
        Bindable(true)]
        public int SearchTimeout
        {
            get
            {
                return _SearchTimeout;
            }
            set
            {
                _SearchTimeout = value;
            }
        }

        /// <summary>
        /// Initial text to display in the search text box.  This is NOT the text that will be searched on.
        /// </summary>
        [
         Localizable(false),
         Description("Initial text to display in the search box.  This is NOT the text that will be searched for."),
         Category("Brareza"),
         Bindable(true),
         DefaultValue("Search")
        ]
        public string SearchText
        {
            get
            {
                // Reads and writes the search box's own text, so the value is whatever the box
                // currently holds, including text typed by the user after a postback, not only the
                // initial value.
                return searchTextBox.Text;
            }
            set
            {
                searchTextBox.Text = value;
            }
        }

        /// <summary>
        /// Sets whether to show the grid search in the toolbar.
        /// </summary>
        [
         Localizable(false),
         Description("Whether to show the grid search in the toolbar."),
             DefaultValue(true),
         Category("Brareza"),
         Bindable(true)
        ]
        public bool ShowSearch
        {
            get
            {
                // Stored on the inner grid rather than in this control, so the setting follows the
                // grid's own state handling.
                return this.Grid.ShowSearchBox;
            }
            set
            {
                this.Grid.ShowSearchBox = value;
            }
        }

        /// <summary>
        /// Sets the CCS class to use for the grid control.
        /// </summary>
        [
        Bindable(true),
        Description("Gets or sets the Cascading Style Sheet (CSS) class for the grid."),
        DefaultValue("Grid"),
        Category("Brareza"),
        Localizable(false)
        ]
        public override string CssClass
        {
            get
            {
                // Overrides the base CssClass to apply the class to the inner grid, so it is not
                // rendered on this composite control's own outer element.
                return Grid.CssClass;
            }
            set
            {
                Grid.CssClass = value;
            }
        }

        /// <summary>
        /// Sets the CSS class to use for the heading cell text.
        /// </summary>
        [
        DefaultValue("HeadingCellText"),
        Description("Gets or sets the Cascading Style Sheet (CSS) class for the heading cell text."),
        Category("Brareza"),
        Bindable(true),
        Localizable(false)
        ]
        public string CssClassHeadingText
        {
            get
            {
                return caGridLevel.HeadingTextCssClass;
            }
            set
            {
                caGridLevel.HeadingTextCssClass = value;
            }
        }

        /// <summary>
        /// Sets the CSS class to use for the grouped rows.
        /// </summary>
        [
        Description("Gets or sets the Cascading Style Sheet (CSS) class for grouped rows."),
        Category("Brareza"),
        Bindable(true),
        DefaultValue("GroupHeading"),
        Localizable(false)
        ]
        public string CssClassGroupHeading
        {
            get
            {
                return caGridLevel.GroupHeadingCssClass;
            }
            set
            {
                caGridLevel.GroupHeadingCssClass = value;
            }
        }

        /// <summary>
        /// Sets the CSS class to use for the "Edit" cells leading up to the ends of edited rows
        /// </summary>
        [
        Description("Gets or sets the Cascading Style Sheet (CSS) class for the edit cells."),
        Category("Brareza"),
        Bindable(true),
        DefaultValue("EditDataCell"),
        Localizable(false)
        ]
        public string CssClassEditCell
        {
            get
            {
                return caGridLevel.EditCellCssClass;
            }
            set
            {
                caGridLevel.EditCellCssClass = value;
            }
        }

        /// <summary>
        /// Sets the CSS class to use for the data cells.
        /// </summary>
        [
        Bindable(true),
        Description("The CssClass to use for the data cells in the grid."),
        Category("Brareza"),
        DefaultValue("DataCell"),
        Localizable(false)
        ]
        public string CssClassDataCell
        {
            get
            {
                return caGridLevel.DataCellCssClass;
            }
            set
            {
                caGridLevel.DataCellCssClass = value;
            }
        }

        /// <summary>
        /// Sets the CSS class to use for text fields of the "Edit" cells leading up to edited rows
        /// </summary>
        [
        Description("Gets or sets the Cascading Style Sheet (CSS) class for the fields in the edit cells."),
        Category("Brareza"),
        Bindable(true),
        DefaultValue("EditDataField"),
        Localizable(false)
        ]
        public string CssClassEditField
        {
            get
            {
                return caGridLevel.EditFieldCssClass;
            }
            set
            {
                caGridLevel.EditFieldCssClass = value;
            }
        }

        /// <summary>
        /// Sets the CSS class to use when a row is selected.
        /// </summary>
        [
        Bindable(true),
        Description("Gets or sets the Cascading Style Sheet (CSS) class for the selected row."),
        Category("Brareza"),
        DefaultValue("SelectedRow"),
        Localizable(false)
        ]
        public string CssClassSelectedRow
        {
            get
            {
                return caGridLevel.SelectedRowCssClass;
            }
            set
            {
                caGridLevel.SelectedRowCssClass = value;
                // Setting the class also records that a custom selected-row style is in use; the
                // flag stays set even if the value assigned equals the default, so assigning any
                // value at all counts as customising it.
                _UsingCustomizedCssForSelectedRow = true;
            }
        }

        /// <summary>
        /// Sets the CSS class to use for alternating rows.
        /// </summary>
        [
        Bindable(true),
        Description("Gets or sets the Cascading Style Sheet (CSS) class for the alternating rows."),
        Category("Brareza"),
        DefaultValue("AlternatingRow"),
        Localizable(false)
        ]
        public string CssClassAlternatingRow
        {
            get
            {
                return caGridLevel.AlternatingRowCssClass;
            }
            set
            {
                caGridLevel.AlternatingRowCssClass = value;
                // Records that the alternating-row class was customised; the flag is set on any
                // assignment and is never cleared by this setter.
                _UsingCustomizedCssForAlternatingRow = true;
            }
        }

        /// <summary>
        /// Sets the CSS class to use for the grid search.
        /// </summary>
        [
        Bindable(true),
        Description("Gets or sets the Cascading Style Sheet (CSS) class for the grid search."),
        Category("Brareza"),
        DefaultValue("Search"),
        Localizable(false)
        ]
        public string CssClassSearch
        {
            get
            {
                return _cssClassSearch;
            }
            set
            {
                _cssClassSearch = value;
            }
        }

        /// <summary>
        /// Sets the CSS class to use for the grid
        /// control's group by dropdown.
        /// </summary>
        [
        Bindable(true),
        Description("Gets or sets the Cascading Style Sheet (CSS) class for the group by dropdown."),
        Category("Brareza"),
        DefaultValue("GroupBy"),
        Localizable(false)
        ]
        public string CssClassGroupBy
        {
            get
            {
                return _cssClassGroupBy;
            }
            set
            {
                _cssClassGroupBy = value;
            }
        }

        /// <summary>
        /// Sets the CSS class to use for rows.
        /// </summary>
        [
        Bindable(true),
        Description("Gets or sets the Cascading Style Sheet (CSS) class for the rows."),
        Category("Brareza"),
        DefaultValue("Row"),
        Localizable(false)
        ]
        public string CssClassRow
        {
            get
            {
                return caGridLevel.RowCssClass;
            }
            set
            {
                caGridLevel.RowCssClass = value;
                // Records that the row class was customised; as with the other row styles, any
                // assignment sets the flag.
                _UsingCustomizedCssForRow = true;
            }
        }

        /// <summary>
        /// Sets the CSS class to use for the header row.
        /// </summary>
        [
        Description("Gets or sets the Cascading Style Sheet (CSS) class for the header row."),
        Category("Brareza"),
        Bindable(true),
        DefaultValue("HeadingRow"),
        Localizable(false)
        ]
        public string CssClassHeaderRow
        {
            get
            {
                return caGridLevel.HeadingRowCssClass;
            }
            set
            {
                caGridLevel.HeadingRowCssClass = value;
            }
        }

        /// <summary>
        /// Sets the CSS class to use for the header cells.
        /// </summary>
        [
        Bindable(true),
        Description("The stylesheet class to use for the header cells of the grid."),
        Category("Brareza"),
        DefaultValue("HeadingCell"),
        Localizable(false)
        ]
        public string CssClassHeaderCell
        {
            get
            {
                return caGridLevel.HeadingCellCssClass;
            }
            set
            {
                caGridLevel.HeadingCellCssClass = value;
            }
        }

        /// <summary>
        /// Sets the CSS class to use for the hover row.
        /// </summary>
        [
        Bindable(true),
        Description("Css class to use for a grid items hover."),
        Category("Brareza"),
        DefaultValue("GridItemHover"),
        Localizable(false)
        ]
        public string CssClassGridItemHover
        {
            get
            {
                return caGridLevel.HoverRowCssClass;
            }
            set
            {
                caGridLevel.HoverRowCssClass = value;
                // Records that the hover-row class was customised; any assignment sets the flag,
                // including one that repeats the default value.
                _UsingCustomizedCssForGridItemHover = true;
            }
        }

        /// <summary>
        /// Determines the scroll bar mode 
        /// </summary>
        [Description("The Mode to use with the grid's scrollbar")]
        public ScrollbarModes ScrollbarMode
        {
            get
            {
                // Any scrollbar mode of the inner grid that is not one of the three mapped here is
                // reported as On.
                switch (Grid.ScrollBar)
                {
                    case GridScrollBarMode.Auto:
                        return ScrollbarModes.Auto;
                    case GridScrollBarMode.Off:
                        return ScrollbarModes.Off;
                    case GridScrollBarMode.On:
                        return ScrollbarModes.On;
                    default:
                        return ScrollbarModes.On; ;
                }
            }
            set
            {
                // Values outside the three known modes fall through the switch and leave the inner
                // grid's scrollbar setting unchanged, with no exception.
                switch (value)
                {
                    case ScrollbarModes.Auto:
                        Grid.ScrollBar = GridScrollBarMode.Auto;
                        break;
                    case ScrollbarModes.Off:
                        Grid.ScrollBar = GridScrollBarMode.Off;
                        break;
                    case ScrollbarModes.On:
                        Grid.ScrollBar = GridScrollBarMode.On;
                        break;
                }

            }
        }

        /// <summary>
        /// Sets the CSS class to use for the scroll bar.
        /// </summary>
        [
        DefaultValue("ScrollBar"),
        Description("The stylesheet class to use for the scrollbar."),
        Category("Brareza"),
        Bindable(true),
        Localizable(false)
        ]
        public string CssClassScrollBar
        {
            get
            {
                return Grid.ScrollBarCssClass;
            }
            set
            {
                Grid.ScrollBarCssClass = value;
            }
        }

        /// <summary>
        /// Sets the CSS class to use for the scroll bar's grip.
        /// </summary>
        [
        DefaultValue("ScrollGrip"),
        Description("The stylesheet class to use for the grip of the scrollbar."),
        Category("Brareza"),
        Bindable(true),
        Localizable(false)
        ]
        public string CssClassScrollGrip
        {
            get
            {
                return Grid.ScrollGripCssClass;
            }
            set
            {
                Grid.ScrollGripCssClass = value;
            }
        }

        public bool UseFormattedDataCells
        {
            get
            {
                return _UseFormattedDataCells;
            }
            set
            {
                _UseFormattedDataCells = value;
            }
        }

        /// <summary>
        /// Gets/Sets the clientside script to run when the delete button on the toolbar is clicked.
        /// </summary>
        [
        Localizable(false),
        Description("Gets or sets the client side script to run when the toolbar delete button is clicked."),
        Category("Brareza"),
        Bindable(true),
        DefaultValue("")
        ]
        public string ClientSideOnDeleteButtonClick
        {
            get { return _ClientSideOnDeleteButtonClick; }
            set { _ClientSideOnDeleteButtonClick = value; }
        }

        ///<summary>Gets or sets the client side function that fires when the edit button is clicked.</summary>
        [
        Localizable(false),
        Description("Gets or sets the client side script to run when the toolbar edit button is clicked."),
        Obsolete("This method is being renamed to be consistent with other client side properties.  This method will go away in a future build of WebControls.  See ClientSideOnEditButtonClick.  (Obsoleted on 5/24/2007)"),
        Category("Brareza"),
        Bindable(true),
        DefaultValue("")
        ]
        public string ClientEditButtonOnClick
        {
            // Forwards to ClientSideOnEditButtonClick, so both names read and write the same
            // stored value.
            get { return ClientSideOnEditButtonClick; }
            set { ClientSideOnEditButtonClick = value; }
        }

        ///<summary>Gets or sets the client side function that fires when the edit button is clicked.</summary>
        [
        Localizable(false),
        Description("Gets or sets the client side script to run when the toolbar edit button is clicked."),
        Category("Brareza"),
        Bindable(true),
        DefaultValue("")
        ]
        public string ClientSideOnEditButtonClick
        {
            get { return _clientSideOnEditButtonClick; }
            set { _clientSideOnEditButtonClick = value; }
        }

        /// <summary>
        /// Gets/Sets the clientside script to run when the clear button on the advanced search dialog is clicked.
        /// </summary>
        [
        Localizable(false),
        Description("Gets or sets the name of the client side function to run when the advanced search clear button is clicked."),
        Category("Brareza"),
        Bindable(true),
        DefaultValue("")
        ]
        public string ClientSideOnAdvancedSearchClearButtonClick
        {
            get { return _clientSideOnAdvancedSearchClearButtonClick; }
            set { _clientSideOnAdvancedSearchClearButtonClick = value; }
        }

        /// <summary>
        /// Gets/Sets the clientside script to run when the close button on the advanced search dialog is clicked.
        /// </summary>
        [
        Localizable(false),
        Description("Gets or sets the name of the client side function to run when the advanced search close button is clicked."),
        Category("Brareza"),
        Bindable(true),
        DefaultValue("")
        ]
        public string ClientSideOnAdvancedSearchCloseButtonClick
        {
            get { return _clientSideOnAdvancedSearchCloseButtonClick; }
            set { _clientSideOnAdvancedSearchCloseButtonClick = value; }
        }

        ///<summary>Gets or sets the client side function that fires when an item is selected.</summary>
        [
        Localizable(false),
        Description("Client side function to call when an item is selected. The function will be called with one parameter: the selected item."),
        Category("Brareza"),
        Bindable(true),
        DefaultValue("")
        ]
        public string ClientSideOnCellClick
        {
            get { return _ClientSideOnCellClick; }
            set
            {
                _ClientSideOnCellClick = value;
            }
        }

        ///<summary>Gets or sets the client side function that fires when an item is double clicked.</summary>
        [
        Localizable(false),
        Description("Client side function to call when an item is selected. The function will be called with one parameter: the item that was doubleclicked."),
        Category("Brareza"),
        Bindable(true),
        DefaultValue("")
        ]
        public string ClientSideOnRowDoubleClick
        {
            get { return _clientSideOnRowDoubleClick; }
            set { _clientSideOnRowDoubleClick = value; }
        }

        ///<summary>Gets or sets the client side function that fires when the grid's callback is complete.</summary>
        [
        Localizable(false),
        Description("Client side function to call when the grid's callback is complete."),
        Category("Brareza"),
        Bindable(true),
        DefaultValue("")
        ]
        public string ClientSideOnCallbackComplete
        {
            get { return _clientSideOnCallbackComplete; }
            set { _clientSideOnCallbackComplete = value; }
        }

        ///<summary>Gets or sets the client side function that fires when a checkbox is checked or unchecked.</summary>
        [
        Localizable(false),
        Description("Identifier of client-side function to call when a checkbox is checked or unchecked."),
        Category("Brareza"),
        Bindable(true),
        DefaultValue("")
        ]
        public string ClientSideOnCheckBoxClick
        {
            // Reads EventHandler straight off ItemCheckChange with no null check, unlike
            // ClientSideOnItemUnSelect, so this getter depends on the inner grid having that
            // client event set.
            get { return Grid.ClientEvents.ItemCheckChange.EventHandler; }
            // Each assignment replaces the whole ClientEvent with a new one holding only the given
            // handler name.
            set { Grid.ClientEvents.ItemCheckChange = new ClientEvent(value); }
        }

        ///<summary>Gets or sets the client side function that fires when a row is unselected.</summary>
        [
        Localizable(false),
        Description("Identifier of client-side function to call when a row is unselected."),
        Category("Brareza"),
        Bindable(true),
        DefaultValue("")
        ]
        public string ClientSideOnItemUnSelect
        {
            // Returns an empty string when no unselect handler has been assigned, so callers never
            // receive null from this getter.
            get { return Grid.ClientEvents.ItemUnSelect == null ? String.Empty : Grid.ClientEvents.ItemUnSelect.EventHandler; }
            set { Grid.ClientEvents.ItemUnSelect = new ClientEvent(value); }
        }

        [
        Obsolete("'Insert' functionality has been removed from GridControl.  11/08/07"),
        Localizable(false),
        Description("Gets/sets the name of a client side method to call before an item is inserted."),
        Category("Brareza"),
        Bindable(true),
        DefaultValue("")
        ]
        public string ClientSideOnBeforeItemInsert
        {
            // Always returns null and ignores any assigned value; kept only so existing markup
            // that sets it still compiles and parses.
            get { return null; }
            set { }
        }

        ///<summary>Gets or sets the client side function that fires before an Item is updated.</summary>
        [
        Localizable(false),
        Description("Gets/sets the name of a client side method to call before an item is updated."),
        Category("Brareza"),
        Bindable(true),
        DefaultValue("")
        ]
        public string ClientSideOnBeforeItemUpdate
        {
            // Like the other before- and after-item getters here, this reads EventHandler without
            // checking ItemBeforeUpdate for null.
            get { return Grid.ClientEvents.ItemBeforeUpdate.EventHandler; }
            set { Grid.ClientEvents.ItemBeforeUpdate = new ClientEvent(value); }
        }

        ///<summary>Gets or sets the client side function that fires before an item is deleted.</summary>
        [
        Localizable(false),
        Description("Gets/sets the name of a client side method to call before an item is deleted."),
        Category("Brareza"),
        Bindable(true),
        DefaultValue("")
        ]
        public string ClientSideOnBeforeItemDelete
        {
            get { return Grid.ClientEvents.ItemBeforeDelete.EventHandler; }
            set { Grid.ClientEvents.ItemBeforeDelete = new ClientEvent(value); }
        }

        [
        Obsolete("'Insert' functionality has been removed from GridControl.  11/08/07"),
        Localizable(false),
        Description("Gets/sets the name of a client side method to call when an item is inserted."),
        Category("Brareza"),
        Bindable(true),
        DefaultValue("")
        ]
        public string ClientSideOnItemInsert
        {
            // Always returns null and discards assigned values; present only so existing pages
            // that set it keep working.
            get { return null; }
            set { }
        }

        ///<summary>Gets or sets the client side function that fires when an item is updated.</summary>
        [
        Localizable(false),
        Description("Gets/sets the name of a client side method to call when an item is updated."),
        Category("Brareza"),
        Bindable(true),
        DefaultValue("")
        ]
        public string ClientSideOnItemUpdate
        {
            get { return Grid.ClientEvents.ItemUpdate.EventHandler; }
            set { Grid.ClientEvents.ItemUpdate = new ClientEvent(value); }
        }

        ///<summary>Gets or sets the client side function that fires when an item is deleted.</summary>
        [
        Localizable(false),
        Description("Gets/sets the name of a client side method to call when an item is deleted."),
        Category("Brareza"),
        Bindable(true),
        DefaultValue("")
        ]
        public string ClientSideOnItemDelete
        {
            get { return Grid.ClientEvents.ItemDelete.EventHandler; }
            set { Grid.ClientEvents.ItemDelete = new ClientEvent(value); }
        }

        ///<summary>Gets or sets the client side function that fires when the details panel is shown.</summary>
        [
        Localizable(false),
        Description("Gets/sets the name of a client side method to call when the details panel is shown."),
        Category("Brareza"),
        Bindable(true),
        DefaultValue("")
        ]
        public string ClientSideOnDetailsPanelShown
        {
            get { return _ClientSideOnDetailsPanelShown; }
            set { _ClientSideOnDetailsPanelShown = value; }
        }

        ///<summary>Gets or sets the client side function that fires when the details panel is hidden.</summary>
        [
        Localizable(false),
        Description("Gets/sets the name of a client side method to call when the details panel is hidden."),
        Category("Brareza"),
        Bindable(true),
        DefaultValue("")
        ]
        public string ClientSideOnDetailsPanelHidden
        {
            get { return _ClientSideOnDetailsPanelHidden; }
            set { _ClientSideOnDetailsPanelHidden = value; }
        }

        ///<summary>Gets or sets whether we should use our column sizing mechanism, or the buggy ca default</summary>
        [
        Localizable(false),
        Description("Turns off our handling of grid column sizing and leaves it to the buggy ca default"),
        Category("Brareza"),
        Bindable(true),
        DefaultValue(true)
        ]
        public bool EnableSpecialCaseColumnSizing
        {
            get { return _EnableSpecialCaseColumnSizing; }
            set { _EnableSpecialCaseColumnSizing = value; }
        }

        [
        Localizable(false),
        Description("Determines whether or not to show the column headers for the grid."),
        Category("Brareza"),
        Bindable(true),
        DefaultValue(true)
        ]
        public bool ShowColumnHeaders
        {
            get
            {
                return _ShowColumnHeaders;
            }
            set
            {
                _ShowColumnHeaders = value;
            }
        }

        [
        Localizable(false),
        Description("Determines whether or not to allow sorting the grid by clicking on column headers."),
        Category("Brareza"),
        Bindable(true),
        DefaultValue(true)
        ]
        public bool AllowSorting
        {
            get
            {
                return _AllowSorting;
            }
            set
            {
                _AllowSorting = value;
            }
        }

        /// <summary>
        /// Id of field in DataKeyField to use as unique identifier for items in grid.
        /// </summary>
        [
        Localizable(false),
        Description("The name of the field which contains unique keys for items in the grid."),
        Category("Brareza"),
        Bindable(true),
        DefaultValue("")
        ]
        public string DataKeyField
        {
            get { return _DataKeyField; }
            set { _DataKeyField = value; }
        }

        /// <summary>
        /// Setting to see if the grid automatically sets the datakey field (based on data source column name) or
        /// not.
        /// </summary>
        [
        Localizable(false),
        Description("Gets/Sets whether to enable automatic datakey field generation"),
        Category("Brareza"),
        Bindable(true),
        DefaultValue("")
        ]
        public bool EnableAutomaticDataKeyField
        {
            get { return _EnableAutomaticDataKeyField; }
            set { _EnableAutomaticDataKeyField = value; }
        }

        /// <summary>
        /// Record number first item to display in grid.
        /// </summary>
        [
        Localizable(false),
        Description("Gets or sets the record number first item to display in the grid (i.e.: the number of items to skip when rendering the grid).  Due to ComponentArt limitations, this must be set during Page_Load, and will not have a proper effect if used later (such as in the event handler)."),
        Category("Brareza"),
        Bindable(true),
        DefaultValue("")
        ]
        public int RecordOffset
        {
            // Forwarded straight to the inner grid; per its description it must be set during
            // Page_Load to take effect.
            get { return Grid.RecordOffset; }
            set { Grid.RecordOffset = value; }
        }

        /// <summary>
        /// Count of records inside of grid control.
        /// </summary>
        [
        Localizable(false),
        Description("Gets or sets the number of rows in the grid."),
        Category("Brareza"),
        Bindable(true),
        DefaultValue("")
        ]
        public int RecordCount
        {
            // Forwarded to the inner grid and writable, so the count can be set independently of
            // how many rows the data source actually holds.
            get { return Grid.RecordCount; }
            set { Grid.RecordCount = value; }
        }

        /// <summary>
        /// Count of columns inside of grid control.
        /// </summary>
        [
        Localizable(false),
        Description("Gets or sets the number of columns in the grid."),
        Category("Brareza"),
        Bindable(true),
        DefaultValue(0),
        Obsolete("This is not used by GridControl and will be removed in the future.  Obsoleted on 7/5/2007.")
        ]
        public int ColumnCount
        {
            get { return _columnCount; }
            set { _columnCount = value; }
        }

        /// <summary>
        /// Underlying grid's data source.
        /// </summary>
        [
        Localizable(false),
        Description("The data source to bind to."),
        Category("Brareza"),
        Bindable(true),
        DefaultValue("")
        ]
        public object DataSource
        {
            get
            {
                // Both accessors go through the stored-data-source helpers rather than the inner
                // grid's DataSource, so the value read back is the one saved by SaveDataSource.
                return GetDataSource();
            }
            set
            {
                // The value is passed by reference, so SaveDataSource can replace it; only the
                // local copy of value is affected, not the caller's variable.
                SaveDataSource(ref value);
            }
        }

        /// <summary>
        /// Whether or not the grid control allows editing of data in the grid.
        /// </summary>
        [
        Localizable(false),
        Description("Gets or sets whether to allow editing of data in the grid."),
        Category("Brareza"),
        Bindable(true),
        DefaultValue(false)
        ]
        public bool AllowEdit
        {
            // Editing is held on the inner grid, whereas AllowDelete and AllowUpdate are kept in
            // fields on this control.
            get { return Grid.AllowEditing; }
            set { Grid.AllowEditing = value; }
        }

        /// <summary>
        /// Whether or not the grid control allows insert.
        /// </summary>
        [
        Localizable(false),
        Description("Gets or sets whether to allow the addition of new rows to the grid."),
        Category("Brareza"),
        Obsolete("'Insert' functionality has been removed from GridControl.  11/08/07"),
        Bindable(true),
        DefaultValue(false)
        ]
        public bool AllowInsert
        {
            // Always reports false and ignores assignments, so inserting can never be enabled
            // through this property.
            get { return false; }
            set { }
        }

        /// <summary>
        /// Whether or not the grid control allows delete.
        /// </summary>
        [
        Localizable(false),
        Description("Gets or sets whether to allow the deletion of rows in the grid."),
        Category("Brareza"),
        Bindable(true),
        DefaultValue(false)
        ]
        public bool AllowDelete
        {
            get { return _allowDelete; }
            set { _allowDelete = value; }
        }

        /// <summary>
        /// Whether or not the user is allowed to update rows.
        /// </summary>
        [
        Localizable(false),
        Description("Gets or sets whether to allow the updating of rows in the grid."),
        Category("Brareza"),
        Bindable(true),
        DefaultValue(false)
        ]
        public bool AllowUpdate
        {
            get { return _allowUpdate; }
            set { _allowUpdate = value; }
        }

        /// <summary>
        /// Javascript code to invoke when the user wants to see an item's context menu.
        /// </summary>
        [
        Localizable(false),
        Description("OnContextMenu"),
        Category("Brareza"),
        Bindable(true),
        DefaultValue("")
        ]
        public string OnContextMenu
        {
            get { return Grid.OnContextMenu; }
            set { Grid.OnContextMenu = value; }
        }

        /// <summary>
        /// Gets or sets whether or not to enable context menus.
        /// </summary>
        [
        Localizable(false),
        Description("Gets or sets whether a right click on a row should bring up an item context menu. A column named 'ItemGuid' or 'Guid' must be present in the datasource and Grid columns."),
        Category("Brareza"),
        Bindable(true),
        DefaultValue(false)
        ]
        public bool EnableContextMenu
        {
            get
            {
                return _EnableContextMenu;
            }
            set
            {
                _EnableContextMenu = value;
            }
        }

        /// <summary>
        /// Gets or sets whether or not to pass DataKeyField instead of first column to context menu data provider 
        /// </summary>
        [
        Localizable(false),
        Description("Gets or sets whether DataKeyField values (as opposed to the first column values) should be passed to context menu data provider"),
        Category("Brareza"),
        Bindable(true),
        DefaultValue(false)
        ]
        public bool UseDataKeyFieldValueForContextMenuCallbackIDs
        {
            get { return _UseDataKeyFieldValueForContextMenuCallbackIDs; }
            set { _UseDataKeyFieldValueForContextMenuCallbackIDs = value; }
        }


        /// <summary>
        /// Gets or sets the IGridProvider that the GridControl should use.
        /// </summary>
        [
        Localizable(false),
        Description("Sets the IGridProvider that the GridControl should use."),
        Category("Brareza"),
        Bindable(true),
        DefaultValue("")
        ]
        public IGridProvider DataProvider
        {
            get { return _DataProvider; }
            set { _DataProvider = value; }
        }

        /// <summary>
        /// Sets a String representation of the type of dataprovider to use.
        /// If the dataprovider is under a namespace simply use the namespace along
        /// with the class name in the form of NAMESPACE.CLASSNAME
        /// </summary>
        public string DataProviderType
        {
            set
            {
                // Passing true makes Type.GetType throw when the name cannot be resolved, so an
                // unknown type name fails here instead of yielding a null type. A name without an
                // assembly qualifier is looked up only in the calling assembly and mscorlib, so a
                // provider in another assembly needs its assembly-qualified name.
                Type t = Type.GetType(value,
                                       true);
                ConstructorInfo ci;
                try
                {
                    // GetConstructor returns null rather than throwing when the type has no public
                    // parameterless constructor, so the catch around it does not cover that case;
                    // the Invoke below then fails on the null reference.
                    ci = t.GetConstructor(Type.EmptyTypes);
                }
                catch (Exception e)
                {
                    // Rethrowing with "throw e" resets the exception's stack trace to this line,
                    // so the original throw site inside GetConstructor is lost from diagnostics.
                    throw e;
                }

                // The cast requires the named type to implement IGridProvider; any other type
                // raises InvalidCastException after the instance has already been constructed. The
                // new instance replaces whatever DataProvider was set before.
                this.DataProvider = (IGridProvider)ci.Invoke(new object[] { });
            }
        }

        /// <summary>
        /// Gets the context menu data provider.
        /// </summary>
        public IMenuProvider ContextMenuDataProvider
        {
            get
            {
                return _ContextMenuDataProvider;
            }
            set
            {
                _ContextMenuDataProvider = value;
            }
        }

        /// <summary>
        /// Gets the grid control items.  Read-only.
        /// </summary>
        [
        Localizable(false),
        Description("The collection of GridItems that will be returned to the client."),
        Category("Brareza"),
        Bindable(true),
        DefaultValue("")
        ]
        public GridItemCollection Items
        {
            get
            {
                // Returns the inner grid's live collection, not a copy, so changes to it act on
                // the grid directly.
                return Grid.Items;
            }
        }

        /// <summary>
        /// Gets the grid control items.  Read-only.
        /// </summary>
        public GridControlItemCollection GridControlItems
        {
            get
            {
                // A new wrapper is created on every read, so two reads give different wrapper
                // objects over the same inner Items collection; changes made through the wrapper's
                // items are seen through both.
                var collection = new GridControlItemCollection();
                collection.Items = Grid.Items;
                return collection;
            }
        }

        /// <summary>
        /// Rows that are in the current GridControl's data source.  The wrapper classes that contain the grid items (such as GridControlItemCollection)
        /// do not have similar method/property names that map directly to ADO.NET, and they do not have the ability to access the underlying ADO.NET
        /// DataRow objects.  For that reason, we expose the underlying collection.
        /// </summary>
        /// <example>Obtaining the first grid items row:
        ///   object obj = grid.GridDataRows[0]["ItemGuid"];
        ///   Guid newGuid = (Guid) obj;
        /// </example>
        [
        Description("Gets access to the rows in the GridControl's underlying CA Grid data source."),
        Category("Brareza")    
        ]
        public System.Data.DataRowCollection GridDataRows
        {
            get
            {
                DataSet dataSet = null;
                // In manual paging mode the rows come from the stored data source rather than from
                // the inner grid, because the two can differ in that mode. Either way the source
                // is cast to DataSet, so a non-DataSet source such as a DataTable or a list throws
                // InvalidCastException here rather than returning null.
                if (this.EnableManualPagingMode)
                {
                    dataSet = (DataSet)this.GetDataSource();
                }
                else
                {
                    dataSet = (DataSet)this.Grid.DataSource;
                }

                // Returns null, not an empty collection, when there is no data set or it has no
                // tables, so callers must check before indexing into the rows. Only the first
                // table is ever exposed; any further tables in the data set are ignored.
                if (dataSet != null && dataSet.Tables.Count > 0)
                {
                    DataTable firstTable = dataSet.Tables[0];
                    if (firstTable != null)
                    {
                        return firstTable.Rows;
                    }
                }
                return null;
            }
        }

        /// <summary>
        /// Gets the selected items in the grid control.  Read-only.
        /// </summary>
        [
        Localizable(false),
        Description("The collection of selected GridItems. Read-only."),
        Category("Brareza"),
        Bindable(true),
        DefaultValue("")
        ]
        public GridItemCollection SelectedItems
        {
            get
            {
                // Returns the inner grid's live selection collection, not a copy.
                return Grid.SelectedItems;
            }
        }

        /// <summary>
        /// Keys of the selected items.
        /// </summary>
        public string[] SelectedKeys
        {
            get
            {
                // Returns the inner grid's key array as it stands at the time of the call.
                return Grid.SelectedKeys;
            }
        }

        /// <summary>
        /// Gets the grid control selected items.
        /// </summary>
        public GridControlItemCollection GridControlSelectedItems
        {
            get
            {
                // As with GridControlItems, each read builds a fresh wrapper around the inner
                // grid's current selection, so it reflects the selection at the time of the call
                // rather than a snapshot kept by this control.
                var collection = new GridControlItemCollection();
                collection.Items = Grid.SelectedItems;
                return collection;
            }
        }

        /// <summary>
        /// A collection of controls that come to the far right of the grid's toolbar, after the search controls.
        /// </summary>
        [Description("A collection of controls that come to the far right of the grid's toolbar, after the search controls."),
        PersistenceMode(PersistenceMode.InnerProperty),
        Browsable(false)]
        public ControlCollection AdditionalRightControls
        {
            get
            {
                // The collection is created lazily with this control as its owner, so controls
                // added to it are parented to the GridControl. Reading the property therefore
                // never returns null.
                if (_additionalRightControls == null)
                {
                    _additionalRightControls = new ControlCollection(this);
                }

                return _additionalRightControls;
            }
        }

        /// <summary>
        /// Gets the client id of the underlying gridapplet.
        /// </summary>
        [
        Localizable(false),
        Description("Gets the ClientId of the inner grid control."),
        Category("Brareza"),
        Bindable(true),
        DefaultValue("")
        ]
        public string GridClientID
        {
            // The inner grid's client ID, which differs from this control's own ClientID; use it
            // when client script needs to reach the grid itself.
            get { return Grid.ClientID; }
        }
        #endregion
    }
}
