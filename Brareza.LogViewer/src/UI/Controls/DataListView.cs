using System;
using System.Windows.Forms;

namespace Brareza.LogViewer.UI.Controls
{
    /// <summary>
    /// A ListView fixed to details view, with grid lines and full-row selection.
    /// </summary>
    public class DataListView : ListView
    {
        public DataListView()
        {
            GridLines = true;
            FullRowSelect = true;
            View = View.Details;
        }

        /// <summary>
        /// Initializes this control
        /// </summary>
        /// <param name="e"></param>
        protected override void OnHandleCreated(EventArgs e)
        {
            base.OnHandleCreated(e);
            // DoubleBuffered is protected on Control, so only a subclass like this one can turn it
            // on.
            DoubleBuffered = true; // otherwise it kills the CPU
        }
    }
}
