/*
 * Shows the progress of one item task as a progress bar, a percentage or a status message, and
 * keeps it current in the browser by polling. CreateChildControls builds only the child controls
 * the chosen RenderType needs. OnPreRender then fills a JavaScript template with those controls'
 * client IDs and registers it. Alongside it go OnProgressCompletion and OnProgressContinuing
 * functions built from the completing and continuing script properties. In the browser,
 * UpdateItemTaskStatusTable calls GetItemTaskStatus, updates the label and reschedules itself
 * until the task reports Completed, Error, Stopped or Killed. The task GUID, interval, render
 * type, scripts and completion flag are kept across postbacks in view state.
 */
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using Brareza.AssetContractCommon.Utilities;
using Brareza.NS.UI.Controls;
using Brareza.NS.Utilities;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace Brareza.AssetContractCommon.Controls
{

	/// <summary>
	/// This control can be used to monitor the status of a single Item Task.
	/// Therefore... this control only requires an Item Task to become available.
	/// </summary>
	[DefaultProperty("Text"),
	ToolboxData("<{0}:SingleItemTaskStatusControl runat=server></{0}:SingleItemTaskStatusControl>"),
	Guid("1da30444-c0ef-3e59-ae0f-a4e04a967c8b")]
	public class SingleItemTaskStatusControl : ItemTaskWebServiceControl
	{
		/// <summary>
		/// View state keys for the six settings; SaveViewState writes each one and LoadViewState
		/// reads it back, so both must use the same key.
		/// </summary>
		private const string ITEM_TASK_GUID_VIEW_STATE = "SingleItemTaskStatusControl.ItemTaskGuid";
		private const string REFRESH_INTERVAL_VIEW_STATE = "SingleItemTaskStatusControl.RefreshInterval";
		private const string RENDER_TYPE_VIEW_STATE = "SingleItemTaskStatusControl.RenderType";
		private const string COMPLETING_SCRIPT_VIEW_STATE = "SingleItemTaskStatusControl.CompletingScript";
		private const string CONTINUING_SCRIPT_VIEW_STATE = "SingleItemTaskStatusControl.ContinuingScript";
		private const string COMPLETION_MESSAGE_VIEW_STATE = "SingleItemTaskStatusControl.CompletionMessage";

		/// <summary>
		/// Numbered from 1, so a value of 0 matches no option and OnPreRender shows its "not been
		/// set" error; the member names are written into the client call and compared as strings
		/// there, so renaming one breaks that client branch.
		/// </summary>
		public enum RenderOptions : int
		{
			ProgressBar = 1,
			PercentageComplete = 2,
			StatusMessage = 3,
		}

		#region Constructor, Initial, Init()

		private Guid m_ItemTaskGuid = Guid.Empty;
		/// <summary>
		/// Multiplied by 10 in OnPreRender to give the setTimeout delay in milliseconds: the
		/// default 20 gives 200 ms between polls.
		/// </summary>
		private int m_nRefreshInterval = 20;
		private RenderOptions m_RenderType = RenderOptions.ProgressBar;
		/// <summary>
		/// Used unchanged as the bodies of OnProgressCompletion and OnProgressContinuing; the empty
		/// defaults give empty functions.
		/// </summary>
		private string	m_completingScript = "";
		private string	m_continuingScript = "";
		private bool	m_bCompletionMessage = true;

		/// <summary>
		/// Format use for generating the default call
		/// 0:    Command to execute = UpdateItemTaskStatusTable call
		/// 1:    Refresh timeout
		/// 2:    Error Message Control ClientID
		/// 3:    Percent Complete ClientID   
		/// 4:    Status Message Control ClientID
		/// 5:    Default Completion text field
		/// 6:	  Failed to Complete message
		/// 7:    ImageID
		/// </summary>
		private string m_strClientScript =
            @"
<script language='javascript'>

window.attachEvent ('onload', UpdateItemTaskStatusTableDelegate);

var gItemActionTaskStatus;
var lastStatusMessage = '';
var lastRow = 1;
var lastItemTaskStateGuid = '';

setTimeout('{0}', {1});

function UpdateItemTaskStatusTableDelegate()
{{
	{0};
}}

function UpdateItemTaskStatusTable( renderType, itemTaskGuid)
{{
	var msgDefaultComplete = ""{5}"";	
	
	try {{		
		var tableRow;		
		var progressLabel;	
		var loadImage = document.getElementById('{7}');
		
		gItemActionTaskStatus = GetItemTaskStatus(itemTaskGuid);
		
		if(renderType == 'ProgressBar')
		{{
			progressLabel = document.getElementById('{3}');
			progressLabel.innerText = gItemActionTaskStatus.progress.percentCompleted + '%';
			setCount(gItemActionTaskStatus.progress.percentCompleted);
			
		}}
		else if(renderType == 'PercentageComplete')
		{{
			progressLabel = document.getElementById('{3}');
			progressLabel.innerText = gItemActionTaskStatus.progress.percentCompleted + '%';
			
		}}
		else if(renderType == 'StatusMessage')
		{{
			progressLabel = document.getElementById('{4}');
			progressLabel.innerText = gItemActionTaskStatus.progress.statusMessage;
			
		}}		

		if(gItemActionTaskStatus.statusDescription == 'Completed')
		{{
			if(renderType == 'ProgressBar' || renderType == 'PercentageComplete')
			{{
				if( (gItemActionTaskStatus.progress.statusMessage) && (gItemActionTaskStatus.progress.statusMessage.length > 0) )
				{{
					progressLabel.innerText = gItemActionTaskStatus.progress.statusMessage;
				}}
				else
				{{
					progressLabel.innerText = msgDefaultComplete;
				}}
			}}

			if(perouter != null)
			{{
				perouter.style.display='none';
				loadImage.style.display='none';
			}}
			

			OnProgressCompletion() ;
		}}
		else if(gItemActionTaskStatus.statusDescription == 'Error' || gItemActionTaskStatus.statusDescription == 'Stopped' || gItemActionTaskStatus.statusDescription == 'Killed')
		{{
			progressLabel.innerText = {6};
			OnProgressCompletion();
		}}
		else
		{{
			OnProgressContinuing();
			setTimeout('{0}', {1});
		}}

	}} catch(ex)
	{{
		//document
		//document.getElementById('{2}').innerText = 'Unable to obtain status for Item Task: ' + itemTaskGuid;
	}}

	
}}

function getIsRunningStatus(itemTaskGuid)
{{
	gItemActionTaskStatus = GetItemTaskStatus(itemTaskGuid);
	if(gItemActionTaskStatus.statusDescription == 'Completed')
	{{
		return false;
	}}
	else if(gItemActionTaskStatus.progress.percentCompleted < 100)
	{{
		return true;
	}}
	else
	{{
		return false;
	}}
}}

</script>
";

		/// <summary>
		/// Resource manager bound to the control's type; each property looks up one named string,
		/// used as the default completion text and the failure text in the client script.
		/// </summary>
		[Guid("3E8FCE9C-44D3-4e9c-848F-CEC969B5C006")]
		protected class SingleItemTaskStatusControlStrings : BrarezaResourceManager
		{
			public SingleItemTaskStatusControlStrings() : 
				base(typeof(SingleItemTaskStatusControl) )
			{
			}

			public string completed
			{
				get {return (this.GetString("completed"));}
			}

			public string failedToComplete
			{
				get {return (this.GetString("failedToComplete"));}
			}

		}

		#endregion

		private SingleItemTaskStatusControlStrings m_resMgr;
		/// <summary>
		/// Created on first use and then reused for the rest of the control's lifetime.
		/// </summary>
		private SingleItemTaskStatusControlStrings ResMgr
		{
			get
			{
				if (m_resMgr == null)
				{
					m_resMgr = new SingleItemTaskStatusControlStrings();;
				}
				return m_resMgr;
			}

		}


		[Bindable(true),
		Category("Data")]
		public Guid ItemTaskGuid
		{
			get
			{
				return m_ItemTaskGuid;
			}
			set
			{
				m_ItemTaskGuid = value;
			}
		}

		public int RefreshInterval
		{
			get
			{
				return m_nRefreshInterval;
			}
			set
			{
				m_nRefreshInterval = value;
			}
		}

		public RenderOptions RenderType
		{
			get
			{
				return m_RenderType;
			}
			set
			{
				m_RenderType = value;
			}
		}

		public bool ShowCompletionMessage
		{
			get
			{
				return m_bCompletionMessage;
			}
			set
			{
				m_bCompletionMessage = value;
			}
		}

		public string completingScript
		{
			get
			{
				return m_completingScript;
			}
			set
			{
				m_completingScript = value;
			}
		}

		public string continuingScript
		{
			get
			{
				return m_continuingScript;
			}
			set
			{
				m_continuingScript = value;
			}
		}

		#region Child control member variables
		private Panel		m_pnlItemTask;
		private Label		m_lblError;
// ProgressBar
		private Label		percentComplete;
		private Label		statusMsg;
		private Image		loadingImage;
		#endregion

		#region Create child controls

		protected override void CreateChildControls()
		{
			base.CreateChildControls();

			m_pnlItemTask = new Panel();
			m_pnlItemTask.ID = "controlHolder";
			m_pnlItemTask.HorizontalAlign =  HorizontalAlign.Left;
			this.Controls.Add( m_pnlItemTask );

			LiteralControl lcBreakhr = new LiteralControl("<br>");
			

// Error Message Control
			m_lblError = new Label();
			m_lblError.ID = "lblError1";
			m_lblError.Style.Add("color","red");
			m_lblError.Style.Add("font-weight","bold");
			m_lblError.Visible =  true;
			m_pnlItemTask.Controls.Add( m_lblError );

// ProgressBar
			percentComplete = new Label();
			percentComplete.ID = "percentComplete";
			percentComplete.Text = "0%";

			// Both labels are created whatever RenderType is, because OnPreRender reads
			// percentComplete.ClientID and statusMsg.ClientID in every case.
			statusMsg = new Label();
			statusMsg.ID = "statusMsg";
	
			if(RenderType == RenderOptions.ProgressBar)
			{
				// These div ids are literal rather than generated client IDs; the client script
				// refers to perouter by that name and hides it on completion.
				LiteralControl lcProgressTable = new LiteralControl(
@"<div id='perouter' style='position:relative; background-color:black; width:350px; height:15px;'>
												<div style='position:absolute; top:1px; left:1px; width:348px; height:13px; background-color:lightgrey; z-index:100; font-size:1px;'></div>
												<div id='perdone' style='position:absolute; top:1px; left:1px; width:0px; height:13px; background-color:navy; z-index:100; font-size:1px;'></div>
												</div>"
													  );
				m_pnlItemTask.Controls.Add( lcProgressTable );
				m_pnlItemTask.Controls.Add( percentComplete );
				// loadingImage exists only in ProgressBar mode, which is why OnPreRender passes
				// its ClientID for that mode alone and an empty string otherwise.
				loadingImage = new Image();
				loadingImage.ID = "loadingImage";
				loadingImage.ImageUrl = "/Brareza/AssetContractCommon/Images/spinner.gif";
				m_pnlItemTask.Controls.Add(loadingImage);
			}
			else if(RenderType == RenderOptions.PercentageComplete)
			{
				m_pnlItemTask.Controls.Add( percentComplete );
			}
			else if(RenderType == RenderOptions.StatusMessage)
			{
				m_pnlItemTask.Controls.Add(statusMsg);
			}
			// Adding m_lblError a second time moves it from its first position to the end of the
			// panel, after the render-specific controls.
			m_pnlItemTask.Controls.Add( m_lblError );
		}

		#endregion


		#region OnPreRender
		/// <summary>
		/// OnPreRender used to setup and optionally add client side code to auto-refresh/auto-update
		/// </summary>
		/// <param name="e">Defined argument when calling method</param>
		protected override void OnPreRender(EventArgs e)
		{
			base.OnPreRender(e);

			Guid	p_itemTaskGuid		= ItemTaskGuid;

			// Stores the current UI culture under this task's GUID string and the key "Locale"
			// before any script is built.
			ItemTaskLocalizationHelper.SetCurrentLocalGlobalCache(p_itemTaskGuid.ToString(), "Locale", System.Globalization.CultureInfo.CurrentUICulture);




			// The final else covers a RenderType outside the three named values, e.g.
			// (RenderOptions)0, and shows a fixed error text in m_lblError.
			if(RenderType == RenderOptions.ProgressBar)
			{
				percentComplete.Visible = true;
			}
			else if(RenderType == RenderOptions.PercentageComplete)
			{
				percentComplete.Visible = true;
			}
			else if(RenderType == RenderOptions.StatusMessage)
			{
				statusMsg.Visible = true;
			}
			else
			{
				m_lblError.Visible = true;
				m_lblError.Text = "Type of Rendering has not been set";
			}


			// The failure text is encoded for JavaScript and wrapped in single quotes when the
			// template is filled, because placeholder {6} sits in the template as a bare
			// expression.
			string localizedCompleteText = ResMgr.failedToComplete;
			string strLocalizedCompleteText = JavaUtil.EncodeJavaString(localizedCompleteText);

			
			// RenderType formats as its member name, giving e.g.
			// UpdateItemTaskStatusTable("ProgressBar", "<task guid>"). This matches the string
			// tests in the template and fills {0} for the first timed call, the onload handler and
			// each rescheduled call.
			string UpdateItemTaskStatusTableCall = string.Format("UpdateItemTaskStatusTable(\"{0}\", \"{1}\")", RenderType, this.m_ItemTaskGuid );

			// Doubled braces are literal braces for string.Format; the template in
			// m_strClientScript doubles its JavaScript braces for the same reason, and a single
			// one would make Format throw.
			string completionText = string.Format("<script language='javascript'> function OnProgressCompletion(){{ {0} }} </script>", completingScript);
			string continuingText = string.Format("<script language='javascript'> function OnProgressContinuing(){{ {0} }} </script>", continuingScript);


			// Page emits only the first block registered under each key, so with several of these
			// controls on one page, the first control's callbacks and main script are the ones
			// emitted.
			this.Page.RegisterClientScriptBlock("onProgressCompletionScript", completionText);
			this.Page.RegisterClientScriptBlock("onProgressContinuingScript", continuingText);

 			this.Page.RegisterClientScriptBlock("progressBarScript", "<script language='javascript' src='/Brareza/AssetContractCommon/BrowserScript/ProgressBar.js'></script>");


			//full formatting call
			string fullClientScript = string.Format(m_strClientScript, UpdateItemTaskStatusTableCall, m_nRefreshInterval * 10, m_lblError.ClientID, percentComplete.ClientID, statusMsg.ClientID, ResMgr.completed, "'" + strLocalizedCompleteText + "'", RenderType == RenderOptions.ProgressBar ? loadingImage.ClientID : "");

			// The script polls twice at start, once from setTimeout and once from the onload
			// handler, then reschedules after each non-final status; an exception inside the
			// update is caught, no new timeout is set, and polling stops.
			this.Page.RegisterClientScriptBlock("ItemTaskStatusControlSupport", fullClientScript);

		}
		#endregion

		#region ViewState
		/// <summary>
		/// </summary>
		/// <param name="savedState"></param>
		protected override void LoadViewState(object savedState)
		{
			// base.LoadViewState runs first so ViewState holds the restored entries read by the
			// casts below.
			base.LoadViewState (savedState);
			// The viewstate is now updated with the last saved view
			m_ItemTaskGuid = (Guid) ViewState[ITEM_TASK_GUID_VIEW_STATE];
			m_nRefreshInterval = (int) ViewState[REFRESH_INTERVAL_VIEW_STATE];
			m_RenderType = (RenderOptions) ViewState[RENDER_TYPE_VIEW_STATE];
			m_completingScript = (string) ViewState[COMPLETING_SCRIPT_VIEW_STATE];
			m_continuingScript = (string) ViewState[CONTINUING_SCRIPT_VIEW_STATE];
			m_bCompletionMessage = (bool) ViewState[COMPLETION_MESSAGE_VIEW_STATE];
		}

		/// <summary>
		/// </summary>
		/// <returns></returns>
		protected override object SaveViewState()
		{
			// Update the viewstate correctly before sending the object back
			ViewState[ITEM_TASK_GUID_VIEW_STATE] = m_ItemTaskGuid;
			ViewState[REFRESH_INTERVAL_VIEW_STATE] = m_nRefreshInterval;
			ViewState[RENDER_TYPE_VIEW_STATE] = m_RenderType;
			ViewState[COMPLETING_SCRIPT_VIEW_STATE] = m_completingScript;
			ViewState[CONTINUING_SCRIPT_VIEW_STATE] = m_continuingScript;
			ViewState[COMPLETION_MESSAGE_VIEW_STATE] = m_bCompletionMessage;

			// The fields are written before base.SaveViewState because that call serialises the
			// ViewState bag; values set afterwards would not reach the next postback.
			return base.SaveViewState ();
		}

		#endregion
	}
}
