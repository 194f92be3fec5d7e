/*
 * Specializes the web service control for the item task manager service, whose URL is fixed and
 * ignores any assigned value. During pre-render it registers two include scripts once per page,
 * under the "_JSWebServiceBlock" key. It then registers a client function block that fetches an
 * item task's state and parses the returned XML into a status object. That object carries the
 * guids, name, status and description, plus optional start and end times, progress and exception
 * details. In design mode the control writes a placeholder instead of the base output.
 */
using System;
using System.Web.UI.WebControls;
using System.Web.UI;
using System.ComponentModel;

namespace Brareza.NS.UI.Controls
{
	[DefaultProperty("Text")]
	[ToolboxData("<{0}:ItemTaskWebServiceControl runat=server></{0}:ItemTaskWebServiceControl>")]
	public class ItemTaskWebServiceControl : Brareza.NS.UI.Controls.WebServiceControl
	{
		private static string m_scriptBlockJS = @"
<script language=""javascript"" src=""/Brareza/NS/includes/XMLHttpRequest.js"" type=""text/javascript""></script>
<script language=""javascript"" src=""/Brareza/NS/includes/webservicecall.js"" type=""text/javascript""></script>";

		/// <summary>
		/// Format template in which {0} becomes the control's ClientID, so the script refers to the
		/// obj{ClientID}_WS object created by the base control, and doubled braces become literal
		/// JavaScript braces. GetItemTaskStatusFromService returns null when the call reports an
		/// error. startTime, endTime, progress and exception are set to null when their XML nodes
		/// are absent.
		/// </summary>
		private static string m_strClientScript = @"
<script language='javascript'>

function GetItemTaskStatus(itemTaskGuid)
{{
	return GetItemTaskStatusFromService(obj{0}_WS, itemTaskGuid);
}}

function GetItemTaskStatusFromService(objWebService, itemTaskGuid)
{{
	var itemTaskStatus;
	var result;

	result = GetItemTaskState(itemTaskGuid, document.location.href);
	if(result.error)
	{{
		return null;
	}}

	var oXmlResultDoc = new ActiveXObject('MSXML.DOMDocument');
	oXmlResultDoc.loadXML(result.value);
			
	var oXmlResult = oXmlResultDoc.documentElement;
			
	itemTaskStatus = new Object();
	itemTaskStatus.itemTaskGuid = oXmlResult.selectSingleNode('@itemTaskGuid').text;
	itemTaskStatus.itemTaskStateGuid = oXmlResult.selectSingleNode('@itemTaskStateGuid').text;
	itemTaskStatus.name = oXmlResult.selectSingleNode('name').text;
	itemTaskStatus.status = parseInt(oXmlResult.selectSingleNode('status').text);
	itemTaskStatus.statusDescription = oXmlResult.selectSingleNode('statusDescription').text;
			
	if (oXmlResult.selectSingleNode('startTime') != null)
		itemTaskStatus.startTime = new Date(Date.parse(oXmlResult.selectSingleNode('startTime').text));
	else
		itemTaskStatus.startTime = null;

	if (oXmlResult.selectSingleNode('endTime') != null)
		itemTaskStatus.endTime = new Date(Date.parse(oXmlResult.selectSingleNode('endTime').text));
	else
		itemTaskStatus.endTime = null;

	var progressNode = oXmlResult.selectSingleNode('progress')
		itemTaskStatus.progress = null;
	if (progressNode != null)
	{{
		itemTaskStatus.progress= new Object();
		itemTaskStatus.progress.name = progressNode.selectSingleNode('name').text;
		itemTaskStatus.progress.percentCompleted = parseInt(progressNode.selectSingleNode('percentCompleted').text);
		itemTaskStatus.progress.statusMessage = progressNode.selectSingleNode('statusMessage').text;
	}}
				
	var exceptionNode = oXmlResult.selectSingleNode('exception')
	itemTaskStatus.exception = null;
	if (exceptionNode != null)
	{{
		itemTaskStatus.exception = new Object();
		itemTaskStatus.exception.message = exceptionNode.selectSingleNode('message').text;
		itemTaskStatus.exception.helpLink = exceptionNode.selectSingleNode('helpLink').text;
		itemTaskStatus.exception.stackTrace = exceptionNode.selectSingleNode('stackTrace').text;
	}}
				
	return itemTaskStatus;
}}	  
</script>
";
		
		public override string WebServiceUrl
		{
			get 
			{
				return "/Brareza/NS/Services/ItemTaskManagerWebService.asmx?WSDL";
			}
			// Assigned values are discarded, so the service URL cannot be changed from markup or
			// code.
			set 
			{ 
				// Do nothing here
			}
		}
 
		protected override void OnPreRender(EventArgs e)
		{
			base.OnPreRender(e);
			
			if (! Page.ClientScript.IsClientScriptBlockRegistered(typeof(ItemTaskWebServiceControl), "_JSWebServiceBlock") )
			{
				Page.ClientScript.RegisterClientScriptBlock(typeof(ItemTaskWebServiceControl), "_JSWebServiceBlock", m_scriptBlockJS );
			}

            // The block is registered under one fixed key, so when a page holds several of these
            // controls only the first registration, with that control's ClientID, is emitted.
            Page.ClientScript.RegisterClientScriptBlock(typeof(ItemTaskWebServiceControl), "ItemTaskWSCtrl_Common", string.Format(m_strClientScript, this.ClientID));
		}

		protected override void Render(HtmlTextWriter output)
		{
			if (this.Site != null && this.Site.DesignMode)
			{
				output.Write("<p><div>ItemTaskStatus Web Service Control</div></p>");
				return;
			}

			base.Render(output);
		}
	}
}
