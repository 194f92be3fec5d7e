/*
 * Runs the program step of a new-package wizard, where the user sets run rights, window style,
 * after-run behaviour and, in Advanced mode only, execution properties. Page_Load copies the
 * persisted fields into the child controls on every request. SavePage reads the controls back into
 * those fields on postback. LoadPage routes both the Next and the Finish buttons to OnWizardNext,
 * which validates the environment and property controls. The sibling wizard pages are read through
 * lazily created accessors; the Finish button depends on the collection-schedule page.
 */
using Brareza.NS.UI.Controls;
using Brareza.NS.UI.Controls.Utilities.Persister;
using Brareza.SV.Constants;
using Brareza.SV.Resources;
using Brareza.SV.Web.Controls;
using System;
using System.Collections.Specialized;
using System.Text;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;

namespace Brareza.SV.Web.Wizard
{
	/// <summary>
	///		Wizard page for the program settings of a new package.
	/// </summary>
	public class wizSVProgram : WebWizardPage
	{
		#region Resource Manager Variables
		/// <summary>
		/// Resources are looked up for this page's type, so every string key below resolves against
		/// this page's resource set.
		/// </summary>
		protected Brareza.SV.Resources.ResourceManagerEx wizSVProgramResMgr = new ResourceManagerEx( typeof(wizSVProgram) );
		#endregion
		#region Server Control Variables
		protected System.Web.UI.WebControls.Label lblTitle;
		protected System.Web.UI.WebControls.Label lblUserRightsTitle;
		protected System.Web.UI.WebControls.Label lblWindowStyleTitle;
		protected System.Web.UI.WebControls.Label lblStartingWindow;
        protected System.Web.UI.WebControls.DropDownList ddStartingWindow;
		protected System.Web.UI.WebControls.Label lblAfterRunningTitle;
		protected System.Web.UI.HtmlControls.HtmlInputText lblPackage;
		protected System.Web.UI.HtmlControls.HtmlInputHidden tbHidden;
		protected System.Web.UI.HtmlControls.HtmlInputHidden tbHdnUser;
		protected System.Web.UI.WebControls.Label lblRequiredField;
		protected System.Web.UI.WebControls.Label lblPrgExe;
		protected System.Web.UI.WebControls.Panel pnlCtrlPro;
		protected Brareza.SV.Web.Controls.ctrlAfterRunOptions ctrlAfterRunOptions;
		protected Brareza.SV.Web.Controls.ctrlProgramExecutionEnvironment ctrlProgramExecutionEnvironment;
		protected Brareza.SV.Web.Controls.ctrlProgramExecutionProperty ctrlProgramExecutionProperty;
		#endregion 
		
		#region Persisted Variables
		/// <summary>
		/// Cached instances of the other wizard steps; they carry no Persist attribute and are
		/// filled on first use by the accessors below.
		/// </summary>
		private wizSVPackage m_pagePackage = null;
		private wizSVCollectionSchedule1 m_pageCollectionSchedule = null;
		private wizSVContainer m_pageContainer = null;

		/// <summary>
		/// Unlike m_intStartingWindow, which keeps the dropdown index, this keeps the numeric
		/// WindowStates value of the chosen item and is written only by SavePage.
		/// </summary>
		[Persist( Scope.Server )]
        public int m_intStartingWindowValue;

        /// <summary>
        /// Persist(Scope.Server) fields are this step's answers; Page_Load copies them into the
        /// controls and SavePage copies them back.
        /// </summary>
        [Persist( Scope.Server ) ]
		public int m_intAfterRunning = 0;
		[Persist( Scope.Server ) ]
		public int m_intMaxRestartDeferral = 0;
		[Persist( Scope.Server ) ]
		public bool m_boolForceQuit = false;
		[Persist( Scope.Server ) ]
		public int m_intRunWithRights = (int)RunWithRightsTypes.CurrentUser;
		[Persist( Scope.Server ) ]
		public string m_strRunWithRights = ((int)RunWithRightsTypes.CurrentUser).ToString();
		[Persist( Scope.Server ) ]
		public string m_strUserDomain = "";
		[Persist( Scope.Server ) ]
		public string m_strUserName = "";
		[Persist( Scope.Server ) ]
		public string m_strPassword = "";
		[Persist( Scope.Server ) ]
		public string m_strConfirmPassword = "";
		[Persist( Scope.Server ) ]
		public int m_intProgramCanRun = 0;
		[Persist( Scope.Server ) ]
		public string m_strProgramCanRun = "";
		[Persist( Scope.Server ) ]
		public bool m_boolRunForEveryuser = false;
		[Persist( Scope.Server ) ]
		public bool m_boolUserInputRequired = true;
		[Persist( Scope.Server ) ]
		public bool m_boolMinSpeedRequired = false;
		[Persist( Scope.Server ) ]
		public string m_strMinConnectionSpeed = "";
		[Persist( Scope.Server ) ]
		public int m_intStartingWindow = 0;
		[Persist( Scope.Server ) ]
		public string m_strWorkingDirectory = "";
		[Persist( Scope.Server ) ]
		public string m_strSuccessCodes = "0";
		[Persist( Scope.Server ) ]
		public string m_strFailureCodes = "";
		[Persist( Scope.Server ) ]
		public string m_strEstDiskSpace = "0";
		[Persist( Scope.Server ) ]
		public string m_strEstRunTime = "0";
		[Persist( Scope.Server ) ]
		public string m_strTerminateAfter = "";
		#endregion

		#region Accessors
		public wizSVContainer ContainerPage
		{
			get
			{
				// The first access creates the page and passes it to LoadPage with its step name;
				// later accesses return the same instance.
				if ( m_pageContainer == null )
				{
					m_pageContainer = new wizSVContainer();
					LoadPage( "Container", m_pageContainer );
					return m_pageContainer;
				}
				else
					return m_pageContainer;
			}
		}

		public wizSVPackage PackagePage
		{
			get
			{
				if ( m_pagePackage == null )
				{
					m_pagePackage = new wizSVPackage();
					LoadPage( "Package", m_pagePackage );
					return m_pagePackage;
				}
				else
					return m_pagePackage;
			}
		}

		public wizSVCollectionSchedule1 CollectionSchedulePage
		{
			get
			{
				if ( m_pageCollectionSchedule == null )
				{
					m_pageCollectionSchedule = new wizSVCollectionSchedule1();
					LoadPage( "CollectionSchedule", m_pageCollectionSchedule );
					return m_pageCollectionSchedule;
				}
				else
					return m_pageCollectionSchedule;
			}
		}
		#endregion

		#region Loads of Stuff
		private void Page_Load(object sender, System.EventArgs e)
		{
			// The child controls are told the wizard mode on every request, before any of their
			// values are assigned.
			ctrlProgramExecutionEnvironment.PackageUIMode = UIMode.WizardMode;
			ctrlProgramExecutionEnvironment.WizardType = ParentWebWizard.WizardMode;
			ctrlProgramExecutionProperty.WizardType = ParentWebWizard.WizardMode;

			// Only Advanced mode shows the execution-property panel, its label and its control; in
			// other modes the persisted property values are still assigned below but stay hidden.
			if(ParentWebWizard.WizardMode == WizardMode.Advanced)
			{
				pnlCtrlPro.Visible = true;
				lblPrgExe.Visible = true;
				ctrlProgramExecutionProperty.Visible = true;
			}
			else
			{
				pnlCtrlPro.Visible = false;
				lblPrgExe.Visible = false;
				ctrlProgramExecutionProperty.Visible = false;
			}
			// These steps run only on the first request, so the dropdown items and the hidden
			// message list are built once and then carried by the page's posted state.
			if( !IsPostBack )
			{
				SetupDDLBs();
				// Seven localized messages are joined into the hidden field, each followed by ';',
				// so the order of these lines fixes each message's position in the list.
				tbHidden.Value = wizSVProgramResMgr.GetString("Program.lblErrMaxRestartDeferral") + ";";
				tbHidden.Value += wizSVProgramResMgr.GetString("Program.lblErrMaxRestartDeferralTime") + ";";
				tbHidden.Value += wizSVProgramResMgr.GetString("Program.lblErrMaxRestartDeferralTimeMax") + ";";
				tbHidden.Value += wizSVProgramResMgr.GetString("lblForceQuit") + ";";
				tbHidden.Value += wizSVProgramResMgr.GetString("lblForceQuitRestart") + ";";
				tbHidden.Value += wizSVProgramResMgr.GetString("strDomainErrorMessage") + ";";
				tbHidden.Value += wizSVProgramResMgr.GetString("strUserErrorMessage") + ";";

				// The force-quit label reads differently when the after-run choice is a restart
				// prompt; on postbacks the text is not set again.
				if(m_intAfterRunning == (int)AfterRunClass.PromptUserToRestart)
				{
					ctrlAfterRunOptions.ForceQuitLText = wizSVProgramResMgr.GetString("lblForceQuitRestart");
				}
				else
				{
					ctrlAfterRunOptions.ForceQuitLText = wizSVProgramResMgr.GetString("lblForceQuit");
				}
			}
			// Persisted values are pushed into the controls on postbacks too, so what the user
			// sees always starts from the last saved state.
			ctrlAfterRunOptions.AfterRunning = m_intAfterRunning;
			ctrlAfterRunOptions.MaxRestartDeferral = m_intMaxRestartDeferral.ToString();
			ctrlAfterRunOptions.ForceQuit = m_boolForceQuit;

			ctrlProgramExecutionEnvironment.RunWithRights = m_strRunWithRights;
			ctrlProgramExecutionEnvironment.ProgramCanRun = m_strProgramCanRun;
		
			// Domain, user and password are restored only when running as a specified user; for
			// other choices the credential fields keep whatever the controls hold.
			if(ctrlProgramExecutionEnvironment.RunWithRights == ((int)RunWithRightsTypes.SpecifiedUser).ToString())
			{
				ctrlProgramExecutionEnvironment.UserDomain = m_strUserDomain;
				ctrlProgramExecutionEnvironment.ctlUserPassword.User = m_strUserName;
				ctrlProgramExecutionEnvironment.ctlUserPassword.Password = m_strPassword;
				ctrlProgramExecutionEnvironment.ctlUserPassword.ConfirmPassword  = m_strConfirmPassword;
			}
			// The stored value is an index into the list built by SetupDDLBs; the default 0
			// selects the first item, the Hidden entry.
			ddStartingWindow.SelectedIndex = m_intStartingWindow;
			ctrlProgramExecutionProperty.EstDiskSpace = m_strEstDiskSpace;
			ctrlProgramExecutionProperty.EstRunTime = m_strEstRunTime;
			ctrlProgramExecutionProperty.TerminateAfter = m_strTerminateAfter;
		}
		private void Page_PreRender(object sender, System.EventArgs e)
		{
			// Before the page renders, UpdateUI(true) is called on the after-run control and a
			// script block is emitted that exposes the client IDs of four child inputs as global
			// variables.
			ctrlAfterRunOptions.UpdateUI( true );

			StringBuilder sbJS = new StringBuilder();
		
			sbJS.AppendFormat("<script>var sUserNameClientID = '{0}';",ctrlProgramExecutionEnvironment.ctrlUserClientID);
			sbJS.AppendFormat(" var sRunWithRightsClientID = '{0}';",ctrlProgramExecutionEnvironment.RunWithRightsClientID);
			sbJS.AppendFormat(" var sAfterRunningClientID = '{0}';",ctrlAfterRunOptions.AfterRunningClientID);
			sbJS.AppendFormat(" var sMaxRestartDeferralClientID = '{0}';", ctrlAfterRunOptions.MaxRestartDeferralClientID);
			sbJS.Append("</script>");
			// The block is registered under the key DefineVars, so the page outputs it only once.
			Page.RegisterClientScriptBlock("DefineVars", sbJS.ToString() );		
		}
		private void Page_Init(object sender, System.EventArgs e)
		{
			// Captions are set during Init; the dropdown's access key is then taken from the
			// localized caption of its label.
			lblUserRightsTitle.Text = wizSVProgramResMgr.GetString( "lblUserRightsTitle" );
			lblWindowStyleTitle.Text = wizSVProgramResMgr.GetString( "lblWindowStyleTitle" );
			lblStartingWindow.Text = wizSVProgramResMgr.GetString( "lblStartingWindow" );
			lblAfterRunningTitle.Text = wizSVProgramResMgr.GetString( "lblAfterRunningTitle" );
			lblRequiredField.Text = wizSVProgramResMgr.GetString( "lblRequiredField" );
			lblPrgExe.Text = wizSVProgramResMgr.GetString( "lblPrgExe" );
			ddStartingWindow.AccessKey = Common.UIUtilities.GetAccessKey( lblStartingWindow.Text );
		}
		override protected void OnInit(EventArgs e)
		{
			//
			// CODEGEN: This call is required by the ASP.NET Web Form Designer.
			//
			InitializeComponent();
			// InitializeComponent runs first so Page_Init is already attached when base.OnInit
			// raises the Init event.
			base.OnInit(e);
		}
		
		/// <summary>
		///		Required method for Designer support - do not modify
		///		the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{    
			this.Load += new System.EventHandler(this.Page_Load);
			this.PageLoad += new Brareza.NS.UI.Controls.Utilities.Persister.PersistablePage.PersistenceEventHandler(this.LoadPage);
			this.Init += new System.EventHandler(this.Page_Init);
			this.PreRender += new System.EventHandler(this.Page_PreRender);
			this.PageSave += new Brareza.NS.UI.Controls.Utilities.Persister.PersistablePage.PersistenceEventHandler(this.SavePage);

		}
		#endregion

		#region Loads and Saves
		public void LoadPage()
		{
			// Finish is wired to the same handler as Next, so finishing also passes through
			// validation.
			WizardNext.ServerClick += new Brareza.NS.UI.Controls.WizardButton.WizardNavigationEventHandler(this.OnWizardNext);
			WizardFinish.ServerClick +=new Brareza.NS.UI.Controls.WizardButton.WizardNavigationEventHandler(this.OnWizardNext);
		}
		public void SavePage()
		{
			// Button setup happens on every save, including the first request; the field copying
			// below runs only on postback.
			InitializeButtonProperties();
			if(IsPostBack)
			{
			    string strTemp = "";
				m_intAfterRunning = ctrlAfterRunOptions.AfterRunning;
				strTemp = ctrlAfterRunOptions.MaxRestartDeferral;
				strTemp = strTemp.Trim();
				// A blank or whitespace-only deferral becomes "0"; for example, "  " trims to ""
				// and stores 0, while " 15 " trims to "15" and stores 15.
				if(strTemp == "")
				{
					strTemp = "0";
				}
				if(strTemp != null)
				{
					// Non-numeric input is reduced to zero, whether or not the choice is a forced
					// restart.
					if((ctrlAfterRunOptions.AfterRunningValue != ((int)AfterRunClass.PromptUserToRestart).ToString())  && !NS.Utilities.StringUtils.IsNumeric(strTemp))
					{
						m_intMaxRestartDeferral = 0;
					}
					else
					{
						m_intMaxRestartDeferral = NS.Utilities.StringUtils.IsNumeric(strTemp) ? int.Parse(strTemp) : 0;
					}
				}
				if(ctrlAfterRunOptions.ForceQuit)
				{
					m_boolForceQuit = true;
				}
				else
				{
					m_boolForceQuit = false;
				}
				// After the branch above, m_boolForceQuit simply equals the control's ForceQuit
				// value.
				m_boolForceQuit = ctrlAfterRunOptions.ForceQuit;
	
				m_strRunWithRights = ctrlProgramExecutionEnvironment.RunWithRights;
				m_strProgramCanRun = ctrlProgramExecutionEnvironment.ProgramCanRun;
	
				// When the rights are not a specified user, the stored credentials are cleared so
				// no earlier user name or password is kept.
				if(ctrlProgramExecutionEnvironment.RunWithRights == ((int)RunWithRightsTypes.SpecifiedUser).ToString())
				{
					strTemp = ctrlProgramExecutionEnvironment.UserDomain;
					if(strTemp != null)
					{
						m_strUserDomain = strTemp;
					}
					m_strUserName = ctrlProgramExecutionEnvironment.ctlUserPassword.User;
					m_strPassword = ctrlProgramExecutionEnvironment.ctlUserPassword.Password;
					m_strConfirmPassword  = ctrlProgramExecutionEnvironment.ctlUserPassword.ConfirmPassword;
				}
				else
				{
					m_strUserDomain = "";	
					m_strUserName = "";			
					m_strPassword = "";			
					m_strConfirmPassword  = "";
				}

				// The index and the item's value are both kept: the index restores the dropdown
				// selection, and the value is the WindowStates number.
				m_intStartingWindow = ddStartingWindow.SelectedIndex;
                m_intStartingWindowValue = int.Parse(ddStartingWindow.SelectedItem.Value.ToString());

				m_strEstDiskSpace = ctrlProgramExecutionProperty.EstDiskSpace;
				m_strEstRunTime = ctrlProgramExecutionProperty.EstRunTime;
				m_strTerminateAfter = ctrlProgramExecutionProperty.TerminateAfter;
			}
		}
		#endregion

		protected bool OnWizardNext()
		{
			// Messages from an earlier attempt are cleared first, so only this validation's errors
			// are shown.
			ClearMessages();
			return DoValidations();
		}

		private bool DoValidations()
		{
			// Both controls add their errors to one shared collection; each message is shown as a
			// critical error, and false is returned if there is any message.
			StringCollection scmsgs = new StringCollection();
			ctrlProgramExecutionEnvironment.Validate(scmsgs);
			ctrlProgramExecutionProperty.Validate(scmsgs);
			if( scmsgs.Count > 0 )
			{
				foreach( string msg in scmsgs )
				{
					AddMessage( msg, MessageType.CriticalError );
				}
				ShowMessages();
				return false;
			}
			return true;
		}
		private void SetupDDLBs()
		{
			ctrlAfterRunOptions.SetupDDLBs();
			// Clearing first keeps the four items from being added twice; their order (Hidden,
			// Normal, Minimized, Maximized) is the index mapping that m_intStartingWindow depends
			// on.
			ddStartingWindow.Items.Clear();
			ddStartingWindow.Items.Add( new ListItem( wizSVProgramResMgr.GetString("Hidden"), ((int)WindowStates.HiddenState).ToString() ) );
			ddStartingWindow.Items.Add( new ListItem( wizSVProgramResMgr.GetString("Normal"), ((int)WindowStates.Normal).ToString() ) );
			ddStartingWindow.Items.Add( new ListItem( wizSVProgramResMgr.GetString("Minimized"), ((int)WindowStates.Minimized).ToString() ) );
			ddStartingWindow.Items.Add( new ListItem( wizSVProgramResMgr.GetString("Maximized"), ((int)WindowStates.Maximized).ToString() ) );
		}	
		
		private void InitializeButtonProperties()
		{
			// All three navigation buttons post back, and Back and Next also name client handlers,
			// OnWizardBack and OnWizardNext, which run in the browser.
			WizardNext.RequiresPostBack=true;
			WizardBack.RequiresPostBack=true;
			WizardFinish.RequiresPostBack=true;
			WizardBack.OnClientClick = "OnWizardBack";
			WizardNext.OnClientClick = "OnWizardNext";
			WizardFinish.InnerHTML = wizSVProgramResMgr.GetString( "Finish" );
			// Finish is enabled only when the collection-schedule page has at least one source
			// collection GUID; reading it through the accessor loads that page on first use.
			if( CollectionSchedulePage.SourceCollectionGUID.Count > 0 )
			{ 
				WizardFinish.Enabled = true;
			}
			else
			{
				WizardFinish.Enabled = false;
			}

			ParentWebWizard.WizardSubTitle = wizSVProgramResMgr.GetString( "WizardSubTitle" );
			ParentWebWizard.WizardTitle = wizSVProgramResMgr.GetString( "WizardTitle" );
			// Advanced mode uses its own progress format string, separate from the one for
			// standard new-package mode.
			if(ParentWebWizard.WizardMode == WizardMode.Advanced)
				ParentWebWizard.ProgressDisplayFormat = wizSVProgramResMgr.GetString( "lblProgressFormatNewPackageForAdvMode" );
			else
				ParentWebWizard.ProgressDisplayFormat = wizSVProgramResMgr.GetString( "lblProgressFormatNewPackage" );
			WizardBack.InnerHTML = wizSVProgramResMgr.GetString( "Back" );
			WizardCancel.InnerHTML = wizSVProgramResMgr.GetString( "Cancel" );
			WizardFinish.InnerHTML = wizSVProgramResMgr.GetString( "Finish" );
			WizardNext.InnerHTML = wizSVProgramResMgr.GetString( "Next" ); 
		}

   
	}
}
