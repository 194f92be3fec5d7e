/*
 * A WinForms control that shows a page of log rows from a LogGridViewData and turns keyboard,
 * mouse-click and wheel input into selection and scrolling changes. Input handlers do their work
 * inside a NavigationFirer, which records the selection start on entry and raises navigation and
 * selection events on dispose if it moved. Inside that, they use LogGridViewData snapshot objects,
 * filling in a target row, guid or offset. The two scroll bars mirror View.VScroll and
 * View.HScroll, and _codeScroll keeps programmatic vertical scrolls from echoing back into the
 * view. Events go out through the owning dialog's AsyncInvoke, and painting is passed to
 * LogGridViewPaint.Paint.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Brareza.LogViewer.Constructs;
using Brareza.LogViewer.Framework;
using Brareza.LogViewer.Transform;
using Brareza.LogViewer.UI.Forms;

namespace Brareza.LogViewer.UI.Controls
{
    /// <summary>
    /// Adds its own scroll bars as child controls when created, and recomputes their ranges from
    /// View whenever the size changes.
    /// </summary>
    public class LogGridViewPanel : Control
    {
        // Data
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public LogGridViewData View;

        // Properties
        [Category("Behavior")]
        public event Action ScrollChanged;
        /// <summary>
        /// Raised through FireSelectionChanged, both directly and from NavigationFirer.Dispose.
        /// </summary>
        [Category("Behavior")]
        public event Action SelectionChanged;
        /// <summary>
        /// Arguments are the key, a flag that is false in every call made here, and the selection
        /// start after the move.
        /// </summary>
        [Category("Behavior")]
        public event Action<Keys, Boolean, Int32> KeyboardNavigation;
        /// <summary>
        /// Receives -1 or +1 from Ctrl+mouse wheel.
        /// </summary>
        [Category("Behavior")]
        public event Action<Int32> Zoom;
        /// <summary>
        /// Moves the selection by delta rows. Without shift it picks a single row. With shift it
        /// grows or shrinks the current range through SelectEnsure.
        /// </summary>
        protected void OnKeyDownSelect(Keys key, Int32 delta, Boolean shift, Boolean forceKeySend)
        {
            // NavigationFirer reads panel.View in its constructor, so nothing may run without a
            // view.
            if (View == null) return;
            // Any exception during navigation is caught below and dropped, so a key press never
            // reports an error.
            try
            {
                // forceKeySend makes the navigation event fire even when the selection did not
                // move; Home and End pass true.
                using (new NavigationFirer(this, key, forceKeySend))
                {
                    if (!shift)
                    {
                        using (LogGridViewData.PageSingleSelectSnapshot snap = new LogGridViewData.PageSingleSelectSnapshot(this, 50, 100))
                        {
                            // With no selection, the move counts from the page top. Example:
                            // selection 10, Up gives delta -1 and a new row of 9 before
                            // normalising.
                            Int32 newSelection = View.HaveSelection ? View.SelectionStart : View.PageStart;
                            newSelection = View.Normalize(newSelection + delta);
                            // The target lies above the page, so the page is repositioned with the
                            // target as its first row.
                            if (newSelection < View.PageStart)
                            {
                                snap.AbsoluteRow = newSelection;
                                snap.SelectedRow = 0;
                            }
                            else if (newSelection >= View.PageStart + View.FullyVisibleRows)
                            {
                                // The target lies past the last fully visible row, so it is placed
                                // on that bottom row instead.
                                snap.AbsoluteRow = newSelection;
                                snap.SelectedRow = View.FullyVisibleRows - 1;
                            }
                            else
                            {
                                // Inside the page the selection is keyed by the row's data hash
                                // where an item is loaded, falling back to the absolute row when
                                // neither item list has one.
                                Int32 visibleIndex = newSelection - View.PageStart;
                                LogData data = View.PageItems[visibleIndex] ?? View.PaintedItems[visibleIndex];
                                if (data != null)
                                    snap.SelectedGuid = data.DataHash;
                                else
                                    snap.AbsoluteRow = newSelection;
                                snap.SelectedRow = visibleIndex;
                            }
                        }
                    }
                    else
                    {
                        // A count of 0 is passed, so SelectEnsure keeps the current selection
                        // length before applying shiftInflate.
                        using (LogGridViewData.PageOffsetSnapshot snap = new LogGridViewData.PageOffsetSnapshot(this, 10))
                        {
                            Int32 newSelection = View.SelectionStart;
                            SelectEnsure(snap, newSelection, delta, 0, 0, true);
                        }
                    }
                }
            }
            catch { }
        }
        // lifetime
        public LogGridViewPanel()
        {
        }
        // visual changes
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public readonly VScrollBar VerticalScroll = new VScrollBar { Minimum = 0 };
        /// <summary>
        /// Both scroll bars are docked and added in OnCreateControl; their ranges are set by
        /// RecalcScroll.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public readonly HScrollBar HorizontalScroll = new HScrollBar { Minimum = 0 };
        /// <summary>
        /// Net rows moved with Shift+arrow since the anchor was set. A positive value means the
        /// range grew downward, a negative one upward; shiftInflate reads the sign.
        /// </summary>
        private Int32 _shiftCursor = 0; // shift cursor 
        /// <summary>
        /// Data hash of the selection start when Shift went down. Guid.Empty means no anchor is
        /// held.
        /// </summary>
        private Guid _shiftGuid;        // Catalogue cursor
        /// <summary>
        /// View.SelectionOffset captured with the anchor. A shift-click below the anchor uses it as
        /// the dy for page positioning.
        /// </summary>
        private Int32 _shiftOffset;     // Catalogue offset
        /// <summary>
        /// True while ScrollTo sets the vertical bar, so VerticalScroll_ValueChanged ignores that
        /// change.
        /// </summary>
        internal Boolean _codeScroll = false;
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public Boolean Redimming { get; set; }
        // events
        protected override void OnMouseDown(MouseEventArgs e)
        {
            // Taking focus here lets the following key events, including the Shift anchor, reach
            // this control.
            if (!Focused) Focus();
            // Only the left button acts, and only when rows are loaded.
            if (View == null || !View.HaveData || (e.Button & MouseButtons.Left) == 0) return;
            MainForm.ResetPreviewDelay();
            Boolean redraw = false;
            Boolean shift = DialogBase.IsShiftDown;
            try
            {
                // Because of the button check above, this always passes Keys.LButton.
                using (new NavigationFirer(this, (e.Button & MouseButtons.Left) != 0 ? Keys.LButton : Keys.RButton, false))
                {
                    if (!shift)
                    {
                        using (LogGridViewData.PageSingleSelectSnapshot snap = new LogGridViewData.PageSingleSelectSnapshot(this, 50, 100))
                        {
                            // Page-relative row under the pointer, plus the guid of its item if
                            // one is loaded.
                            snap.SelectedRow = ViewRowUnderY(e.Y, out snap.SelectedGuid);
                            // A click on the partly visible last row selects the last full row and
                            // moves the page down by one. Example: with 20 full rows, a click on
                            // row 20 selects row 19.
                            if (snap.SelectedRow >= View.FullyVisibleRows)
                            {
                                snap.SelectedRow = View.FullyVisibleRows - 1;
                                View.PageStart++;
                            }
                            redraw = snap.SelectedRow >= 0;
                        }
                    }
                    else
                    {
                        using (LogGridViewData.PageOffsetSnapshot snap = new LogGridViewData.PageOffsetSnapshot(this, 100))
                        {
                            Guid guid;
                            Int32 dy;
                            // Absolute row index, with dy set to the page-relative row.
                            Int32 row = RowUnderY(e.Y, out dy, out guid);
                            if (row >= 0 && guid != Guid.Empty)
                            {
                                // Clicking the row that already starts a non-empty selection
                                // changes nothing.
                                if (row != View.SelectionStart || View.SelectionLength <= 0)
                                {
                                    // Without a Shift anchor, one row is selected and dy keeps it
                                    // at the same screen position.
                                    if (_shiftGuid == Guid.Empty)
                                        redraw = SelectEnsure(snap, row, 0, 1, dy, false);
                                    else
                                    {
                                        // Absolute index of the anchor row, looked up from its
                                        // data hash.
                                        Int32 start = View.Transform.DataHashToIndex(_shiftGuid);
                                        // The range spans the anchor and the clicked row
                                        // inclusively. Example: anchor 5 and click 9 give start 5
                                        // and count 5; click 2 gives start 2 and count 4.
                                        if (row > start)
                                            redraw = SelectEnsure(snap, start, 0, (row - start + 1), _shiftOffset, false);
                                        else
                                            redraw = SelectEnsure(snap, row, 0, (start - row + 1), dy, false);
                                    }
                                }
                            }
                        }
                    }
                }
            }
            finally
            {
                // Runs in finally, so a selection made before an exception is still repainted.
                if (redraw) Invalidate();
            }
            base.OnMouseDown(e);
        }
        protected override void OnCreateControl()
        {
            base.OnCreateControl();
            // Together with the empty OnPaintBackground, all drawing goes through OnPaint into a
            // buffer.
            DoubleBuffered = true;
            VerticalScroll.Dock = DockStyle.Right;
            Controls.Add(VerticalScroll);
            HorizontalScroll.Dock = DockStyle.Bottom;
            Controls.Add(HorizontalScroll);
            VerticalScroll.ValueChanged += VerticalScroll_ValueChanged;
            HorizontalScroll.ValueChanged += HorizontalScroll_ValueChanged;
        }

        /// <summary>
        /// Clamps top to 0..Maximum and moves the vertical bar there. It returns the new top, or -1
        /// if the bar was already there. Example: with Maximum 100, a top of 150 moves to 100. Only
        /// the outermost call that sets _codeScroll clears it, so nested calls keep it set. While
        /// it is set, View.VScroll changes only when setView is true.
        /// </summary>
        internal Int32 ScrollTo(Int32 top, Boolean setView, Boolean codeScroll)
        {
            Boolean putCodeScroll = codeScroll && !_codeScroll;
            try
            {
                top = Math.Max(0, Math.Min(top, VerticalScroll.Maximum));
                if (top != VerticalScroll.Value)
                {
                    if (putCodeScroll)
                        _codeScroll = true;
                    VerticalScroll.Value = top;
                    if (setView) View.VScroll = top;
                    return top;
                }
            }
            finally
            {
                if (putCodeScroll)
                    _codeScroll = false;
            }
            return -1;
        }
        /// <summary>
        /// Passing false repaints this control without invalidating the scroll bar children.
        /// </summary>
        internal void InvalidateClient()
        {
            Invalidate(false);
        }

        /// <summary>
        /// Copies the bar value to View.HScroll only on a real change, so repaint and the event
        /// happen once per change.
        /// </summary>
        private void HorizontalScroll_ValueChanged(Object sender, EventArgs e)
        {
            if (View == null) return;
            if (View.HScroll != HorizontalScroll.Value)
            {
                View.HScroll = HorizontalScroll.Value;
                Invalidate(ClientRectangle);
                FireScrollChanged();
            }
        }
        /// <summary>
        /// Skipped while _codeScroll is set, because ScrollTo updates View itself in that case.
        /// </summary>
        private void VerticalScroll_ValueChanged(Object sender, EventArgs e)
        {
            if (View == null || _codeScroll) return;
            Int32 scroll = VerticalScroll.Value;
            if (View.VScroll != scroll)
            {
                View.VScroll = scroll;
                Invalidate(ClientRectangle);
                FireScrollChanged();
            }
        }

        private DialogBase _box;
        /// <summary>
        /// The three Fire methods post to the owning dialog's AsyncInvoke rather than calling
        /// handlers directly, and skip it when nobody subscribed.
        /// </summary>
        protected void FireSelectionChanged()
        {
            if (SelectionChanged != null) ParentBox.AsyncInvoke(SelectionChanged);
        }
        protected void FireScrollChanged()
        {
            if (ScrollChanged != null) ParentBox.AsyncInvoke(ScrollChanged);
        }
        protected void FireNavigation(Keys keys, Boolean dbl, Int32 row)
        {
            if (KeyboardNavigation != null) ParentBox.AsyncInvoke(KeyboardNavigation, keys, dbl, row);
        }
        /// <summary>
        /// Sets the render area to the client size, then shrinks it by each visible scroll bar. It
        /// also sets the page row count and the bar ranges, and refetches page items when the page
        /// grew.
        /// </summary>
        public void RecalcScroll()
        {
            if (View == null) return;
            View.RenderWidth = ClientRectangle.Width;
            View.RenderHeight = ClientRectangle.Height;
            Double totalWidth = View.Columns.TotalWidth;
            // Width of the columns beyond the area left of the vertical bar. Example: total 900,
            // render 800, bar 17 gives 117.
            Double deltaHor = totalWidth - (View.RenderWidth - VerticalScroll.Width);
            HorizontalScroll.Minimum = 0;
            HorizontalScroll.SmallChange = 1;
            HorizontalScroll.LargeChange = 50;
            if (deltaHor > 0)
            {
                // The extra 50 equals LargeChange. A WinForms bar only reaches Maximum -
                // LargeChange + 1, so 117 gives Maximum 167 and a reachable 118.
                HorizontalScroll.Maximum = (Int32)(deltaHor + 50);
                HorizontalScroll.Visible = true;
                View.RenderHeight -= SystemInformation.HorizontalScrollBarHeight;
                View.IsHScroll = true;
            }
            else
            {
                HorizontalScroll.Maximum = 0;
                HorizontalScroll.Visible = false;
                View.IsHScroll = false;
                HorizontalScroll.Value = 0;
                View.HScroll = 0;
            }
            // Page rows round to the nearest row, so a half-visible row counts. Example: height
            // 410 and row height 20 give (410 + 10) / 20 = 21.
            Int32 pR = View.RenderHeight;
            pR += View.RowHeight / 2;
            pR /= View.RowHeight;
            // Items are fetched again only when more rows fit than before; a shrinking page keeps
            // what it has.
            Boolean mustRetreivePageItem = pR > View.PageRows;
            View.PageRows = pR;
            VerticalScroll.SmallChange = 1;
            VerticalScroll.LargeChange = View.PageRows;
            Int32 deltaVert = View.TotalRows - View.FullyVisibleRows;
            // When all rows fit, the view is returned to the top.
            if (deltaVert <= 0) VerticalScroll.Value = 0;
            VerticalScroll.Maximum = View.TotalRows;
            Boolean isVS = View.PageRows < VerticalScroll.Maximum;
            // The vertical bar also stays visible when the page is scrolled away from the top, so
            // the user can scroll back even if everything now fits.
            Boolean visibleVS = View.TotalRows != 0 && (isVS || View.PageStart != 0);
            VerticalScroll.Visible = visibleVS;
            if (visibleVS) View.RenderWidth -= SystemInformation.VerticalScrollBarWidth;
            View.IsVScroll = visibleVS;
            if (mustRetreivePageItem)
                View.RetreivePageItems(false, true, false);
            FireScrollChanged();
        }
        protected override void OnSizeChanged(EventArgs e)
        {
            base.OnSizeChanged(e);
            // AsyncRecalcScroll runs RecalcScroll directly, on the current call.
            AsyncRecalcScroll();
        }
        private DialogBase ParentBox
        {
            // Looked up once with FindForm and cached in _box.
            get { return _box ?? (_box = FindForm() as DialogBase); }
        }
        private void AsyncRecalcScroll()
        {
            RecalcScroll();
        }
        protected override void OnClientSizeChanged(EventArgs e)
        {
            base.OnClientSizeChanged(e);
            AsyncRecalcScroll();
        }

        // Paint
        protected override void OnPaintBackground(PaintEventArgs e)
        {
        }
        /// <summary>
        /// Any painting exception is shown through the parent dialog instead of propagating.
        /// Because the background is never erased, Paint must cover the whole clip.
        /// </summary>
        protected override void OnPaint(PaintEventArgs e)
        {
            try
            {
                LogGridViewPaint.Paint(View, e.Graphics, Font, ClientRectangle, e.ClipRectangle);
            }
            catch (Exception exc)
            {
                ParentBox.ShowException(exc);
            }
        }

        /// <summary>
        /// Returns the page-relative row under y, or -1 if it lies outside the page. The guid is
        /// taken from the painted item first, then the page item.
        /// </summary>
        private Int32 ViewRowUnderY(Int32 y, out Guid guid)
        {
            guid = Guid.Empty;
            if (View == null || !View.HaveData) return -1;
            Int32 row = y/View.RowHeight;
            if (row < View.PageRows)
            {
                LogData item = View.PaintedItems[row] ?? View.PageItems[row];
                if (item != null) guid = item.DataHash;
            }

            return row < 0 || row >= View.PageRows ? -1 : row;
        }

        /// <summary>
        /// Returns the absolute row under y, with dy set to the page-relative row. A loaded item
        /// gives its index through its hash. Otherwise the index is the bar value plus dy. Example:
        /// bar 100, y 45 and row height 20 give dy 2 and row 102. Rows past TotalRows give -1.
        /// </summary>
        public Int32 RowUnderY(Int32 y, out Int32 dy, out Guid guid)
        {
            dy = 0;
            guid = Guid.Empty;
            if (View == null || !View.HaveData) return -1;
            dy = y / View.RowHeight;
            if (dy < View.PageRows)
            {
                LogData item = View.PaintedItems[dy] ?? View.PageItems[dy];
                if (item != null)
                {
                    guid = item.DataHash;
                    return View.Transform.DataHashToIndex(item.DataHash);
                }
            }
            // normalize 
            Int32 row = VerticalScroll.Value + dy; //absolute row
            return row < 0 || row >= View.TotalRows ? -1 : row;
        }

        /// <summary>
        /// Returns false when row already lies in the page window starting at the bar value.
        /// Otherwise it scrolls so the row is first (above) or last (below) and returns true, even
        /// if clamping left the scroll unchanged. Example: bar 50, 20 page rows and row 75 give a
        /// new top of 56, a delta of 6.
        /// </summary>
        public Boolean EnsureVisible(LogGridViewData.PageOffsetSnapshot snap, Int32 row, Boolean upView)
        {
            if (View == null) return false;
            Int32 startRow = VerticalScroll.Value;
            Int32 stopRow = startRow + View.PageRows;
            if (row >= startRow && row < stopRow) return false;
            Int32 delta = 0;
            if (row < startRow)
            {
                row = Math.Min(Math.Max(0, row), VerticalScroll.Maximum);
                delta = row - VerticalScroll.Value;
                if (delta != 0)
                {
                    // Moving up with a snapshot only offsets the snapshot; the bar itself is set
                    // only without one.
                    if (snap != null)
                        snap.Offset(delta);
                    else
                        VerticalScroll.Value = row;
                }
            }
            else
            {
                row = row - View.PageRows + 1;
                row = Math.Min(Math.Max(0, row), VerticalScroll.Maximum - 1);
                delta = row - VerticalScroll.Value;
                if (delta != 0)
                {
                    VerticalScroll.Value = row;
                    if (snap != null)
                        snap.Offset(delta);
                }
            }
            if (upView)
            {
                // upView also writes the new top into View.VScroll.
                if (View.VScroll != row) View.VScroll = row;
            }
            if (delta != 0) FireScrollChanged();
            return true;
        }
        /// <summary>
        /// Adds the pixel band of count rows, in unscrolled coordinates, to rect. Out-of-range rows
        /// are ignored.
        /// </summary>
        private void addBounds(ref Rectangle rect, Int32 row, Int32 count)
        {
            if (View == null || row < 0 || row >= View.TotalRows) return;
            Rectangle add = Rectangle.FromLTRB(ClientRectangle.Left, row * View.RowHeight,
                ClientRectangle.Right, (row + count) * View.RowHeight);
            rect = Rectangle.Union(rect, add);
        }
        /// <summary>
        /// Selects count rows from row. It returns early when nothing changes and view is false, or
        /// when no read lock is obtained. With TotalRows 0 the clamp gives -1.
        /// </summary>
        public void SelectRows(LogGridViewData.PageOffsetSnapshot snap, Int32 row, Int32 count, Boolean view)
        {
            if (View == null) return;
            row = Math.Min(Math.Max(0, row), View.TotalRows - 1);
            if (!view && View.SelectionStart == row && View.SelectionLength == count) return;
            using (IDisposable lockView = LogDataStoreTransform.LockView(LockMode.Read, false))
            {
                if (lockView == null) return;
                // The redraw area covers both the new band and the old selection band, so the old
                // highlight is erased too.
                Rectangle redraw = Rectangle.FromLTRB(ClientRectangle.Left, row * View.RowHeight,
                    ClientRectangle.Right, (row + count) * View.RowHeight);
                addBounds(ref redraw, View.SelectionStart, View.SelectionLength);
                View.SelectionStart = row;
                View.SelectionLength = count;
                // A scroll repaints everything. Otherwise only the changed bands are moved into
                // client coordinates and invalidated.
                if (EnsureVisible(snap, row, true)) Invalidate();
                else
                {
                    // Example: bar 100, row height 20 and row 105 move the band from y 2100 to y
                    // 100.
                    redraw.Offset(0, -(VerticalScroll.Value * View.RowHeight));
                    redraw.Intersect(ClientRectangle);
                    Invalidate(redraw, false);
                }
            }
            FireSelectionChanged();
        }


        /// <summary>
        /// Adjusts row and count for one Shift move of delta. With a positive cursor the bottom
        /// edge moves, so count grows or shrinks while row stays. With a negative or zero cursor
        /// and an upward move, the top edge moves up. Example: row 10, count 3, cursor 2, delta -1
        /// give count 2 and cursor 1. Count never drops below 1.
        /// </summary>
        public Int32 shiftInflate(LogGridViewData.PageOffsetSnapshot snap, Int32 delta, Int32 row, ref Int32 count)
        {
            if (delta < 0)
            {
                if (_shiftCursor > 0)
                {
                    row = Math.Max(0, row);
                    count = count + delta;
                }
                else
                {
                    row = Math.Max(0, row + delta);
                    count = count - delta;
                }
            }
            else
            {
                if (_shiftCursor < 0)
                {
                    row = Math.Max(0, row + delta);
                    count = count - delta;
                }
                else
                {
                    row = Math.Max(0, row);
                    count = count + delta;
                }

            }
            count = Math.Max(1, count);

            _shiftCursor += delta;
            return row;
        }
        /// <summary>
        /// Writes the new selection and returns true only when it differs from the current one. A
        /// count of 0 means keep the current length under shift, else 1.
        /// </summary>
        private Boolean SelectEnsure(LogGridViewData.PageOffsetSnapshot snap, Int32 row, Int32 delta, 
            Int32 count, Int32 dy, Boolean shift)
        {
            if (count == 0) count = shift ? View.SelectionLength : 1;
            if (shift && delta != 0)
                row = shiftInflate(snap, delta, row, ref count);
            row = View.Normalize(row);
            if (View.SelectionStart != row || View.SelectionLength != count)
            {
                View.SelectionStart = row;
                View.SelectionLength = count;
                // For a mouse click, the page top is set dy rows above the row so it stays under
                // the pointer. Example: row 120 and dy 4 put the top at row 116.
                if (dy != 0)
                {
                    // caution: mouse down case
                    Int32 rowBeforeMouse = View.Normalize(row - dy);
                    snap.PageTopGuid = View.Transform.RetrieveHash(rowBeforeMouse);
                }
                else
                {
                    // When a range grew downward, the moving edge is row + count, and that is the
                    // row kept on screen.
                    if (shift && _shiftCursor != 0)
                        row = _shiftCursor > 0 ? row + count : row;
                    // If the selection sits at or above the page top, the page starts at the
                    // selection. If it sits past the fully visible rows, row becomes the last
                    // fully visible line.
                    if (View.SelectionOffset <= 0)
                        snap.PageTopGuid = View.SelectionStartGuid;
                    else if (View.SelectionOffset >= View.FullyVisibleRows)
                        snap.PageTopGuid = View.Transform.RetrieveHash(row - View.FullyVisibleRows + 1);
                }


                return true;
            }
            return false;
        }
        /// <summary>
        /// Put in a using block around a selection change. The constructor reads the selection
        /// start index and guid, so View must not be null. Dispose raises navigation and
        /// selection-changed events when either changed or sending was forced.
        /// </summary>
        public class NavigationFirer : IDisposable
        {
            private readonly LogGridViewPanel _panel;
            private readonly Keys _keyData;
            private readonly Int32 _selectedIndex;
            private readonly Guid _selectedGuid;
            private readonly Boolean _forceKeySend;
            public NavigationFirer(LogGridViewPanel panel, Keys keyData, Boolean forceKeySend)
            {
                _panel = panel;
                _forceKeySend = forceKeySend;
                _selectedIndex = panel.View.SelectionStart;
                _selectedGuid = panel.View.SelectionStartGuid;
                _keyData = keyData;
            }
            public void Dispose()
            {
                if (_panel != null && ((_forceKeySend || _selectedIndex != _panel.View.SelectionStart || _selectedGuid != _panel.View.SelectionStartGuid)))
                {
                    _panel.FireNavigation(_keyData, false, _panel.View.SelectionStart);
                    _panel.FireSelectionChanged();
                }
            }
        }

        /// <summary>
        /// Only the first Shift KeyDown sets the anchor. Auto-repeat finds _shiftGuid already set
        /// and keeps it.
        /// </summary>
        protected override void OnKeyDown(KeyEventArgs e)
        {
            if (e.KeyCode == Keys.ShiftKey && _shiftGuid == Guid.Empty)
            {
                _shiftCursor = 0;
                _shiftGuid = View.SelectionStartGuid;
                _shiftOffset = View.SelectionOffset;
                DialogBase.ShowExternal("ShiftGuid: " + _shiftGuid.ToString());
            }

            base.OnKeyDown(e);
        }
        /// <summary>
        /// Releasing Shift drops the anchor and the cursor, so the next Shift starts a new range.
        /// </summary>
        protected override void OnKeyUp(KeyEventArgs e)
        {
            if (e.KeyCode == Keys.ShiftKey)
            {
                _shiftCursor = 0;
                _shiftGuid = Guid.Empty;
            }
            MainForm.ResetPreviewDelay();
            base.OnKeyUp(e);
        }
        /// <summary>
        /// Handles navigation keys here, ahead of normal key processing. The mask drops Shift and
        /// Control, so Ctrl+Home acts as Home. Releasing Shift before an arrow key resets the shift
        /// cursor.
        /// </summary>
        protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
        {
            if (View != null)
            {
                Boolean shiftDown = (keyData & Keys.Shift) != 0;
                if (!shiftDown) _shiftCursor = 0;
                switch (keyData & ~(Keys.Shift | Keys.Control))
                {
                    case Keys.Up:
                        View.SelectionPin = false;
                        OnKeyDownSelect(keyData, -1, shiftDown, false);
                        return true;
                    case Keys.Down:
                        View.SelectionPin = false;
                        OnKeyDownSelect(keyData, 1, shiftDown, false);
                        return true;
                    case Keys.Home:
                        // Home is the only key that sets SelectionPin to true.
                        View.SelectionPin = true;
                        // Half of Int32.MinValue or MaxValue cannot overflow when added to a row
                        // index, and it lands past either end for View.Normalize.
                        OnKeyDownSelect(keyData, Int32.MinValue / 2, shiftDown, true);
                        return true;
                    case Keys.End:
                        View.SelectionPin = false;
                        OnKeyDownSelect(keyData, Int32.MaxValue / 2, shiftDown, true);
                        return true;
                    case Keys.PageUp:
                        View.SelectionPin = false;
                        // A page step is one less than the full rows. Example: 20 full rows move
                        // 19, so one row stays in view.
                        OnKeyDownSelect(keyData, -(View.FullyVisibleRows - 1), shiftDown, false);
                        return true;
                    case Keys.PageDown:
                        View.SelectionPin = false;
                        OnKeyDownSelect(keyData, View.FullyVisibleRows - 1, shiftDown, false);
                        return true;
                }
            }
            return base.ProcessCmdKey(ref msg, keyData);
        }
        /// <summary>
        /// Ctrl+wheel sends Zoom instead of scrolling. Otherwise each event scrolls 5 rows,
        /// whatever the size of the delta.
        /// </summary>
        protected override void OnMouseWheel(MouseEventArgs e)
        {
            if (View == null || !View.HaveData) return;
            if (DialogBase.IsControlDown)
            {
                if (Zoom != null) ParentBox.AsyncInvoke(Zoom, e.Delta < 0 ? -1 : 1);
                return;
            }
            if (e.Delta <= 0) // to bottom
            {
                // Downward scrolling stops once fewer full rows remain than fit. Example:
                // TotalRows 100, PageStart 85 and 20 full rows give 15 < 20, so nothing happens.
                if (View.TotalRows - View.PageStart < View.FullyVisibleRows) return;
            }
            Int32 step = e.Delta < 0 ? 5 : -5;
            using (LogGridViewData.PageOffsetSnapshot snap = new LogGridViewData.PageOffsetSnapshot(this, 100))
            {
                snap.Offset(step);
            }
        }
    }
}
