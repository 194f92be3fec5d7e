using System;
using System.ComponentModel;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Web.UI;
using Brareza.Common;

namespace Brareza.WebControls.Secure
{
	[Guid("0B8ED674-3124-4e02-8DF7-6EBD384A2266")]
	[ToolboxData("<{0}:LabelControl runat=\"server\" text=\"LabelControl\"></{0}:LabelControl>")]
	[ToolboxBitmap(typeof(LabelControl), "LabelControl.LabelControl.bmp")]
	[Designer(typeof(LabelControlDesigner))]
	public class LabelControl : System.Web.UI.WebControls.Label
	{
		/// <summary>
		/// Write the HTML required to render the control to the ASP.NET Output Stream
		/// </summary>
		/// <remarks>
		/// The Text property is escaped for HTML first. Encoded underline tags
		/// (&amp;lt;u&amp;gt; and &amp;lt;/u&amp;gt;, in either case) are then turned back
		/// into real underline tags, so that e.g. a hot key can be rendered as <u>H</u>.
		/// The original Text is restored after rendering.
		/// </remarks>
		protected override void Render(System.Web.UI.HtmlTextWriter writer)
		{
			// The raw text is kept so that ViewState and later reads see the unescaped value, not
			// the HTML produced for this render.
			string s = Text;

			Text = Escaping.Escape(Text, EscapeFor.Html);

			// Only these two exact casings are restored, so mixed forms such as &lt;U&gt; paired
			// with &lt;/u&gt; still work, but &lt;u class=x&gt; stays escaped text.
			Text = Text.Replace("&lt;u&gt;", "<u>");
			Text = Text.Replace("&lt;/u&gt;", "</u>");
			Text = Text.Replace("&lt;U&gt;", "<u>");
			Text = Text.Replace("&lt;/U&gt;", "</u>");

			base.Render (writer);

			// Restored after rendering so repeated renders do not escape the text twice.
			Text = s;
		}
	}
}
