using System;
using System.ComponentModel;
using System.Web.UI;
using System.Web.UI.Design;
using System.Resources;
using System.Runtime.InteropServices;

namespace Brareza.WebControls
{
	/// <summary>
	/// This control manages the background messaging to other controls from the server.
	/// </summary>
	[Guid("F78EFF28-BBE2-43cc-81F9-374C42C00BE1"),
	 ToolboxData("<{0}:MessagingControl runat=\"server\"></{0}:MessagingControl>")]
	[RenderCssAndJSFiles(false, true)]
	[System.Drawing.ToolboxBitmap(typeof(MessagingControl), "MessagingControl.MessagingControl.bmp")]
	[Designer(typeof(MessagingControlDesigner))]
	public class MessagingControl : BrarezaCompositeControl
	{
		#region Constructor

		/// <summary>
		/// Constructor. Enables the script manager.
		/// </summary>
		public MessagingControl() : base()
		{
			// RenderBeginTag queues client script through ScriptManager, so the script manager has
			// to be enabled from construction.
			EnableScriptManager = true;
		}

		#endregion

		#region Overrides

		/// <summary>
		/// Executes javascript after client-side ASCX.js includes are loaded.
		/// </summary>
		/// <param name="writer">Writer stream for HTML render.</param>
		public override void RenderBeginTag(HtmlTextWriter writer)
		{
			// Queued before the begin tag is written. The first instance's client object is stored
			// on window.messagingControl, and later instances on the page take that stored object
			// over.
			this.ScriptManager.ClientObjects.ExecuteScript(@"if(window.messagingControl) #thisObj = window.messagingControl; else window.messagingControl = #thisObj;");		

			base.RenderBeginTag(writer);
		}
		
		#endregion
    }
}
