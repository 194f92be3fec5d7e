/*
 * Hooks a hidden element with a web service behavior to a per-control script object, so that
 * client code can call a web service once it reports ready. During pre-render it adds a hidden
 * child label whose readystatechange handler calls WebServiceControl_Initialise. It also registers
 * an object holding the element id, the service URL and the two callback scripts, plus the shared
 * functions once per page. When the behavior signals availability, the shared script stores the
 * service reference on that object and evaluates the matching callback string.
 */
using System;
using System.Web.UI.WebControls;
using System.Web.UI;
using System.ComponentModel;


namespace Brareza.NS.UI.Controls
{
	[DefaultProperty("Text")]
	[ToolboxData("<{0}:WebServiceControl runat=server></{0}:WebServiceControl>")]
	public class WebServiceControl : WebControl
 	{
		private string m_strClientServiceAvailable = string.Empty;
		private string m_strClientServiceUnavailable = string.Empty;
		private string m_strWebServiceUrl = string.Empty;

		[Bindable(false)]
		[Category("Web Service")]
		public virtual string WebServiceUrl
		{
			get { return m_strWebServiceUrl; }
			set { m_strWebServiceUrl = value; }
		}

		[Bindable(false)]
		[Category("Client Eventing")]
		public virtual string ClientServiceAvailable
		{
			get { return m_strClientServiceAvailable; }
			set { m_strClientServiceAvailable = value; }
		}

		[Bindable(false)]
		[Category("Client Eventing")]
		public virtual string ClientServiceUnavailable
		{
			get { return m_strClientServiceUnavailable; }
			set { m_strClientServiceUnavailable = value; }
		}

		/// <summary>
		/// Name of the client object: for example, ClientID "ctl00_ws" gives "objctl00_ws_WS".
		/// Derived controls' scripts refer to this same name.
		/// </summary>
		public string  ClientObjectID
		{
            get { return  string.Format("obj{0}_WS", this.ClientID) ; }
		}

		/// <summary>
		/// Template slots are {0} the child element's ClientID, {1} the URL, {2} the available
		/// script, {3} the unavailable script and {4} the object name. Values are inserted as they
		/// are, inside single-quoted literals.
		/// </summary>
		private static string m_strClientScript = @"
<script language='jscript'>
		var {4} = new Object();
			
		{4}.documentId = '{0}';
		{4}.webService = null;
		{4}.webServiceUrl = '{1}';
		{4}.onServiceAvailable = '{2}';
		{4}.onServiceUnavailable = '{3}';
		{4}.retryAttempts = 3;
		{4}.serviceAvailable = false;
</script>
";

		/// <summary>
		/// This block is not passed through string.Format, so its braces stay literal. The
		/// element's objectId attribute names the object that Initialise and ServiceAvailable
		/// evaluate.
		/// </summary>
		private static string m_strSharedClientScript = @"
<SCRIPT language='jscript'>
// Following code added for Brareza.NS.UI.WebServiceControl Support
// Could potentially be modded so that behaviours deal with this

function WebServiceControl_Initialise(webServiceDocElement)
{
	if (webServiceDocElement.readyState != 'complete')
		return;
		
	var objService = eval(webServiceDocElement.attributes('objectId').value);
		
	//need to wait till web services are ready
	webServiceDocElement.onserviceavailable = WebServiceControl_ServiceAvailable;
	webServiceDocElement.useService(objService.webServiceUrl, webServiceDocElement.attributes('objectId').value);
}

function WebServiceControl_ServiceAvailable(objEvent)
{
	var objWS = eval(objEvent.userName);
	objWS.webService = eval('document.all(""' + objWS.documentId + '"").' + objEvent.userName);
	objWS.serviceAvailable = objEvent.serviceAvailable;
	
	if (objWS.serviceAvailable)
		eval(objWS.onServiceAvailable);
	else
		eval(objWS.onServiceUnavailable);

}
</SCRIPT>
";

		protected override void OnPreRender(EventArgs e)
		{
			base.OnPreRender(e);

			Label docRoot = new Label();
			// The child's ID is the control ID plus "_WS", and its ClientID is what the object's
			// documentId holds.
			docRoot.ID = this.ID + "_WS";
			docRoot.Attributes["language"] = "javascript";
			docRoot.Attributes["style"] = string.Format("display:none;BEHAVIOR:url({0})", "/Brareza/NS/includes/WebService.htc");
			docRoot.Attributes["onreadystatechange"] = "WebServiceControl_Initialise(this);";
			docRoot.Attributes["objectId"] = this.ClientObjectID;

			this.Controls.Add(docRoot);

			// Keyed per ClientID so each control gets its own object, while the shared functions
			// below use a single key for the whole page.
			Page.ClientScript.RegisterClientScriptBlock(
				typeof(WebServiceControl), this.ClientID + "_init",
                string.Format(m_strClientScript, docRoot.ClientID, this.WebServiceUrl, this.ClientServiceAvailable, this.ClientServiceUnavailable, this.ClientObjectID));
			Page.ClientScript.RegisterClientScriptBlock(typeof(WebServiceControl), "WebServiceControl_common", m_strSharedClientScript);
		}
				
		protected override void Render(HtmlTextWriter output)
		{
			if (this.Site != null && this.Site.DesignMode)
			{
				output.Write("<p><div>This is a Web Service Control</div></p>");
				return;
			}

			// Hides the outer element when there are no child controls.
			if (this.Controls.Count == 0)		// No controls we are done
			{
				Attributes["style"] = "display:none";   // Turn if off
			}
			base.Render(output);
		}
	}
}
