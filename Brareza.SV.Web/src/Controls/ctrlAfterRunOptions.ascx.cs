/*
 * Lets the user pick what happens after a program runs: a three-item action drop-down, a
 * force-quit check box whose caption follows the chosen action, and a maximum restart deferral box
 * labeled with the "minutes" string. The host sets PageUIMode, and in Task mode each input gets an
 * onchange hook that marks the page dirty. SetupDDLBs fills the drop-down once on the first
 * request, and LoadProgramScreen, SetFieldDefaults and UpdateUI then select or read items by value
 * or index. CheckMandatory throws and Validate collects a message; both require a numeric deferral
 * unless the NotLoggedOn item is selected.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.ComponentModel;

using Brareza.Common;
using Brareza.NS.ItemManagement;
using Brareza.NS.Exceptions;
using Brareza.NS.StandardItems.SoftwareDelivery;
using Brareza.NS.Utilities;

using Brareza.SV.Resources;
using Brareza.SV.Constants;

namespace Brareza.SV.Web.Controls
{
	public class ctrlAfterRunOptions : System.Web.UI.UserControl
	{
		protected System.Web.UI.WebControls.Label		lblForceQuit;
		protected System.Web.UI.WebControls.Label		lblAfterRunning;
		protected System.Web.UI.WebControls.Label		lblMinutes3;
		protected System.Web.UI.WebControls.Label		lblMaxRestartDeferral;
		protected System.Web.UI.WebControls.TextBox		tbMaxRestartDeferral;
		protected System.Web.UI.WebControls.DropDownList ddAfterRunning;
		protected System.Web.UI.WebControls.CheckBox	cbForceQuit;
		protected System.Web.UI.HtmlControls.HtmlInputHidden	hdnForceQuitStrings;
		
		protected Brareza.SV.Resources.ResourceManagerEx m_resMgr = new Brareza.SV.Resources.ResourceManagerEx( typeof( ctrlAfterRunOptions ) );
		protected int									m_intAfterRun;				
		private Guid									m_currentProgramGuid = Guid.Empty;
		protected int									m_intMaxRD;
		protected bool									m_boolFQ;
		protected Brareza.SV.Constants.UIMode	m_PackageUIMode;
		protected Brareza.SV.Constants.Platforms				m_Platforms;

		/// <summary>
		/// RegisterClientScript reads this during both Load and PreRender, so the Task-mode hooks
		/// are added only if the host sets it before one of those events.
		/// </summary>
		public Brareza.SV.Constants.UIMode PageUIMode
		{
			get { return m_PackageUIMode; }
			set { m_PackageUIMode = value; }
		}

		public Brareza.SV.Constants.Platforms PackagePlatforms
		{
			get { return m_Platforms; }
			set { m_Platforms = value; }
		}

		public string MaxRestartDeferral
		{
			get { return tbMaxRestartDeferral.Text; }
			set { tbMaxRestartDeferral.Text = value; }
		}

		public bool ForceQuit
		{
			get { return cbForceQuit.Checked; }
			set { cbForceQuit.Checked = value; }
		}
		
		/// <summary>
		/// Indexes 0, 1 and 2 match NotLoggedOn, PromptUserToRestart and LogOff, in the order
		/// SetupDDLBs adds them.
		/// </summary>
		public int AfterRunning
		{
			get { return ddAfterRunning.SelectedIndex; }
			set { ddAfterRunning.SelectedIndex = value; }
		}

		/// <summary>
		/// The setter rewrites the value string of the selected item and does not change which item
		/// is selected. If the list is empty, SelectedItem is null, so both accessors need
		/// SetupDDLBs to have run first.
		/// </summary>
		public string AfterRunningValue
		{
			get { return ddAfterRunning.SelectedItem.Value; }
			set { ddAfterRunning.SelectedItem.Value = value; }
		}

		public string ForceQuitLText
		{
			get { return lblForceQuit.Text; }
			set { lblForceQuit.Text = value; }
		}

		public string AfterRunningClientID
		{
			get { return ddAfterRunning.ClientID; }
		}

		public string MaxRestartDeferralClientID
		{
			get { return tbMaxRestartDeferral.ClientID; }
		}

			

		private void Page_Load(object sender, System.EventArgs e)
		{
			// Put user code to initialize the page here
			RegisterClientScript();

			// List items persist in view state across postbacks, so the list is built only on the
			// first request, and only if the host has not already filled it.
			if (!IsPostBack)
			{
				if(ddAfterRunning.Items.Count == 0)
				{
					SetupDDLBs();
				}
			}
		}

		/// <summary>
		/// Captions are set on every request, postbacks included.
		/// </summary>
		private void Page_Init(object sender, System.EventArgs e)
		{
			lblAfterRunning.Text	= m_resMgr.GetString( "lblAfterRunning" );
			lblMaxRestartDeferral.Text = m_resMgr.GetString( "lblMaxRestartDeferral" );
			lblMinutes3.Text = m_resMgr.GetString( "minutes" );

			ddAfterRunning.AccessKey					= UIUtilities.GetAccessKey(m_resMgr.GetString("lblAfterRunning"));

			tbMaxRestartDeferral.ToolTip				= m_resMgr.GetString("tbMaxRestartDeferralTT");

			// Builds the two force-quit captions that UpdateUI assigns on the server, restart
			// first and then logoff, each followed by ';'. It stores them in a hidden field so the
			// browser has both.
			System.Text.StringBuilder sbld = new System.Text.StringBuilder();
			
			sbld.AppendFormat("{0};",  new object[] { String.Format(m_resMgr.GetString("lblForceQuit"), m_resMgr.GetString("msgRestart")) });
			sbld.AppendFormat("{0};",  new object[] { String.Format(m_resMgr.GetString("lblForceQuit"), m_resMgr.GetString("msgLogoff")) });

			hdnForceQuitStrings.Value			= sbld.ToString();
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
			this.Init		+= new System.EventHandler(this.Page_Init);
			this.PreRender  += new EventHandler(this.Page_PreRender);
		}
		#endregion

		private void RegisterClientScript()
		{
			if (PageUIMode == Brareza.SV.Constants.UIMode.Task)
			{
				this.ddAfterRunning.Attributes.Add("onchange", "javascript:PageDirtyCtrl_SetDirty(true);");
				this.tbMaxRestartDeferral.Attributes.Add("onchange", "javascript:PageDirtyCtrl_SetDirty(true);");
				this.cbForceQuit.Attributes.Add("onchange", "javascript:PageDirtyCtrl_SetDirty(true);");

			}

		}

		public void UpdateUI(bool bWrite)
		{
			// Index 1 selects the restart caption and index 2 the logoff caption. Index 0 or -1
			// leaves lblForceQuit unchanged.
			if (ddAfterRunning.SelectedIndex == 1)
			{
				lblForceQuit.Text	= String.Format(m_resMgr.GetString("lblForceQuit"), m_resMgr.GetString("msgRestart"));
			}
			else if (ddAfterRunning.SelectedIndex == 2)
			{
				lblForceQuit.Text	= String.Format(m_resMgr.GetString("lblForceQuit"),m_resMgr.GetString("msgLogoff"));
			}	

			// One flag enables or disables all three inputs together.
			cbForceQuit.Enabled				 = bWrite;
			ddAfterRunning.Enabled			 = bWrite;
			tbMaxRestartDeferral.Enabled	 = bWrite;
		}

		public void SetFieldDefaults()
		{
			cbForceQuit.Checked			= false;
			tbMaxRestartDeferral.Text	= "0";
			ListItem item				= null;

			// If the list has not been filled, FindByValue returns null and the selection is left
			// as it is.
			item = ddAfterRunning.Items.FindByValue(((int)AfterRunClass.NotLoggedOn).ToString());
			if (item != null)
				ddAfterRunning.SelectedIndex	= ddAfterRunning.Items.IndexOf(item);
		}

		public void CheckMandatory()
		{
			// For example, LogOff selected with "abc" in the box throws; with NotLoggedOn
			// selected, the box is not checked at all.
			if ((ddAfterRunning.SelectedItem.Value != ((int)AfterRunClass.NotLoggedOn).ToString())
				&& !StringUtils.IsNumeric(tbMaxRestartDeferral.Text))
			{
				throw new BrireRenException( string.Format(m_resMgr.GetString("errNonNumeric"), m_resMgr.GetString("lblMaxRestartDeferral")));
			}
		}

		public bool Validate(System.Collections.Specialized.StringCollection CollError)
		{
			string errMsg = string.Empty;
			
			 if ((ddAfterRunning.SelectedItem.Value != ((int)AfterRunClass.NotLoggedOn).ToString())
				 && !StringUtils.IsNumeric(tbMaxRestartDeferral.Text))
			{
				errMsg = String.Format(m_resMgr.GetString("errNonNumeric"), m_resMgr.GetString("lblMaxRestartDeferral"));
				CollError.Add(errMsg);
			}

			// Returns false whenever CollError holds any entry, including messages other controls
			// added before this call.
			if (CollError.Count != 0)
			{
				return false;
			}
			else
				return true;
		}

		public void LoadProgramScreen( ProgramItem program ) 
		{
			ListItem item	= null;
			// Matches the integer value of ActionAfterRun against the item values, so the list
			// must already be filled. Any value other than the three added by SetupDDLBs throws.
			item = ddAfterRunning.Items.FindByValue( ((int)program.ActionAfterRun).ToString() );	
			if (item != null)
			{
				ddAfterRunning.SelectedIndex	= ddAfterRunning.Items.IndexOf(item);
			}
			else
			{
				// The index is not available in the drop down list
				throw new BrireRenException( string.Format("Unable to locate the ActionAfterRun setting \"{0}\" in the menu", program.ActionAfterRun ) );
			}
		}
			
		public void SetupDDLBs()
		{
			// Clear out the current Items Listbox
			ddAfterRunning.Items.Clear();

			ddAfterRunning.Items.Add(new ListItem(m_resMgr.GetString("mnuNoAction"),((int)AfterRunClass.NotLoggedOn).ToString()));
			ddAfterRunning.Items.Add(new ListItem(m_resMgr.GetString("mnuRestart"),((int)AfterRunClass.PromptUserToRestart).ToString()));
			ddAfterRunning.Items.Add(new ListItem(m_resMgr.GetString("mnuLogoff"),((int)AfterRunClass.LogOff).ToString()));

		}	
	}
}
