using System;
using System.Web.UI;

namespace Brareza.TaskManagement.UI.Controls
{
	/// <summary>
	/// Opens a dialog from client script (the function named ClientSideSendFunction) and raises PostBack
	/// when the dialog returns; derived controls render the script and carry the returned value.
	/// </summary>
	public abstract class BaseDialogSender : Control, INamingContainer, IPostBackEventHandler
	{
		public event EventHandler PostBack;

		public int DialogWidth
		{
			get { return ViewState["DialogWidth"] != null ? (int)ViewState["DialogWidth"] : 600; }
			set { ViewState["DialogWidth"] = value; }
		}

		public int DialogHeight
		{
			get { return ViewState["DialogHeight"] != null ? (int)ViewState["DialogHeight"] : 400; }
			set { ViewState["DialogHeight"] = value; }
		}

		/// <summary>
		/// The name of the script function that opens the dialog; it takes the dialog URL.
		/// </summary>
		public string ClientSideSendFunction
		{
			get { return ClientID + "Send"; }
		}

		public void RaisePostBackEvent(string eventArgument)
		{
			EventHandler handler = PostBack;
			if (handler != null)
			{
				handler(this, EventArgs.Empty);
			}
		}
	}
}
