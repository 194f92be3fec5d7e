/*
 * The base web control for pickers: when enabled it renders the selected value as a clickable link
 * next to an edit icon, and when disabled it renders an underlined label next to a greyed icon.
 * Both forms are followed by a hidden div holding the child controls and a script block.
 * Subclasses supply the text through SelectedValueText and the script through RenderScript. A
 * click calls a client function named from ClientID plus "ShowDialog" unless
 * OnEditJavascriptFunction is overridden.
 */
using System;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Runtime.InteropServices;

using ComponentArt.Web.UI;
using Brareza.DotNetLib.UI.Web;
using Brareza.Common;

namespace Brareza.TaskManagement.UI.Controls
{
	[Guid("6a892d83-409a-4523-99ce-ee66f715d4f8")]
	public abstract class BasePickerControl : WebControl, INamingContainer
	{
		/// <summary>
		/// Default constructor
		/// </summary>
		public BasePickerControl()
		{
			// Only Pre-Render new javascript down in the constructor.
			// This solves the problem of multiple copies of this class rendering the same javascript more than once.
			PreRender += new EventHandler(BasePickerControl_PreRender);
		}

		/// <summary>
		/// Called by ASP.NET before control is rendered.
		/// </summary>
		protected override void CreateChildControls()
		{
			base.CreateChildControls();
		}


		protected abstract string SelectedValueText { get; }

		protected virtual string OnEditJavascriptFunction
		{
			get
			{
				// For example, a ClientID of "ctl00_picker" makes both the link and the icon call
				// ctl00_pickerShowDialog().
				return string.Format("{0}ShowDialog", ClientID);
			}
		}
		
		protected virtual void RenderScript( HtmlTextWriter writer )
		{
		}

		protected override void Render(HtmlTextWriter writer)
		{
			if (this.Enabled)
			{
				string onclickScript = string.Format(" onclick='{0}();'", OnEditJavascriptFunction);
				writer.WriteLine( "<div id='{0}'><span style='vertical-align:middle'>", ClientID );
				// SelectedValueText is escaped before it is placed in the link, so subclasses
				// return raw text.
				writer.WriteLine( "   <a id='{0}_text' href='#'{1}>{2}</a></span>", ClientID, onclickScript, Escaping.Escape(SelectedValueText));
				writer.WriteLine( "   <span style='vertical-align:middle'><a href='#'{0}>", onclickScript );
				writer.WriteLine( "      <img src='/Brareza/NS/images/icn20Edit.gif' style='border-width:0px;'>" );
				writer.WriteLine( "   </a></span></div>" );
			}
			else
			{
				writer.WriteLine( "<div id='{0}'><span style='vertical-align:middle;text-decoration:underline;'>{1}</span>", ClientID, Escaping.Escape(SelectedValueText));
				writer.WriteLine( "   <span style='vertical-align:middle'>" );
				writer.WriteLine( "      <img src='/Brareza/TaskManagement/images/icn20Edit-disabled.gif' style='border-width:0px;'>" );
				writer.WriteLine( "   </span></div>" );
			
			}
			// Child controls are rendered inside a div hidden with display:none, so their markup
			// reaches the page but is not shown.
			writer.Write( "<div style='display: none'>" );
            this.RenderChildren( writer );

			writer.WriteLine( "<script type=\"text/javascript\">" );
			// RenderScript writes between the script tags, so overrides emit only JavaScript and
			// not the tags.
			RenderScript( writer );
			writer.WriteLine( "</script>" );
			writer.WriteLine( "</div>" );
		}
		
		private void BasePickerControl_PreRender(object sender, EventArgs e)
		{
			// Because the include is registered under the fixed key "common.js", a page with
			// several pickers emits it only once. BrarezaCallbackItemTree registers the same key
			// and URL.
			Page.ClientScript.RegisterClientScriptInclude("common.js", "/Brareza/TaskManagement/script/common.js?v=8.1.4511");
		}

	}
}
