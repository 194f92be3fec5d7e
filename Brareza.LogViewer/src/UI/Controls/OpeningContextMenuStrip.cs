/*
 * Context menu strip whose Opening handling only defers to the base ContextMenuStrip.
 */
using System.Windows.Forms;

namespace Brareza.LogViewer.UI.Controls
{
    public class OpeningContextMenuStrip : ContextMenuStrip
    {
        protected override void OnOpening(System.ComponentModel.CancelEventArgs e)
        {
            base.OnOpening(e);
        }
    }
}
