/*
 * Implements a virtual grid that answers every scrollable cell through one shared cell object,
 * which keeps a cached rectangle of values plus per-row highlight info around the visible rows.
 * Cache misses and invalidation calls set flags and schedule a resync. Depending on ResyncDelay,
 * the resync runs on the calling thread, on a background worker at once, or on the worker after a
 * timer. The worker refreshes the visible range on the UI thread, rebuilds the cache from the real
 * cells, swaps it in under a lock and posts a repaint of the rows that changed. The grid also
 * draws alternating, highlight and bookmark colours, manages bookmarks by context menu and F2, and
 * copies the selection as CSV text or clipboard HTML.
 */
using System;
using System.IO;
using System.Drawing;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using System.Xml;

using Brareza.Diagnostics.SourceGrid;
using Brareza.Diagnostics.SourceGrid.Cells;

namespace Brareza.Diagnostics.UI.Controls
{
    /// <summary>
    /// Scrollable cells are routed by GetCell to the single windowCell created in the constructor;
    /// fixed rows and columns keep the base grid's cells.
    /// </summary>
    [System.ComponentModel.ToolboxItem(true)]
    [Obsolete("This class will be made internal to the platform.")]
    public class WindowGrid : GridVirtual
    {
        #region Data Members
        #region Models
        /// <summary>
        /// One instance stands in for every non-fixed cell. The UI thread reads its window; the
        /// worker thread or timer writes it. All shared state is read or swapped under lock(this).
        /// </summary>
        protected class WindowCellVirtual : Brareza.Diagnostics.SourceGrid.Cells.Virtual.CellVirtual
        {
            #region Data Members

            /// <summary>
            /// Set under the lock by the Invalidate methods and read-and-cleared together by
            /// ResyncWindow, so a request made during a rebuild is kept for the next pass.
            /// </summary>
            private volatile bool invalidateHighlighting;
            private volatile bool invalidateData;

            private WindowGrid parent;

            /// <summary>
            /// Cached values indexed relative to windowRow and windowColumn. ResyncWindow replaces
            /// it with a new array rather than editing it, so a reader holding the old reference
            /// sees a consistent snapshot.
            /// </summary>
            private object[,] window;
            /// <summary>
            /// One entry per window row, aligned with the first dimension of window and also offset
            /// by windowRow.
            /// </summary>
            private WindowGrid.HighlightInfo[] windowHighlights;
            private int windowRow;
            private int windowColumn;

            /// <summary>
            /// Fallback copy used when a lookup misses window. ResyncWindow sets it to the window
            /// it just built when flickerPrevention is on and clears it otherwise. A hit here still
            /// counts as a miss, so the cell is requested again.
            /// </summary>
            private int backupRow;
            private int backupColumn;
            private object[,] backupWindow;
            private WindowGrid.HighlightInfo[] backupHighlights;

            /// <summary>
            /// Positions asked for since the last resync. Range.Empty means nothing is pending.
            /// ResyncWindow clears it but builds the window from the visible range, not from this
            /// range.
            /// </summary>
            private Range requestRange = Range.Empty;
            /// <summary>
            /// Last range computed on the UI thread. GetVisibleRange returns it to callers on other
            /// threads, who cannot read control layout themselves.
            /// </summary>
            private Range cachedVisibleRange = Range.Empty;

            private delegate Range GetVisibleRangeDelegate();
            private delegate void InvalidateRowSetDelegate(int[] invalidRows);

            private InvalidateRowSetDelegate invalidateRowSetDelegate;
            /// <summary>
            /// signalled is set by ResyncCallback and consumed by ResyncWindowLoop; stopped is set
            /// once on parent disposal and ends the loop.
            /// </summary>
            private volatile bool signalled = false;
            private volatile bool stopped = false;
            /// <summary>
            /// One-shot timer for positive ResyncDelay values; it is re-armed through Change and
            /// disposed with the parent.
            /// </summary>
            private System.Threading.Timer timer = null;
            /// <summary>
            /// Background thread, so it does not keep the process alive; it exits on its own once
            /// stopped is set.
            /// </summary>
            private Thread resyncThread;
            #endregion

            #region Constructor

            /// <summary>
            /// Order matters: the timer and the delegate exist before the worker starts, and the
            /// worker only blocks until the first signal. The visual model is attached last.
            /// </summary>
            public WindowCellVirtual(WindowGrid parent)
            {
                this.parent = parent;
                // Both due time and period are Infinite, so the timer is created disarmed;
                // ScheduleResync arms it as a one-shot.
                this.timer = new System.Threading.Timer(new TimerCallback(this.ResyncCallback), null, Timeout.Infinite, Timeout.Infinite);
                // Disposal of the grid is the only thing that stops the worker thread and the
                // timer.
                parent.Disposed += new EventHandler(this.ParentDisposed);

                this.invalidateRowSetDelegate = new InvalidateRowSetDelegate(this.InvalidateRowSet);

                this.resyncThread = new Thread(new ThreadStart(this.ResyncWindowLoop));
                this.resyncThread.IsBackground = true;
                this.resyncThread.Start();

                this.VisualModel = new WindowVisualModel(parent);
            }
            #endregion

            #region Public Methods

            /// <summary>
            /// The flag is set under the same lock that ResyncWindow uses to read and clear it.
            /// ScheduleResync is called outside this block because it takes the lock itself.
            /// </summary>
            public virtual void InvalidateHighlighting()
            {
                lock (this)
                {
                    this.invalidateHighlighting = true;
                }
                this.ScheduleResync();
            }

            public virtual void InvalidateData()
            {
                lock (this)
                {
                    this.invalidateData = true;
                }
                this.ScheduleResync();
            }

            /// <summary>
            /// Sets both flags in one locked step, so a single resync refetches both values and
            /// highlights.
            /// </summary>
            public virtual void InvalidateDataAndHighlighting()
            {
                lock (this)
                {
                    this.invalidateHighlighting = true;
                    this.invalidateData = true;
                }
                this.ScheduleResync();
            }
            #endregion

            #region Internal Properties
            protected WindowGrid Parent
            {
                get
                {
                    return this.parent;
                }
            }

            /// <summary>
            /// The setters write without the lock, unlike every read path in this class.
            /// </summary>
            public object[,] Window
            {
                get
                {
                    return this.window;
                }
                set
                {
                    this.window = value;
                }
            }

            public WindowGrid.HighlightInfo[] WindowHighlights
            {
                get
                {
                    return this.windowHighlights;
                }
                set
                {
                    this.windowHighlights = value;
                }
            }

            public int WindowRow
            {
                get
                {
                    return this.windowRow;
                }
                set
                {
                    this.windowRow = value;
                }
            }
            public int WindowColumn
            {
                get
                {
                    return this.windowColumn;
                }
                set
                {
                    this.windowColumn = value;
                }
            }
            #endregion

            #region Internal Methods
            /// <summary>
            /// Returns the current highlight on a window hit. On a miss it returns the backup
            /// entry, or HighlightInfo.Empty, and requests the row so a later repaint gets the real
            /// colours.
            /// </summary>
            public virtual HighlightInfo GetHighlight(Position position)
            {
                int row = position.Row;
                int col = position.Column;
                WindowGrid.HighlightInfo value;
                if (!this.GetWindowedHighlight(row, col, out value))
                    this.RequestCell(row, col);
                return value;
            }

            /// <summary>
            /// Hit only when the cell lies inside both the row and the column span of the current
            /// window; the backup is not considered.
            /// </summary>
            public virtual bool ValueInWindow(int row, int col)
            {
                lock (this)
                {
                    if (window != null && row >= windowRow && row < windowRow + window.GetLength(0) && col >= windowColumn && col < windowColumn + window.GetLength(1))
                    {
                        return true;
                    }
                }
                return false;
            }

            /// <summary>
            /// Checks rows only, taking the row count from window rather than from
            /// windowHighlights.
            /// </summary>
            public virtual bool HighlightInWindow(int row, int col)
            {
                lock (this)
                {
                    if (windowHighlights != null && row >= windowRow && row < windowRow + window.GetLength(0))
                    {
                        return true;
                    }
                }
                return false;
            }
            #endregion

            #region Overridden Methods
            /// <summary>
            /// On a miss the cell is requested. With a negative ResyncDelay, RequestCell has
            /// already rebuilt the window on this thread, so the second lookup usually hits.
            /// Otherwise the backup value or LoadingText is shown until the repaint.
            /// </summary>
            public override object GetValue(Position position)
            {
                int row = position.Row;
                int col = position.Column;

                object value;

                if (!this.GetWindowed(row, col, out value))
                {
                    this.RequestCell(row, col);
                    if (this.parent.resyncDelay < 0)
                    {
                        this.GetWindowed(row, col, out value);
                    }
                }
                return value;
            }

            /// <summary>
            /// Writes straight to the real cell and bypasses the cache; the grid keeps showing the
            /// cached value until InvalidateData or another rebuild refetches it.
            /// </summary>
            public override void SetValue(Position position, object value)
            {
                ICellVirtual cell = this.GetUnderlyingCell(position);
                cell.SetValue(position, value);
            }
            #endregion

            #region Protected Methods
            /// <summary>
            /// The first request after a resync seeds a one-cell range and schedules. Later
            /// requests widen the range from its old ends, the new position and offsets of 40 rows
            /// and columns. A resync is scheduled only if the range changes. With a positive delay
            /// each schedule restarts the timer, so a burst of misses postpones the rebuild until
            /// requests pause for ResyncDelay milliseconds.
            /// </summary>
            public virtual void RequestCell(int row, int col)
            {
                lock (this)
                {
                    if (this.requestRange == Range.Empty)
                    {
                        this.requestRange = new Range(new Position(row, col), new Position(row, col));
                        this.ScheduleResync();
                    }

                    else
                    {
                        Range oldRange = requestRange;
                        Position reqStart = requestRange.Start;
                        Position reqEnd = requestRange.End;
                        this.requestRange = new Range(Position.MergeMinor(Position.MergeMajor(reqStart, new Position(row - 40, col - 40)), new Position(row, col)), Position.MergeMajor(Position.MergeMinor(reqEnd, new Position(row + 40, col + 40)), new Position(row, col)));

                        if (oldRange != this.requestRange)
                        {
                            ScheduleResync();
                        }
                    }
                }
            }

            /// <summary>
            /// Row-only lookup. Returns true only for the current window; a backup hit supplies a
            /// value but returns false so the caller still requests the row.
            /// </summary>
            protected bool GetWindowedHighlight(int row, int col, out WindowGrid.HighlightInfo value)
            {
                lock (this)
                {
                    if (windowHighlights != null && row >= windowRow && row < windowRow + windowHighlights.GetLength(0))
                    {
                        value = windowHighlights[row - windowRow];
                        return true;
                    }

                    if (backupHighlights != null && row >= backupRow && row < backupRow + backupHighlights.GetLength(0))
                    {
                        value = backupHighlights[row - backupRow];
                        return false;
                    }

                    value = WindowGrid.HighlightInfo.Empty;
                    return false;
                }
            }
            /// <summary>
            /// Same three tiers as the highlight lookup: current window (true), backup (false),
            /// then the parent's LoadingText (false).
            /// </summary>
            protected bool GetWindowed(int row, int col, out object value)
            {
                lock (this)
                {
                    if (window != null && row >= windowRow && row < windowRow + window.GetLength(0) && col >= windowColumn && col < windowColumn + window.GetLength(1))
                    {
                        value = window[row - windowRow, col - windowColumn];
                        return true;
                    }

                    if (backupWindow != null && row >= backupRow && row < backupRow + backupWindow.GetLength(0) && col >= backupColumn && col < backupColumn + backupWindow.GetLength(1))
                    {
                        value = backupWindow[row - backupRow, col - backupColumn];
                        return false;
                    }

                    value = this.parent.loadingText;
                    return false;
                }
            }

            /// <summary>
            /// Goes through GetCellInternal, which returns the base grid's cell. Calling GetCell
            /// here would return this window cell again and recurse.
            /// </summary>
            protected virtual ICellVirtual GetUnderlyingCell(Position position)
            {
                return this.parent.GetCellInternal(position.Row, position.Column);
            }
            #endregion

            #region Private Methods
            /// <summary>
            /// ResyncDelay picks the mode. Negative rebuilds at once on the calling thread while
            /// holding this reentrant lock. Zero wakes the worker without a timer. Positive arms
            /// the one-shot timer, unless disposal has already stopped and disposed it.
            /// </summary>
            protected virtual void ScheduleResync()
            {
                lock (this)
                {
                    if (this.parent.resyncDelay < 0)
                        this.ResyncWindow();
                    else if (this.parent.resyncDelay == 0)
                        this.ResyncCallback(null);
                    else if (!this.stopped)
                        this.timer.Change(parent.resyncDelay, Timeout.Infinite);
                }
            }

            /// <summary>
            /// On the UI thread, the first and last visible rows are found from the scroll offset
            /// and the control height. A lookup that fails falls back to row 0 or to the last row.
            /// The result always spans every column and is cached. Off the UI thread only the
            /// cached value is returned.
            /// </summary>
            internal Range GetVisibleRange()
            {
                lock (this)
                {
                    if (this.parent.InvokeRequired)
                    {
                        return this.cachedVisibleRange;
                    }
                    int first = this.parent.Rows.RowAtPoint(-this.parent.CustomScrollPosition.Y);
                    if (first == -1)
                    {
                        first = 0;
                    }
                    int last = this.parent.Rows.RowAtPoint(-this.parent.CustomScrollPosition.Y + this.parent.Height);
                    if (last == -1)
                    {
                        last = this.parent.RowsCount - 1;
                    }
                    return this.cachedVisibleRange = new Range(first, 0, last, parent.ColumnsCount - 1);
                }
            }

            /// <summary>
            /// Runs on the UI thread through BeginInvoke. Rows outside the visible range are
            /// dropped, and the display rectangles of the remaining rows are merged so there is one
            /// Invalidate call per resync.
            /// </summary>
            private void InvalidateRowSet(int[] invalidRows)
            {
                Range visibleRange = this.GetVisibleRange();

                int firstRow = visibleRange.Start.Row;
                int lastRow = visibleRange.End.Row;

                Rectangle r = Rectangle.Empty;
                foreach (int row in invalidRows)
                {
                    if (row < firstRow || row > lastRow)
                    {
                        continue;
                    }

                    Rectangle rect = this.parent.RangeToDisplayRect(new Range(new Position(row, 0), new Position(row, parent.ColumnsCount - 1)));

                    if (!rect.IsEmpty)
                    {
                        if (r == Rectangle.Empty)
                        {
                            r = rect;
                        }
                        else
                        {
                            r = Rectangle.Union(r, rect);
                        }
                    }
                }
                if (!r.IsEmpty)
                {
                    this.parent.Invalidate(r, true);
                }
            }
            /// <summary>
            /// Snapshots the flags and the old window under the lock, builds a new window without
            /// holding it, then swaps under the lock. UI reads during the build keep seeing the old
            /// window. Old cells are reused unless their flag asks for a refetch. Rows whose values
            /// or highlight changed, or that are new to the window, are collected for repainting.
            /// </summary>
            protected virtual void ResyncWindow()
            {
                object[,] window;
                WindowGrid.HighlightInfo[] windowHighlights;
                int windowRow, windowCol;
                bool invalidateData, invalidateHighlight;

                lock (this)
                {
                    invalidateData = this.invalidateData;
                    invalidateHighlight = this.invalidateHighlighting;
                    // The flags and requestRange are cleared before the build, so invalidations
                    // that arrive during the build trigger another pass instead of being lost.
                    this.invalidateHighlighting = this.invalidateData = false;

                    window = this.window;
                    windowHighlights = this.windowHighlights;
                    windowRow = this.windowRow;
                    windowCol = this.windowColumn;

                    this.requestRange = Range.Empty;
                }

                Range visibleRange = this.GetVisibleRange();

                // The flags were already cleared above, so an empty visible range ends this pass
                // with no rebuild.
                if (visibleRange == Range.Empty)
                    return;

                int rowCount = visibleRange.RowsCount;
                int columnCount = visibleRange.ColumnsCount;

                // The window starts one visible height above the first visible row, clamped to
                // FixedRows, and covers three visible heights, clamped to the rows that exist. For
                // example, visible rows 100–129 (30 rows), FixedRows 1 and 1000 rows give start
                // max(1, 70) = 70 and count min(930, 90) = 90, so rows 70–159. The visible range
                // starts at column 0 and spans all columns, so the column window covers every
                // non-fixed column.
                int desiredStart = Math.Max(this.parent.FixedRows, visibleRange.Start.Row - rowCount);
                int desiredCol = Math.Max(this.parent.FixedColumns, visibleRange.Start.Column - columnCount);
                int desiredCount = Math.Min(this.parent.RowsCount - desiredStart, rowCount * 3);
                int desiredColCount = Math.Min(this.parent.ColumnsCount - desiredCol, columnCount * 3);

                object[,] newWindow = new object[desiredCount, desiredColCount];
                WindowGrid.HighlightInfo[] newWindowHighlights = new WindowGrid.HighlightInfo[desiredCount];

                System.Collections.ArrayList invalidRows = new System.Collections.ArrayList();

                for (int i = 0; i < desiredCount; ++i)
                {
                    int row = i + desiredStart;
                    bool rowInvalid = false;
                    WindowGrid.HighlightInfo highlight;
                    // With a highlight refresh, the row is repainted if IsHighlighted or either
                    // colour differs from the old entry, or if the row was not cached. Without a
                    // refresh the old entry is reused, and only uncached rows are fetched.
                    if (invalidateHighlight)
                    {
                        highlight = this.parent.OnGetRowHighlight(row);
                        if (windowHighlights != null && row >= windowRow && row < windowRow + windowHighlights.GetLength(0))
                        {
                            WindowGrid.HighlightInfo oldHighlight = windowHighlights[row - windowRow];
                            rowInvalid = highlight.IsHighlighted != oldHighlight.IsHighlighted || highlight.HighlightBackColor != oldHighlight.HighlightBackColor || highlight.HighlightForeColor != oldHighlight.HighlightForeColor;
                        }
                        else
                        {
                            rowInvalid = true;
                        }
                    }
                    else
                    {
                        if (windowHighlights != null && row >= windowRow && row < windowRow + windowHighlights.GetLength(0))
                        {
                            highlight = windowHighlights[row - windowRow];
                        }
                        else
                        {
                            highlight = this.parent.OnGetRowHighlight(row);
                            rowInvalid = true;
                        }
                    }
                    for (int j = 0; j < desiredColCount; ++j)
                    {
                        int col = j + desiredCol;
                        object value;
                        // With a data refresh every cell is fetched. The row is marked changed if
                        // the cell was uncached or if the new object is not the same reference
                        // (object !=) as the cached one.
                        if (invalidateData)
                        {
                            Position currentPos = new Position(row, col);
                            ICellVirtual currentCell = this.GetUnderlyingCell(currentPos);
                            if (currentCell != null)
                            {
                                value = currentCell.GetValue(currentPos);
                            }
                            else
                            {
                                value = null;
                            }

                            if (window != null && row >= windowRow && col >= windowCol && row < windowRow + window.GetLength(0) && col < windowCol + window.GetLength(1))
                            {
                                rowInvalid = rowInvalid || value != window[row - windowRow, col - windowCol];
                            }
                            else
                            {
                                rowInvalid = true;
                            }
                        }
                        else
                        {
                            if (window != null && row >= windowRow && col >= windowCol && row < windowRow + window.GetLength(0) && col < windowCol + window.GetLength(1))
                            {
                                value = window[row - windowRow, col - windowCol];
                            }
                            else
                            {
                                Position currentPos = new Position(row, col);
                                ICellVirtual currentCell = this.GetUnderlyingCell(currentPos);
                                if (currentCell != null)
                                {
                                    value = currentCell.GetValue(currentPos);
                                }
                                else
                                {
                                    value = null;
                                }
                                rowInvalid = true;
                            }
                        }
                        newWindow[i, j] = value;
                    }
                    newWindowHighlights[i] = highlight;

                    if (rowInvalid)
                    {
                        invalidRows.Add(row);
                    }
                }
                lock (this)
                {
                    // The backup gets the same arrays as the new window, so later misses against a
                    // replaced window can still show these values.
                    if (this.parent.flickerPrevention)
                    {
                        this.backupRow = desiredStart;
                        this.backupColumn = desiredCol;
                        this.backupWindow = newWindow;
                        this.backupHighlights = newWindowHighlights;
                    }
                    else
                    {
                        this.backupWindow = null;
                        this.backupHighlights = null;
                    }

                    this.window = newWindow;
                    this.windowHighlights = newWindowHighlights;
                    this.windowRow = desiredStart;
                    this.windowColumn = desiredCol;
                }
                // No repaint is posted before the control has a handle. BeginInvoke is
                // asynchronous, so the worker never waits on the UI thread here. The ArrayList
                // becomes an int[] to match InvalidateRowSetDelegate.
                if (invalidRows.Count > 0 && this.parent.IsHandleCreated)
                {
                    this.parent.BeginInvoke(this.invalidateRowSetDelegate, new object[] { (int[])invalidRows.ToArray(typeof(int)) });
                }
            }

            /// <summary>
            /// stopped is set under the lock that ScheduleResync checks, so the timer is not
            /// re-armed after disposal. PulseAll wakes the waiting worker so it sees stopped and
            /// returns.
            /// </summary>
            private void ParentDisposed(object sender, EventArgs e)
            {
                lock (this)
                {
                    this.stopped = true;
                    this.timer.Dispose();
                    Monitor.PulseAll(this);
                }
            }

            /// <summary>
            /// Called from the timer thread or directly when ResyncDelay is zero. Several signals
            /// before the worker wakes merge into one rebuild.
            /// </summary>
            private void ResyncCallback(object state)
            {
                lock (this)
                {
                    this.signalled = true;
                    Monitor.PulseAll(this);
                }
            }

            /// <summary>
            /// Waits on this object's monitor until signalled or stopped; the while loop re-checks
            /// the condition after every wake. Before each rebuild it calls GetVisibleRange on the
            /// UI thread with Invoke, which blocks until the cache is fresh, so ResyncWindow's
            /// off-thread call reads current scroll data. Exceptions are traced and the loop
            /// carries on.
            /// </summary>
            private void ResyncWindowLoop()
            {
                GetVisibleRangeDelegate getVisibleRange = new GetVisibleRangeDelegate(this.GetVisibleRange);

                while (true)
                {
                    try
                    {
                        lock (this)
                        {
                            while (!this.signalled && !this.stopped)
                            {
                                Monitor.Wait(this);
                            }
                            if (this.stopped)
                            {
                                return;
                            }
                            this.signalled = false;
                        }
                        if (this.parent.IsHandleCreated)
                        {
                            this.parent.Invoke(getVisibleRange);
                        }
                        this.ResyncWindow();
                    }
                    catch (Exception e)
                    {
                        System.Diagnostics.Trace.WriteLine(e.ToString());
                        Thread.Sleep(0);
                    }
                }
            }
            #endregion
        }

        /// <summary>
        /// Single visual model shared by all window cells. It reassigns ForeColor and BackColor on
        /// every draw, so colours from one cell never carry over to the next.
        /// </summary>
        protected class WindowVisualModel : Brareza.Diagnostics.SourceGrid.VisualModels.Common
        {
            private WindowGrid parent;

            public WindowVisualModel(WindowGrid parent)
            {
                this.parent = parent;

                // LineLimit and ellipsis trimming keep cell text inside one cell's bounds.
                this.StringFormat.FormatFlags |= StringFormatFlags.LineLimit;
                this.StringFormat.Trimming |= StringTrimming.EllipsisCharacter;
            }

            protected WindowGrid Parent
            {
                get
                {
                    return this.parent;
                }
            }

            public override Font GetCellFont()
            {
                return this.parent.Font;
            }

            /// <summary>
            /// Layers the colours in order: the base back colour (alternating colour on odd rows
            /// when set), then the row highlight, then the bookmark colours, each blended with
            /// Combine only when it is not Color.Empty. Any non-null GetByRange result counts as a
            /// bookmark. GetHighlight may queue a request on a cache miss.
            /// </summary>
            public override void DrawCell(ICellVirtual cell, Position cellPosition, PaintEventArgs e, Rectangle clientRectangle)
            {
                int row = cellPosition.Row;
                bool hasBookmark = this.parent.bookmarkManager != null && this.parent.bookmarkManager.GetByRange(row, row) != null;
                WindowGrid.HighlightInfo rowInfo = this.parent.windowCell.GetHighlight(cellPosition);

                Color foreColor = this.parent.ForeColor;
                Color backColor = cellPosition.Row % 2 == 0 ? this.parent.BackColor : (this.parent.alternatingBackgroundColor != Color.Empty ? this.parent.alternatingBackgroundColor : this.parent.BackColor);
                if (rowInfo.IsHighlighted)
                {
                    if (rowInfo.HighlightForeColor != Color.Empty)
                    {
                        foreColor = Brareza.Diagnostics.SourceGrid.VisualModels.Common.Combine(foreColor, rowInfo.HighlightForeColor);
                    }
                    if (rowInfo.HighlightBackColor != Color.Empty)
                    {
                        backColor = Brareza.Diagnostics.SourceGrid.VisualModels.Common.Combine(backColor, rowInfo.HighlightBackColor);
                    }
                }
                if (hasBookmark)
                {
                    if (this.parent.bookmarkForeColor != Color.Empty)
                    {
                        foreColor = Brareza.Diagnostics.SourceGrid.VisualModels.Common.Combine(foreColor, this.parent.bookmarkForeColor);
                    }
                    if (this.parent.bookmarkBackColor != Color.Empty)
                    {
                        backColor = Brareza.Diagnostics.SourceGrid.VisualModels.Common.Combine(backColor, this.parent.bookmarkBackColor);
                    }
                }
                this.ForeColor = foreColor;
                this.BackColor = backColor;
                base.DrawCell(cell, cellPosition, e, clientRectangle);
            }

        }

        #endregion
        #region Fields
        /// <summary>
        /// Color.Empty means "not applied" for these colours; only bookmarkBackColor starts set, to
        /// yellow.
        /// </summary>
        private Color alternatingBackgroundColor = Color.Empty;
        private Color bookmarkForeColor = Color.Empty;
        private Color bookmarkBackColor = Color.Yellow;
        private IBookmarkManager bookmarkManager;
        CreateContextMenuEventHandler createContextMenu;
        /// <summary>
        /// Shown by the window cell for cells not yet cached and with no backup value.
        /// </summary>
        private string loadingText = string.Empty;
        private bool flickerPrevention = false;
        private Color highlightForeColor = System.Drawing.Color.Empty;
        private Color highlightBackColor = System.Drawing.Color.Empty;
        /// <summary>
        /// Negative rebuilds synchronously on the calling thread, zero wakes the worker at once,
        /// and positive waits that many milliseconds on the timer.
        /// </summary>
        private int resyncDelay = 0;

        private WindowCellVirtual windowCell;
        private GetRowHighlightEventHandler getRowHighlight;
        #endregion
        #endregion
        #region Constructors
        /// <summary>
        /// CreateWindowCell is virtual and runs inside the base constructor chain, so an override
        /// executes before a derived class's constructor body. Removing rows shifts row indices, so
        /// both the cached data and the highlights are invalidated.
        /// </summary>
        public WindowGrid()
            : base()
        {
            this.windowCell = this.CreateWindowCell();
            this.windowCell.BindToGrid(this);
            this.bookmarkManager = new BookmarkManager();

            this.Rows.RowsRemoved += new IndexRangeEventHandler(RowsRemovedEventHandler);
        }


        private void RowsRemovedEventHandler(object sender, IndexRangeEventArgs e)
        {
            this.windowCell.InvalidateDataAndHighlighting();
        }
        #endregion
        #region Properties
        /// <summary>
        /// Raw Win32 clipboard calls used by CopyHtmlClickHandler to place the exact CF_HTML bytes.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("User32.dll", EntryPoint="OpenClipboard")]
        private static extern bool OpenClipboard(IntPtr hWndNewOwner);
        [System.Runtime.InteropServices.DllImport("User32.dll", EntryPoint="CloseClipboard")]
        private static extern bool CloseClipboard();
        [System.Runtime.InteropServices.DllImport("User32.dll", EntryPoint="EmptyClipboard")]
        private static extern bool EmptyClipboard();
        [System.Runtime.InteropServices.DllImport("User32.dll", EntryPoint="SetClipboardData")]
        private static extern IntPtr SetClipboardData(uint format, IntPtr memoryHandle);
        [System.Runtime.InteropServices.DllImport("User32.dll", EntryPoint="GetClipboardData")]
        private static extern IntPtr GetClipboardData(uint format);
        /// <summary>
        /// Setting null turns off the bookmark features; every bookmark path checks for it.
        /// </summary>
        public IBookmarkManager BookmarkManager
        {
            get
            {
                return this.bookmarkManager;
            }
            set
            {
                this.bookmarkManager = value;
            }
        }

        /// <summary>
        /// A default menu is built only when none is assigned. CreateContextMenu is raised before
        /// the menu is attached so subscribers can add or change items.
        /// </summary>
        protected override void OnCreateControl()
        {
            base.OnCreateControl();

            if (this.ContextMenu == null)
            {
                ContextMenu ctxm = new ContextMenu();

                MenuItem[] items = new MenuItem[8];

                items[0] = new MenuItem("&Add Bookmark");
                items[0].Click += new EventHandler(this.AddBookmarkClickHandler);
                items[1] = new MenuItem("&Remove Bookmark(s)");
                items[1].Click += new EventHandler(this.RemoveBookmarkClickHandler);
                items[2] = new MenuItem("-");
                items[3] = new MenuItem("&Next Bookmark");
                items[3].Click += new EventHandler(this.NextBookmarkClickHandler);
                items[4] = new MenuItem("&Previous Bookmark");
                items[4].Click += new EventHandler(this.PreviousBookmarkClickHandler);
                items[5] = new MenuItem("-");
                items[6] = new MenuItem("&Copy HTML to Clipboard");
                items[6].Click += new EventHandler(this.CopyHtmlClickHandler);
                items[7] = new MenuItem("Copy &CSV Text to Clipboard");
                items[7].Click += new EventHandler(this.CopyTextClickHandler);

                ctxm.MenuItems.AddRange(items);

                this.OnCreateContextMenu (ctxm);

                this.ContextMenu = ctxm;
            }
        }

        protected virtual void OnCreateContextMenu (ContextMenu contextMenu)
        {
            if (this.createContextMenu != null)
            {
                this.createContextMenu (this, new CreateContextMenuEventArgs (contextMenu));
            }
        }

        /// <summary>
        /// Synchronized accessors lock on the instance while the delegate list is combined or
        /// removed.
        /// </summary>
        public event CreateContextMenuEventHandler CreateContextMenu
        {
            [MethodImplAttribute(MethodImplOptions.Synchronized)]
            add
            {
                this.createContextMenu = (CreateContextMenuEventHandler) Delegate.Combine (this.createContextMenu, value);
            }
            [MethodImplAttribute(MethodImplOptions.Synchronized)]
            remove
            {
                this.createContextMenu = (CreateContextMenuEventHandler) Delegate.Remove (this.createContextMenu, value);
            }
        }

        /// <summary>
        /// This and the other menu handlers swallow all exceptions, so a failed bookmark action
        /// does nothing.
        /// </summary>
        private void AddBookmarkClickHandler (object sender, EventArgs e)
        {
            try
            {
                this.AddBookmark (this.Selection.GetRange ());
            }
            catch
            {
            }
        }

        private void RemoveBookmarkClickHandler (object sender, EventArgs e)
        {
            try
            {
                this.RemoveBookmark(this.Selection.GetRange ());
            }
            catch
            {
            }
        }

        private void NextBookmarkClickHandler (object sender, EventArgs e)
        {
            try
            {
                this.MoveNextBookmark();
            }
            catch
            {
            }
        }

        private void PreviousBookmarkClickHandler (object sender, EventArgs e)
        {
            try
            {
                this.MovePreviousBookmark();
            }
            catch
            {
            }
        }

        /// <summary>
        /// Bookmarks only the selection's first row and ignores selections that begin in a fixed
        /// row; that row alone is repainted.
        /// </summary>
        protected virtual void AddBookmark(Range range)
        {
            if (this.bookmarkManager == null)
                return;
            if (range.IsEmpty() || range.RowsCount == 0)
                return;
            Position start = range.Start;
            if (start.Row < this.FixedRows)
            {
                return;
            }

            this.bookmarkManager.RegisterBookmark(new WindowGridBookmark(range.Start.Row, string.Empty));

            this.InvalidateRange(new Range(new Position(range.Start.Row, 0), new Position(range.Start.Row, this.ColumnsCount - 1)));
        }

        /// <summary>
        /// Removes every bookmark from the selection's first to last row and repaints those rows
        /// only when the manager returned an array.
        /// </summary>
        protected virtual void RemoveBookmark(Range range)
        {
            if (this.bookmarkManager == null)
                return;
            if (range.IsEmpty() || range.RowsCount == 0)
                return;

            WindowGridBookmark[] bookmarks = bookmarkManager.GetByRange(range.Start.Row, range.End.Row);
            if (bookmarks != null)
            {
                foreach (WindowGridBookmark bookmark in bookmarks)
                {
                    bookmarkManager.DeregisterBookmark(bookmark);
                }
                this.InvalidateRange(new Range(new Position(range.Start.Row, 0), new Position(range.End.Row, this.ColumnsCount - 1)));
            }
        }

        public virtual Range GetVisibleRange()
        {
            return windowCell.GetVisibleRange();
        }

        /// <summary>
        /// Focuses column 0 of the row only when the row is greater than FixedRows and inside
        /// CompleteRange. Errors from Focus are swallowed.
        /// </summary>
        private void SetFocusSafe(int row)
        {
            // only step to other row if still in range. Range might have changed since computation.
            try
            {
                if (row > this.FixedRows && row >= this.CompleteRange.Start.Row && row <= this.CompleteRange.End.Row)
                   this.Selection.Focus(new Position(row, 0));
            }
            catch { }
        }

        /// <summary>
        /// Looks for a bookmark after the selection's last row. If none is found and the selection
        /// is not already at the top, it searches again from one row before the grid's first row,
        /// which wraps to the earliest bookmark.
        /// </summary>
        protected virtual void MoveNextBookmark()
        {
            Range selectRange = this.Selection.GetRange();

            if (this.bookmarkManager == null || selectRange.IsEmpty() || selectRange.RowsCount == 0)
                return;

            WindowGridBookmark bookmark = bookmarkManager.Next(selectRange.End.Row);
            if (bookmark != null)
            {
                this.SetFocusSafe (bookmark.Row);
                return;
            }
            if (selectRange.End.Row > CompleteRange.Start.Row)
            {
                bookmark = bookmarkManager.Next(CompleteRange.Start.Row - 1);
                if (bookmark != null)
                    this.SetFocusSafe (bookmark.Row);
            }
        }

        /// <summary>
        /// Mirror of MoveNextBookmark: searches before the selection's first row, then wraps by
        /// searching from one row past the grid's last row.
        /// </summary>
        protected virtual void MovePreviousBookmark ()
        {
            Range selectRange = this.Selection.GetRange ();

            if (this.bookmarkManager == null || selectRange.IsEmpty() || selectRange.RowsCount == 0)
                return;

            WindowGridBookmark bookmark = bookmarkManager.Previous(selectRange.Start.Row);
            if (bookmark != null)
            {
                this.SetFocusSafe(bookmark.Row);
                return;
            }

            if (selectRange.Start.Row < CompleteRange.End.Row)
            {
                bookmark = bookmarkManager.Previous(CompleteRange.End.Row + 1);
                if (bookmark != null)
                    this.SetFocusSafe(bookmark.Row);
            }
        }

        /// <summary>
        /// F2 moves to the next bookmark, Shift+F2 to the previous, and Ctrl+F2 toggles bookmarks:
        /// if the selection has none it adds one at its first row, otherwise it removes all of
        /// them. Ctrl+C and Ctrl+Insert copy CSV only when Control is the sole modifier.
        /// </summary>
        public override void OnGridKeyUp (KeyEventArgs e)
        {
            base.OnGridKeyUp (e);

            Range selectRange = this.Selection.GetRange ();

            switch (e.KeyCode)
            {
                case Keys.F2:
                    if (this.bookmarkManager != null && !selectRange.IsEmpty() && selectRange.RowsCount > 0)
                    {
                        if ((e.Modifiers & Keys.Control) != 0)
                        {
                            WindowGridBookmark[] bookmarks = bookmarkManager.GetByRange(selectRange.Start.Row, selectRange.End.Row);
                            if (bookmarks == null || bookmarks.Length == 0)
                            {
                                AddBookmark (selectRange);
                            }
                            else
                            {
                                foreach (WindowGridBookmark bookmark in bookmarks)
                                {
                                    bookmarkManager.DeregisterBookmark(bookmark);
                                }
                                this.InvalidateRange(new Range(new Position(selectRange.Start.Row, 0), new Position(selectRange.End.Row, this.ColumnsCount - 1)));
                            }
                        }
                        else if ((e.Modifiers & Keys.Shift) != 0)
                        {
                            MovePreviousBookmark ();
                        }
                        else
                        {
                            MoveNextBookmark();
                        }
                    }
                    break;
                case Keys.Insert:
                case Keys.C:
                    if (e.Modifiers == Keys.Control)
                    {
                        this.CopyTextClickHandler(this, new EventArgs());
                    }
                    break;
                default:
                    break;
           }
        }

        /// <summary>
        /// Builds CF_HTML. The bytes are a fixed-size header, then the exported HTML, and the
        /// header offsets are byte positions. The fragment is taken as the HTML minus the length of
        /// "&lt;html&gt;&lt;body" at the front and "&lt;/body&gt;&lt;/html&gt;" at the end. For
        /// example, 500 bytes of HTML give StartHTML 92, EndHTML 592, StartFragment 103 and
        /// EndFragment 578.
        /// </summary>
        private void CopyHtmlClickHandler (object sender, EventArgs e)
        {
            try
            {
                Range selectRange = this.Selection.GetRange ();

                if (selectRange.IsEmpty () || selectRange.RowsCount == 0 || selectRange.ColumnsCount == 0)
                {
                    return;
                }

                using (MemoryStream stream = new MemoryStream ())
                {
                    // UntypedTable makes ExportHTML write the html and body wrappers that the
                    // fragment offsets below subtract.
                    ExportHTMLMode mode = ExportHTMLMode.AllText | ExportHTMLMode.InlineStyles | ExportHTMLMode.UntypedTable | ExportHTMLMode.IncludeBackColor | ExportHTMLMode.IncludeForeColor;

                    // Reserves the exact size of the filled header below: five
                    // "Version/StartHTML/EndHTML/StartFragment/EndFragment" lines with 8-digit
                    // offsets come to 92 ASCII bytes, so the header can be written over this space
                    // afterwards without shifting the HTML.
                    byte[] headerSpace = new byte[92];
                    stream.Write (headerSpace, 0, headerSpace.Length);

                    this.ExportHTML (new HTMLExport (mode, string.Empty, string.Empty, stream), selectRange);

                    int startHtml = headerSpace.Length;
                    int endHtml = (int)stream.Length;

                    int startFragment = startHtml + "<html><body".Length;
                    int endFragment = endHtml - "</body></html>".Length;

                    string headerString = "Version:0.9\nStartHTML:{0}\nEndHTML:{1}\nStartFragment:{2}\nEndFragment:{3}\n";

                    // The offsets are zero-padded to 8 digits so the header length never depends
                    // on the values; a shorter or longer header would no longer match the reserved
                    // 92 bytes and every offset would be wrong.
                    string startHtmlString = startHtml.ToString ("00000000");
                    string endHtmlString = endHtml.ToString ("00000000");
                    string startFragmentString = startFragment.ToString ("00000000");
                    string endFragmentString = endFragment.ToString ("00000000");

                    string headerFilled = string.Format (headerString, startHtmlString, endHtmlString, startFragmentString, endFragmentString);

                    headerSpace = Encoding.ASCII.GetBytes (headerFilled);

                    // Rewinds and overwrites the reserved zero bytes with the real header; the
                    // HTML after offset 92 is left in place.
                    stream.Seek (0, SeekOrigin.Begin);

                    stream.Write (headerSpace, 0, headerSpace.Length);

                    byte[] resultArray = stream.ToArray ();

                    // OpenClipboard needs this window's handle, so nothing is copied before the
                    // handle exists.
                    if (this.IsHandleCreated)
                    {
                        IntPtr memory = IntPtr.Zero;

                        if (!OpenClipboard (this.Handle))
                        {
                            return;
                        }
                        try
                        {
                            EmptyClipboard ();

                            // Two extra bytes are allocated and the byte after the data is set to
                            // zero, so the clipboard text is terminated.
                            memory = System.Runtime.InteropServices.Marshal.AllocHGlobal (resultArray.Length + 2);
                            System.Runtime.InteropServices.Marshal.Copy (resultArray, 0, memory, resultArray.Length);
                            System.Runtime.InteropServices.Marshal.WriteByte (memory, resultArray.Length, 0);

                            SetClipboardData ((uint)System.Windows.Forms.DataFormats.GetFormat(System.Windows.Forms.DataFormats.Html).Id, memory);
                        }
                        finally
                        {
                            CloseClipboard ();
                        }
                    }
                }
            }
            catch
            {}
        }

        /// <summary>
        /// Puts the same CSV string on the clipboard as plain text and as the CommaSeparatedValue
        /// format, which takes a UTF-8 stream. Passing true keeps the data after the application
        /// exits.
        /// </summary>
        private void CopyTextClickHandler(object sender, EventArgs e)
        {
            try
            {
                Range selectRange = this.Selection.GetRange();

                if (selectRange.IsEmpty() || selectRange.RowsCount == 0 || selectRange.ColumnsCount == 0)
                {
                    return;
                }

                using (StringWriter resultWriter = new StringWriter())
                {
                    this.ExportText(resultWriter, selectRange);
                    string result = resultWriter.ToString();

                    // Standard text exporting format
                    DataObject dataObj = new DataObject();
                    dataObj.SetData(DataFormats.Text, result);
                    // CSV exporting format (understood by Excel XP & 2003).
                    dataObj.SetData(DataFormats.CommaSeparatedValue, new MemoryStream (Encoding.UTF8.GetBytes (result)));
                    Clipboard.SetDataObject(dataObj, true);
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Reads the real cells through GetCellInternal rather than the cache, so the export shows
        /// current data even for rows never scrolled into view. Every field is quoted, inner quotes
        /// are doubled and null becomes "". For example, He said "hi" is written as "He said
        /// ""hi""".
        /// </summary>
        public virtual void ExportText(TextWriter writer, Range range)
        {
            for (int row = range.Start.Row; row < range.Start.Row + range.RowsCount; ++row)
            {
                for (int col = range.Start.Column; col < range.Start.Column + range.ColumnsCount; ++col)
                {
                    if (col > range.Start.Column)
                    {
                        writer.Write(",");
                    }
                    ICellVirtual cell = this.GetCellInternal(row, col);
                    Position pos = new Position(row, col);
                    object val = cell != null ? cell.GetValue(pos) : null;
                    if (val != null)
                    {
                        writer.Write("\"");
                        writer.Write(val.ToString().Replace("\"", "\"\""));
                        writer.Write("\"");
                    }
                    else
                    {
                        writer.Write("\"\"");
                    }
                }
                writer.WriteLine();
            }
        }

        /// <summary>
        /// UTF8Encoding(false, …) writes no byte-order mark, so the HTML starts right after
        /// whatever the stream already holds; the CF_HTML offsets depend on this. The writer is
        /// flushed but not closed, leaving the caller's stream open.
        /// </summary>
        public virtual void ExportHTML(IHTMLExport export, Range range)
        {
            XmlTextWriter html = new XmlTextWriter(export.Stream, new UTF8Encoding(false, false));

            if ((export.Mode & ExportHTMLMode.UntypedTable) == ExportHTMLMode.UntypedTable)
            {
                html.WriteStartElement("html");
                html.WriteStartElement("body");
            }
            html.WriteStartElement("table");
            html.WriteAttributeString("cellspacing", "0");
            html.WriteAttributeString("cellpadding", "0");

            for (int row = range.Start.Row; row < range.Start.Row + range.RowsCount; ++row)
            {
                html.WriteStartElement("tr");
                for (int col = range.Start.Column; col < range.Start.Column + range.ColumnsCount; ++col)
                {
                    ICellVirtual cell = this.GetCellInternal(row, col);
                    Position pos = new Position(row, col);

                    this.ExportHTMLCell(pos, cell, export, html);
                }
                html.WriteEndElement();
            }
            html.WriteEndElement();

            if ((export.Mode & ExportHTMLMode.UntypedTable) == ExportHTMLMode.UntypedTable)
            {
                html.WriteEndElement();
                html.WriteEndElement();
            }
            html.Flush();
        }

        /// <summary>
        /// Rescales the columns to the panel width in proportion to their current widths, never
        /// below the measured width of the header rows. Grids with no fixed rows, no total width or
        /// no measure are left alone. For example, widths 100 and 300 with an 800 panel become 200
        /// and 600.
        /// </summary>
        protected override void OnSizeChanged(EventArgs e)
        {
            base.OnSizeChanged(e);

            if (this.FixedRows == 0) { return; }

            float totalWidth = 0;
            float totalMeasure = 0;

            for (int col = 0; col < this.ColumnsCount; ++col)
            {
                totalWidth += this.Columns[col].Width;
                totalMeasure += this.Columns[col].Measure(true, 0, this.FixedRows - 1);
            }

            if (totalWidth <= 0) { return; }
            if (totalMeasure == 0) { return; }

            // Never shrink below the measured header width.
            float realWidth = this.ScrollablePanel.Width;
            if (realWidth < totalMeasure)
            {
                realWidth = totalMeasure;
            }

            int allocatedWidth = 0;

            int[] recalcSizes = new int[ColumnsCount];

            for (int col = 0; col < this.ColumnsCount; ++col)
            {
                float factor = this.Columns[col].Width / totalWidth;
                int newSize = (int)Math.Round(factor * realWidth);
                recalcSizes[col] = newSize;
                allocatedWidth += newSize;
            }
            // The rounding remainder goes to the last column. For example, three columns of width
            // 1 with a 100 panel round to 33 each, 99 in all, so the last column becomes 34.
            recalcSizes[recalcSizes.Length - 1] += (int)(realWidth - allocatedWidth);

            for (int col = 0; col < this.ColumnsCount; ++col)
            {
                this.Columns[col].Width = recalcSizes[col];
            }
        }

        /// <summary>
        /// Layout changes and scrolling, below, run on the UI thread and refresh the cached visible
        /// range that the worker reads.
        /// </summary>
        protected override void RefreshGridLayout()
        {
            base.RefreshGridLayout();

            if (this.windowCell != null)
                this.windowCell.GetVisibleRange();
        }

        protected override void OnVScrollPositionChanged(ScrollPositionChangedEventArgs e)
        {
            base.OnVScrollPositionChanged(e);

            if (this.windowCell != null)
                this.windowCell.GetVisibleRange();
        }

        protected override void OnHScrollPositionChanged(ScrollPositionChangedEventArgs e)
        {
            base.OnHScrollPositionChanged(e);

            if (this.windowCell != null)
                this.windowCell.GetVisibleRange();
        }

        public bool FlickerPrevention
        {
            get
            {
                return this.flickerPrevention;
            }
            set
            {
                this.flickerPrevention = value;
            }
        }

        /// <summary>
        /// Fixed rows or columns use the base cells; every other position shares the single window
        /// cell, which serves from its cache.
        /// </summary>
        public override ICellVirtual GetCell(int row, int col)
        {
            if (row < this.FixedRows || col < this.FixedColumns)
                return base.GetCell(row, col);
            return this.windowCell;
        }

        /// <summary>
        /// Returns the real base cell and bypasses the window cell; the cache, exports and SetValue
        /// all read or write through it.
        /// </summary>
        protected virtual ICellVirtual GetCellInternal(int row, int col)
        {
            return base.GetCell(row, col);
        }
        public System.Drawing.Color AlternatingBackgroundColor
        {
            get
            {
                return this.alternatingBackgroundColor;
            }
            set
            {
                this.alternatingBackgroundColor = value;
            }
        }
        public Color HighlightForeColor
        {
            get
            {
                return this.highlightForeColor;
            }
            set
            {
                this.highlightForeColor = value;
            }
        }

        public Color HighlightBackColor
        {
            get
            {
                return this.highlightBackColor;
            }
            set
            {
                this.highlightBackColor = value;
            }
        }

        public Color BookmarkForeColor
        {
            get
            {
                return this.bookmarkForeColor;
            }
            set
            {
                this.bookmarkForeColor = value;
            }
        }

        public Color BookmarkBackColor
        {
            get
            {
                return this.bookmarkBackColor;
            }
            set
            {
                this.bookmarkBackColor = value;
            }
        }

        public int ResyncDelay
        {
            get
            {
                return this.resyncDelay;
            }
            set
            {
                if (this.resyncDelay < 0) { this.resyncDelay = 0; }
                this.resyncDelay = value;
            }
        }

        /// <summary>
        /// Null is stored as an empty string, so GetWindowed never returns null as the loading
        /// placeholder.
        /// </summary>
        public string LoadingText
        {
            get
            {
                return this.loadingText;
            }
            set
            {
                if (value == null)
                {
                    this.loadingText = string.Empty;
                    return;
                }
                this.loadingText = value;
            }
        }

        protected WindowGrid.WindowCellVirtual WindowCell
        {
            get
            {
                return this.windowCell;
            }
        }
        #endregion
        #region Methods
        /// <summary>
        /// Override to supply a derived window cell; it is called during construction, before the
        /// override's own class has finished initialising.
        /// </summary>
        protected virtual WindowGrid.WindowCellVirtual CreateWindowCell()
        {
            return new WindowCellVirtual(this);
        }

        /// <summary>
        /// These forward to the window cell; when the refresh actually happens depends on
        /// ResyncDelay.
        /// </summary>
        public virtual void InvalidateHighlighting()
        {
            this.windowCell.InvalidateHighlighting();
        }

        public virtual void InvalidateData()
        {
            this.windowCell.InvalidateData();
        }

        public virtual void InvalidateDataAndHighlighting()
        {
            this.windowCell.InvalidateDataAndHighlighting();
        }

        protected override void PaintCell(GridSubPanel panel, PaintEventArgs e, ICellVirtual cell, Position cellPosition, Rectangle panelDrawRectangle)
        {
            base.PaintCell(panel, e, cell, cellPosition, panelDrawRectangle);
        }

        /// <summary>
        /// Per-row highlight state cached by the window cell. Color.Empty in either colour means
        /// that colour is not blended in DrawCell.
        /// </summary>
        protected struct HighlightInfo
        {
            public bool IsHighlighted;

            public System.Drawing.Color HighlightForeColor;
            public System.Drawing.Color HighlightBackColor;

            public HighlightInfo(bool isHighlighted, System.Drawing.Color highlightForeColor, System.Drawing.Color highlightBackColor)
            {
                this.IsHighlighted = isHighlighted;
                this.HighlightForeColor = highlightForeColor;
                this.HighlightBackColor = highlightBackColor;
            }

            public static HighlightInfo Empty = new HighlightInfo(false, Color.Empty, Color.Empty);
        }

        public event GetRowHighlightEventHandler GetRowHighlight
        {
            [MethodImplAttribute (MethodImplOptions.Synchronized)]
            add
            {
                this.getRowHighlight = (GetRowHighlightEventHandler)Delegate.Combine (this.getRowHighlight, value);
            }
            [MethodImplAttribute (MethodImplOptions.Synchronized)]
            remove
            {
                this.getRowHighlight = (GetRowHighlightEventHandler)Delegate.Remove (this.getRowHighlight, value);
            }
        }

        /// <summary>
        /// Handlers are invoked from ResyncWindow, on the worker thread unless ResyncDelay is
        /// negative, and not necessarily on the UI thread. The event args are preloaded with the
        /// grid's HighlightForeColor and HighlightBackColor, so a handler may set only
        /// IsHighlighted. With no handler the row gets HighlightInfo.Empty.
        /// </summary>
        protected virtual WindowGrid.HighlightInfo OnGetRowHighlight(int rowIndex)
        {
            if (this.getRowHighlight != null)
            {
                GetRowHighlightEventArgs e = new GetRowHighlightEventArgs(rowIndex);
                e.HighlightForeColor = this.highlightForeColor;
                e.HighlightBackColor = this.highlightBackColor;

                this.getRowHighlight(this, e);

                return new HighlightInfo(e.IsHighlighted, e.HighlightForeColor, e.HighlightBackColor);
            }
            return HighlightInfo.Empty;
        }

        #endregion
    }
}
