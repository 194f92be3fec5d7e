/*
 * Renders Apply and Cancel buttons together with an error box and a status box from a fixed HTML
 * template, and turns the button clicks into ClickApply and ClickCancel server events. OnPreRender
 * registers a script whose ApplyClick runs client-side validation and posts back with "ApplyClick"
 * unless submission is blocked, while CancelClick posts "CancelClick"; RaisePostBackEvent
 * dispatches on those two arguments. Button texts, descriptions and the status are treated as
 * resource keys and fall back to the text itself when no resource is found. The error box combines
 * the Errors collection with messages from failed page validators. LoadPostData replaces the
 * status with a posted field named after UniqueID.
 */
using System;
using System.Data;
using System.Resources;
using System.ComponentModel;
using System.Collections.Specialized;
using System.Runtime.InteropServices;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.Caching;
using Brareza.NS;
using Brareza.NS.Exceptions;
using Brareza.NS.Utilities;

namespace Brareza.NS.UI.Controls
{
	[
	Obsolete("Please use Brareza.WebControls instead."),
	Guid("2226fee3-399e-4299-a7e9-d2b610b3f008"), 
	DefaultProperty("Status"), 
	ToolboxData("<{0}:OKCancelStatus id='ctlOKCancelStatus' runat='server'></{0}:OKCancelStatus>")
	]
	public class OKCancelStatus : WebControl, IPostBackEventHandler, IPostBackDataHandler
	{
		#region Declarations
        /// <summary>
        /// Errors added by page code for the current request; the collection is not kept in view
        /// state.
        /// </summary>
        private StringCollection m_strcollErrors = new StringCollection();
		/// <summary>
		/// {0} is UniqueID, and {1} and {2} are the apply and cancel postback calls. When client
		/// validation is present and sets Page_BlockSubmit, ApplyClick returns without posting.
		/// </summary>
		private const string constIncludeScriptFormat = 
@"
<script id ='{0}_ScriptBlock' language='javascript'>
<!--
function {0}_ApplyClick(){{
	if (typeof(Page_ValidationActive) != 'undefined')
	{{
		if (Page_ValidationActive)
			ValidatorCommonOnSubmit();

		if (Page_BlockSubmit)
		{{
			// Possibility of update errors collection???
			return;
		}}
	}}

	{1};
}}

function {0}_CancelClick(){{
	{2};
}}
// -->
</script>
";

		/// <summary>
		/// Placeholders: {0} UniqueID, {1} status text, {2} status display, {3} error markup, {4}
		/// error display, {5} to {8} button labels and tooltips. Render passes "block" or "none"
		/// for the two display slots.
		/// </summary>
		private const string constControlsFormat = @"
<table width='100%' style2='margin:20px;'>
	<tr valign='top'><td width='20%'>
		<input id='{0}_btnApply' name='{0}_btnApply' type='button' value='{5}' title='{6}' onClick='{0}_ApplyClick()' language='javascript'>&nbsp;
		<input id='{0}_btnCancel' name='{0}_btnCancel' type='button' value='{7}' title='{8}' onclick='{0}_CancelClick()' language='javascript'>&nbsp;
		</td><td width='80%'>

		<div id='divError' class='frameErrorMessage' style='DISPLAY: {4};MARGIN-BOTTOM: 3px'>
		<table width='98%' cellspacing='0' cellpadding='0'>
		<tr><td valign='top'><IMG src='/Brareza/images/icnExclaim16.gif' border='0'></td><td width='100%'>
		<label id='{0}_lblErrors' class='ErrorMessageText'>
			{3}
		</label></td></tr></table>
		</div>

		<div id='{0}_divStatus' class='frameStatusMessage' style='DISPLAY: {2}'>
		<table width='98%' cellspacing='0' cellpadding='0'>
		<tr><td valign='top'><IMG src='/Brareza/images/icnInfo16.gif' border='0'></td><td width='100%'>
		<label id='{0}lblStatus' class='StatusMessageText'>
		{1}
		</label></td></tr></table>
		</div>
		</td>
	</tr>
</table>
";
		protected Label lblErrors;
		protected Label lblStatus;

		protected string m_strStatus;
		protected string m_strOK;
		protected string m_strOKDescription;
		protected string m_strCancel;
		protected string m_strCancelDescription;
		protected bool m_bAutoValidate;

		protected System.Resources.ResourceManager m_ResMgr;
		
		private static readonly object ClickApplyEvent = new object();
		private static readonly object ClickCancelEvent = new object();
		#endregion

		/// <summary>
		/// The defaults are resource keys rather than display text; the property getters resolve
		/// them through GetLocalisedValue each time they are read.
		/// </summary>
		public OKCancelStatus()
		{
			m_ResMgr = BrarezaResourceManager.GetResourceManager();
			m_strOK = "ApplyButtonLabel";
			m_strOKDescription = "ApplyDescription";
			m_strCancel = "CancelButtonLabel";
			m_strCancelDescription = "CancelDescription";
			m_bAutoValidate = true;
		}

		#region Public properties
		[
		Category("Appearance"), 
		DefaultValue("Apply")
		]
		public string OkText
		{
			get
			{
				// The setter stores the raw value and the getter localizes it, so a literal with
				// no matching resource is returned unchanged.
				return GetLocalisedValue(m_strOK);
			}
			set
			{
				m_strOK = value;
			}
		}
	
		[
		Category("Appearance"), 
		DefaultValue("Apply the settings")
		]
		public string OkDescription
		{
			get
			{
				return GetLocalisedValue(m_strOKDescription);
			}
			set
			{
				m_strOKDescription = value;
			}
		}

		[
		Category("Appearance"), 
		DefaultValue("Cancel")
		]
		public string CancelText
		{
			get
			{
				return GetLocalisedValue(m_strCancel);
			}
			set
			{
				m_strCancel = value;
			}
		}

		[
		Category("Appearance"),
		DefaultValue("Restore the last successfully applied settings")
		]
		public string CancelDescription
		{
			get
			{
				return GetLocalisedValue(m_strCancelDescription);
			}
			set
			{
				m_strCancelDescription = value;
			}
		}

		[
		Category("Behavior"),
		DefaultValue(true)
		]
		public bool AutoValidate
		{
			get
			{
				return m_bAutoValidate;
			}
			set
			{
				m_bAutoValidate = value;
			}
		}
		#endregion

		#region Event handling

		public event EventHandler ClickApply
		{
			add{ Events.AddHandler(ClickApplyEvent, value);}
			remove{ Events.RemoveHandler(ClickApplyEvent, value);}
		}
		protected virtual void OnClickApply(EventArgs e)
		{
			// With AutoValidate, server validation runs first and handlers are called only when
			// the page is valid; without it, handlers are always called.
			if (m_bAutoValidate)
				Page.Validate();

			if (!m_bAutoValidate || Page.IsValid)
			{
				EventHandler clickApplyHandler = (EventHandler) Events[ClickApplyEvent];
				if (clickApplyHandler != null) clickApplyHandler(this, e);
			}
		}

		public event EventHandler ClickCancel
		{
			add{ Events.AddHandler(ClickCancelEvent, value);}
			remove{ Events.RemoveHandler(ClickCancelEvent, value);}
		}
		protected virtual void OnClickCancel(EventArgs e)
		{
			EventHandler clickCancelHandler = (EventHandler) Events[ClickCancelEvent];
			if (clickCancelHandler != null) clickCancelHandler(this, e);
		}

		#endregion

		#region Interface implementation - IPostBackDataHandler

		public virtual bool LoadPostData(string postDataKey, NameValueCollection values)
		{
			// A postback without this field sets the status to null, which keeps the status box
			// hidden in Render.
			m_strStatus = values[UniqueID + "_st"];
			return false; //Don't start RaisePostDataChangedEvent
		}
		
		public virtual void RaisePostDataChangedEvent()
		{ }
		#endregion

		#region Interface - IPostBackEventHandler

		public void RaisePostBackEvent(string eventArgument)
		{
			// Only "ApplyClick" and "CancelClick", the arguments built in OnPreRender, raise
			// events; null or any other argument is ignored.
			if (eventArgument == null)
				return;

			if (eventArgument.Equals("ApplyClick"))
			{
				OnClickApply(new System.EventArgs());
			}
			else if (eventArgument.Equals("CancelClick"))
			{
				OnClickCancel(new System.EventArgs());
			}
		}
	
		#endregion

		#region Rendering

		public StringCollection Errors
		{
			get
			{
				return m_strcollErrors;
			}
		}
	
		[
		Category("Appearance"),
		Bindable(true), 
		DefaultValue("")
		]
		public string Status
		{
			get
			{
				// Null is passed through so Render can tell that no status is set; any other value
				// is resolved as a resource key.
				if (m_strStatus != null)
					return GetLocalisedValue(m_strStatus);
				else
					return m_strStatus;
			}
			set
			{
				m_strStatus = value;
			}
		}


		protected override void OnPreRender(System.EventArgs e)
		{
			Page.ClientScript.RegisterClientScriptBlock(typeof(OKCancelStatus), this.UniqueID, 
			string.Format(constIncludeScriptFormat, 
				UniqueID, 
				Page.ClientScript.GetPostBackEventReference(this, "ApplyClick"), 
				Page.ClientScript.GetPostBackEventReference(this, "CancelClick")));	

			// The registration takes effect on the next postback, so LoadPostData reads the status
			// field then.
			Page.RegisterRequiresPostBack(this);
		}
		
		protected override void Render(HtmlTextWriter output)
		{
			if (Site != null && Site.DesignMode)
			{
				// Design-time sample with both boxes visible.
				string[] widgetParams = new string[]{UniqueID, "Status Text is displayed here", "block", "<li class='ErrorMessageText'>Error 1</li><li  class='ErrorMessageText'>Error 2</li>", "block", OkText, OkDescription, CancelText, CancelDescription};
				output.Write(constControlsFormat, widgetParams);
				return;
			}

			// Starts with both boxes hidden and no error markup; the steps below switch them on as
			// needed.
			string[] renderwidgetParams = new string[]{UniqueID, HttpUtility.HtmlEncode(Status), "none", "" , "none", OkText, OkDescription, CancelText, CancelDescription};
		
			StringCollection collErrors = new StringCollection();
			foreach (string strError in m_strcollErrors)
				collErrors.Add(strError);
			foreach (IValidator valid in Page.Validators)
				if (!valid.IsValid)
					collErrors.Add(valid.ErrorMessage);

			// Several errors become list items, one error is shown as plain text, and none leaves
			// the box hidden. For example, Errors {"A"} plus a failing validator "B" gives two LI
			// items; the null start value concatenates as an empty string.
			if  (collErrors.Count > 1)
			{
				string tmpErrorMessage = null;
				foreach(string strError in collErrors)
				{
					tmpErrorMessage = tmpErrorMessage + "<LI" + " class='ErrorMessageText'>" + strError +"</LI>";
				}
			
				renderwidgetParams[3] = tmpErrorMessage;
				renderwidgetParams[4] = "block";
			}
			else if (collErrors.Count == 1)
			{
				renderwidgetParams[3] = collErrors[0];
				renderwidgetParams[4] = "block";
			}

			// The status box is shown whenever the status field is non-null, even when it is
			// empty.
			if (m_strStatus != null)
			{
				renderwidgetParams[2] = "block";
			}

		
			output.Write(constControlsFormat, renderwidgetParams);
		}

		private string GetLocalisedValue(string textToLocalise)
		{
			// A missing or empty resource returns the input unchanged; for example,
			// "ApplyButtonLabel" with no entry is rendered as that key.
			String localisedText = m_ResMgr.GetString(textToLocalise);
			if (localisedText == null || localisedText.Length == 0)
				localisedText = textToLocalise;

			return localisedText;
		}
				
		#endregion
	}
}
