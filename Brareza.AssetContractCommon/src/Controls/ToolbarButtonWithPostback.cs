using System;
using System.Web.UI;
using Brareza.WebControls;

namespace Brareza.AssetContractCommon.Controls
{
	/// <summary>
	/// Toolbar button that runs a client script and, with RealEnablePostback, posts back to itself and raises Click
	/// unless the script returns false.
	/// </summary>
	public class ToolbarButtonWithPostback : ToolbarButtonControl, IPostBackEventHandler
	{
		public event EventHandler Click;

		public string ClientSideScript { get; set; }

		public bool RealEnablePostback { get; set; }

		protected override void OnPreRender(EventArgs e)
		{
			base.OnPreRender(e);
			EnsureChildControls();
			string script = ClientSideScript ?? string.Empty;
			if (RealEnablePostback)
			{
				script = "if ((function(){" + script + "})() !== false) " + Page.ClientScript.GetPostBackEventReference(this, string.Empty) + ";";
			}
			CAMenuItem.ClientSideCommand = script;
		}

		public void RaisePostBackEvent(string eventArgument)
		{
			if (Click != null)
				Click(this, EventArgs.Empty);
		}
	}
}
