/*
 * A composite control that puts a column header strip above a grid panel and drives both from one
 * LogGridViewData instance, View. Header events (resize, width advice, sort) and grid events
 * (selection, keys, double-click, scroll, zoom) are turned into this control's own events, which
 * are raised through the parent DialogBase's AsyncInvoke instead of inline. Reset attaches View to
 * both child controls. Redim attaches it to the grid and then, under a read view lock, syncs
 * TotalRows with the transform's count inside a snapshot scope that restores the visible position.
 * Resizing restarts a 500 ms timer, so the full repaint happens once after resizing stops.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Brareza.LogViewer.Constructs;
using Brareza.LogViewer.UI.Forms;
using System.Runtime.CompilerServices;
using Brareza.LogViewer.UI.Controls;
using ComponentModel = System.ComponentModel;

namespace Brareza.LogViewer.UI.Controls
{
    public partial class LogGridCtl : Control
    {
        /// <summary>
        /// Cached owning dialog, filled lazily by ParentBox.
        /// </summary>
        private DialogBase _box;

        public LogGridCtl()
        {
            InitializeComponent();

            // Initial display layout
            View.Columns = headerCtl.Columns;
            lblStats.Visible = false;
            // The stats label is hidden, so the grid stretches to 2 pixels above the control's
            // bottom edge: with Height 326 and Top 20, the grid height is 304.
            gridView.Height = Height - (gridView.Top + 2);
        }

        // Synchronize header and grid fonts
        public override Font Font
        {
            get { return base.Font; }
            // A font change resizes the header. The grid is moved to one pixel below the header
            // and takes the rest of the client area, and rows take the header's height.
            // RecalcScroll runs last because it depends on this new geometry.
            set
            {
                base.Font = value;
                headerCtl.Font = value;

                ViewControl.Top = headerCtl.Bottom + 1;
                ViewControl.Height = ClientRectangle.Bottom - ViewControl.Top;
                View.RowHeight = headerCtl.Height;

                ViewControl.RecalcScroll();
            }
        }

        /// <summary>
        /// The five events below are raised only through ParentBox.AsyncInvoke, never directly from
        /// the child controls' handlers.
        /// </summary>
        [ComponentModel.Category("Behavior")]
        public event Action SelectionChanged;

        [ComponentModel.Category("Behavior")]
        public event Action<Keys, bool, int> KeyboardNavigation;

        [ComponentModel.Category("Behavior")]
        public event Action SortChanged;

        [ComponentModel.Category("Behavior")]
        public event Action ScrollChanged ;

        [ComponentModel.Category("Behavior")]
        public event Action<int> Zoom;

        [ComponentModel.Category("Behavior")]
        public int SortColumn
        {
            [MethodImpl(MethodImplOptions.AggressiveInlining)] get { return headerCtl.SortColumn; }
            // Only the header's state and painting change here; the setter does not touch the grid
            // rows.
            set
            {
                headerCtl.SortColumn = value;
                headerCtl.Invalidate();
            }
        }

        [ComponentModel.Category("Behavior")]
        public SortOrder SortOrder
        {
            [MethodImpl(MethodImplOptions.AggressiveInlining)] get { return headerCtl.SortOrder; }
            set
            {
                headerCtl.SortOrder = value;
                headerCtl.Invalidate();
            }
        }

        /// <summary>
        /// Redim checks this flag to choose between PinSnapshot and PageOffsetSnapshot.
        /// </summary>
        [ComponentModel.DesignerSerializationVisibility(ComponentModel.DesignerSerializationVisibility.Hidden)]
        public bool SelectionPin
        {
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            get { return View.SelectionPin; }
            set { View.SelectionPin = value; }
        }

        /// <summary>
        /// Reentrancy guard kept on the grid panel. Redim sets it for its whole run and returns
        /// false at once if it is already set.
        /// </summary>
        [ComponentModel.DesignerSerializationVisibility(ComponentModel.DesignerSerializationVisibility.Hidden)]
        public bool Redimming
        {
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            get { return gridView.Redimming; }
            set { gridView.Redimming = value; }
        }

        [ComponentModel.DesignerSerializationVisibility(ComponentModel.DesignerSerializationVisibility.Hidden)]
        public VScrollBar VerticalScroll
        {
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            get { return gridView.VerticalScroll; }
        }

        [ComponentModel.DesignerSerializationVisibility(ComponentModel.DesignerSerializationVisibility.Hidden)]
        public HScrollBar HorizontalScroll
        {
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            get { return gridView.HorizontalScroll; }
        }

        protected override void OnGotFocus(EventArgs e)
        {
            base.OnGotFocus(e);

            // Passes focus on to the grid, so keyboard input reaches the panel rather than this
            // container.
            gridView.Focus();
        }

        void headerCtl_ColumnResized(int cell)
        {
            if (View == null)
                return;

            // Scroll extents are recomputed before the repaint, so the grid paints with the new
            // column widths.
            gridView.RecalcScroll();
            gridView.Invalidate();
        }

        /// <summary>
        /// Sizes a column to the widest text on the current page, measured with the grid's font on
        /// a Graphics made from the grid handle. The result gets 6 pixels added and is raised to at
        /// least 40. For example, a measured 120 (ColumnAdvise already adds 4) gives 126, and an
        /// empty page gives 0, which becomes 40. Failures are shown by the parent dialog.
        /// </summary>
        void headerCtl_ColumnResizeAdvice(int cell)
        {
            if (View == null)
                return;

            try
            {
                using (var g = Graphics.FromHwnd(gridView.Handle))
                {
                    var w = View.ColumnAdvise(g, gridView.Font, cell);
                    headerCtl.CellWidth(cell, Math.Max(40, w + 6));
                }
            }
            catch (Exception ex)
            {
                ParentBox.ShowException(ex);
            }
        }

        public void Reset(bool redraw)
        {
            // Both children must point at the same View before it is cleared, so the header and
            // the grid agree on rows and columns.
            headerCtl.View = View;
            gridView.View = View;

            View.Reset();

            gridView.RecalcScroll();
        }

        public void SelectRows(int row, int count, bool view)
        {
            gridView.SelectRows(null, row, count, view);
        }

        /// <summary>
        /// Syncs View.TotalRows with the transform's current count. It returns true only when that
        /// pass completes, and false when the guard is already set, on shutdown, on disposal, or on
        /// any exception.
        /// </summary>
        public bool Redim(bool redraw)
        {
            if (View == null || Redimming)
                return false;

            gridView.View = View;

            var ret = false;
            try
            {
                Redimming = true;

                // Retries until a read lock is obtained. Messages are pumped between attempts so
                // the UI keeps responding.
                while (!Profiling.Threading.ProfilingPerformance.IsShuttingDown && !IsDisposed)
                {
                    using (var locked = Transform.LogDataStoreTransform.LockView(Framework.LockMode.Read, true))
                    {
                        // A null lock means the view could not be locked this time, so the loop
                        // tries again.
                        if (locked == null)
                        {
                            Application.DoEvents();

                            continue;
                        }

                        var beginUpdate = false;
                        try
                        {
                            // Drawing is suspended only when the row count really changes, which
                            // avoids flicker on a no-op pass.
                            beginUpdate = View.TotalRows != View.Transform.Count;
                            if (beginUpdate)
                                Win32.BeginUpdate(gridView);

                            // The snapshot's Dispose runs before the finally block's EndUpdate, so
                            // position restoring happens while drawing is still suspended.
                            // PageOffsetSnapshot gets wait -1 so that it takes no lock of its own;
                            // this method already holds one.
                            using (SelectionPin ? (IDisposable) new LogGridViewData.PinSnapshot(gridView) : new LogGridViewData.PageOffsetSnapshot(gridView, -1))
                            {
                                View.TotalRows = View.Transform.Count;
                                gridView.RecalcScroll();

                                return ret = true;
                            }
                        }
                        finally
                        {
                            if (beginUpdate)
                                Win32.EndUpdate(gridView, ret);
                        }
                    }
                }
            }
            catch
            {
                ret = false;
            }
            finally
            {
                Redimming = false;
                // The repaint happens only when redraw was asked for and the resize pass
                // succeeded.
                if (redraw & ret)
                    InvalidateClient();
            }

            // Reached when the loop ends because of shutdown or disposal, or after an exception
            // was caught.
            return false;
        }

        protected void FireScrollChanged()
        {
            if (ScrollChanged != null)
                ParentBox.AsyncInvoke(ScrollChanged);
        }

        void gridView_ScrollChanged()
        {
            // Keeps the header columns horizontally aligned with the grid's scroll position before
            // observers are told.
            headerCtl.HScroll = View.HScroll;

            FireScrollChanged();
        }

        private DialogBase ParentBox
        {
            // FindForm result is cached only when it is a DialogBase; otherwise the lookup repeats
            // on each access.
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            get { return _box ?? (_box = FindForm() as DialogBase); }
        }

        public SearchReplaceParams SearchParams {
            set {
                // Bumps the incoming object's Version before storing it and repainting; a null
                // value clears the search on View.
                if (value != null)
                    value.Version++;
                View.SearchParams = value;
                ViewControl.Invalidate();
            }
        }

        private void FireSortChanged()
        {
            if (SortChanged != null)
                ParentBox.AsyncInvoke(SortChanged);
        }

        private void FireSelectionChanged()
        {
            if (SelectionChanged != null)
                ParentBox.AsyncInvoke(SelectionChanged);
        }

        public void InvalidateClient()
        {
            gridView.InvalidateClient();
        }

        void gridView_KeyboardNavigation(Keys arg1, bool dbl, int arg2)
        {
            if (KeyboardNavigation != null)
                ParentBox.AsyncInvoke(KeyboardNavigation, arg1, dbl, arg2);
        }

        private void gridView_MouseDoubleClick(object sender, MouseEventArgs e)
        {
            // A double-click is reported as KeyboardNavigation with dbl true and the current
            // selection start. The left button maps to LButton, and every other button maps to
            // RButton.
            if (KeyboardNavigation != null)
                ParentBox.AsyncInvoke(KeyboardNavigation, ((e.Button & MouseButtons.Left) != 0) ? Keys.LButton : Keys.RButton, true, View.SelectionStart);
        }

        void gridView_Zoom(int v)
        {
            if (Zoom != null)
                ParentBox.AsyncInvoke(Zoom, v);
        }

        protected override void OnResize(EventArgs e)
        {
            // Turning the timer off and on again restarts its interval, so a burst of resize
            // events produces one tick 500 ms after the last one.
            delayRedrawTimer.Enabled = false;
            delayRedrawTimer.Enabled = true;

            base.OnResize(e);
        } // OnResize

        private void delayRedrawTimer_Tick(object sender, EventArgs e)
        {
            try
            {
                // Disabled first so the timer acts as a one-shot; Invalidate(true) then repaints
                // this control and its children.
                delayRedrawTimer.Enabled = false;

                Invalidate(true);
            }
            catch (Exception ex)
            {
                DialogBase.ShowExternal(ex);
            }
        } // delayRedrawTimer_Tick

        /// <summary>
        /// The caller owns the returned Graphics and must dispose it.
        /// </summary>
        internal Graphics Measure(out Font f)
        {
            var ret = Graphics.FromHwnd(ViewControl.Handle);

            f = ViewControl.Font;

            return ret;
        } // Measure

        protected override void Dispose(bool disposing)
        {
            // The components container owns delayRedrawTimer, so disposing it stops and frees the
            // timer.
            if (disposing && components != null) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        public ColumnHeadersCtl HeaderControl { get { return headerCtl; } }
        public LogGridViewPanel ViewControl { get { return gridView; } }

        /// <summary>
        /// One instance per control, shared by header and grid once Reset or Redim attaches it.
        /// </summary>
        [ComponentModel.DesignerSerializationVisibility(ComponentModel.DesignerSerializationVisibility.Hidden)]
        public readonly LogGridViewData View = new LogGridViewData();
    } // LogGridCtl
}
