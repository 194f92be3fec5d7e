using System.Web.UI;

namespace Brareza.DotNetLib.UI.WebControls
{
    /// <summary>
    /// Writes its Text to the page as it is (markup or script).
    /// </summary>
    public class RawHtmlControl : Control
    {
        public string Text { get; set; }

        protected override void Render(HtmlTextWriter writer)
        {
            writer.Write(Text);
        }
    }
}
