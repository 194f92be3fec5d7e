namespace Brareza.SV.Web.Controls
{
    #region System

    using System;
    using System.Web;
    using System.Web.UI;
    using System.Web.UI.WebControls;
    using System.Drawing;
    using System.Collections.Specialized;
    using System.Data;
    using System.Text;
    using System.ComponentModel;
    using Brareza.NS.StandardItems.SoftwareDelivery;
    using Brareza.SV.Constants;
    using Brareza.SV.Resources;
    using Brareza.NS.UI.Controls;
    using Brareza.Common;
    using SVCCommon = Brareza.Common;

    #endregion

    /// <summary>
    ///		Summary description for ctrlPackageServer.
    /// </summary>
    public class ctrlPackageServer : System.Web.UI.UserControl
    {
        #region Resource manager

        /// <summary>
        /// Resource Controls manager instance
        /// </summary>
        protected Brareza.SV.Resources.ResourceManagerEx m_resMgr = 
            new Brareza.SV.Resources.ResourceManagerEx(typeof(ctrlPackageServer));

        #endregion

        #region Controls
		    protected System.Web.UI.WebControls.Label lblPackageServers;
		    protected System.Web.UI.WebControls.RadioButton rdAllPackageServers;
		    protected System.Web.UI.WebControls.RadioButton rdSelectedPackageServers;
		    protected System.Web.UI.WebControls.DataGrid pkgServerGrid;
        protected System.Web.UI.WebControls.Label lblPackageDestination;
        protected System.Web.UI.WebControls.TextBox tbPackageDestination;
    protected System.Web.UI.HtmlControls.HtmlGenericControl divPackageServer;

        #endregion

        #region Private variables

        /// <summary>
        /// The UI mode
        /// </summary>
        protected UIMode m_UIMode;

        /// <summary>
        /// The supported platforms
        /// </summary>
        protected Platforms m_Platforms;

        /// <summary>
        /// The package that the UI is editing/creating
        /// </summary>
        protected Brareza.SV.Resources.SVPackage m_PackageItem;

        /// <summary>
        /// The package source type to determine the HTTP or HTTPS
        /// </summary>
        protected SourceType m_PackageSourceType;

        /// <summary>
        /// The package server guids as there is a pkg available on site stuffs
        /// </summary>
        protected GuidCollection m_collPkgServer = new GuidCollection();

        /// <summary>
        /// The action triggered by click the back button of wizard, default value is false.
        /// </summary>
        protected bool m_bBackClicked = false;

        /// <summary>
        /// The page which contains this control, for onchange reflect
        /// </summary>
        protected string m_strEditPageName;

        #endregion

        #region Public properties

        /// <summary>
        /// Gets and sets the UI mode
        /// </summary>
        public UIMode UIMode 
        {
            get { return m_UIMode; }
            set { m_UIMode = value; }
        }

        /// <summary>
        /// Gets and sets the edit page name for the onchange reflect
        /// </summary>
        public string EditPageName
        {
            get { return m_strEditPageName; }
            set { m_strEditPageName = value; }
        }

        /// <summary>
        /// Gets and sets the package server Guids
        /// </summary>
        public GuidCollection SelectedPackageServerGuids
        {
            get 
            {
                // Each read rebuilds the shared collection from the grid's checkboxes, so a value
                // given to the setter is lost on the next get.
                m_collPkgServer.Clear();

                // With "all servers" chosen, this returns an empty collection even if boxes are
                // checked in the grid.
                if (SelectedPkgServers)
                {
					foreach (DataGridItem item in this.pkgServerGrid.Items)
					{
						// The checkbox must be Controls[1] of the first cell (a literal comes
						// first), and the server Guid must be the text of the fourth cell; a cell
						// that is not a Guid makes new Guid throw.
						CheckBox cb = (CheckBox)item.Cells[0].Controls[1];

						if (cb.Checked)
							m_collPkgServer.Add(new Guid(item.Cells[3].Text));
					}
                }

                return m_collPkgServer; 
            }
            set { m_collPkgServer = value; }
        }

        /// <summary>
        /// Gets and sets the package item
        /// </summary>
        public SVPackage PackageItem
        {
            get { return m_PackageItem; }
            set { m_PackageItem = value; }
        }

        /// <summary>
        /// Gets and sets the package source type, http or https
        /// </summary>
        public SourceType PackageSourceType
        {
            get { return m_PackageSourceType; }
            set { m_PackageSourceType = value; }
        }

        /// <summary>
        /// Gets and sets All Package Servers Checkbox check state
        /// </summary>
        public bool AllPkgServers
        {
            get { return rdAllPackageServers.Checked; }
            set { rdAllPackageServers.Checked = value; }
        }

        /// <summary>
        /// Gets and sets Selected Package Servers Checkbox check state
        /// </summary>
        public bool SelectedPkgServers
        {
            get { return rdSelectedPackageServers.Checked; }
            set { rdSelectedPackageServers.Checked = value; }
        }

        /// <summary>
        /// Gets and sets rdPackageDestination.
        /// </summary>
        public string PackageDestination
        {
            get { return tbPackageDestination.Text; }
            set { tbPackageDestination.Text = value; }
        }

        /// <summary>
        /// Label of PackageServer.
        /// </summary>
        public string lblPackageServersText
        {
            set{ lblPackageServers.Text = value; }
        }

        /// <summary>
        /// Named of rdAllPackageServers.
        /// </summary>
        public string rdAllPackageServersText
        {
            set { rdAllPackageServers.Text = value; }
        }
		
        /// <summary>
        /// Named of rdSelectedPackageServers
        /// </summary>
        public string rdSelectedPackageServersText
        {
            set{ rdSelectedPackageServers.Text = value; }
        }

        /// <summary>
        /// Labe of rdPackageDestination.
        /// </summary>
        public string lblPackageDestinationText
        {
            set{ lblPackageDestination.Text = value; }
        }

        /// <summary>
        /// Gets and sets whether the backbutton be clicked
        /// </summary>
        public bool BackClicked
        {
            get { return m_bBackClicked; }
            set { m_bBackClicked = value; }
        }

        #endregion

        #region Web functions

        #region Event handlers

        /// <summary>
        /// Page load event hander
        /// <param name="sender">The sender for the event</param>
        /// <param name="e">Page load event arguments</param>
        /// </summary>
        private void Page_Load(object sender, System.EventArgs e)
        {
            //
            //Set the Localised Strings
            //
            SetLocalisedStrings();

            //
            //Set PackageServers
            //
            SetPackageServer();
            // SetPackageServer reads PackageItem, so the host must assign PackageItem before this
            // control loads.
            return;
        }

        /// <summary>
        /// Page Pre-render
        /// <param name="sender">The sender for the event</param>
        /// <param name="e">Event arguments, which are null for the Page_PreRender event</param>
        /// </summary>
        private void Page_PreRender(object sender, System.EventArgs e)
        {
            //
            // Register the linked scripts if needed
            //
            RegisterClientScript();
        }
        private void rdAllPackageServers_CheckedChanged(object sender, System.EventArgs e)
        {
            // For a source type other than MANAGED, choosing "all servers" is kept. For MANAGED it
            // is changed back to selected servers and a warning is shown.
            if (this.PackageSourceType != SourceType.MANAGED)
            {
                PackageItem.AllPackageServers = true;
            }
            else
            {
                PackageItem.AllPackageServers = false;

                // This check always holds in this branch.
                if (PackageSourceType == SourceType.MANAGED)
                {
                    // In Create mode the host page must be a WebWizardPage; otherwise the cast
                    // gives null and the call throws.
                    if (this.UIMode == UIMode.Create)
                    {
                        (Page as WebWizardPage).AddMessage(m_resMgr.GetString( "msgEmptySourcePkgServers" ), MessageType.Warning);
                        (Page as WebWizardPage).ShowMessages();
                    }
                    else
                    {
                        // Edit mode reports the warning only when the host states that it is
                        // SVPackageUI; any other page gets no message.
                        if (this.EditPageName == "SVPackageUI")
                        {
                            ((SVPackageUI)Page).ErrorControl.StatusMessages.Add(m_resMgr.GetString("msgEmptySourcePkgServers"));
                        }
                    }
                }
            }

            // Rebinding here lets the radio buttons and the grid's checkbox column reflect the
            // value just stored.
            SetPackageServer();
        }

        private void rdSelectedPackageServers_CheckedChanged(object sender, System.EventArgs e)
        {
            // The grid is rebound at once so the checkbox column becomes visible.
            PackageItem.AllPackageServers = false;
            SetPackageServer();
        }

        /// <summary>
        /// Override the OnInit method and call InitializeComponent.
        /// </summary>
        /// <param name="e">Event arguments</param>
        /// <remarks>Overrides Control.OnInit</remarks>
        protected override void OnInit(EventArgs e)
        {
            //
            // CODEGEN: This call is required by the ASP.NET Web Form Designer.
            //
            InitializeComponent();
            
            //let the base class do its stuff
            base.OnInit(e);
        }
		
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {    
            this.rdAllPackageServers.CheckedChanged += new System.EventHandler(this.rdAllPackageServers_CheckedChanged);
            this.rdSelectedPackageServers.CheckedChanged += new System.EventHandler(this.rdSelectedPackageServers_CheckedChanged);
            this.Load += new System.EventHandler(this.Page_Load);
            this.PreRender += new System.EventHandler(this.Page_PreRender);
        }

        #endregion

        /// <summary>
        /// Sets Localised strings for the static controls
        /// </summary>
        private void SetLocalisedStrings()
        {
            //
            //Set localized strings
            //
            if (!Page.IsPostBack)
            {
                this.lblPackageDestination.Text = m_resMgr.GetString("lblPackageDestination");
                this.lblPackageServers.Text = m_resMgr.GetString("lblPackageServers");
                this.rdAllPackageServers.Text = m_resMgr.GetString("lblAllPackageServers");
                this.rdSelectedPackageServers.Text = m_resMgr.GetString("lblSelectedPackageServers");

                this.rdAllPackageServers.AccessKey = SVCCommon.UIUtilities.GetAccessKey(this.rdAllPackageServers.Text);
                this.rdSelectedPackageServers.AccessKey = SVCCommon.UIUtilities.GetAccessKey(this.rdSelectedPackageServers.Text);
                this.tbPackageDestination.AccessKey = SVCCommon.UIUtilities.GetAccessKey(this.lblPackageDestination.Text);

                this.rdAllPackageServers.ToolTip = m_resMgr.GetString("rdAllPackageServersTT");
                this.rdSelectedPackageServers.ToolTip = m_resMgr.GetString("rdSelectedPackageServersTT");
                this.tbPackageDestination.ToolTip = m_resMgr.GetString("tbPackageDestinationTT");

				// Column order must be checkbox, server name, status, then the Guid column read as
				// Cells[3] elsewhere.
				this.pkgServerGrid.Columns[0].HeaderText = m_resMgr.GetString( "Enabled" );
				this.pkgServerGrid.Columns[1].HeaderText = m_resMgr.GetString( "hdPackageServer" );
				this.pkgServerGrid.Columns[2].HeaderText = m_resMgr.GetString( "hdPackageStatus" );

                //load css attribute
				this.pkgServerGrid.Attributes.Add("Width", "100%");
				this.pkgServerGrid.BorderStyle = System.Web.UI.WebControls.BorderStyle.Solid;
				this.pkgServerGrid.BorderWidth = System.Web.UI.WebControls.Unit.Pixel(0);
				this.pkgServerGrid.CellPadding = 2;
				this.pkgServerGrid.CssClass = "AltListBorder";
				this.pkgServerGrid.HeaderStyle.ForeColor = Color.White;
				this.pkgServerGrid.PagerStyle.Mode = PagerMode.NextPrev;
				this.pkgServerGrid.PagerStyle.NextPageText = m_resMgr.GetString( "Next" );
				this.pkgServerGrid.PagerStyle.PrevPageText = m_resMgr.GetString( "Previous" );
				this.pkgServerGrid.Width = System.Web.UI.WebControls.Unit.Percentage(100);
        // Styles set in the markup are kept; the defaults fill only the ones left empty.
        if (this.pkgServerGrid.ItemStyle.CssClass == string.Empty)
        {
          this.pkgServerGrid.ItemStyle.CssClass = "RowAltLight";
        }
        if( this.pkgServerGrid.AlternatingItemStyle.CssClass == string.Empty )
				{
					this.pkgServerGrid.AlternatingItemStyle.CssClass = "RowAltDark";
				}
        if ( this.pkgServerGrid.SelectedItemStyle.CssClass == string.Empty )
				{
					this.pkgServerGrid.SelectedItemStyle.CssClass = "RowAltSelected";
				}
        if ( this.pkgServerGrid.HeaderStyle.CssClass == string.Empty )
				{
					this.pkgServerGrid.HeaderStyle.CssClass = "Header";
				}

				// The grid's columns are defined in the markup; columns built from the data would
				// not match the fixed cell indexes used here.
				this.pkgServerGrid.AutoGenerateColumns = false;
            }
            // Runs on every request, so the grid height in Create mode also holds after postbacks.
            if (UIMode == UIMode.Create)
            {
                divPackageServer.Style["Height"] = "200px" ;
            }

        }

        /// <summary>
        /// Registry Client Script
        /// </summary>
        private void RegisterClientScript()
        {
            //
            // Page details related to LayoutChanged
            //
            if (this.UIMode == UIMode.Edit)
            {
                rdAllPackageServers.Attributes.Add("onchange", "PageDirtyCtrl_SetDirty(true)");
                rdSelectedPackageServers.Attributes.Add("onchange", "PageDirtyCtrl_SetDirty(true)");
                tbPackageDestination.Attributes.Add("onchange", "PageDirtyCtrl_SetDirty(true)");
            }
        }

        /// <summary>
        /// Sets Package Server
        /// </summary>
        private void SetPackageServer()
        {
            // The two radio buttons are always set as opposites, following the package item and
            // not the posted radio state.
            if (PackageItem.AllPackageServers)
            {
                this.rdAllPackageServers.Checked = true;
                this.rdSelectedPackageServers.Checked = !this.rdAllPackageServers.Checked;
            }
            else
            {
                this.rdAllPackageServers.Checked = false;
                this.rdSelectedPackageServers.Checked = !this.rdAllPackageServers.Checked;
            }

            // Bind the package server guids to the grid
            DataTable dtData;
            DataView dvData;

            // The returned table must contain a "Name" column, or setting the sort throws.
            dtData = SWDSupport.GetPackageServers(PackageItem.Guid);

            dvData = dtData.DefaultView;
            dvData.Sort = "Name";

            pkgServerGrid.DataSource = dvData;
            
            // The checkbox column is hidden while all servers are chosen, because individual picks
            // do not apply then.
            if(PackageItem.AllPackageServers)
            {
                pkgServerGrid.Columns[0].Visible = false;
            }
            else
            {
                pkgServerGrid.Columns[0].Visible = true;
            }

            // Rebinding recreates the grid rows, so the client script and check states below must
            // be applied after it.
            pkgServerGrid.DataBind();

            // Add client side code
            foreach (DataGridItem item in this.pkgServerGrid.Items)
            {
                // Each checkbox passes its server Guid to CollectSelectedPackageServers, which
                // keeps the hidden field up to date on the client.
                CheckBox cb = (CheckBox)item.Cells[0].Controls[1];
                cb.Attributes.Add("onclick", 
                    string.Format("javascript:CollectSelectedPackageServers(this, '{0}');", 
                    item.Cells[3].Text));
            }

            // Select previously selected package servers
            string strGuids = "";

            // On a postback the hidden field is the only record of the client-side picks. On the
            // first request it is filled from the package as "guid#guid#".
            if (this.Page.IsPostBack == true)
            {
                // Clear out the package server collection
                m_collPkgServer.Clear();

                // Re-Populate the collection based on the hidden field
                object postData = this.Request["hidSelectedPackageServers"];

                if (postData != null)
                {
                    strGuids = postData.ToString();

                    // Split on '#' leaves an empty last element after the trailing '#'; the trim
                    // test below skips it. Any other part that is not a Guid throws.
                    string[] guids = postData.ToString().Split('#');

                    foreach (string guid in guids)
                    {
                        if ((guid.Trim() != "") && (guid.Trim() != "#"))
                            m_collPkgServer.Add(new Guid(guid.Trim()));
                    }
                }
            }
            else
            {
                // Build up the hidden field values
                foreach (Guid guid in PackageItem.PackageServerGuids)
                {
                    m_collPkgServer.Add(guid);
                    strGuids += guid.ToString();
                    strGuids += "#";
                }
            }

            // The hidden field is written again on every load with the value just read or built,
            // so it persists across postbacks.
            this.Page.RegisterHiddenField("hidSelectedPackageServers", strGuids);

            CheckBox cbSelected = null;

            foreach (DataGridItem item in this.pkgServerGrid.Items)
            {
                cbSelected = (CheckBox)item.Cells[0].Controls[1];

                // A box is checked if it is in the collection, which holds the posted picks on a
                // postback and the servers stored on the package on the first request.
                if (m_collPkgServer.Contains(new Guid(item.Cells[3].Text)))
                    cbSelected.Checked = true;
            }
        }

        /// <summary>
        /// Updates the UI according to the security rights.
        /// </summary>
        /// <param name="bHaveWritePermission">Whether the current security role is write permitted</param>
        public void UpdateUI(bool bHaveWritePermission)
        {
            bool enabled = bHaveWritePermission;

            rdAllPackageServers.Enabled = enabled;
            rdSelectedPackageServers.Enabled = enabled;
            tbPackageDestination.Enabled = enabled;

            // This placeholder is discarded; each loop pass replaces it with the row's own
            // checkbox.
            CheckBox cbSelected = new CheckBox();

            // Only rows already bound are affected; a later SetPackageServer rebinds and creates
            // new checkboxes that start enabled.
            foreach (DataGridItem item in this.pkgServerGrid.Items)
            {
                cbSelected = (CheckBox)item.Cells[0].Controls[1];

                cbSelected.Enabled = enabled;
            }
        }

        /// <summary>
        /// Validates the user input
        /// </summary>
        /// <param name="collError">String collection of errors</param>
        /// <returns>
        /// A boolean value, true if all required valid information has been input, 
        /// otherwise false.
        /// </returns>
        public bool Validate(StringCollection collError)
        {
            // Check if we should check the package servers
            if (!this.AllPkgServers)
            {
                // Get the package server guids
                GuidCollection guids = new GuidCollection();

				// The grid is read directly, rather than SelectedPackageServerGuids, so validation
				// does not clear the shared collection.
				foreach (DataGridItem item in this.pkgServerGrid.Items)
				{
					CheckBox cb = (CheckBox)item.Cells[0].Controls[1];

					if (cb.Checked)
						guids.Add(new Guid(item.Cells[3].Text));
				}
                // Validate Source Type
                if ((PackageSourceType == SourceType.CASCADED) &&
					(guids.Count <= 0) && ((int)Brareza.NS.Configuration.Core.Settings["PkgDownloadFromNS"] == 0) )
                    collError.Add(m_resMgr.GetString("msgNoPkgSvr"));

                // A MANAGED source may not be given selected host servers; any checked box is an
                // error.
                if ((PackageSourceType == SourceType.MANAGED) &&
                    ( guids.Count > 0 ))
                    collError.Add(m_resMgr.GetString( "ErrNOHostPackageServer" ));
                    
            }

            // Returns false also when the caller passes a collection that already holds errors.
            if (collError.Count != 0)
                return false;
            else
                return true;
        }

        #endregion
    }
}
