/*
 * Draws a single row of column header cells for a log grid, and handles clicking a header to sort
 * and dragging a header border to resize. Widths holds one entry per column: a negative entry is a
 * percentage of RenderWidth and a non-negative one is pixels. CellWidth turns an entry into
 * pixels, and UpdateColumnList copies those pixel widths into Columns and totals them. Painting
 * and all mouse hit tests subtract HScroll, so they stay in step with the grid's horizontal
 * scroll. A resize runs from mouse down on a border, through mouse moves while captured, to mouse
 * up, which raises ColumnResized. A plain click raises SortChanged. Layout saves persist Widths as
 * a pipe-separated string.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Text;
using System.Windows.Forms;

using Brareza.LogViewer.Settings;
using Brareza.LogViewer.UI.Forms;

using IO = System.IO;

namespace Brareza.LogViewer.UI.Controls
{
    /// <summary>
    /// A specialized grid column headers control
    /// support keeping track of what the sorting order
    /// and column is as well as which column to indicate
    /// as being the important one
    /// </summary>
    public class ColumnHeadersCtl : Control
    {
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public readonly LogGridColumnList Columns;

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public readonly List<double> Widths;

        private readonly int _asc;
        private readonly int _desc;
        private readonly ImageList _list;

        private int _hscroll;
        private int _resizingCell;
        private double _resizingCellWidth;

        /// <summary>
        /// Creates an instance of this control
        /// </summary>
        public ColumnHeadersCtl()
        {
            // Six columns, and the last is hidden; hidden columns are skipped when painting and
            // hit testing but still keep an entry in Widths.
            Columns = new LogGridColumnList
            {
                new LogGridColumn {Name = "Date"},
                new LogGridColumn {Name = "Description"},
                new LogGridColumn {Name = "Source"},
                new LogGridColumn {Name = "Module"},
                new LogGridColumn {Name = "TID"},
                new LogGridColumn {Name = "TID", Hidden = true}
            };
            // All defaults are percentages and add up to 100; with a RenderWidth of 1000 pixels,
            // Description gets 600 and each TID column 35.
            Widths = new List<double>
            {
                -10,
                -60,
                -15,
                -8,
                -3.5,
                -3.5
            };
            // Initial state is column 0 sorted descending, so the arrow shows on the first paint.
            SortColumn = 0;
            SortOrder = SortOrder.Descending;
            {
                _list = new ImageList();
                _list.Images.Add(Properties.Resources.icn20Asc);
                _list.Images.Add(Properties.Resources.icn20Desc);
                // These indexes follow the order the two images were added to the list, ascending
                // first.
                _asc = 0;
                _desc = 1;
            }
        }

        [Category("Behavior")]
        public LogGridViewData View { get; set; }

        [Category("Behavior")]
        public int MainColumn { get; set; }

        [Category("Behavior")]
        public double MainColumnPct { get; set; }

        [Category("Behavior")]
        public int SortColumn { get; set; }

        [Category("Behavior")]
        public SortOrder SortOrder { get; set; }


		#region Layout properties

		[Category("Appearance")]
        public override Font Font
        {
            get { return base.Font; }
            set
            {
                // The header height follows the font, using the measured text height plus 4 pixels
                // of padding.
                base.Font = value;
                // resizes the thing 
                Height = (int)Math.Ceiling(MeasureRowHeight(this, value));
            }
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public int HScroll
        {
            get { return _hscroll; }
            set
            {
                // Repaints only when the offset actually changes.
                if (_hscroll != value)
                {
                    _hscroll = value;
                    Invalidate();
                }
            }
        }

		/// <summary>
		/// the width of the client area less the vertical scrollbar width 
		/// in order to not allow the last column to get 
		/// obliterated by the scroll button
		/// </summary>
		public int RenderWidth => ClientRectangle.Width - SystemInformation.VerticalScrollBarWidth;
		#endregion

		[Category("Behavior")]
        public event Action<int> ColumnResized;

        [Category("Behavior")]
        public event Action<int> ColumnResizeAdvice;

        [Category("Behavior")]
        public event Action SortChanged;


		#region Control Layout Setup supporting methods

		/// <summary>
		/// given the specified control and font measure how tall the text row is going to be
		/// </summary>
		/// <param name="ctl">the control</param>
		/// <param name="font">the font</param>
		/// <returns>the expected height as a double</returns>
		public static double MeasureRowHeight(Control ctl, Font font)
        {
            // Reading Handle creates the window handle if it doesn't exist yet, so this can be
            // called before the control is shown.
            using (Graphics grfx = Graphics.FromHwnd(ctl.Handle))
            {
                Size size = TextRenderer.MeasureText(grfx, "Description", font);
                return (double)size.Height + 4.0;
            }
        }



		/// <summary>
		/// reset the totalwidth and adjust all of the visisble
		/// column widths
		/// </summary>
		public void UpdateColumnList()
        {
            // Hidden columns are left out of the total and keep whatever Width they already had.
            Columns.TotalWidth = 0;
            for (int i = 0; i < Columns.Count; i++)
            {
                if (Columns[i].Hidden)
                    continue;
                double w = CellWidth(i);
                Columns[i].Width = w;
                Columns.TotalWidth += w;
            }
        }

        protected override void OnResize(EventArgs e)
        {
            UpdateColumnList();
            base.OnResize(e);
        }
        #endregion


        #region painting


        /// <summary>
        /// calculate the value of each cell
        /// </summary>
        /// <param name="i">item number</param>
        /// <returns>in double the value in pixels (if the value was negative it is a percentage of the render width)</returns>
        public double CellWidth(int i)
        {
            // An index outside Widths gets a 40 pixel fallback instead of throwing.
            if (i < 0 || i >= Widths.Count)
                return 40;
            double val = Widths[i];
            // A percentage entry is scaled by the current RenderWidth; with -15 and a RenderWidth
            // of 800 this gives 120 pixels.
            return val >= 0 ? val : -val * RenderWidth / 100;
        }


        /// <summary>
        /// sets the width of a column and causes it to tell everyone that the columns can
        /// update themselves
        /// </summary>
        /// <param name="width">the new width as a double</param>
        public void CellWidth(int i, double width)
        {
            if (i < 0 || i >= Widths.Count)
                return;
            // Pixel widths are clamped to at least 10 pixels, converted by MainForm.GetPercentage
            // and stored negated, so a column resized here scales with the control. A width that
            // is already negative is held to at least 10 percent.
            if (width >= 0)
                width = -MainForm.GetPercentage(RenderWidth, Math.Max(10, width));
            else
                width = Math.Min(-10, width);
            // Recomputes the column list and repaints straight away, which is what makes a column
            // follow the mouse while it is being dragged.
            Widths[i] = width;
            UpdateColumnList();
            Invalidate();
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            // Guards against painting with no column data and falls back to the base paint.
            if (Columns == null ||
                Widths == null)
            {
                base.OnPaint(e);
                return;
            }
            //// I do it directly here as it is simply easier
            Rectangle rc = Rectangle.FromLTRB(
                ClientRectangle.X,
                ClientRectangle.Y,
                ClientRectangle.X,
                ClientRectangle.X + ClientRectangle.Height);
            // Shifting the first cell left by the scroll offset keeps the headers aligned with the
            // scrolled grid.
            rc.Offset(-_hscroll, 0);

            for (int i = 0; i < Columns.Count; i++)
            {
                LogGridColumn column = Columns[i];
                if (column == null || column.Hidden)
                    continue;
                // Each visible cell's rectangle is resized to that column's pixel width before
                // drawing.
                rc.Width = (int)CellWidth(i);
                TextRenderer.DrawText(
                    e.Graphics,
                    Columns[i].Name,
                    Font,
                    rc,
                    ForeColor,
                    BackColor,
                    TextFormatFlags.EndEllipsis | TextFormatFlags.SingleLine | TextFormatFlags.VerticalCenter);
                ControlPaint.DrawBorder3D(e.Graphics, rc, Border3DStyle.RaisedInner);

                // The sort arrow sits 18 pixels in from the cell's right edge, with its top 8
                // pixels above the control's vertical middle, and is drawn only while some sort
                // order is set.
                if (i == SortColumn)
                {
                    if (SortOrder != SortOrder.None)
                        _list.Draw(e.Graphics, rc.Right - 18, (Height / 2) - 8, (SortOrder == SortOrder.Ascending) ? _asc : _desc);
                }

                // Moving the rectangle by its own width places the next visible cell flush against
                // this one.
                rc.Offset(rc.Width, 0); // to bring it for the next one
            }
        }
        #endregion


        #region Event handling - most specifically mouse clicks and mouse drags

        /// <summary>
        /// Returns a column's left edge on screen by adding the pixel widths of every lower index
        /// to the scroll offset.
        /// </summary>
        private int cellStart(int cell)
        {
            double x = -_hscroll;
            for (int i = 0; i < cell; i++)
                x += CellWidth(i);
            return (int)x;
        }

        /// <summary>
        /// The inequalities are strict, so a point exactly on a boundary matches no column and
        /// gives -1, as does a point past the last column.
        /// </summary>
        private int cellUnderCursor(int mouseX)
        {
            double x = -_hscroll;
            for (int i = 0; i < Columns.Count; i++)
            {
                LogGridColumn column = Columns[i];
                if (column == null || column.Hidden)
                    continue;
                double w = CellWidth(i);
                if (mouseX > x && mouseX < x + w)
                    return i;
                if (mouseX < x)
                    break;
                x += w;
            }
            return -1;
        }

        /// <summary>
        /// Matches when the mouse is within 3 pixels either side of a visible column's right edge,
        /// and returns that column's index. Columns are checked left to right and the first match
        /// wins.
        /// </summary>
        private int isResizingCell(int mouseX)
        {
            double x = -_hscroll;
            for (int i = 0; i < Columns.Count; i++)
            {
                LogGridColumn column = Columns[i];
                if (column == null || column.Hidden)
                    continue;
                x += CellWidth(i);
                if (Math.Abs(mouseX - x) < 3.0)
                    return i;
            }
            return -1;
        }


        protected override void OnMouseMove(MouseEventArgs e)
        {
            // only do the clicksy thing when the mouse is not captured
            if (!Capture)
            {
                // When not dragging, this only gives feedback: a split cursor over a border, and
                // the default cursor once the mouse leaves one.
                int iCell = isResizingCell(e.X);
                if (iCell >= 0)
                {
                    Cursor = Cursors.VSplit;
                    return;
                }
                if (Cursor == Cursors.VSplit)
                    Cursor = Cursors.Default;
            }
            else if (_resizingCell >= 0)
            {
                // The new width is the distance from the column's left edge to the mouse. For
                // example, a column starting at 200 with the mouse at 350 is set to 150 pixels.
                // Widths of 10 pixels or less are ignored.
                int newx = e.X - cellStart(_resizingCell);
                if (newx > 10)
                    CellWidth(_resizingCell, newx);
            }
            base.OnMouseMove(e);
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            // Every press resets this field, to -1 when not on a border. OnMouseClick relies on
            // that value to tell a sort click from the end of a resize.
            _resizingCell = isResizingCell(e.X);
            if (_resizingCell >= 0)
            {
                // The width at the start of the drag is kept so that mouse up can tell whether
                // anything actually changed.
                _resizingCellWidth = CellWidth(_resizingCell);
                Capture = true;
                Cursor = Cursors.VSplit;
            }
            base.OnMouseDown(e);
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            if (Capture && _resizingCell >= 0)
            {
                Cursor = Cursors.Default;
                Capture = false;
                // A press and release on a border with no movement raises nothing.
                if (CellWidth(_resizingCell) != _resizingCellWidth)
                {
                    UpdateColumnList();
                    // A subscriber is left to handle the redraw; without one the control repaints
                    // itself.
                    if (ColumnResized != null)
                        ColumnResized(_resizingCell);
                    else
                        Invalidate();
                }
            }
            base.OnMouseUp(e);
        }

        private void FireSortChanged()
        {
            if (SortChanged != null)
                SortChanged();
        }

        protected override void OnMouseClick(MouseEventArgs e)
        {
            // A click that began on a border counts as a resize and never changes the sort.
            if (_resizingCell < 0)
            {
                int cell = cellUnderCursor(e.X);
                if (cell >= 0)
                {
                    // Clicking the current sort column toggles the order, and None becomes
                    // Ascending. A new column keeps the current order, with None turned into
                    // Descending.
                    if (SortColumn == cell)
                        SortOrder = (SortOrder == SortOrder.Ascending ? SortOrder.Descending : SortOrder.Ascending);
                    else
                    {
                        SortColumn = cell;
                        if (SortOrder == SortOrder.None)
                            SortOrder = SortOrder.Descending; // just cuz we do it this way
                    }
                    Invalidate(ClientRectangle);
                    FireSortChanged();
                }
            }
            base.OnMouseClick(e);
        }

        protected override void OnMouseDoubleClick(MouseEventArgs e)
        {
            // Double-clicking a border asks subscribers to resize that column and skips the base
            // handling. Without a subscriber it is handled as an ordinary double click.
            if (ColumnResizeAdvice != null)
            {
                int cell = isResizingCell(e.X);
                if (cell >= 0)
                {
                    ColumnResizeAdvice(cell);
                    return;
                }
            }
            base.OnMouseDoubleClick(e);
        }
        #endregion

        /// <summary>
        /// Values are stored as given, in the same pixel and negative-percentage encoding, without
        /// the clamping the two-argument CellWidth applies. Extra values are appended.
        /// </summary>
        public void SetWidths(params double[] args)
        {
            for (int i = 0; i < args.Length; i++)
            {
                if (i < Widths.Count)
                    Widths[i] = args[i];
                else
                    Widths.Add(args[i]);
            }
            UpdateColumnList();
        }



        public void SaveSettings(SettingsAccessHelper set, ELoadSaveMode mo)
        {
            // Widths are written only in layout mode, using invariant culture, so the defaults are
            // saved as -10|-60|-15|-8|-3.5|-3.5.
            if (mo.IsLayout())
            {
                StringBuilder sb = new StringBuilder(128);
                for (int i = 0; i < Widths.Count; i++)
                {
                    if (i > 0)
                        sb.Append("|");
                    sb.AppendFormat(SettingsAccessHelper.InvariantCulture, "{0}", Widths[i]);
                }
                set.SetValue("colwidths", sb.ToString());
            }
        }

        public void LoadSettings(SettingsAccessHelper set, ELoadSaveMode mo)
        {
            if (mo.IsLayout())
            {
                string[] vals = set.GetValue("colwidths", string.Empty).Split('|');
                // Saved widths are applied only when the count matches exactly. A missing setting
                // splits into a single empty entry, so the defaults stay in place.
                if (vals.Length == Widths.Count)
                {
                    double[] widths = new double[vals.Length];
                    for (int i = 0; i < vals.Length; i++)
                    {
                        widths[i] = SettingsAccessHelper.ToDouble(vals[i], Widths[i]);
                    }
                    SetWidths(widths);
                }
            }
        }
    }
}
