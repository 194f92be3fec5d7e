namespace Brareza.SV.Web.Controls
{
    #region System
    using System;
    using System.Web;
    using System.Web.UI;
    using System.Web.UI.WebControls;
    using System.Web.UI.HtmlControls;
    using System.Collections.Specialized;
    using System.Data;
    using System.ComponentModel;
    using Brareza.NS.Exceptions;
    using Brareza.NS.StandardItems.SoftwareDelivery;
    using Brareza.SV.Constants;
    using Brareza.SV.Resources;
    using Brareza.NS;
    using Brareza.NS.UI.Controls;
    using Brareza.SV.Web;
    using SVCCommon = Brareza.Common;

    #endregion

    /// <summary>
    ///	Name and description user control 
    /// </summary>
    public class ctrlNameDescription : System.Web.UI.UserControl
    {
        #region Private members & functions

        #region Resource manager
        /// <summary>
        /// Resource Controls manager instance
        /// </summary>
        protected Brareza.SV.Resources.ResourceManagerEx m_resMgr = 
            new Brareza.SV.Resources.ResourceManagerEx(typeof(ctrlNameDescription));

        #endregion
        #region Controls

        /// <summary>
        /// The controls panel for the description, name and priority controls.
        /// </summary>
        protected System.Web.UI.WebControls.Panel pnlControls;

        /// <summary>
        /// The label for the name text box
        /// </summary>
        protected System.Web.UI.WebControls.Label lblName;

        /// <summary>
        /// The item name text box
        /// </summary>
        protected System.Web.UI.WebControls.TextBox	txtName;

        /// <summary>
        /// The label for the description text box
        /// </summary>
        protected System.Web.UI.WebControls.Label lblDescription;

        /// <summary>
        /// The description text box
        /// </summary>
        protected System.Web.UI.WebControls.TextBox	txtDescription;

        /// <summary>
        /// The priority label
        /// </summary>
        protected System.Web.UI.WebControls.Label lblPriority;

        /// <summary>
        /// The priority drop down list
        /// </summary>
        protected System.Web.UI.WebControls.DropDownList ddPriority;
        /// <summary>
        /// Each row's second cell holds the required-field star; Page_Load shows or hides it on
        /// every request, not only the first.
        /// </summary>
        protected System.Web.UI.HtmlControls.HtmlTable tbNameDesc;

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
        /// A flag for determining if the priority should be displayed
        /// </summary>
        private bool m_visible;
        /// <summary>
        /// Defaults to true, so the required-field stars stay hidden unless a host page sets
        /// HideRequiredFieldStar to false.
        /// </summary>
        private bool m_bHideRequireFieldStar = true;

        /// <summary>
        /// Set only by txtName_TextChanged, so it stays null until the name text actually changes
        /// on a postback.
        /// </summary>
        private string sName;

        #endregion
        #region Web base

        #region OnInit

        /// <summary>
        /// Override the OnInit method and call InitializeComponent.
        /// </summary>
        /// <param name="e">Event arguments</param>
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
            this.txtName.TextChanged += new System.EventHandler(this.txtName_TextChanged);
            this.Load += new System.EventHandler(this.Page_Load);
            this.PreRender += new System.EventHandler(this.Page_PreRender);
        }

        #endregion

        #region Event handlers

        /// <summary>
        /// Page load event handler
        /// <param name="sender">The sender for the event</param>
        /// <param name="e">Page load event arguments</param>
        private void Page_Load(object sender, System.EventArgs e)
        {
            //
            // Register the linked scripts if needed
            //
            RegisterClientScript();

            // Labels, priority items and priority visibility are set only on the first request and
            // are then carried by view state; the star cells below are refreshed on every load.
            if (!IsPostBack)
            {
                // Initialize the DDLBs
                if(ddPriority.Items.Count == 0)
                {
                    // Skipped when a host page has already filled the list, so the items it added
                    // are not replaced.
                    SetupDDLBs();
                }

                // Set the locallized strings for all controls on this page
                SetLocalizedStrings();

                // Determine if the visibility of the priority setting
                SetPriorityOptionVisibility(ShowPriority);
            }

            // Cells[1] must exist in every row of tbNameDesc, or this loop throws.
            foreach(HtmlTableRow row in tbNameDesc.Rows)
                row.Cells[1].Visible = !HideRequiredFieldStar;
        }

        /// <summary>
        /// Page Pre-render
        /// </summary>
        /// <param name="sender">The sender for the event</param>
        /// <param name="e">Event arguments, which are null for Page_PreRender event</param>
        private void Page_PreRender(object sender, System.EventArgs e)
        {
        }

        #endregion

        #endregion

        #endregion
        #region Public properties

        /// <summary>
        /// Gets and sets the name
        /// </summary>
        public string Name
        {
            get { return txtName.Text; }
            set { txtName.Text = value; }
        }

        /// <summary>
        /// Gets and sets the description
        /// </summary>
        public string Description
        {
            get { return txtDescription.Text; }
            set { txtDescription.Text = value; }
        }

        /// <summary>
        /// Gets and sets the priority
        /// </summary>
        public int Priority
        {
            // This is the position in the list, not the item value: with the standard items, index
            // 0 is Low, whose value is "1". Setting an index outside 0..Count-1 makes the list
            // throw.
            get { return ddPriority.SelectedIndex; }
            set { ddPriority.SelectedIndex = value; }
        }

        /// <summary>
        /// Gets and sets the priority value
        /// </summary>
        public string PriorityValue
        {
            // Returns the stored value "1" to "4"; setting a value not in the list throws when the
            // list renders.
            get { return ddPriority.SelectedValue; }
            set { ddPriority.SelectedValue = value; }
        }

        /// <summary>
        /// Gets and sets the UI mode
        /// </summary>
        public UIMode PageUIMode
        {
            get { return m_UIMode; }
            set { m_UIMode = value; }
        }
		
        /// <summary>
        /// Gets and sets the platforms
        /// </summary>
        public Platforms Platforms
        {
            get { return m_Platforms; } 
            set { m_Platforms = value; }
        }

        /// <summary>
        /// Gets and sets the visibility of the priority setting
        /// </summary>
        public bool ShowPriority
        {
            get { return m_visible; }
            set { m_visible = value; }
        }

        /// <summary>
        /// Gets and sets the value if the item name has been changed.
        /// </summary>
        public string NameChange
        {
            get { return sName; }
            set { sName = value; }
        }

        /// <summary>
        /// Gets and sets the name label text
        /// </summary>
        public string NameLText
        {
            get{ return lblName.Text; }
            set{ lblName.Text = value; }
        }

        /// <summary>
        /// Gets and sets the description label text
        /// </summary>
        public string DescriptionLText
        {
            get { return lblDescription.Text; }
            set { lblDescription.Text = value; }
        }
		
        /// <summary>
        /// Gets and sets the priority label text
        /// </summary>
        public string PriorityLText
        {
            get{ return lblPriority.Text; }
            set{ lblPriority.Text = value; }
        }

        /// <summary>
        /// Gets and sets is required filed star is shown
        /// </summary>
        public bool HideRequiredFieldStar
        {
            get { return m_bHideRequireFieldStar; }
            set { m_bHideRequireFieldStar = value; }
        }

        #endregion
        #region Event handlers

        /// <summary>
        /// Trims the new text, so typing "  App " leaves NameChange as "App" while Name still
        /// returns "  App ".
        /// </summary>
        private void txtName_TextChanged(object sender, System.EventArgs e)
        {
            sName = txtName.Text.Trim();
        }

        #endregion
        #region Public functions
        
        /// <summary>
        /// Registers any client side scripts needed
        /// </summary>
        private void RegisterClientScript()
        {
            // Only need to hook the on change event when in edit mode
            if (this.PageUIMode == UIMode.Edit)
            {
                // Both key presses and change events mark the page dirty, so the flag is set
                // before the box loses focus. The scripts are registered only in Edit mode.
                txtName.Attributes.Add("onchange", "javascript:PageDirtyCtrl_SetDirty(true);");
                txtName.Attributes.Add("onKeyPress", "PageDirtyCtrl_SetDirty(true);");
                txtDescription.Attributes.Add("onchange", "PageDirtyCtrl_SetDirty(true);");
                txtDescription.Attributes.Add("onKeyPress", "PageDirtyCtrl_SetDirty(true);");
                ddPriority.Attributes.Add("onchange", "PageDirtyCtrl_SetDirty(true);");
            }
        }

        /// <summary>
        /// Sets the locallized strings for all the controls on the page
        /// </summary>
        private void SetLocalizedStrings()
        {
            lblName.Text = this.m_resMgr.GetString("lblName");
            lblDescription.Text = this.m_resMgr.GetString("lblDescription");
            lblPriority.Text = this.m_resMgr.GetString("lblPriority");

            // Access keys come from the label text, so the labels must be localized before this
            // runs.
            this.txtDescription.AccessKey = SVCCommon.UIUtilities.GetAccessKey(lblDescription.Text);
            this.txtName.AccessKey = SVCCommon.UIUtilities.GetAccessKey(lblName.Text);
            this.ddPriority.AccessKey = SVCCommon.UIUtilities.GetAccessKey(lblPriority.Text);
        }

        /// <summary>
        /// Sets the visibility of all the priority options
        /// </summary>
        /// <param name="bDisplay">The visibility value</param>
        public void SetPriorityOptionVisibility(bool bDisplay)
        {
            lblPriority.Visible = bDisplay;
            ddPriority.Visible = bDisplay;
        }

        /// <summary>
        /// Sets the client event handler
        /// </summary>
        public void SetClientEventHandler()
        {
            // Replaces any onchange handler already added to the name box for the dirty flag.
            this.txtName.Attributes.Add("onchange", "ProgramNameChanged('" + txtName.ClientID + "');");

        }

        /// <summary>
        /// Check to make sure that the input isn't empty
        /// </summary>
        public void CheckMandatory()
        {
            // Only an empty name fails; a name made of spaces passes, because the text is not
            // trimmed here.
            if (this.txtName.Text.Length <= 0)
                throw new BrireRenException(string.Format(this.m_resMgr.GetString("errEmptyField"),
                    this.NameLText));
        }

        /// <summary>
        /// Validates the user input
        /// </summary>
        /// <param name="CollError">String collection of errors</param>
        /// <returns>
        /// A boolean value, true if all required valid information has been input, 
        /// otherwise false.
        /// </returns>
        public bool Validate(StringCollection CollError)
        {
            // Check that the name is not empty
            if (this.txtName.Text.Length <= 0)
                CollError.Add(string.Format(this.m_resMgr.GetString("errEmptyField"), this.NameLText));
            

            // Also returns false when the caller passes a collection that already holds errors.
            if (CollError.Count != 0)
                return false;
            else
                return true;
        }
    
        /// <summary>
        /// Sets the items on the DDLBs
        /// </summary>
        public void SetupDDLBs()
        {
            // Get the priority levels

            this.ddPriority.Items.Clear();
            // Item values are fixed "1" to "4" from lowest to highest, whatever the localized
            // text. PriorityValue depends on these values and Priority on this order.
            this.ddPriority.Items.Add( new ListItem(this.m_resMgr.GetString("mnuPriorityLow"),"1"));
            this.ddPriority.Items.Add( new ListItem(this.m_resMgr.GetString("Normal"),"2"));
            this.ddPriority.Items.Add( new ListItem(this.m_resMgr.GetString("mnuPriorityHigh"),"3"));
            this.ddPriority.Items.Add( new ListItem(this.m_resMgr.GetString("mnuPriorityVHigh"),"4"));
        }

        /// <summary>
        /// Positions in the priority list, as Priority reads and sets them.
        /// </summary>
        public enum Priorities
        {
            Low,
            Normal,
            AboveNormal,
            High
        }

        /// <summary>
        /// Updates the UI according to the security rights.
        /// </summary>
        /// <param name="bHaveWritePermission">Whether the current security role is write permitted</param>
        public void UpdateUI(bool bHaveWritePermission)
        {
            
            // Disabling only the inputs; the labels stay visible either way.
            bool enabled = bHaveWritePermission;

            ddPriority.Enabled = enabled;
            txtDescription.Enabled = enabled;
            txtName.Enabled = enabled;
        }

        /// <summary>
        /// Set priority control only
        /// </summary>
        public void SetPriorityOnly()
        {
            // Hides the name and description but leaves the required-field star cells as Page_Load
            // set them.
            lblName.Visible = false;
            lblDescription.Visible = false;
            txtName.Visible = false;
            txtDescription.Visible = false;

            lblPriority.CssClass = "txtSubTitle";
            // The right margin makes up for the space the hidden name and description controls
            // would have taken.
            lblPriority.Style.Add("MARGIN-RIGHT", "68px");

            SetPriorityOptionVisibility(true);
        }
        #endregion
    }
}
