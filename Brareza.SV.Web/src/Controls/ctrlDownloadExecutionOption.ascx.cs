/*
 * Edits download and execution options: a radio pair choosing defaults or specific settings, the
 * rdImmediate/rdBeforeExecution radio pair, and a multicast check box shown only for the Windows
 * platform. Localised captions, access keys and tooltips are set on the first request. Client
 * handlers are attached on PreRender according to TaskUIMode. The host calls UpdateUI, which shows
 * or hides the multicast row and then either disables every input or registers a startup call to
 * UpdateOptions. MulticastPackage converts between the radio and check box pair and a single
 * MulticastOption value in both directions.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.ComponentModel;

using Brareza.Common;
using Brareza.NS.ItemManagement;
using Brareza.NS.StandardItems.SoftwareDelivery;
using Brareza.NS.Exceptions;

using Brareza.SV.Resources;
using Brareza.SV.Constants;

namespace Brareza.SV.Web.Controls
{
	public class ctrlDownloadExecutionOption : System.Web.UI.UserControl
	{
		protected Brareza.SV.Resources.ResourceManagerEx m_resMgr = new Brareza.SV.Resources.ResourceManagerEx( typeof( ctrlDownloadExecutionOption ) );
		/// <summary>
		/// Holds the last value the MulticastPackage property computed or was given. The getter
		/// rebuilds it from the controls each time, so the controls decide the value.
		/// </summary>
		protected Brareza.NS.StandardItems.SoftwareDelivery.MulticastOption m_eMulticastOption;
		protected Brareza.SV.Constants.UIMode	m_TaskUIMode;
		protected System.Web.UI.WebControls.Label lblDownloadOptions;
		protected System.Web.UI.WebControls.Label lblDownloadWarning;
		protected System.Web.UI.WebControls.RadioButton rdUseDefaults;
		protected System.Web.UI.WebControls.RadioButton rdUseSpecific;
		protected System.Web.UI.WebControls.Label lblExecuteLocal;
		protected System.Web.UI.WebControls.RadioButton rdImmediate;
		protected System.Web.UI.WebControls.RadioButton rdBeforeExecution;
		protected System.Web.UI.WebControls.CheckBox cbMulticast;
		protected System.Web.UI.HtmlControls.HtmlTableCell trMulticastPackage;
		protected Brareza.SV.Constants.Platforms m_Platforms;

		public Brareza.SV.Constants.UIMode TaskUIMode
		{
			get { return m_TaskUIMode;	}
			set { m_TaskUIMode = value; }
		}

		public bool UseDefaults
		{
			get {return rdUseDefaults.Checked; }
			set	{rdUseDefaults.Checked = value; }
		}

		public bool UseSpecific
		{
			get {return rdUseSpecific.Checked;}
			set {rdUseSpecific.Checked = value;}
		}

		public  Brareza.NS.StandardItems.SoftwareDelivery.MulticastOption MulticastPackage
		{
			// rdUseDefaults checked gives Default no matter what the check box shows. Otherwise
			// the check box decides: specific settings with multicast checked gives Enable, and
			// unchecked gives Disable.
			get 
			{
				if (rdUseDefaults.Checked)
					m_eMulticastOption = Brareza.NS.StandardItems.SoftwareDelivery.MulticastOption.Default;
				else
					if (cbMulticast.Checked)
						m_eMulticastOption = Brareza.NS.StandardItems.SoftwareDelivery.MulticastOption.Enable;
					else
						m_eMulticastOption = Brareza.NS.StandardItems.SoftwareDelivery.MulticastOption.Disable;

				return m_eMulticastOption; 
			}

			set
			{
				m_eMulticastOption = value;

				// Enable and Disable set only the check box and leave the radio pair as it is. Any
				// other value clears the box and checks rdUseDefaults.
				if (m_eMulticastOption == Brareza.NS.StandardItems.SoftwareDelivery.MulticastOption.Enable)
				{
					cbMulticast.Checked = true;
				}
				else if (m_eMulticastOption == Brareza.NS.StandardItems.SoftwareDelivery.MulticastOption.Disable)
				{
					cbMulticast.Checked = false;
				}
				else
				{
					// Default to 'MulticastOption.Default', for any undefined value passed in.
					cbMulticast.Checked = false;
					rdUseDefaults.Checked = true;
				}
			}
		}

		public bool Immediate
		{
			get {return rdImmediate.Checked; }
			set	{rdImmediate.Checked = value; }
		}

		public bool BeforeExecution
		{
			get {return rdBeforeExecution.Checked; }
			set {rdBeforeExecution.Checked = value; }
		}

		public Brareza.SV.Constants.Platforms TaskPlatform
		{
			get { return m_Platforms; }
			set { m_Platforms = value; }
		}

		/// <summary>
		/// On the first request, SetLocalisedStrings runs during this control's Load and replaces
		/// these captions, so values set before that point do not survive it.
		/// </summary>
		public string DownloadOptionText
		{
			set { lblDownloadOptions.Text = value; }
		}

		public string rdUseDefaultsText
		{
			set { rdUseDefaults.Text = value; }
		}
		
		public string rdUseSpecificText
		{
			set { rdUseSpecific.Text = value; }
		}

		public string lblExecuteLocalText
		{
			set { lblExecuteLocal.Text = value; }
		}

		public string rdImmediateText
		{
			set { rdImmediate.Text = value; }
		}

		public string cbMulticastText
		{
			set { cbMulticast.Text = value; }
		}

		public string rdBeforeExecutionText
		{
			set { rdBeforeExecution.Text = value; }
		}

		private void Page_Load(object sender, System.EventArgs e)
		{
			// Captions persist in view state, so they are assigned only on the first request.
			if (!IsPostBack)
				SetLocalisedStrings();
		}

		private void Page_PreRender(object sender, System.EventArgs e)
		{
			RegisterClientScript();
		}

		#region Web Form Designer generated code
		override protected void OnInit(EventArgs e)
		{
			//
			// CODEGEN: This call is required by the ASP.NET Web Form Designer.
			//
			InitializeComponent();
			base.OnInit(e);
		}
		
		/// <summary>
		///		Required method for Designer support - do not modify
		///		the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.Load		+= new System.EventHandler(this.Page_Load);
			this.PreRender  += new System.EventHandler(this.Page_PreRender);
		}
		#endregion

		private void SetLocalisedStrings()
		{
			lblExecuteLocal.Text		= m_resMgr.GetString("lblExecuteLocal");
			lblDownloadOptions.Text		= m_resMgr.GetString("lblDownloadOptions");
			lblDownloadWarning.Text		= "";
			rdBeforeExecution.Text		= m_resMgr.GetString("rdBeforeExecution");
			rdImmediate.Text			= m_resMgr.GetString("rdImmediate");
			rdUseDefaults.Text			= m_resMgr.GetString("rdUseDefaults");
			rdUseSpecific.Text			= m_resMgr.GetString("rdUseSpecific");
			cbMulticast.Text			= m_resMgr.GetString("cbMulticast");

			// Access keys are taken from the caption text just assigned, so these lines must
			// follow the caption assignments.
			lblExecuteLocal.AccessKey		= Brareza.Common.UIUtilities.GetAccessKey(lblExecuteLocal.Text);
			rdBeforeExecution.AccessKey		= Brareza.Common.UIUtilities.GetAccessKey(rdBeforeExecution.Text);
			rdImmediate.AccessKey			= Brareza.Common.UIUtilities.GetAccessKey(rdImmediate.Text);
			rdUseDefaults.AccessKey			= Brareza.Common.UIUtilities.GetAccessKey(rdUseDefaults.Text);
			rdUseSpecific.AccessKey			= Brareza.Common.UIUtilities.GetAccessKey(rdUseSpecific.Text);
			cbMulticast.AccessKey			= Brareza.Common.UIUtilities.GetAccessKey(cbMulticast.Text);

			lblExecuteLocal.ToolTip     = m_resMgr.GetString("lblExecuteLocalTT");
			rdBeforeExecution.ToolTip   = m_resMgr.GetString("rdBeforeExecutionTT");
			rdImmediate.ToolTip			= m_resMgr.GetString("rdImmediateTT");
			rdUseDefaults.ToolTip		= m_resMgr.GetString("rdUseDefaultsTT");
			cbMulticast.ToolTip			= m_resMgr.GetString("cbMulticastTT");
		}

		private void RegisterClientScript()
		{
			// In Task mode every handler also marks the page dirty, and only in this mode do
			// rdImmediate and rdBeforeExecution get handlers. In both modes, clicking either
			// default/specific radio or lblExecuteLocal calls UpdateOptions.
			if (TaskUIMode == Brareza.SV.Constants.UIMode.Task)
			{
				rdUseDefaults.Attributes.Add("onchange", "javascript:UpdateOptions();PageDirtyCtrl_SetDirty(true)");
				rdUseDefaults.Attributes.Add("onclick", "javascript:UpdateOptions();PageDirtyCtrl_SetDirty(true)");
				rdUseSpecific.Attributes.Add("onclick", "javascript:UpdateOptions();PageDirtyCtrl_SetDirty(true)");
				lblExecuteLocal.Attributes.Add("onclick", "javascript:UpdateOptions();PageDirtyCtrl_SetDirty(true)");
				rdImmediate.Attributes.Add("onchange", "PageDirtyCtrl_SetDirty(true)");
				rdBeforeExecution.Attributes.Add("onchange", "PageDirtyCtrl_SetDirty(true)");
			}
			else
			{
				rdUseDefaults.Attributes.Add("onchange", "javascript:UpdateOptions()");
				rdUseDefaults.Attributes.Add("onclick", "javascript:UpdateOptions()");
				rdUseSpecific.Attributes.Add("onclick", "javascript:UpdateOptions()");
				lblExecuteLocal.Attributes.Add("onclick", "javascript:UpdateOptions()");
			}
		}	

		public void UpdateUI(bool bHaveWritePermission)
		{
			// Only the Windows platform shows the multicast row. Every other value hides it with
			// display:none.
			if ( TaskPlatform == Brareza.SV.Constants.Platforms.Windows)
			{
				this.trMulticastPackage.Style["display"] = "inline";
			}
			else
			{
				this.trMulticastPackage.Style["display"] = "none";
			}

			bool bWrite = bHaveWritePermission;
			
			// Without write permission, every input is disabled and the warning is hidden, and no
			// startup script is registered.
			if (!bWrite)
			{
				rdUseDefaults.Enabled			= false;
				rdUseSpecific.Enabled			= false;
				lblExecuteLocal.Enabled			= false;
				rdImmediate.Enabled				= false;
				rdBeforeExecution.Enabled		= false;
				lblDownloadWarning.Style["display"] = "none";
				cbMulticast.Enabled				= false;
			}
			else
			{
				// With write permission, the browser calls UpdateOptions once the page loads, so
				// the client-side state matches the radios as rendered. The "UpOption" key lets
				// the script be registered only once per page.
				this.Page.RegisterStartupScript("UpOption", "<script language=javascript>UpdateOptions();</script>");
			}
		}

		public bool Validate(System.Collections.Specialized.StringCollection CollError)
		{
			// This control adds no errors of its own. It returns false only when earlier checks
			// have already put entries in CollError.
			if (CollError.Count != 0)
			{
				return false;
			}
			else
				return true;
		}
	}
}
