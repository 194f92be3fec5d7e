/*
 * Table panel that paints its background as a left-to-right gradient into ToColor. IsChanged
 * chooses which starting colour is used and repaints the panel when it flips, which lets a parent
 * control mark unsaved edits visually.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace Brareza.LogViewer.UI.Controls
{
    public class LevelControlGradientTable : TableLayoutPanel
    {
        private Boolean	_isChanged;
        private Color	_fromColor			= Color.FromArgb(0xFF,0xBF,0xD2,0xEC);
        private Color	_fromColorChanged	= Color.FromArgb(0xFF,0xB2,0xEC,0xAE);
        private Color	_toColor			= Color.FromArgb(0xFF,0xFF,0xFF,0xFF);

        [Category("Appearance")]
        public Color FromColorChanged { get { return(_fromColorChanged); } set { _fromColorChanged = value; } }
        
        [Category("Appearance")]
        public Color FromColor        { get { return(_fromColor);        } set { _fromColor        = value; } }
        
        [Category("Appearance")]
        public Color ToColor          { get { return(_toColor);          } set { _toColor          = value; } }

        public Boolean IsChanged
        {
            get { return (_isChanged); }
            set
            {
                // The panel is invalidated only on a real change, so assigning the same value
                // repeatedly causes no repaint.
                if (_isChanged != value)
                {
                    _isChanged = value;
                    Invalidate();
                }
            }
        }

        protected override void OnPaintBackground(PaintEventArgs e)
        {
            Color fromColor = (IsChanged)? FromColorChanged : FromColor;
            // When the start and end colours are equal, a solid fill is used instead of a gradient
            // brush.
            if (fromColor == ToColor)
            {
                e.Graphics.FillRectangle(new SolidBrush(fromColor), ClientRectangle);
            }
            else
            {
                // Both points share y = 1, so the gradient runs purely horizontally, from the
                // client rectangle's left edge to its right edge.
                LinearGradientBrush brush = new LinearGradientBrush(new Point(ClientRectangle.Left, 1), new Point(ClientRectangle.Right, 1), fromColor, ToColor);
                e.Graphics.FillRectangle(brush, ClientRectangle);
            }
        }

    }
}
