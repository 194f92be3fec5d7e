using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace Brareza.Common.UI.Controls
{
	/// <summary>
	/// Renders a link that runs the client-side script of the modal control.
	/// </summary>
	[
	Guid("CA2FF4EB-671C-41e8-953E-DD3A41DBA495"),
	DefaultProperty("AnchorText"),
	ToolboxData("<{0}:ClientModalAnchorCtrl runat=server></{0}:ClientModalAnchorCtrl>")
	]
	public class ClientModalAnchorCtrl : ClientModalCtrl
	{
		/// <summary>
		/// Null until set. The rendered link text is then empty.
		/// </summary>
		private string myAnchorText;

		[Bindable(true)
		,Category("Appearance")
		,DefaultValue("")
		]
		public string AnchorText
		{
			get
			{
				return myAnchorText;
			}
			set
			{
				myAnchorText=value;
			}
		}


		protected override void Render(HtmlTextWriter output)
		{
			// The base control builds the script call, which is placed in a javascript: href, so
			// clicking the link runs it without navigating away.
			string onClickString = base.GetOnClickString();

			// AnchorText is HTML-encoded before it is written into the markup.
			output.Write(string.Format("<a href=\"javascript:{0}\" >{1}</a>",onClickString,System.Web.HttpUtility.HtmlEncode(this.AnchorText)));

			// The base markup is rendered after the anchor, so the modal control's own output
			// follows the link.
			base.Render (output);

		}

	}
}
