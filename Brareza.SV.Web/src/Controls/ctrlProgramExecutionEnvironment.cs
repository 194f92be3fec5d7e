/*
 * A user control that edits how a package's program is run: the window it starts in, the account
 * it runs under (with user name, password and domain for a chosen account) and a condition on when
 * it may run. SetupDDLBs fills the three drop-down lists from resources, and the selection setters
 * call it themselves when their list is still empty. On first load SetLocalisedStrings labels the
 * fields. At PreRender RegisterClientScript wires browser handlers that depend on PackageUIMode
 * and WizardType. The host page then checks the specified-account fields with validate, which
 * throws, or Validate, which collects messages.
 */
namespace Brareza.SV.Web.Controls
{
    using System;
    using System.Resources;
    using System.Web;
    using System.Web.SessionState;
    using System.Web.UI;
    using System.Web.UI.WebControls;

    using Brareza.NS;
    using Brareza.NS.Exceptions;
    using Brareza.NS.Logging;
    using Brareza.NS.UI;
    using Brareza.NS.UI.Controls;
    using Brareza.SV;
    using Brareza.SV.Resources;
    using Brareza.Common.UI;
    using System.Collections.Specialized;

    public class ctrlProgramExecutionEnvironment : UserControl
    {
        /// <summary>
        /// Looks up all label, menu and error text for this control, keyed by resource names such
        /// as "lblUserName" or "mnuHidden".
        /// </summary>
        protected ResourceManagerEx m_resMgr = new ResourceManagerEx(typeof(ctrlProgramExecutionEnvironment));

        #region Child Controls Declaration
        protected System.Web.UI.WebControls.Label lblRunWithRights;
        protected System.Web.UI.WebControls.DropDownList ddRunWithRights;
        protected System.Web.UI.WebControls.Label lblUserDomain;
        protected System.Web.UI.WebControls.TextBox tbUserDomain;
        protected UserPasswordCtrl ctlUserPasswordExe;
        protected System.Web.UI.WebControls.Label lblProgramCanRun;
        protected System.Web.UI.WebControls.DropDownList ddProgramCanRun;
        #endregion

        #region Will determine how this control is going to maintain pagedirty state
        /// <summary>
        /// Checked first in RegisterClientScript: Cloning wins over any WizardType and is the only
        /// mode that shows the start-window panel and marks the page dirty on changes.
        /// </summary>
        protected Brareza.SV.Constants.UIMode m_PackageUIMode;
        protected Brareza.SV.Constants.Platforms m_Platforms;
        #endregion

        protected System.Web.UI.WebControls.Panel pnlStartWindow;
        protected System.Web.UI.WebControls.Label lblStartingWindow;
        protected System.Web.UI.WebControls.DropDownList ddStartingWindow;

        /// <summary>
        /// Labels are set only on the first request; on postbacks their text comes from the
        /// controls' saved state.
        /// </summary>
        private void Page_Load(object sender, System.EventArgs e)
        {
            if(!IsPostBack)
                SetLocalisedStrings();
        }

        /// <summary>
        /// Runs at PreRender so handlers reflect PackageUIMode and WizardType as they stand after
        /// the host page's Load and event code.
        /// </summary>
        private void Page_PreRender(object sender, System.EventArgs e)
        {
            this.RegisterClientScript();
        }

        #region Properties
        public Brareza.SV.Constants.UIMode PackageUIMode
        {
            get
            {
                return this.m_PackageUIMode;
            }
            set
            {
                this.m_PackageUIMode = value;
            }
        }

        public Brareza.SV.Constants.Platforms PackagePlatforms
        {
            get
            {
                return this.m_Platforms;
            }
            set
            {
                this.m_Platforms = value;
            }
        }

        public string UserDomain
        {
            get
            {
                return this.tbUserDomain.Text;
            }
            set
            {
                this.tbUserDomain.Text = value;
            }
        }

        /// <summary>
        /// The getter returns the selected item's value, the integer of a WindowStates member as
        /// text.
        /// </summary>
        public string StartingWindow
        {
            get
            {
                return this.ddStartingWindow.SelectedValue;
            }
            set
            {
                // SetupDDLBs rebuilds all three lists, so the first setter to find its list empty
                // also fills the other two, and later setters skip it.
                if( this.ddStartingWindow.Items.Count == 0 )
                    this.SetupDDLBs();

                // An unknown value (say "99") finds no item and leaves the selection as it was,
                // with no error.
                ListItem LI = this.ddStartingWindow.Items.FindByValue( value );
                if( LI != null )
                {
                    this.ddStartingWindow.SelectedIndex = this.ddStartingWindow.Items.IndexOf( LI );
                }
            }
        }

        public string RunWithRights
        {
            get
            {
                return this.ddRunWithRights.SelectedValue;
            }
            set
            {
                if( this.ddRunWithRights.Items.Count == 0 )
                    this.SetupDDLBs();

                ListItem LI = this.ddRunWithRights.Items.FindByValue( value );
                if( LI != null )
                {
                    this.ddRunWithRights.SelectedIndex = this.ddRunWithRights.Items.IndexOf( LI );
                }
            }
        }

        public string ProgramCanRun
        {
            get
            {
                return this.ddProgramCanRun.SelectedValue;
            }
            set
            {
                if( this.ddProgramCanRun.Items.Count == 0 )
                    this.SetupDDLBs();

                ListItem LI = this.ddProgramCanRun.Items.FindByValue( value );
                if( LI != null )
                {
                    this.ddProgramCanRun.SelectedIndex = this.ddProgramCanRun.Items.IndexOf( LI );
                }
            }
        }

        /// <summary>
        /// Defaults to Edit. Any mode other than Simple or Edit, outside Cloning, gets no onchange
        /// handlers in RegisterClientScript.
        /// </summary>
        private Brareza.NS.UI.Controls.WizardMode m_wizMode = Brareza.NS.UI.Controls.WizardMode.Edit;
        public Brareza.NS.UI.Controls.WizardMode WizardType
        {
            get
            {
                return this.m_wizMode;
            }
            set
            {
                this.m_wizMode = value;
            }
        }

        /// <summary>
        /// On the first request SetLocalisedStrings runs in this control's Load and overwrites
        /// these labels, so text set earlier, such as in the page's own Load, is replaced.
        /// </summary>
        public string ConfirmPasswordLabelText
        {
            set
            {
                this.ctlUserPassword.ConfirmPasswordLabel = value;
            }
        }

        public string PasswordLabelText
        {
            set
            {
                this.ctlUserPassword.PasswordLabel = value;
            }
        }

        public string UserNameLabelText
        {
            set
            {
                this.ctlUserPassword.UserLabel = value;
            }
        }

        public string ProgramCanRunLabelText
        {
            set
            {
                this.lblProgramCanRun.Text = value;
            }
        }

        public string RunWithRightsLabelText
        {
            set
            {
                this.lblRunWithRights.Text = value;
            }
        }

        public string StartingWindowLabelText
        {
            set
            {
                this.lblStartingWindow.Text = value;
            }
        }

        public string UserDomainLabelText
        {
            set
            {
                this.lblUserDomain.Text = value;
            }
        }

        /// <summary>
        /// Every label setter, UpdateUI, SetDefaults and both validators go through this property,
        /// so replacing the control redirects all of them.
        /// </summary>
        public Brareza.NS.UI.Controls.UserPasswordCtrl ctlUserPassword
        {
            get
            {
                return this.ctlUserPasswordExe;
            }
            set
            {
                this.ctlUserPasswordExe = value;
            }
        }

        /// <summary>
        /// Gives the client ID of the password control's second child, so it depends on that
        /// control's child order.
        /// </summary>
        public string ctrlUserClientID
        {
            get
            {
                return this.ctlUserPasswordExe.Controls[1].ClientID;
            }
        }

        /// <summary>
        /// These IDs let page scripts find the rendered lists, matching the IDs used in the script
        /// RegisterClientScript builds.
        /// </summary>
        public string RunWithRightsClientID
        {
            get
            {
                return this.ddRunWithRights.ClientID;
            }
        }

        public string ProgramCanRunClientID
        {
            get
            {
                return this.ddProgramCanRun.ClientID;
            }
        }
        #endregion

        #region Web Form Designer generated code
        /// <summary>
        /// Load and PreRender handlers are hooked before base.OnInit, so both events reach
        /// Page_Load and Page_PreRender.
        /// </summary>
        override protected void OnInit(System.EventArgs e)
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
            this.Load += new System.EventHandler(this.Page_Load);
            this.PreRender += new System.EventHandler(this.Page_PreRender);
        }
        #endregion

        /// <summary>
        /// If any lookup or assignment throws, the error is logged with its message, stack trace
        /// and method name, and the labels after it stay unset.
        /// </summary>
        private void SetLocalisedStrings()
        {
            try
            {
                this.ctlUserPassword.ConfirmPasswordLabel = this.m_resMgr.GetString( "lblConfirmPassword" );
                this.ctlUserPassword.PasswordLabel = this.m_resMgr.GetString( "lblPassword" );
                this.ctlUserPassword.UserLabel = this.m_resMgr.GetString( "lblUserName" );

                this.lblProgramCanRun.Text = this.m_resMgr.GetString( "lblProgramCanRun" );
                this.lblRunWithRights.Text = this.m_resMgr.GetString( "lblRunWithRights" );
                this.lblStartingWindow.Text = this.m_resMgr.GetString( "lblStartingWindow" ); ;
                this.lblUserDomain.Text = this.m_resMgr.GetString( "lblUserDomain" );

                // Each list's access key comes from the same resource text as its label, so the
                // keyboard shortcut follows the localised caption.
                ddProgramCanRun.AccessKey = Brareza.Common.UIUtilities.GetAccessKey( this.m_resMgr.GetString( "lblProgramCanRun" ) );
                ddRunWithRights.AccessKey = Brareza.Common.UIUtilities.GetAccessKey( this.m_resMgr.GetString( "lblRunWithRights" ) );
                ddStartingWindow.AccessKey = Brareza.Common.UIUtilities.GetAccessKey( this.m_resMgr.GetString( "lblStartingWindow" ) );
            }
            catch( System.Exception ex )
            {
                Brareza.NS.Logging.EventLog.ReportError( string.Format( "{0}{1},{2}", ex.Message, ex.StackTrace, "ctrlProgramExecutionEnvironment:SetLocalisedStrings" ) ); 
            }

        }

        /// <summary>
        /// Picks one branch: Cloning first, then Simple, then Edit. The panel's visibility is set
        /// only inside a branch.
        /// </summary>
        private void RegisterClientScript()
		{
            if( PackageUIMode.Equals( Brareza.SV.Constants.UIMode.Cloning ) )
            {
                pnlStartWindow.Visible = true;

                // In Cloning every editable field flags the page dirty on change. The domain box
                // also calls KeyPress on each key.
                ddStartingWindow.Attributes.Add( "onchange", "javascript:PageDirtyCtrl_SetDirty(true);" );
                ddRunWithRights.Attributes.Add( "onchange", "javascript:PageDirtyCtrl_SetDirty(true);OnRunWithRights();" );
                tbUserDomain.Attributes.Add( "onkeypress", "KeyPress();" );
                tbUserDomain.Attributes.Add( "onchange", "javascript:PageDirtyCtrl_SetDirty(true);" );
                ddProgramCanRun.Attributes.Add( "onchange", "javascript:PageDirtyCtrl_SetDirty(true);" );
            }
            else if( WizardType.Equals( Brareza.NS.UI.Controls.WizardMode.Simple ) )
            {
                // Simple and Edit bind the same two handlers and differ only in the order the
                // attributes are added.
                pnlStartWindow.Visible = false;

                ddRunWithRights.Attributes.Add( "onchange", "javascript:OnRunWithRights();" );
                ddProgramCanRun.Attributes.Add( "onchange", "javascript:UpdateProgramCanRunUI(true);" );
            }
            else if( WizardType.Equals( Brareza.NS.UI.Controls.WizardMode.Edit ) )
            {
                pnlStartWindow.Visible = false;

                ddProgramCanRun.Attributes.Add( "onchange", "javascript:UpdateProgramCanRunUI(true);" );
                ddRunWithRights.Attributes.Add( "onchange", "javascript:OnRunWithRights();" );
            }

            System.Text.StringBuilder objBuilder = new System.Text.StringBuilder();

            // Builds a script bound to the onchange event of ddProgramCanRun. Index 1 there is the
            // second item SetupDDLBs adds, RestrictUser.
            objBuilder.AppendFormat( "<script language='javascript' for='{0}' event='onchange'>\r\n", this.ddProgramCanRun.ClientID );
            objBuilder.AppendFormat( "if( document.getElementById( '{0}' ).selectedIndex == 1 )\r\n", this.ddProgramCanRun.ClientID );
            objBuilder.Append( "{\r\n" );
            objBuilder.Append( "}\r\n" );
            objBuilder.Append( "else\r\n" );
            objBuilder.Append( "{\r\n" );
            objBuilder.Append( "}\r\n" );
            objBuilder.Append( "</script>\r\n" );

            // Scripts registered under one key are emitted once per page, so repeated PreRender
            // calls do not duplicate this block.
            this.Page.RegisterClientScriptBlock( "UIPkgCtrl2", objBuilder.ToString() );
            // OnRunWithRights runs once on page load, the same function each branch above binds to
            // the rights list's onchange.
            this.Page.RegisterStartupScript( "SetControlState", "<script>OnRunWithRights();</script>" );
        }

        /// <summary>
        /// Enables or disables the password control, the rights and window lists and the domain box
        /// together, following the single permission flag.
        /// </summary>
        public void UpdateUI( bool bHaveWritePermission )
        {
            bool bEnabled = bHaveWritePermission;
            this.ctlUserPassword.Enabled = bEnabled;
            this.ddRunWithRights.Enabled = bEnabled;
            this.ddStartingWindow.Enabled = bEnabled;
            this.tbUserDomain.Enabled = bEnabled;
        }

        /// <summary>
        /// Clears the domain and user name, then selects Normal, CurrentUser and RestrictNone.
        /// </summary>
        public void SetDefaults()
        {
            this.tbUserDomain.Text = "";
            ctlUserPassword.User = "";

            ListItem LI = null;

            // Unlike the property setters, this does not fill empty lists, so SetupDDLBs must
            // already have run or these selections are skipped.
            LI = this.ddStartingWindow.Items.FindByValue( ( (int) Brareza.SV.Constants.WindowStates.Normal ).ToString() );
            if( LI != null )
            {
                this.ddStartingWindow.SelectedIndex = this.ddStartingWindow.Items.IndexOf( LI );
            }

            LI = this.ddRunWithRights.Items.FindByValue( ( (int) Brareza.SV.Constants.RunWithRightsTypes.CurrentUser ).ToString() );
            if( LI != null )
            {
                this.ddRunWithRights.SelectedIndex = this.ddRunWithRights.Items.IndexOf( LI );
            }

            LI = this.ddProgramCanRun.Items.FindByValue( ( (int) Brareza.SV.Constants.ProgramConditionTypes.RestrictNone ).ToString() );
            if( LI != null )
            {
                this.ddProgramCanRun.SelectedIndex = this.ddProgramCanRun.Items.IndexOf( LI );
            }
        }

        /// <summary>
        /// Needs ddRunWithRights to have items, since SelectedItem would be null otherwise. Checks
        /// run only for the SpecifiedUser choice and stop at the first failure.
        /// </summary>
        public void validate()
        {
            if( this.ddRunWithRights.SelectedItem.Value == ( (int) Brareza.SV.Constants.RunWithRightsTypes.SpecifiedUser ).ToString() )
            {
                {
                    // Trimming makes a name of only spaces count as empty. The error text is
                    // errEmptyField formatted with the field's label.
                    if( this.ctlUserPassword.User.Trim().Length <= 0 )
                    {
                        throw new BrireRenException(
                            string.Format(
                                this.m_resMgr.GetString( "errEmptyField" ),
                                this.m_resMgr.GetString( "lblUserName" )
                            )
                        );
                    }

                    if( this.tbUserDomain.Text.Trim().Length <= 0 )
                    {
                        throw new BrireRenException(
                            string.Format(
                                this.m_resMgr.GetString( "errEmptyField" ),
                                this.m_resMgr.GetString( "lblUserDomain" )
                            )
                        );
                    }

                    // Comparison is exact and case-sensitive, so "Abc" and "abc" are a mismatch.
                    if( !this.ctlUserPassword.Password.Equals( this.ctlUserPassword.ConfirmPassword ) )
                    {
                        throw new BrireRenException(
                            this.m_resMgr.GetString( "errMismatchPassword" )
                        );
                    }
                }
            }
        }

        /// <summary>
        /// Applies the same three checks as validate but appends every failure to CollError, which
        /// must not be null. For example, a blank user, a blank domain and unequal passwords add
        /// three messages and return false.
        /// </summary>
        public bool Validate(StringCollection CollError)
        {
            string str_error = string.Empty;

            if( this.ddRunWithRights.SelectedItem.Value == ( (int) Brareza.SV.Constants.RunWithRightsTypes.SpecifiedUser ).ToString() )
            {
               
                {
                    if( this.ctlUserPassword.User.Trim().Length <= 0 )
                    {
                        str_error = (string.Format(
                                this.m_resMgr.GetString( "errEmptyField" ),
                                this.m_resMgr.GetString( "lblUserName" )
                            )
                        );
                        CollError.Add(str_error);
                    }

                    if( this.tbUserDomain.Text.Trim().Length <= 0 )
                    {
                        str_error = (string.Format(
                                this.m_resMgr.GetString( "errEmptyField" ),
                                this.m_resMgr.GetString( "lblUserDomain" )
                            )
                        );
                        CollError.Add(str_error);
                    }

                    if( !this.ctlUserPassword.Password.Equals( this.ctlUserPassword.ConfirmPassword ) )
                    {
                        str_error = (string.Format(
                            this.m_resMgr.GetString( "errMismatchPassword" )
                        ));
                        CollError.Add(str_error);
                    }
                }
            }

            // The result depends on the whole collection, so messages the caller added before this
            // call also make it return false.
            if( CollError.Count != 0)
            {
                return false;
            }
            else
            {
                return true;
            }
        }

        /// <summary>
        /// Clears and refills all three lists, which drops any current selections. Item values are
        /// the enum members' integers as strings, which the setters, SetDefaults and the validators
        /// match on.
        /// </summary>
        public void SetupDDLBs()
        {
            this.ddStartingWindow.Items.Clear();
            this.ddStartingWindow.Items.Add(
                new ListItem(
                    this.m_resMgr.GetString( "mnuNormal" ),
                    ( (int) Brareza.SV.Constants.WindowStates.Normal ).ToString()
                )
            );
            this.ddStartingWindow.Items.Add(
                new ListItem(
                    this.m_resMgr.GetString( "mnuHidden" ),
                    ( (int) Brareza.SV.Constants.WindowStates.HiddenState ).ToString()
                )
            );
            this.ddStartingWindow.Items.Add(
                new ListItem(
                    this.m_resMgr.GetString( "mnuMinimized" ),
                    ( (int) Brareza.SV.Constants.WindowStates.Minimized ).ToString()
                )
            );
            this.ddStartingWindow.Items.Add(
                new ListItem(
                    this.m_resMgr.GetString( "mnuMaximized" ),
                    ( (int) Brareza.SV.Constants.WindowStates.Maximized ).ToString()
                )
            );

            this.ddRunWithRights.Items.Clear();
            this.ddRunWithRights.Items.Add(
                new ListItem(
                    this.m_resMgr.GetString( "mnuSystemAcct" ),
                    ( (int) Brareza.SV.Constants.RunWithRightsTypes.System ).ToString()
                )
            );
            this.ddRunWithRights.Items.Add(
                new ListItem(
                    this.m_resMgr.GetString( "mnuCurrentAcct" ),
                    ( (int) Brareza.SV.Constants.RunWithRightsTypes.CurrentUser ).ToString()
                )
            );
            this.ddRunWithRights.Items.Add(
                new ListItem(
                    this.m_resMgr.GetString( "mnuSpecifiedAcct" ),
                    ( (int) Brareza.SV.Constants.RunWithRightsTypes.SpecifiedUser ).ToString()
                )
            );

            this.ddProgramCanRun.Items.Clear();
            // Item order fixes the indexes: RestrictNone is 0, RestrictUser 1 and RestrictNoUser
            // 2, and the client script tests index 1.
            this.ddProgramCanRun.Items.Add(
                new ListItem(
                    this.m_resMgr.GetString( "mnuRestrictNone" ),
                    ( (int) Brareza.SV.Constants.ProgramConditionTypes.RestrictNone ).ToString()
                )
            );
            this.ddProgramCanRun.Items.Add(
                new ListItem(
                    this.m_resMgr.GetString( "mnuRestrictUser" ),
                    ( (int) Brareza.SV.Constants.ProgramConditionTypes.RestrictUser ).ToString()
                )
            );
            this.ddProgramCanRun.Items.Add(
                new ListItem(
                    this.m_resMgr.GetString( "mnuRestrictNoUser" ),
                    ( (int) Brareza.SV.Constants.ProgramConditionTypes.RestrictNoUser ).ToString()
                )
            );
        }
    }
}
