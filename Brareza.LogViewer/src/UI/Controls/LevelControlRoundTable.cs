/*
 * Table panel that clips itself to a rounded rectangle, rebuilding the clip region on each size
 * change from BorderRadius.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace Brareza.LogViewer.UI.Controls
{
    public class LevelControlRoundTable : TableLayoutPanel
    {
        private int _borderRadius = 4;

        [DllImport("gdi32.dll")]
        private static extern bool DeleteObject(IntPtr hObject);

        [Category("Appearance")]
        public int BorderRadius { get { return _borderRadius; } set { _borderRadius = value; } } 
        
        protected override void OnSizeChanged(EventArgs e)
        {
            base.OnSizeChanged(e);
            try
            {
                // The GDI call takes the corner ellipse's width and height, so BorderRadius serves
                // as a diameter there. The raw region handle is deleted as soon as the managed
                // Region has been built from it.
                IntPtr hrgn = VerboseLevelControl.CreateRoundRectRgn(0, 0, Width, Height, _borderRadius, _borderRadius);
                Region = Region.FromHrgn(hrgn);
                DeleteObject(hrgn);
            }
            catch (DllNotFoundException)
            {
                // gdi32 exists on Windows only: the same rounded shape from a managed path.
                Region = new Region(VerboseLevelControl.CreateRoundRect(new RectangleF(0, 0, Width, Height), _borderRadius / 2f));
            }
        }
    }
}
