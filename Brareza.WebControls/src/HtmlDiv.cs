using System.ComponentModel;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;

namespace Brareza.WebControls
{
	/// <summary>
	/// Renders the HTML div tag.
	/// </summary>
	[ToolboxItem(false)]
	public class HtmlDiv : CompositeControl
	{
		/// <summary>
		/// Renders as a div instead of the span that WebControl uses by default.
		/// </summary>
		protected override HtmlTextWriterTag TagKey
		{
			get { return HtmlTextWriterTag.Div; }
		}
	}
}
