using System;
using System.Data;
using System.Drawing;
using System.Text;
using System.Resources;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.IO;
using System.Collections.Specialized;
using System.Security.Principal;
using Brareza.NS.Logging;
using Brareza.Common;
using Microsoft.Win32;

// import classes in whc objects
using Brareza.NS.UI;
using Brareza.NS.StandardItems.SoftwareDelivery;
using Brareza.NS.StandardItems;

// import classes resource(s)
using Brareza.SV.Resources;
using Brareza.NS.Utilities;
using Brareza.SV;
using Brareza.NS.Exceptions;

namespace Brareza.SV.Web.Controls
{
    /// <summary>
    ///		Summary description for pkgSourceLocationPurgingOption.
    /// </summary>
    public class ctrlPackageSourceLocationPurgingOption : System.Web.UI.UserControl
	{

		#region Controls defined

        protected HtmlInputHidden hidPkgValue;
        protected HtmlInputHidden tbServerHostName;
        protected Label lblPDM;
        protected DropDownList ddPDM;
        protected Panel pnlDistribution;
        protected Label lblPackageLocation;
        protected TextBox tbPackageLocation;
        protected Label lblPackageDirectory;
        protected TextBox tbPackageDirectory;
        protected Panel pnlSize_Local;
        protected Label lblDlRemoveTime;
        protected DropDownList ddRemoveTime;
        protected HtmlInputHidden hidPackageSource;
        protected ImageButton ImageButton1;
        protected HtmlGenericControl spBrowse;
        protected HtmlGenericControl spBrowsePkgDir;
        protected Label lblApplySettings;
        protected Label lblArchiveFileHeading;
        protected LinkButton lbtnPackageInfo;
        protected HtmlTableRow pnlApp_info;
        protected HtmlInputHidden hidInstallerNotFound;
        protected Brareza.NS.UI.Controls.ErrorCtrl m_ErrCtrl;

		#endregion

        #region member variables

        protected bool m_IsAnyFileHidden;                       //Says whether any of the package files should be hidden
        protected string m_strEditPageName;                     // represents the EditPageName, maintained to differtiate between SV Package

        public bool PackageInfoClicked
        {
            get { return m_boolPackageInfoClicked; }
        }
        protected String m_HiddenFilesXmlData;
        protected ResourceManager m_resMgr = new ResourceManagerEx(typeof(ctrlPackageSourceLocationPurgingOption));

        protected bool m_boolAnyError;
        public bool m_boolLocationChange; // Set if the location has changed.

        #endregion

        protected System.Web.UI.HtmlControls.HtmlInputHidden hidPackageGuid;
        /// <summary>
        /// -1 stands for a size that has not been set.
        /// </summary>
        protected double m_packageSize = -1;

        protected System.Data.DataTable m_dtPackageInstaller;
        private Brareza.NS.UI.Controls.WizardMode m_wizMode = Brareza.NS.UI.Controls.WizardMode.Simple;

        // Stores the parameters of the BO package.
        protected System.Web.UI.HtmlControls.HtmlInputHidden hidPackageSettings;
        protected Brareza.SV.Constants.UIMode m_PackageUIMode;

        /// <summary>
        /// Returns/Sets the UIMode of the package.
        /// </summary>
        public Brareza.SV.Constants.UIMode PackageUIMode
        {
            get
            {
                return m_PackageUIMode;
            }

            set
            {
                m_PackageUIMode = value;
            }
        }

        protected HtmlInputHidden hidAccessKey;
        protected bool m_boolPackageInfoClicked;
        protected Brareza.SV.Constants.Platforms m_Platforms;

        /// <summary>
        /// Returns/Sets the Platform of the control.
        /// </summary>
        public Brareza.SV.Constants.Platforms Platform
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

        /// <summary>
        /// Returns/Sets the EditPageName, maintained to differtiate between SV Package
        /// </summary>
        public string EditPageName
        {
            get
            {
                return m_strEditPageName;
            }
            set
            {
                m_strEditPageName = value;
            }
        }

        /// <summary>
        /// Returns/Sets the physical path of the package relative to either local or UNC.
        /// </summary>
        public string PackageLocation
        {
            get { return tbPackageLocation.Text; }
            set { tbPackageLocation.Text = value; }
        }

        public string PackageLocationClientID
        {
            get { return tbPackageLocation.ClientID; }
        }

        /// <summary>
        /// Returns/Sets the source directory of the package contents.
        /// </summary>
        public string PackageDirectory
        {
            get { return tbPackageDirectory.Text; }
            set { tbPackageDirectory.Text = value; }
        }

        /// <summary>
        /// Returns/Sets the size of the package.
        /// </summary>
        public double PackageSize
        {
            get { return m_packageSize; }
            set { m_packageSize = value; }
        }

        /// <summary>
        /// Returns/Sets whether any of the files of package should be hidden or not.
        /// </summary>
        public bool IsAnyFileHidden
        {
            get { return m_IsAnyFileHidden; }
            set { m_IsAnyFileHidden = value; }
        }

        /// <summary>
        /// Returns/Sets hidden files xml data in case of package's import.
        /// </summary>
        public string HiddenFilesXmlData
        {
            get { return m_HiddenFilesXmlData; }
            set { m_HiddenFilesXmlData = value; }
        }

        public Brareza.NS.UI.Controls.WizardMode WizMode
        {
            get { return m_wizMode; }
            set { m_wizMode = value; }
        }
       
        /// <summary>
        /// Returns/Sets the location from where the package is to be downloaded by the client machine.
        /// </summary>
        public string PackageSourceLocation
        {
            get { return ddPDM.SelectedItem.Value; }
            set
            {
                // The setter can run before SetLocalisedStrings has filled the list. Populating
                // first makes FindByValue able to match.
                if (this.ddPDM.Items.Count == 0)
                    PopulatePackageSource();

                // A value with no matching item leaves the current selection as it was.
                ListItem li = ddPDM.Items.FindByValue(value);
                if (li != null)
                    ddPDM.SelectedIndex = ddPDM.Items.IndexOf(li);

                // The client script reads the selected index from this hidden field, so it must be
                // refreshed whenever the selection is set.
                hidPackageSource.Value = this.ddPDM.SelectedIndex.ToString();
            }
        }

        /// <summary>
        /// Returns/Sets the time for which a distributed package is retained on a client machine if not accessed.
        /// </summary>
        public string PackageRemove
        {
            get { return ddRemoveTime.SelectedItem.Value.ToString(); }
            set 
            {
                if (this.ddRemoveTime.Items.Count == 0)
                    PopulateRemoveTime();

                // An unmatched value keeps the previous selection and does not raise an error.
                ListItem li = ddRemoveTime.Items.FindByValue(value);
                if (li != null)
                    ddRemoveTime.SelectedIndex = ddRemoveTime.Items.IndexOf(li);
            }
        }

        /// <summary>
        /// Sets the text corresponding to the label containing the package location.
        /// </summary>
        public string lblPackageLocationText
        {
            set { lblPackageLocation.Text = value; }
        }
        /// <summary>
        /// Sets the text correspoding to the package directory.
        /// </summary>
        public string lblPackageDirectoryText
        {
            set { lblPackageDirectory.Text = value; }
        }
        /// <summary>
        /// Sets the text corresponding to the package source local\unc\URL selection dropdown control.
        /// </summary>
        public string lblPackageDropdownText
        {
            set { lblPDM.Text = value; }
        }
        /// <summary>
        /// Sets the text corresponding to the storage time of package on a client machine.
        /// </summary>
        public string lblRemoveTimeDropdownText
        {
            set { lblDlRemoveTime.Text = value; }
        }
        
        /// <summary>
        /// This property determines if the package URL i.e. PackageLocation\PackageDirectory has been changed by \
        ///  the user or not. This we are doing since the location determines if the package is a VSP or VSS 
        /// </summary>

        public bool IsPackageLocationChange
        {
            get { return m_boolLocationChange;  }
            set { m_boolLocationChange = value;  }
        }

        // Variables added for Import VSS.

        /// <summary>
        /// Gets/Sets the text corresponding to the installer information of the package.
        /// </summary>
        public string PackageInstInfo
        {
            get{
                return lbtnPackageInfo.Text;
            }

            set{
                this.lbtnPackageInfo.Text = value;
            }
        }

        /// <summary>
        /// Gets/Sets the translated string of the Installer not found.
        /// </summary>
        public string InstallerNotFound
        {
            get { return hidInstallerNotFound.Value; }
            set { hidInstallerNotFound.Value = value; }
        }

        /// <summary>
        /// Gets/Sets the package installers.
        /// </summary>
        public DataTable PkgInstallerDatatable
        {
            get{
                return m_dtPackageInstaller;
            }

            set{
                m_dtPackageInstaller = value;
            }

        }

        /// <summary>
        /// Gets/Sets the Package Guid.
        /// </summary>
        public string packageGuid
        {
            get{
              return  hidPackageGuid.Value;
            }
           
            set{
                this.hidPackageGuid.Value = value;
            }
        }
        
        #region Methods

        /// <summary>
        /// Initializes the Page object
        /// </summary>
        private void Page_Load(object sender, System.EventArgs e)
        {
            // Labels, list contents and size are set only on the first request. Later posts rely
            // on view state to keep them.
            if (!Page.IsPostBack)
            {
                SetLocalisedStrings();
                GetPkgSize();
            }

            // This is refreshed on every request so the client script always sees the current
            // server name.
            this.tbServerHostName.Value = Server.MachineName; 
        }
        /// <summary>
        /// Registers the client code on the server needed for the pkgSourceLocationPurgingOption control.
        /// </summary>
        private void Page_PreRender(object sender, System.EventArgs e)
        {
            RegisterClientScript();

            // PackageSourceLocation is the numeric string of a SourceType, which Enum.Parse
            // accepts. An item value outside the enum would still parse, as a number.
            SourceType pkgSource = (SourceType)Enum.Parse(typeof(SourceType), PackageSourceLocation);

            if (pkgSource == SourceType.Local || pkgSource == SourceType.Unc)
            { 
                // AutoPostBack is wanted only when creating a new package, so edits and other
                // wizard modes do not post back on every change.
                if (this.PackageUIMode == Brareza.SV.Constants.UIMode.Create && this.WizMode == Brareza.NS.UI.Controls.WizardMode.Simple)
                {
                    //Enabling AutoPostBack on PackageLocation textBox to adjust the UI if TextChanged occurs. Enabling of this property
                    //should take place as soon as the wizard is loaded (like an OnLoad) else the Location's textchanged event won't be fired.
                    tbPackageLocation.AutoPostBack = true;
                }
            }

            if (pkgSource == SourceType.Url && this.PackageUIMode == Brareza.SV.Constants.UIMode.Create && this.WizMode == Brareza.NS.UI.Controls.WizardMode.Simple)
            {
                // For a Url source the directory box drives the postback instead of the location
                // box.
                this.tbPackageDirectory.AutoPostBack = true;
            } 
        }
        /// <summary>
        /// Called when the text has changed in the package location textbox.
        /// </summary>
        private void tbPackageLocation_TextChanged(object sender, System.EventArgs e)
        {
            this.m_boolLocationChange = true;

            // The host page must be wizSVPackage in Create mode and SVPackageUI otherwise. Any
            // other page makes these casts throw.
            if (PackageUIMode == Brareza.SV.Constants.UIMode.Create) 
            {
                //Collapsing the FSL and Package UI in case of Create mode.
                ((Brareza.SV.Web.Wizard.wizSVPackage)this.Page).FSLFileChanged = true;
            }
            else 
            {
                ((SVPackageUI) this.Page).FSLFileChanged = true;
            }
            
            // Must run after the location flag and FSLFileChanged are set.
            GetPkgInfo();
        }
        /// <summary>
        /// Called when the text has been changed in the package directory textbox.
        /// </summary>
        private void tbPackageDirectory_TextChanged(object sender, System.EventArgs e)
        {
            if (PackageUIMode == Brareza.SV.Constants.UIMode.Create)
            {
                //Collapsing the FSL and Package UI in case of Create mode.
                ((Brareza.SV.Web.Wizard.wizSVPackage)this.Page).FSLFileChanged = true;
            }
            else 
            {
                ((SVPackageUI) this.Page).FSLFileChanged = true;
            }

            // The directory handler marks the location as changed as well, since either field
            // decides the package kind.
            m_boolLocationChange = true;
            GetPkgInfo();
        }
        /// <summary>
        /// Called when the package installer link button is clicked.
        /// </summary>
        private void lbtnPackageInfo_Click(object sender, System.EventArgs e)
        {
            // The installer table is handed to the client-side installer page through session
            // state under this key.
            Session["dtPkgApp"] = this.PkgInstallerDatatable;
            ViewState["Select"] = "Installer";

            SourceType pkgSource = (SourceType)Enum.Parse(typeof(SourceType), PackageSourceLocation);
            
            if (pkgSource == SourceType.Url)
                this.PackageDirectory.Replace(@"\", @"\\");
            else
                this.PackageLocation.Replace(@"\", @"\\");

            // The startup script opens the installer view once this response loads in the browser.
            Page.RegisterStartupScript("CallPkgInstaller", "<script language='javascript'>OnInstallerLinkClick();</script>");
        }

		#region overridden function
		/// <summary>
		/// An event handler to be called when the Init event of the pkgSourceLocationPurgingOption is fired. Gathers resources then
		/// calls the initialization code in InitializeComponent()
		/// </summary>
		protected override void OnInit(EventArgs e)
		{   
			// the default code: All handlers are defined in InitializeComponent
			InitializeComponent();

			// Handlers are wired before the base Init so they are attached before Load and
			// PreRender fire.
			base.OnInit(e);
		}

		
		/// <summary>
		/// Prepares the Event Handler function which will be called by the infrastructure on occ. of events
		/// </summary>
		private void InitializeComponent()
		{   
			// Setup Event handler on Buttons
			this.tbPackageLocation.TextChanged  +=	new System.EventHandler(this.tbPackageLocation_TextChanged);		
			this.tbPackageDirectory.TextChanged +=	new System.EventHandler(this.tbPackageDirectory_TextChanged);
			this.lbtnPackageInfo.Click += new System.EventHandler(this.lbtnPackageInfo_Click);

			// Setup Event Handler on Page
			this.Load		+= new System.EventHandler(this.Page_Load);
			this.PreRender  += new System.EventHandler(this.Page_PreRender);
	
		}
		#endregion
		#endregion

        private void GetPkgInfo()
        {
        }

        private void SetLocalisedStrings()
        {
            lblArchiveFileHeading.Text = m_resMgr.GetString("lblArchiveFileHeading") ;
            this.lblPackageLocation.Text = m_resMgr.GetString("SVPackageLocation");
            this.lblPDM.Text = m_resMgr.GetString("SVPackageSource");
            this.lblDlRemoveTime.Text = m_resMgr.GetString("lblDlRemoveTime");
            this.lblPackageDirectory.Text = m_resMgr.GetString("lblPackageDirectory");
            this.lblApplySettings.Text = m_resMgr.GetString("lblApplySettings");
            // Access keys come from the localised label text, so they must be set after the
            // labels. The drop-down gets its key as a raw attribute.
            this.ddPDM.Attributes.Add("accesskey", UIUtilities.GetAccessKey(lblPDM.Text));
            this.ddRemoveTime.AccessKey = UIUtilities.GetAccessKey(lblDlRemoveTime.Text);
            this.tbPackageLocation.AccessKey = UIUtilities.GetAccessKey(lblPackageLocation.Text);
            this.tbPackageDirectory.AccessKey = UIUtilities.GetAccessKey(lblPackageDirectory.Text);
            this.tbPackageLocation.ToolTip = m_resMgr.GetString("PackageLocation");

            // Lists are filled only when empty, so values set earlier through the property setters
            // keep their selection.
            if (this.ddPDM.Items.Count == 0)
                PopulatePackageSource();

            if (this.ddRemoveTime.Items.Count == 0)
                PopulateRemoveTime();

            // The retention choice is hidden while a new package is created and stays with
            // whatever default is selected.
            if (this.PackageUIMode == Brareza.SV.Constants.UIMode.Create && this.WizMode == Brareza.NS.UI.Controls.WizardMode.Simple)
            {
                this.lblDlRemoveTime.Visible = false;
                this.ddRemoveTime.Visible = false;
            }
        }

        /// <summary>
        ///  This function registers the needed script files which will be used for viewing/hiding info in the grid.
        /// </summary>
        private void RegisterClientScript()
        {

            // UpdatePackageUI runs at load and again on every source change, keeping the client
            // view in step with the drop-down.
            Page.RegisterStartupScript("Test", "<script>UpdatePackageUI();</script>");

            ddPDM.Attributes.Add("onchange", "UpdatePackageUI();");
            this.tbPackageDirectory.Attributes.Add("onchange", "ValidatePkgDir();");

            //Registering the click event on the span (i.e. the browse button)
            // call javascript functions which will open the pkgAppFilesSource.aspx e.g. spBrowse => call OnBrowse('spBrowse');
            spBrowse.Attributes.Add("onclick","OnBrowse('spBrowse');");
            spBrowsePkgDir.Attributes.Add("onclick","OnBrowse('spBrowse1');");

            // Without write permission in Edit mode, the later Add overrides the earlier handler,
            // so the browse spans do nothing. This assumes the page is SVPackageUI.
            if(PackageUIMode == Brareza.SV.Constants.UIMode.Edit && !((SVPackageUI)this.Page).HaveWritePermission)
            {
                spBrowse.Attributes.Add("onclick","return false;");
                this.spBrowsePkgDir.Attributes.Add("onclick", "return false;");
            }
        }

        /// <summary>
        /// Populates the dropdown containing the different sources for package i.e. Local/Unc/Url or Empty.
        /// </summary>
        private void PopulatePackageSource()
        {
            this.ddPDM.Items.Clear();
            // The order of these items is relied on by index in both Validate overloads. Item
            // values are the numeric enum values as strings, which Enum.Parse turns back into
            // SourceType elsewhere.
            this.ddPDM.Items.Add(new ListItem(m_resMgr.GetString("mnuSourceEmpty"), ((int)(SourceType.Empty)).ToString()));
            this.ddPDM.Items.Add(new ListItem(m_resMgr.GetString("mnuSourceLocal"), ((int)(SourceType.Local)).ToString()));
            this.ddPDM.Items.Add(new ListItem(m_resMgr.GetString("mnuSourceUnc"), ((int)(SourceType.Unc)).ToString()));
            this.ddPDM.Items.Add(new ListItem(m_resMgr.GetString("mnuSourceUrl"), ((int)(SourceType.Url)).ToString()));
        }

        /// <summary>
        /// Populates the dropdown containing the different choices for time values.
        /// </summary>
        private void PopulateRemoveTime()
        {
            this.ddRemoveTime.Items.Clear();
            // Values are minutes. -1 means keep forever and 0 means remove at once. 1440 is 24 *
            // 60, so 2880 and 4320 are 2 and 3 days.
            this.ddRemoveTime.Items.Add(new ListItem(m_resMgr.GetString("mnuForever"),"-1"));
            this.ddRemoveTime.Items.Add(new ListItem(m_resMgr.GetString("mnu0Days"),"0"));
            this.ddRemoveTime.Items.Add(new ListItem(m_resMgr.GetString("mnu1Day"),"1440"));
            this.ddRemoveTime.Items.Add(new ListItem(m_resMgr.GetString("mnu2Days"),"2880"));
            this.ddRemoveTime.Items.Add(new ListItem(m_resMgr.GetString("mnu3Days"),"4320"));
            // 10080 is 7 * 1440 (one week) and 20160 is two weeks. 43200 is 30 days and 525600 is
            // 365 days.
            this.ddRemoveTime.Items.Add(new ListItem(m_resMgr.GetString("mnu1Week"),"10080"));
            this.ddRemoveTime.Items.Add(new ListItem(m_resMgr.GetString("mnu2Weeks"),"20160"));
            this.ddRemoveTime.Items.Add(new ListItem(m_resMgr.GetString("mnu1Month"),"43200"));
            this.ddRemoveTime.Items.Add(new ListItem(m_resMgr.GetString("mnu1Year"),"525600"));
        }


        // This functions updates the UI enablement or disablement.
        private void UpdateUIforInstaller(bool bEnable)
        {
            try
            {
                SourceType packageSource = (SourceType)Enum.Parse(typeof(SourceType), PackageSourceLocation);

                // When both paths are blank the link shows the Settings text and stays disabled
                // whatever bEnable is.
                if (PackageLocation != "" || PackageDirectory != "")
                {
                    if (bEnable)
                        lbtnPackageInfo.Enabled = true;
                    else
                        lbtnPackageInfo.Enabled = false;
                }
                else
                {
                    // If no source is selected while showing the settings.
                    lbtnPackageInfo.Text = m_resMgr.GetString("Settings").Trim();
                    lbtnPackageInfo.Enabled = false;
                }
            }
            catch (Exception exUIforInstaller)
            {
                // Failures are only logged, leaving the link in its prior state.
                EventLog.ReportError("Fail to get installer" + exUIforInstaller.ToString(), "pkgPackage:UpdateUIforInstaller");
            }
        }

        /// <summary>
        ///  This function gets the Package Size only.
        /// </summary>
        public void GetPkgSize()
        {
            string msg = string.Empty;
            m_boolAnyError = false;

            try
            {
                IsAnyFileHidden = false;    //default no
                SourceType selectedItem;
                selectedItem = (SourceType)System.Enum.Parse(typeof(SourceType), ddPDM.SelectedValue);

                // With the zero-valued source or a blank location the size panel is hidden and no
                // size message is produced. For Url, the directory must also be non-blank.
                if ((selectedItem == 0) || (tbPackageLocation.Text.Trim().Length <= 0))
                {
                    pnlSize_Local.Visible = false;
                    return;
                }
                else if ((selectedItem == SourceType.Url) && (tbPackageDirectory.Text.Trim().Length <= 0))
                {
                    pnlSize_Local.Visible = false;
                    return;
                }
                else
                    pnlSize_Local.Visible = true;

                // 102400 is 100 * 1024, so PackageSize is compared in kilobytes. The message is
                // only queued here and shown below.
                if (PackageSize > 102400) // if size more than 100 MB
                    msg = m_resMgr.GetString("errPackageSize");
            }
            catch (Exception ex)
            {
                // Errors are logged and swallowed, so the page still renders without the size
                // panel state being updated.
                EventLog.ReportError("Failed to get SVS package size for " + PackageLocation + ", error:" + ex.ToString(), "pkgPackage:Page_Load");
            }

            // The size message only reaches the user when the host page is SVPackageUI, because
            // the cast assumes that page type.
            if (msg != string.Empty && EditPageName == "SVPackageUI")
              ((SVPackageUI)this.Page).ErrorControl.StatusMessages.Add(msg);

        }

        /// <summary>
        ///  This function validates the inputs of package location and package directory.
        /// </summary>
        public bool Validate(StringCollection collErr)
        {
            System.Uri pkgLocation = null;

            // Indices 1, 2 and 3 are Local, Unc and Url, in the order PopulatePackageSource adds
            // them, with Empty at 0. Reordering that list changes which checks run here and in
            // Validate().
            if (ddPDM.SelectedIndex == 1 || ddPDM.SelectedIndex == 2 || ddPDM.SelectedIndex == 3)
            {
                if (tbPackageLocation.Text.Trim().Length <= 0)
                    collErr.Add(string.Format(m_resMgr.GetString("errEmptyField"), m_resMgr.GetString("lblPackageLocation")));

                try
                {
                    pkgLocation = new System.Uri(tbPackageLocation.Text.Trim());
                }
                catch (Exception)
                {
                    collErr.Add(m_resMgr.GetString("errInvalidPath"));
                }
            }

            System.Uri dirLocation = null;
            if (3 == ddPDM.SelectedIndex)
            {
                if (tbPackageDirectory.Text.Trim().Length <= 0)
                    collErr.Add(string.Format(m_resMgr.GetString("errEmptyField"), m_resMgr.GetString("lblPackageDirectory")));

                // The client script writes "false" here when it judges the directory invalid.
                if (hidPkgValue.Value.Trim().Equals("false"))
                    collErr.Add(m_resMgr.GetString("errInvalidDirectoryPath"));

                try
                {
                    dirLocation = new System.Uri(tbPackageDirectory.Text.Trim());
                }
                catch (Exception)
                {
                    collErr.Add(m_resMgr.GetString("errInvalidDirectoryPath"));
                }
            }

            // Format errors return before any credentials are read or impersonation is started.
            if (collErr.Count > 0)
            {
                this.m_boolAnyError = true;
                return false;
            }

            bool boolProcessIsAdmin = false;
            string strPackageUserName = null;
            string strPackageUserPassword = null;
            string strPackageUserDomain = null;

            // The package service account is used for the file checks. When the process already
            // runs as admin, no impersonation happens and the process identity is used.
            SWDSupport.GetPackageAccessCredentials(out strPackageUserName, out strPackageUserPassword, out strPackageUserDomain, out boolProcessIsAdmin);
            ImpersonationContext imp = null;

            try 
            {
                if (!boolProcessIsAdmin)
                {
                    imp = Impersonate.ImpersonateUser(strPackageUserName, strPackageUserPassword, strPackageUserDomain);
                }

                // Here Local and Url failures throw rather than being added to collErr, while a
                // Unc failure is collected.
                if (1 == ddPDM.SelectedIndex)
                {
                    if (!pkgLocation.IsFile || pkgLocation.IsUnc)
                        throw new Brareza.NS.Exceptions.BrireRenException(m_resMgr.GetString("errLocalOnly"));


                    //Get the directory path of the package location
                    string strDirPath  = tbPackageLocation.Text.Trim();
                    DirectoryInfo dirPath = new DirectoryInfo(strDirPath);
                    // The drive type result is not examined in this overload.
                    NativeWrapper.GetDriveType(dirPath.Root.Name);
                }
                else if (2 == ddPDM.SelectedIndex)
                {
                    if (!pkgLocation.IsUnc)
                    {
                        collErr.Add(m_resMgr.GetString("errUncOnly"));
                    }

                }
                else if (3 == ddPDM.SelectedIndex)
                {
                    if (!dirLocation.IsUnc)
                        throw new Brareza.NS.Exceptions.BrireRenException(m_resMgr.GetString("errUrlOnly"));
                }
            }
            finally 
            {
                // Disposing the context ends the impersonation even when a check throws, so later
                // code does not run as the package account.
                if (imp != null) 
                {
                    imp.Dispose();
                }
            }
            
            if (collErr.Count == 0)
            {
                this.m_boolAnyError = false;
                return true;
            }
            else
            {
                this.m_boolAnyError = true;
                return false;
            }
        }

        /// <summary>
        ///  This function validates the inputs of package location and package directory.
        ///  Throws exception if any invalid input
        /// </summary>
        public void Validate()
        {
            System.Uri pkgLocation = null;
            System.Uri dirLocation = null;
            // This overload reports the first problem as an BrireRenException instead of collecting
            // messages.
            if (1 == ddPDM.SelectedIndex || 2 == ddPDM.SelectedIndex)
            {
                if (tbPackageLocation.Text.Trim().Length <= 0)
                    throw new Brareza.NS.Exceptions.BrireRenException(string.Format(m_resMgr.GetString("errEmptyField"), m_resMgr.GetString("lblPackageLocation")));

                System.IO.FileInfo fInfo;
                try
                {
                    fInfo = new System.IO.FileInfo(tbPackageLocation.Text.Trim());
                }
                catch (Exception ex)
                {
                    EventLog.ReportError(ex.Message);
                    throw new Brareza.NS.Exceptions.BrireRenException(m_resMgr.GetString("errInvalidPath"));
                }
                // Only .vsa files are accepted, compared case-insensitively.
                if (fInfo.Extension.ToLower() != ".vsa")
                {
                    throw new Brareza.NS.Exceptions.BrireRenException(m_resMgr.GetString("PleaseSelectVSAFile"));
                }

                try
                {
                    pkgLocation = new System.Uri(tbPackageLocation.Text.Trim());
                }
                catch (Exception)
                {
                    throw new Brareza.NS.Exceptions.BrireRenException(m_resMgr.GetString("errInvalidPath"));
                }
            }

            if (3 == ddPDM.SelectedIndex)
            {
                if (tbPackageDirectory.Text.Trim().Length <= 0)
                    throw new Brareza.NS.Exceptions.BrireRenException(string.Format(m_resMgr.GetString("errEmptyField"),"Package Directory"));
                
                System.IO.FileInfo fInfo;
                try
                {
                    fInfo = new System.IO.FileInfo(tbPackageDirectory.Text.Trim());
                }
                catch (Exception ex)
                {
                    EventLog.ReportError(ex.Message);
                    throw new Brareza.NS.Exceptions.BrireRenException(m_resMgr.GetString("errInvalidPath"));
                }
                if (fInfo.Extension.ToLower() != ".vsa")
                {
                    throw new Brareza.NS.Exceptions.BrireRenException(m_resMgr.GetString("PleaseSelectVSAFile"));
                }

                // Same client-set flag as in the collecting overload.
                if (hidPkgValue.Value.Trim().Equals("false"))
                    throw new Brareza.NS.Exceptions.BrireRenException(m_resMgr.GetString("errInvalidDirectoryPath"));
                
                try
                {
                    dirLocation = new System.Uri(tbPackageDirectory.Text.Trim());
                }
                catch (Exception)
                {
                    throw new Brareza.NS.Exceptions.BrireRenException(m_resMgr.GetString("errInvalidDirectoryPath"));
                }
            }

            bool boolProcessIsAdmin = false;
            string strPackageUserName = null;
            string strPackageUserPassword = null;
            string strPackageUserDomain = null;

            SWDSupport.GetPackageAccessCredentials(out strPackageUserName, out strPackageUserPassword, out strPackageUserDomain, out boolProcessIsAdmin);
            ImpersonationContext imp = null;

            try
            {
                if (!boolProcessIsAdmin)
                {
                    imp = Impersonate.ImpersonateUser(strPackageUserName, strPackageUserPassword, strPackageUserDomain);
                }

                if (1 == ddPDM.SelectedIndex)
                {
                    if (!pkgLocation.IsFile || pkgLocation.IsUnc)
                        throw new Brareza.NS.Exceptions.BrireRenException(m_resMgr.GetString("errLocalOnly"));


                    //Get the directory path of the package location
                    string strDirPath = GetDirPath(tbPackageLocation.Text.Trim());
                    DirectoryInfo dirPath = new DirectoryInfo(strDirPath);
                    NativeWrapper.DriveType strDrs = (NativeWrapper.DriveType)NativeWrapper.GetDriveType(dirPath.Root.Name);

                    // Only fixed drives pass. Mapped, removable or unknown drive types are
                    // rejected with the mapped-drive message.
                    if ((NativeWrapper.DriveType.Fixed == strDrs))
                    {
                        if (!dirPath.Exists)
                            throw new Brareza.NS.Exceptions.BrireRenException(m_resMgr.GetString("errSourceNotFound"));
                    }
                    else
                    {
                        throw new Brareza.NS.Exceptions.BrireRenException(m_resMgr.GetString("errMappedDriveNotAllowed"));
                    }

                    // Both the folder and the file itself must exist under the impersonated
                    // identity.
                    if (!System.IO.File.Exists(tbPackageLocation.Text.Trim()))
                    {
                        throw new Brareza.NS.Exceptions.BrireRenException(m_resMgr.GetString("errSourceNotFound"));
                    }
                }
                else if (2 == ddPDM.SelectedIndex)
                {
                    if (!pkgLocation.IsUnc)
                        throw new Brareza.NS.Exceptions.BrireRenException(m_resMgr.GetString("errUncOnly"));

                    // File and folder existence are checked under the service account, so an
                    // account without share access reports not found.
                    if (!System.IO.File.Exists(tbPackageLocation.Text.Trim()))
                    {
                        throw new Brareza.NS.Exceptions.BrireRenException(m_resMgr.GetString("errSourceNotFound"));
                    }

                    string strDirPath = GetDirPath(tbPackageLocation.Text.Trim());
                    if (!Directory.Exists(strDirPath))
                    {
                        throw new Brareza.NS.Exceptions.BrireRenException(m_resMgr.GetString("errSourceNotFound"));
                    }
                }
                else if (3 == ddPDM.SelectedIndex)
                {
                    if (!dirLocation.IsUnc)
                        throw new Brareza.NS.Exceptions.BrireRenException(m_resMgr.GetString("errUrlOnly"));

                    // The Url source must also be a UNC path to an existing file.
                    if (!System.IO.File.Exists(tbPackageDirectory.Text.Trim()))
                    {
                        throw new Brareza.NS.Exceptions.BrireRenException(m_resMgr.GetString("errSourceNotFound"));
                    }
                }
            }
            finally
            {
                if (imp != null)
                {
                    imp.Dispose();
                }
            }
        }

        /// <summary>
        /// This function is used when to Determines the dirctory location of the path
        /// </summary>
        private string GetDirPath(string strPackageLocation)
        {
            // Strips the trailing file name and keeps the directory with its final separator, so
            // "\\srv\share\app.vsa" gives "\\srv\share\". Both '\' and '/' count as separators. A
            // path with no separator reduces to an empty string, and so does empty input.
            string    strDstPath = ""; // Directory location of strPackageLocation variable
            char[]    cCharArry = strPackageLocation.Trim().ToCharArray();
            Array.Reverse(cCharArry);

            string  strReverse = new string(cCharArry);
            string  strFile = "";

            for (int intCnt = 0; intCnt < strReverse.Length; intCnt++)
            {
                if ((strReverse.Substring(intCnt, 1).ToString() == "\\") || (strReverse.Substring(intCnt, 1).ToString() == "/"))
                {
                    break;
                }
                else
                {
                    // Characters are gathered in reverse, so strFile holds the file name backwards
                    // until it is flipped again below.
                    strFile = strFile + strReverse.Substring(intCnt, 1).ToString();
                }
            }

            cCharArry = strFile.ToCharArray();
            Array.Reverse(cCharArry);

            strDstPath = new string(cCharArry);

            // Replace removes every occurrence of the file-name text from the path, not only the
            // trailing one.
            return strPackageLocation.Replace(strDstPath,"");
        }

        /// <summary>
        /// Updates the visibility of controls in case of modifies / creates package from the server
        /// </summary>
        public void UpdateUI(bool bHaveWritePermission, bool bIsReplicating)
        {
            // All inputs follow the write permission. The replication panel is shown only while
            // replicating.
            ddPDM.Enabled = bHaveWritePermission;
            ddRemoveTime.Enabled = bHaveWritePermission;
            tbPackageLocation.Enabled = bHaveWritePermission;
            tbPackageDirectory.Enabled = bHaveWritePermission;

            //Update UI for replication
            pnlDistribution.Visible = bIsReplicating;

            UpdateUIforInstaller(bHaveWritePermission);
        }


	}
}
