using System.Drawing;
using System.Windows.Forms;
using System.Windows.Forms.Design;

namespace Brareza.LogViewer.UI.Controls
{
    [ToolStripItemDesignerAvailability(ToolStripItemDesignerAvailability.StatusStrip)]
    public class ToolStripStatusLabelWithBar : ToolStripStatusLabel
    {
        private int _value;
        private Color _color = Color.Empty;

        public ToolStripStatusLabelWithBar()
        {
            _value = 0;
            _color = Color.MediumSeaGreen;
        }

        [System.ComponentModel.Category("Behavior")]
        public int Value
        {
            get { return _value; }
            set
            {
                // Out-of-range values (below 0 or above 100) are ignored silently, leaving the
                // previous value.
                if (_value != value && value >= 0 && value <= 100)
                {
                    _value = value;
                    Invalidate();
                }
            }
        }

        [System.ComponentModel.Category("Appearance")]
        public Color BarColor
        {
            get { return _color; }
            set
            {
                if (_color != value)
                {
                    _color = value;
                    // Keeps the label background transparent so the bar fills beneath the text.
                    BackColor = Color.Transparent;
                    Invalidate();
                }
            }
        }

        public override Color BackColor
        {
            get
            {
                // With no bar colour the background is transparent whatever was set.
                return (_color == Color.Empty)
                    ? Color.Transparent
                    : base.BackColor;
            }
            set
            {
                base.BackColor = value;
            }
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            // Draws the bar before base painting so the label text appears on top; width scales
            // with percent, e.g. 40 on a 150-pixel label fills 60 pixels.
            if (_color != Color.Empty && _value > 0)
            {
                using (SolidBrush fillBrush = new SolidBrush(_color))
                {
                    float progress = Value / 100.0f;
                    // Based on the whole label, so a partial repaint scales the bar against the
                    // full width rather than the clipped area.
                    Rectangle fillRectangle = new Rectangle(Point.Empty, Size);
                    fillRectangle.Height -= 1; // take 1 from the height to make sure it fits nicely inside and doesn't overlap the border

                    // calculate the size of the visible part of the progress bar (in other words; the part of the progress bar
                    // that has a value bigger than 0
                    fillRectangle.Width = (int)(fillRectangle.Width * progress);

                    // draw the rectangle
                    e.Graphics.FillRectangle(fillBrush, fillRectangle);
                }
            }

            base.OnPaint(e);
        }
    }
}
