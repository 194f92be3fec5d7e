using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using ComponentArt.Web.UI;
using System.ComponentModel;

namespace Brareza.WebControls
{
    /// <summary>
    /// Represents a column in the GridControl.
    /// </summary>
    [ToolboxItem(false)]
    public class GridControlColumn : BrarezaCompositeControl
    {
        #region Constructor(s)

        /// <summary>
        /// Constructor
        /// </summary>
        public GridControlColumn()
        {
            // Goes through the fields and the setter so the wrapped CAGridColumn also receives the
            // ascending default; Align is only mirrored to CAGridColumn when its setter runs.
            _Align = TextAlignment.Center;
            DefaultSortDirection = ColumnSortDirection.Ascending;
        }

        #endregion

        #region Brareza Specific Properties

        private TextAlignment _Align;
        /// <summary>
        /// The content alignment to apply to the header of this column.
        /// </summary>
        [Description("The content alignment to apply to the header of this column."),
        Bindable(true), Category("Appearance"), DefaultValue("Center"), Localizable(true)]
        public TextAlignment Align
        {
            get
            {
                return _Align;
            }
            set
            {
                _Align = value;

                // Any value outside Left, Center and Right maps to Center on the wrapped column,
                // while _Align keeps the value that was given.
                switch (_Align)
                {
                    case TextAlignment.Left:
                        CAGridColumn.Align = ComponentArt.Web.UI.TextAlign.Left;
                        break;
                    case TextAlignment.Center:
                        CAGridColumn.Align = ComponentArt.Web.UI.TextAlign.Center;
                        break;
                    case TextAlignment.Right:
                        CAGridColumn.Align = ComponentArt.Web.UI.TextAlign.Right;
                        break;
                    default:
                        CAGridColumn.Align = ComponentArt.Web.UI.TextAlign.Center;
                        break;
                }
            }
        }

        /// <summary>
        /// Whether to allow editing of data in this column.
        /// </summary>
        [Bindable(true), Category("Behavior"), DefaultValue("false"),
        Description("Whether to allow editing of data in this column."), Localizable(true)]
        public bool AllowEditing
        {
            get
            {
                bool result = false;
                // InheritBool has an inherit state as well as True and False; anything other than
                // True, including inherit, reads as false here.
                if (CAGridColumn.AllowEditing == ComponentArt.Web.UI.InheritBool.True)
                {
                    result = true;
                }
                return result;
            }
            set
            {
                // Once set through this wrapper the column always holds an explicit True or False,
                // never inherit.
                CAGridColumn.AllowEditing = (value ? ComponentArt.Web.UI.InheritBool.True : ComponentArt.Web.UI.InheritBool.False);
            }
        }

        /// <summary>
        /// The type of this column.
        /// </summary>
        [DefaultValue(ComponentArt.Web.UI.GridColumnType.Default)]
        public GridControlColumnType ColumnType
        {
            get
            {
                // Wrapped column types other than Default and CheckBox read back as Default, so a
                // get-then-set round trip loses them.
                switch (CAGridColumn.ColumnType)
                {
                    case ComponentArt.Web.UI.GridColumnType.Default:
                        return GridControlColumnType.Default;
                    case ComponentArt.Web.UI.GridColumnType.CheckBox:
                        return GridControlColumnType.CheckBox;
                    default:
                        return GridControlColumnType.Default;
                }
            }
            set
            {
                GridControlColumnType colType = value;
                switch (colType)
                {
                    case GridControlColumnType.CheckBox:
                        CAGridColumn.ColumnType = ComponentArt.Web.UI.GridColumnType.CheckBox;
                        break;
                    case GridControlColumnType.Default:
                        CAGridColumn.ColumnType = ComponentArt.Web.UI.GridColumnType.Default;
                        break;
                    default:
                        CAGridColumn.ColumnType = ComponentArt.Web.UI.GridColumnType.Default;
                        break;
                }
            }
        }

        /// <summary>
        /// Gets or sets whether to allow grouping by this column.
        /// </summary>
        [Bindable(true), Category("Behavior"), Description("Gets or sets whether to allow grouping by this column."),
        DefaultValue("true"), Localizable(true)]
        public bool AllowGrouping
        {
            get
            {
                bool result = false;
                // Inherit or False both read as false, even though the attribute advertises true
                // as the default.
                if (CAGridColumn.AllowGrouping == ComponentArt.Web.UI.InheritBool.True)
                {
                    result = true;
                }
                return result;
            }
            set
            {
                CAGridColumn.AllowGrouping = (value ? ComponentArt.Web.UI.InheritBool.True : ComponentArt.Web.UI.InheritBool.False);
            }
        }

        /// <summary>
        /// The ID of the server template to use for this column.
        /// </summary>
        [Bindable(true), Category("Behavior"), DefaultValue(""),
        Description("The server template to use for this column."), Localizable(true)]
        public string DataCellServerTemplateId
        {
            get
            {
                return CAGridColumn.DataCellServerTemplateId;
            }
            set
            {
                CAGridColumn.DataCellServerTemplateId = value;
            }
        }

        /// <summary>
        /// The ID of the client template to use for the data cells in this column.
        /// </summary>
        [Bindable(true), Category("Behavior"), DefaultValue(""),
        Description("The ID of the client template to use for the data cells in this column."), Localizable(true)]
        public string DataCellClientTemplateId
        {
            get
            {
                return CAGridColumn.DataCellClientTemplateId;
            }
            set
            {
                CAGridColumn.DataCellClientTemplateId = value;
            }
        }

        /// <summary>
        /// The ID of the server template to use for editing this column.
        /// </summary>
        [Bindable(true), Category("Behavior"), DefaultValue(""),
        Description("The server template to use for editing this column."), Localizable(true)]
        public string EditCellServerTemplateId
        {
            get
            {
                return CAGridColumn.EditCellServerTemplateId;
            }
            set
            {
                CAGridColumn.EditCellServerTemplateId = value;
            }
        }

        /// <summary>
        /// Whether to allow HTML in the content for this column.
        /// </summary>
        [Bindable(true), Category("Behavior"), DefaultValue("true"),
        Description("Whether to allow HTML in the content for this column."), Localizable(true)]
        public bool AllowHtmlContent
        {
            get
            {
                bool result = false;
                // Reads false unless the wrapped column says True explicitly.
                if (CAGridColumn.AllowHtmlContent == ComponentArt.Web.UI.InheritBool.True)
                {
                    result = true;
                }
                return result;
            }
            set
            {
                CAGridColumn.AllowHtmlContent = (value ? ComponentArt.Web.UI.InheritBool.True : ComponentArt.Web.UI.InheritBool.False);
            }
        }

        /// <summary>
        /// Gets or sets whether to allow reordering of this column.
        /// </summary>
        [Bindable(true), Category("Behavior"), DefaultValue("true"),
        Description("Gets or sets whether to allow reordering of this column."), Localizable(true)]
        public bool AllowReordering
        {
            get
            {
                bool result = false;
                // Reads false unless explicitly True on the wrapped column.
                if (CAGridColumn.AllowReordering == ComponentArt.Web.UI.InheritBool.True)
                {
                    result = true;
                }
                return result;
            }
            set
            {
                CAGridColumn.AllowReordering = (value ? ComponentArt.Web.UI.InheritBool.True : ComponentArt.Web.UI.InheritBool.False);
            }
        }

        /// <summary>
        /// Whether to allow sorting by this column.
        /// </summary>
        [Bindable(true), Category("Behavior"), DefaultValue("true"),
        Description("Whether to allow sorting by this column."), Localizable(true)]
        public bool AllowSorting
        {
            get
            {
                bool result = false;
                // Reads false unless explicitly True on the wrapped column.
                if (CAGridColumn.AllowSorting == ComponentArt.Web.UI.InheritBool.True)
                {
                    result = true;
                }
                return result;
            }
            set
            {
                CAGridColumn.AllowSorting = (value ? ComponentArt.Web.UI.InheritBool.True : ComponentArt.Web.UI.InheritBool.False);
            }
        }

        /// <summary>
        /// The name of the field in the data source to use for this column.
        /// </summary>
        [Bindable(true), Category("Behavior"), DefaultValue(""),
        Description("The name of the field in the data source to use for this column."), Localizable(true)]
        public string DataField
        {
            get
            {
                return CAGridColumn.DataField;
            }
            set
            {
                CAGridColumn.DataField = value;
            }
        }

        /// <summary>
        /// The type of the data in this column.
        /// </summary>
        [Bindable(true), Category("Behavior"), DefaultValue(""),
        Description("The type of the data in this column."), Localizable(true)]
        public Type DataType
        {
            get
            {
                return CAGridColumn.DataType;
            }
            set
            {
                CAGridColumn.DataType = value;
            }
        }

        private ColumnSortDirection _DefaultSortDirection;
        /// <summary>
        /// The sort direction to use for the first sort request on this column.
        /// </summary>
        [Bindable(true), Category("Appearance"), DefaultValue("Asc"),
        Description("The sort direction to use for the first sort request on this column."), Localizable(true)]
        public ColumnSortDirection DefaultSortDirection
        {
            get
            {
                return _DefaultSortDirection;
            }
            set
            {
                _DefaultSortDirection = value;
                // Unknown values fall back to Ascending on the wrapped column, while
                // _DefaultSortDirection keeps the value that was given.
                switch (_DefaultSortDirection)
                {
                    case ColumnSortDirection.Ascending:
                        CAGridColumn.DefaultSortDirection = ComponentArt.Web.UI.GridSortDirection.Ascending;
                        break;
                    case ColumnSortDirection.Descending:
                        CAGridColumn.DefaultSortDirection = ComponentArt.Web.UI.GridSortDirection.Descending;
                        break;
                    default:
                        CAGridColumn.DefaultSortDirection = ComponentArt.Web.UI.GridSortDirection.Ascending;
                        break;
                }
            }
        }

        /// <summary>
        /// The CssClass to use on cells in this column when in edit mode.
        /// </summary>
        [Bindable(true), Category("Appearance"), DefaultValue(""),
        Description("The CssClass to use on cells in this column when in edit mode."), Localizable(true)]
        public string CssClassEditCell
        {
            get
            {
                return CAGridColumn.EditCellCssClass;
            }
            set
            {
                CAGridColumn.EditCellCssClass = value;
            }
        }

        /// <summary>
        /// The CssClass to use on edit fields in this column.
        /// </summary>
        [Bindable(true), Category("Appearance"), DefaultValue(""),
        Description("The CssClass to use on edit fields in this column."), Localizable(true)]
        public string CssClassEditField
        {
            get
            {
                return CAGridColumn.EditFieldCssClass;
            }
            set
            {
                CAGridColumn.EditFieldCssClass = value;
            }
        }

        /// <summary>
        /// Whether to disallow resizing of this column.
        /// </summary>
        [Bindable(true), Category("Behavior"), DefaultValue("false"),
        Description("Whether to disallow resizing of this column."), Localizable(true)]
        public bool FixedWidth
        {
            get
            {
                return CAGridColumn.FixedWidth;
            }
            set
            {
                CAGridColumn.FixedWidth = value;
            }
        }

        /// <summary>
        /// Width (in pixels) of this column.
        /// </summary>
        /// <remarks>The CAGridColumn.Width contains 16 pixels that are used to allow a newline on text when ncessary.  This property subtracts those 16 pixels when getting the value.
        /// The set accessor adds 16 pixels before setting the values.  This allows the user to be accurate to the pixel even with a newline character.</remarks>
        [Bindable(true), Category("Behavior"), Description("Width (in pixels) of this column."),
        Localizable(true)]
        public Unit Width
        {
            get
            {
                // The wrapped width includes 16 extra pixels for wrapped text; for example a
                // stored 116 reads back as 100px. A stored width under 16 gives a negative Unit,
                // which throws.
                return new Unit(CAGridColumn.Width - 16, UnitType.Pixel);
            }
            set
            {
                // Percent or em widths cannot be turned into the pixel value the wrapped column
                // stores.
                if (value.Type != UnitType.Pixel)
                {
                    throw new Exception("This property only accepts pixels.");
                }
                // The cast drops fractions: 100.7px stores 116 and reads back as 100px.
                CAGridColumn.Width = (int)value.Value + 16;
            }
        }

        /// <summary>
        /// The foreign key to use for looking up data for this column.
        /// </summary>
        [Bindable(true), Category("Behavior"),
        Description("The foreign key to use for looking up data for this column."), DefaultValue(""),
        Localizable(true)]
        public string ForeignDataKeyField
        {
            set
            {
                CAGridColumn.ForeignDataKeyField = value;
            }
            get
            {
                return CAGridColumn.ForeignDataKeyField;
            }
        }

        /// <summary>
        /// The field in the foreign table that contains the display value to use in this column.
        /// </summary>
        [Bindable(true), Category("Behavior"),
        Description("The field in the foreign table that contains the display value to use in this column."), DefaultValue(""),
        Localizable(true)]
        public string ForeignDisplayField
        {
            get
            {
                return CAGridColumn.ForeignDisplayField;
            }
            set
            {
                CAGridColumn.ForeignDisplayField = value;
            }
        }

        /// <summary>
        /// The foreign table to look for this column's data in.
        /// </summary>
        [Bindable(true), Category("Behavior"),
        Description("The foreign table to look for this column's data in."), DefaultValue(""),
        Localizable(true)]
        public string ForeignTable
        {
            get
            {
                return CAGridColumn.ForeignTable;
            }
            set
            {
                CAGridColumn.ForeignTable = value;
            }
        }

        /// <summary>
        /// Specifies the type of edit interface a ComponentArt.Web.UI.GridColumn implements.
        /// </summary>
        [Bindable(true), Category("Behavior"),
        Description("Specifies the type of edit interface a ComponentArt.Web.UI.GridColumn implements."),
        Localizable(true)]
        public ComponentArt.Web.UI.GridColumnEditControlType EditControlType
        {
            get
            {
                return CAGridColumn.EditControlType;
            }
            set
            {
                CAGridColumn.EditControlType = value;
            }
        }

        /// <summary>
        /// The client-side expression to use for setting the value of a custom edit control.
        /// </summary>
        [Bindable(true), Category("Behavior"), DefaultValue(""),
        Description("The client-side expression to use for setting the value of a custom edit control."),
        Localizable(true)]
        public string CustomEditSetExpression
        {
            get
            {
                return CAGridColumn.CustomEditSetExpression;
            }
            set
            {
                CAGridColumn.CustomEditSetExpression = value;
            }
        }

        /// <summary>
        /// The client-side expression to use for getting the value of a custom edit control.
        /// </summary>
        [Bindable(true), Category("Behavior"), DefaultValue(""),
        Description("The client-side expression to use for getting the value of a custom edit control."),
        Localizable(true)]
        public string CustomEditGetExpression
        {
            get
            {
                return CAGridColumn.CustomEditGetExpression;
            }
            set
            {
                CAGridColumn.CustomEditGetExpression = value;
            }
        }

        /// <summary>
        /// The format string to use for data in this column.
        /// </summary>
        [Bindable(true), Category("Behavior"), DefaultValue(""),
        Description("The format string to use for data in this column."), Localizable(true)]
        public string FormatString
        {
            get
            {
                return CAGridColumn.FormatString;
            }
            set
            {
                CAGridColumn.FormatString = value;
            }
        }

        /// <summary>
        /// The CssClass to use for the heading cell of this column.
        /// </summary>
        [Bindable(true), Category("Appearance"), DefaultValue(""),
        Description("The CssClass to use for the heading cell of this column."), Localizable(true)]
        public string CssClassHeadingCell
        {
            get
            {
                return CAGridColumn.HeadingCellCssClass;
            }
            set
            {
                CAGridColumn.HeadingCellCssClass = value;
            }
        }

        /// <summary>
        /// The image to use for the column heading.
        /// </summary>
        [Bindable(true), Category("Appearance"), DefaultValue(""),
        Description("The image to use for the column heading."), Localizable(true)]
        public string HeadingImageUrl
        {
            get
            {
                return CAGridColumn.HeadingImageUrl;
            }
            set
            {
                CAGridColumn.HeadingImageUrl = value;
            }
        }

        /// <summary>
        /// The text to display in this column's heading.
        /// </summary>
        [Bindable(true), Category("Appearance"), DefaultValue(""),
        Description("The text to display in this column's heading."), Localizable(true)]
        public string HeadingText
        {
            get
            {
                return CAGridColumn.HeadingText;
            }
            set
            {
                CAGridColumn.HeadingText = value;
            }
        }

        /// <summary>
        /// The CssClass to apply to this column's heading text.
        /// </summary>
        [Bindable(true), Category("Appearance"), DefaultValue(""),
        Description("The CssClass to apply to this column's heading text."), Localizable(true)]
        public string CssClassHeadingText
        {
            get
            {
                return CAGridColumn.HeadingTextCssClass;
            }
            set
            {
                CAGridColumn.HeadingTextCssClass = value;
            }
        }

        /// <summary>
        /// Whether to search within this column.
        /// </summary>
        [Bindable(true), Category("Appearance"), DefaultValue("true"),
        Description("Whether to search within this column."), Localizable(true)]
        public bool EnableSearching
        {
            get
            {
                return CAGridColumn.IsSearchable;
            }
            set
            {
                CAGridColumn.IsSearchable = value;
            }
        }

        /// <summary>
        /// Whether to justify the sort (ascending or descending) image in the heading.
        /// </summary>
        [Bindable(true), Category("Appearance"), DefaultValue("true"),
        Description("Whether to justify the sort (ascending or descending) image in the heading."), Localizable(true)]
        public bool EnableSortImageJustification
        {
            get
            {
                return CAGridColumn.SortImageJustify;
            }
            set
            {
                CAGridColumn.SortImageJustify = value;
            }
        }

        /// <summary>
        /// Whether to wrap text in this column.
        /// </summary>
        [Bindable(true), Category("Appearance"), DefaultValue("true"),
        Description("Whether to wrap text in this column."), Localizable(true)]
        public bool EnableTextWrap
        {
            get
            {
                return CAGridColumn.TextWrap;
            }
            set
            {
                CAGridColumn.TextWrap = value;
            }
        }

        /// <summary>
        /// Whether the column is visible.
        /// </summary>
        [Bindable(true), Category("Appearance"), DefaultValue("true"),
        Description("Whether the column is visible."), Localizable(true)]
        public override bool Visible
        {
            get
            {
                // Visibility comes only from the wrapped column, not the base control's state, so
                // this control's own rendering no longer follows Visible.
                return CAGridColumn.Visible;
            }
            set
            {
                CAGridColumn.Visible = value;
            }
        }
        #endregion


        /// <summary>
        /// Reference to a GridColumn.
        /// </summary>
        internal ComponentArt.Web.UI.GridColumn CAGridColumn = new ComponentArt.Web.UI.GridColumn();
    }
}
