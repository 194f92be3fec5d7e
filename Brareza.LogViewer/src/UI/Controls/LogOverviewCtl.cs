/*
 * Draws a compact overview of a log as a horizontal strip. The LogOverview paints into an
 * off-screen bitmap with one pixel column per entry. That bitmap is stretched over the client area
 * inside a one-pixel border, and an icon marks the current row of the attached LogGridViewData.
 * Overview updates only set a dirty flag and post Invalidate through the parent dialog, and the
 * next paint redraws the bitmap. Clicks map the x position to a hash or a row index, and a polling
 * timer reports the hash under the cursor.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Windows.Forms;
using Brareza.Profiling.Threading;
using Brareza.LogViewer.Interfaces;
using Brareza.LogViewer.UI.Forms;
using System.Threading;
using Brareza.LogViewer.Utility;
using Timer = System.Windows.Forms.Timer;

namespace Brareza.LogViewer.UI.Controls
{
    public class LogOverviewCtl : Control
    {
        /// <summary>
        /// Reused on every paint; its clamp wrap mode makes stretched edge columns repeat their own
        /// pixels instead of sampling the opposite edge.
        /// </summary>
        private readonly ImageAttributes _attributes = new ImageAttributes();
        private Bitmap _backBuffer = null;
        private Rectangle _backRectangle = Rectangle.Empty;
        private DialogBase _box = null;
        private IContainer components;
        private readonly Action _oui;
        private LogOverview _overview;
        private Rectangle _viewRectangle = Rectangle.Empty;
        private LogGridViewData _view;
        private Timer _tipTimer;
        /// <summary>
        /// Dirty flag, 0 or 1. OverviewUpdated or a new bitmap sets it, and OnPaint clears it when
        /// it redraws the bitmap. Both changes use Interlocked.CompareExchange, so each transition
        /// happens once.
        /// </summary>
        private int _updated;
        private Timer _retimer;

        public LogOverviewCtl()
        {
            InitializeComponent();
            ResizeRedraw = true;
            Errors = true;
            Warnings = true;
            Traces = false;
            // Invalidate is wrapped once, so OverviewUpdated hands the same Action to the parent
            // dialog every time.
            _oui = Invalidate;
        }

        [Category("HIT.Appearance")]
        public PriorityFilter Filter { get; set; }

        [Category("HIT.Appearance")]
        public Boolean Errors
        {
            get
            {
                return (Filter & PriorityFilter.Errors) != 0;
            }
            set
            {
                if (value)
                {
                    Filter |= PriorityFilter.Errors;
                }
                else
                {
                    Filter &= ~PriorityFilter.Errors;
                }
            }
        }

        [Category("HIT.Appearance")]
        public Boolean Warnings
        {
            get
            {
                return (Filter & PriorityFilter.Warnings) != 0;
            }
            set
            {
                if (value)
                {
                    Filter |= PriorityFilter.Warnings;
                }
                else
                {
                    Filter &= ~PriorityFilter.Warnings;
                }
            }
        }

        [Category("HIT.Appearance")]
        public Boolean Traces
        {
            get
            {
                // Reads only the Verbose bit, while the setter switches Trace and Verbose
                // together, so a filter holding Trace alone reads as false.
                return (Filter & PriorityFilter.Verbose) != 0;
            }
            set
            {
                if (value)
                {
                    Filter |= (PriorityFilter.Trace | PriorityFilter.Verbose);
                }
                else
                {
                    Filter &= ~(PriorityFilter.Trace | PriorityFilter.Verbose);
                }
            }
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public LogGridViewData ViewData
        {
            set  { _view = value; }
        }

        public void ScheduleInvalidate()
        {
            // Toggling the timer restarts its 500 ms countdown, so a run of calls closer together
            // than that ends in one Invalidate, 500 ms after the last call.
            _retimer.Enabled = false;
            _retimer.Enabled = true;
        }

        public LogOverview Overview
        {
            get { return _overview; }
            set
            {
                _overview = value;
                // Subscribes to the new overview's Updated event so that its changes mark the
                // bitmap dirty.
                if (_overview != null) { _overview.Updated += OverviewUpdated; }
            }
        }

        DialogBase ParentBox
        {
            get
            {
                // Found on first use and cached; OverviewUpdated needs the form to be a DialogBase
                // to post its repaint.
                if (_box == null) { _box = FindForm() as DialogBase; }
                return _box;
            }
        }

        Bitmap BackBuffer
        {
            get
            {
                if (_overview == null || _overview.Count == 0) { return null; }
                // Rebuilt whenever the entry count changes, keeping one column per entry; the
                // height is the client height less the two border pixels.
                if (_backBuffer == null || _overview.Count != _backBuffer.Width)
                {
                    _backBuffer = new Bitmap(_overview.Count, (ClientRectangle.Height - 2));
                    _backRectangle = new Rectangle(0, 0, _backBuffer.Width, _backBuffer.Height);
                    // A fresh bitmap is blank, so it is marked dirty to make the next OnPaint draw
                    // the overview into it.
                    _updated = 1;
                }
                return _backBuffer;
            }
        }

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public Guid HoverGuid { get; set; }

        public void OverviewUpdated()
        {
            // Only the call that flips the flag from 0 to 1 posts Invalidate; later updates before
            // the next paint find 1 and post nothing.
            if (Interlocked.CompareExchange(ref _updated, 1, 0) == 0)
            {
                ParentBox.AsyncInvoke(_oui);
            }
        }

        protected override void OnSizeChanged(EventArgs e)
        {
            base.OnSizeChanged(e);
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            _viewRectangle = ClientRectangle;
            _viewRectangle.Inflate(-1, -1);

            Bitmap backBuffer = BackBuffer;
            if (backBuffer != null)
            {
                // Atomically puts the flag back to 0 and redraws the bitmap only if it was set;
                // otherwise the existing bitmap is stretched as it is.
                if (Interlocked.CompareExchange(ref _updated, 0, 1) == 1)
                {
                    using (Graphics bufferGraphics = Graphics.FromImage(backBuffer))
                    {
                        _overview.Paint(bufferGraphics, _backRectangle, (int)Filter);
                        _attributes.SetWrapMode(WrapMode.Clamp);
                    }
                }

                e.Graphics.InterpolationMode = InterpolationMode.NearestNeighbor;
                e.Graphics.SmoothingMode = SmoothingMode.None;
                // Nearest-neighbour sampling keeps the columns sharp. The source origin shifts by
                // a fraction of a pixel that depends on the scale: 100 columns over a 200-pixel
                // view give -0.5 + 0.5*100/200 = -0.25.
                e.Graphics.DrawImage(backBuffer,
                    _viewRectangle,
                    -.5f + .5f * backBuffer.Width / _viewRectangle.Width,
                    -.5f + .5f * backBuffer.Height / _viewRectangle.Height,
                    backBuffer.Width,
                    backBuffer.Height,
                    GraphicsUnit.Pixel,
                    _attributes);
            }
            else
            {
                // With no overview data, the window colour fills the whole client area, because
                // OnPaintBackground erases nothing.
                e.Graphics.FillRectangle(SystemBrushes.Window, ClientRectangle);
                base.OnPaint(e);
            }

            e.Graphics.DrawRectangle(
                SystemPens.ControlText,
                _viewRectangle.Left - 1,
                _viewRectangle.Top - 1,
                _viewRectangle.Width + 1,
                _viewRectangle.Height + 1);

            if (_view != null && _view.TotalRows > 0)
            {
                // Uses the selected row if it is on screen, otherwise the middle of the loaded
                // page: PageStart 400 with 50 loaded rows gives 425.
                int pos = (_view.HaveSelection && _view.Visible(_view.SelectionStart))
                    ? _view.SelectionStart
                    : (_view.PageStart + _view.LoadedPageRows / 2);

                if (pos >= 0 && pos < _view.TotalRows && Properties.Resources.pagepos != null)
                {
                    // Scales the row to the view width: row 250 of 1000 on a 200-pixel view gives
                    // 50, and the icon is drawn 2 pixels left of that at the top edge.
                    double xoff = (1.0 * pos / _view.TotalRows) * _viewRectangle.Width;
                    e.Graphics.DrawIcon(Properties.Resources.pagepos, _viewRectangle.Left + ((int)xoff - 2), 0);
                }
            }
        }

        /// <summary>
        /// Left empty because OnPaint covers the whole client area in both branches.
        /// </summary>
        protected override void OnPaintBackground(PaintEventArgs pevent)
        {
        }

        [Category("Behavior")]
        public event Action<Guid> HashClicked;

        [Category("Behavior")]
        public event Action<int> IndexClicked;

        [Category("Behavior")]
        public event Action<Guid> HashHover;

        protected override void OnMouseClick(MouseEventArgs e)
        {
            if ((e.Button & MouseButtons.Left) == 0)
            {
                return;
            }

           if (_overview != null && _viewRectangle.Contains(e.X, e.Y))
            {
                try
                {
                    if (HashClicked != null)
                    {
                        // A hash under the clicked column wins: HashClicked is raised and
                        // IndexClicked is skipped.
                        Guid guid = _overview.GetHash(_viewRectangle.Width, e.X - _viewRectangle.Left);

                        if (guid != Guid.Empty)
                        {
                            HashClicked(guid);
                            return;
                        }
                    }

                    if (IndexClicked != null)
                    {
                        // Otherwise the x position is scaled to a row index over the full client
                        // width: Total 1000, X 50 and width 200 give 250.
                        IndexClicked(
                            (int)(1.0 * Overview.Total * e.X / ClientRectangle.Width));
                    }
                }
                catch
                {
                    // IGNORE
                }
                finally
                {
                    // Errors from the handlers are swallowed, and the control repaints either way.
                    Invalidate();
                }
            }
        }

        public void Clear()
        {
            // Requires Overview to be set.
            Overview.Clear();
            Invalidate();
        }

        protected override void OnLeave(EventArgs e)
        {
            // Entering or leaving starts the hover poll; nothing here stops it, so it keeps
            // ticking every 500 ms.
            _tipTimer.Enabled = true;
            base.OnLeave(e);
        }

        protected override void OnEnter(EventArgs e)
        {
            _tipTimer.Enabled = true;
            base.OnEnter(e);
        }

        protected override void OnMouseHover(EventArgs e)
        {
            // Restarting the timer pushes the next hover check a full 500 ms past the hover.
            _tipTimer.Enabled = false;
            _tipTimer.Enabled = true;
            base.OnMouseHover(e);
        }

        private void InitializeComponent()
        {
            components = new Container();
            _tipTimer = new Timer(components);
            _retimer = new Timer(components);
            SuspendLayout();
            _tipTimer.Interval = 500;
            _tipTimer.Tick += tipTimer_Tick;
            _retimer.Interval = 500;
            _retimer.Tick += _retimer_Tick;
            ResumeLayout(false);
        }

        private void tipTimer_Tick(Object sender, EventArgs e)
        {
            try
            {
                // Skips the check during shutdown or once the control is disposed.
                if (ProfilingPerformance.IsShuttingDown || IsDisposed) { return; }
                Point cursorPos = PointToClient(Cursor.Position);
                if (Overview != null && _viewRectangle.Contains(cursorPos.X, cursorPos.Y))
                {
                    Guid guid = Overview.GetHash(_viewRectangle.Width, cursorPos.X - _viewRectangle.Left);
                    // HashHover is raised only when the hovered hash changes to a non-empty value,
                    // so a cursor resting on one column reports it once.
                    if (HoverGuid != guid)
                    {
                        HoverGuid = guid;
                        if (guid != Guid.Empty && HashHover != null)
                        {
                            HashHover(HoverGuid);
                        }
                    }
                }
                else
                {
                    // Forgetting the hash outside the strip makes re-entering the same column
                    // raise HashHover again.
                    HoverGuid = Guid.Empty;
                }
            }
            catch (Exception ex)
            {
                DialogBase.ShowExternal(ex);
            }
        }

        private void _retimer_Tick(Object sender, EventArgs e)
        {
            // Disabling itself first makes the retimer one-shot.
            _retimer.Enabled = false;
            Invalidate();
        }
    }
}
