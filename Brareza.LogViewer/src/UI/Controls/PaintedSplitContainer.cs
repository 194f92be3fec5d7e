/*
 * Split container that draws a grab handle as a row of pushed-button squares centred on the
 * splitter bar. The handle geometry comes from SplitterRectangle, is cached in fields, and is
 * recomputed after a resize and at the start of every paint. It is drawn in both the background
 * and foreground paint passes, but only while the splitter is movable and both panels are
 * expanded.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Brareza.LogViewer.UI.Controls
{
    public class PaintedSplitContainer : SplitContainer
    {
        private int _handleLength = 80;
        private int _dentSize = 3;

        private Rectangle _handleRegion = Rectangle.Empty;
        /// <summary>
        /// The splitter rectangle the cached metrics were computed from. An unchanged rectangle
        /// skips the recalculation entirely.
        /// </summary>
        private Rectangle _lastMetricsSize = Rectangle.Empty;

        private bool _paintHandle = true;

        private void CalculateMetrics(bool invalidateOnChange)
        {
            if (this.SplitterRectangle == _lastMetricsSize)
                return;

            _lastMetricsSize = this.SplitterRectangle;

            int width = _lastMetricsSize.Width;
            int height = _lastMetricsSize.Height;

            if (this.Orientation == Orientation.Vertical)
            {
                // A bar narrower than 4 pixels gets no handle. That early return also skips the
                // invalidation below.
                _paintHandle = width >= 4;

                if (!_paintHandle)
                    return;

                // Example, vertical bar 6 wide and 300 high: dent 4, handle length 80 (since 300 >
                // 88), x = Left + max(1, (6 - 4) / 2) = Left + 1, y = 150 - 40 = 110.
                _dentSize = width > 4 ? (width - 2) : 3;
                _handleLength = height > (88) ? 80 : height - (_dentSize * 2);
                _handleRegion = new Rectangle(_lastMetricsSize.Left + Math.Max(1, ((_lastMetricsSize.Width - _dentSize) / 2)), height / 2 - _handleLength / 2, _dentSize, _handleLength);
            }
            else
            {
                _paintHandle = height >= 4;

                if (!_paintHandle)
                    return;

                _dentSize = height > 4 ? (height - 2) : 3;
                _handleLength = width > (88) ? 80 : width - (_dentSize * 2);
                _handleRegion = new Rectangle(width / 2 - _handleLength / 2, _lastMetricsSize.Top + Math.Max(1, ((_lastMetricsSize.Height - _dentSize) / 2)), _handleLength, _dentSize);
            }

            if (invalidateOnChange)
                this.Invalidate();
        }

        protected override void OnResize(EventArgs e)
        {
            base.OnResize(e);
            CalculateMetrics(true);
        }

        protected override void OnSizeChanged(EventArgs e)
        {
            base.OnSizeChanged(e);
            CalculateMetrics(true);
        }

        private static void DrawDent(Graphics g, Rectangle region)
        {
            ControlPaint.DrawButton(g, region, ButtonState.Pushed);
        }
        private void Draw(PaintEventArgs e)
        {
            CalculateMetrics(false);

            Graphics g = e.Graphics;
            // The first square sits at the handle's origin. Each later square moves on by the dent
            // size plus a 2-pixel gap.
            Rectangle region = new Rectangle(_handleRegion.Left, _handleRegion.Top, _dentSize, _dentSize);

            if (this.Orientation == Orientation.Horizontal)
            {
                // The loop bound is inclusive. With an 80-pixel handle and 4-pixel dents the step
                // is 6, so i = 0, 6, …, 78 draws 14 squares.
                for (int i = 0; i <= _handleRegion.Width; i += _dentSize + 2)
                {
                    if(i > 0)
                        region.Offset(_dentSize + 2, 0);

                    DrawDent(g, region);
                }
            }
            else
            {
                for (int i = 0; i <= _handleRegion.Height; i += _dentSize + 2)
                {
                    if (i > 0)
                        region.Offset(0, _dentSize + 2);

                    DrawDent(g, region);
                }
            }
        }

        protected override void OnPaintBackground(PaintEventArgs e)
        {
            base.OnPaintBackground(e);

            if (_paintHandle && !this.IsSplitterFixed && !this.Panel1Collapsed && !this.Panel2Collapsed)
                Draw(e);
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);

            if (_paintHandle && !this.IsSplitterFixed && !this.Panel1Collapsed && !this.Panel2Collapsed)
                Draw(e);
        }
    }
}
