using System.Web.UI.WebControls;

namespace Brareza.DotNetLib.UI.WebControls
{
    /// <summary>
    /// A panel that fills its container unless given another size.
    /// </summary>
    public class FullPanel : Panel
    {
        public FullPanel()
        {
            Width = Unit.Percentage(100);
            Height = Unit.Percentage(100);
        }
    }
}
