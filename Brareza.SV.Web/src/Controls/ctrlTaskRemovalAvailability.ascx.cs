/*
 * Renders a task's removal option and validity window: a remove checkbox, "valid from/till"
 * checkboxes with start and end date pickers, an until drop-down and a UTC checkbox. Page_Load
 * chooses a date format from the browser's first language on every request. On the first request
 * only, it fills localized text, wires client-side handlers according to the mode, and fills the
 * drop-down. The host page reads and writes the inputs through the properties. TaskUIMode,
 * WizardType and TaskRemoveOption must be set before this control's Load runs, because
 * RegisterClientScript reads them there.
 */
namespace Brareza.SV.Web.Controls {
	using System;
	using System.ComponentModel;
	using System.Data;
	using System.Web;
	using System.Web.UI.WebControls;
	using System.Web.UI.HtmlControls;
	using Brareza.SV.Constants;
	using Brareza.NS.Logging;
	using Brareza.NS.Exceptions;
	using BrireRenLogging = Brareza.NS.Logging;
	using BrireRenExceptions = Brareza.NS.Exceptions;
	using Brareza.SV.Resources;

	/// <summary>
	///		Summary description for ctrlTaskRemovalAvailability.
	/// </summary>
	public class ctrlTaskRemovalAvailability : System.Web.UI.UserControl {
		#region Controls
		protected System.Web.UI.WebControls.Label lblRemoveTitle;
		protected System.Web.UI.WebControls.CheckBox cbRemove;
		protected System.Web.UI.WebControls.Label lblAvailability;
		protected System.Web.UI.WebControls.CheckBox cbValidFrom;
		protected System.Web.UI.WebControls.Label lblValidFrom;
		protected Brareza.Common.UI.DateTimeCtrl ctrlStartDate;
		protected System.Web.UI.WebControls.DropDownList ddUntil;
		protected System.Web.UI.WebControls.CheckBox cbValidTill;
		protected Brareza.Common.UI.DateTimeCtrl ctrlEndDate;
		protected System.Web.UI.WebControls.CheckBox cbUTC;
		protected System.Web.UI.WebControls.Panel pnlRemove;
		#endregion

		/// <summary>
		/// Every text, tooltip and error message in this control is looked up here by key, with
		/// resources tied to this class.
		/// </summary>
		protected Brareza.SV.Resources.ResourceManagerEx	m_resMgr = new Resources.ResourceManagerEx( typeof( ctrlTaskRemovalAvailability ) );
		/// <summary>
		/// RegisterClientScript consults this only when TaskUIMode is not Edit.
		/// </summary>
		private Brareza.NS.UI.Controls.WizardMode m_wizMode = Brareza.NS.UI.Controls.WizardMode.Edit;
		/// <summary>
		/// Decides whether pnlRemove is shown, but only in the Edit UI mode branch of
		/// RegisterClientScript.
		/// </summary>
		protected bool m_bTaskRemoveOption		= true;
		/// <summary>
		/// RegisterClientScript tests this before WizardType, so UIMode.Edit wins over any wizard
		/// mode.
		/// </summary>
		protected Brareza.SV.Constants.UIMode 	m_TaskUIMode;

		private void Page_Load(object sender, System.EventArgs e) {
			try {
				//
				// Determine the users region so we can use the correct date/time culture
				//
				string userLanguage = ( Request.UserLanguages != null && Request.UserLanguages.Length > 0 ) ? Request.UserLanguages[0] : string.Empty;
				// This is a substring test, not a prefix match, and the first match wins. For
				// example "en-GB" contains "en", so it gets the month-first "MM/dd/yyyy HH:mm"
				// format.
				if (userLanguage.IndexOf("en") != -1) {
					ctrlStartDate.CustomFormat = "MM/dd/yyyy HH:mm";			
					ctrlEndDate.CustomFormat = "MM/dd/yyyy HH:mm";
				}
				else if (userLanguage.IndexOf("zh") != -1) {
					ctrlStartDate.CustomFormat = "yyyy-MM-dd HH:mm";				
					ctrlEndDate.CustomFormat = "yyyy-MM-dd HH:mm";
				}
				else if (userLanguage.IndexOf("ja") != -1) {
					ctrlStartDate.CustomFormat = "yyyy/MM/dd HH:mm";				
					ctrlEndDate.CustomFormat = "yyyy/MM/dd HH:mm";
				}
				else if (userLanguage.IndexOf("de") != -1) {
					ctrlStartDate.CustomFormat = "dd.MM.yyyy HH:mm";				
					ctrlEndDate.CustomFormat = "dd.MM.yyyy HH:mm";
				} 
				else if (userLanguage.IndexOf("pt") != -1) {
					ctrlStartDate.CustomFormat = "dd-MM-yyyy HH:mm";				
					ctrlEndDate.CustomFormat = "dd-MM-yyyy HH:mm";
				}
				else {
					// Used for every language not matched above, including an empty one.
					ctrlStartDate.CustomFormat = "dd/MM/yyyy HH:mm";				
					ctrlEndDate.CustomFormat = "dd/MM/yyyy HH:mm";
				}

				// The formats above are reapplied on every request, but text, client handlers and
				// list items are set only on the first one.
				if (IsPostBack == false) {

					SetLocalisedStrings();
					RegisterClientScript();

					// The Until setter may already have filled the list, so it is filled here only
					// when it is still empty.
					if (ddUntil.Items.Count == 0) {
						SetupDDLBs();
					}
				}

			}
			catch (Exception exc) {
				// Errors are logged with a location suffix and swallowed, so the page still
				// renders.
				EventLog.ReportError(exc.Message + exc.StackTrace + ",ctrlTaskRemovalAvailability:Page_Load" );
			}
		}

		/// <summary>
		/// Control initialisation
		/// </summary>
		/// <param name="e"></param>
		protected override void OnInit(EventArgs e) {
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
		private void InitializeComponent() {    

			this.Load += new System.EventHandler(this.Page_Load);
		}
		#region Properties
		public  bool TaskRemoveOption {
			get { 
				return m_bTaskRemoveOption;
			}
			set { 
				m_bTaskRemoveOption = value;
			}
		}

		public Brareza.SV.Constants.UIMode TaskUIMode {
			get { 
				return m_TaskUIMode;
			}
			set { 
				m_TaskUIMode = value;
			}
		}

		public bool Remove {
			get { 
				return cbRemove.Checked;
			}
			set { 
				cbRemove.Checked = value;
			}
		}

		public bool ValidFrom {
			get { 
				return cbValidFrom.Checked;
			}
			set { 
				cbValidFrom.Checked = value;
			}
		}

		/// <summary>
		/// This is the position in the list, not its value: 0 is "NeverExpires" and 1 is
		/// "ExpiresOn", following the add order in SetupDDLBs. The setter fills the list first, so
		/// the index can be assigned before Load has run.
		/// </summary>
		public int Until {
			get { 
				return ddUntil.SelectedIndex;
			}
			set { 
				if (ddUntil.Items.Count == 0) {
					SetupDDLBs();
				}
				ddUntil.SelectedIndex = value;
			}
		}
		public bool ValidTill {
			get { 
				return cbValidTill.Checked;
			}
			set { 
				cbValidTill.Checked = value;
			}
		}

		public bool UTC {
			get { 
				return cbUTC.Checked; 
			}
			set { 
				cbUTC.Checked = value;
			}
		}

		public Brareza.NS.UI.Controls.WizardMode WizardType {
			get { 
				return m_wizMode;
			}
			set { 
				m_wizMode = value;
			}
		}

		/// <summary>
		/// Returns the localized display text, not the "NeverExpires"/"ExpiresOn" value.
		/// </summary>
		public string UntilSelectedText {
			get { 
				return ddUntil.SelectedItem.Text;
			}
		}

		/// <summary>
		/// On the first request SetLocalisedStrings overwrites this and the other text setters
		/// during Load, so a host's text only lasts if it is set after Load.
		/// </summary>
		public string UTCCheckboxText {
			set { 
				cbUTC.Text = value;
			}

		}

		public string ValidFromCheckboxText {
			set { 
				cbValidFrom.Text = value;
			}
		}

		public string ValidTillCheckboxText {
			set { 
				cbValidTill.Text = value;
			}
		}

		public string RemoveTitleLabelText {
			set { 
				lblRemoveTitle.Text = value;
			}
		}

		public string AvailabilityLabelText {
			set { 
				lblAvailability.Text = value;
			}
		}

		public string RemoveCheckboxText {
			set { 
				cbRemove.Text = value;
			}
		}

		public string ValidFromLabelText {
			set { 
				lblValidFrom.Text = value;
			}
		}

		public string RemoveToolTipText {
			set {
				cbRemove.ToolTip = value;
			}
		}
		public string ValidFromToolTipText {
			set {
				cbValidFrom.ToolTip = value;
			}
		}
		public string ValidTillToolTipText {
			set {
				cbValidTill.ToolTip = value;
			}
		}

		public string UntilClientID {
			get { 
				return ddUntil.ClientID;
			}
		}
		/// <summary>
		/// Goes through dtStartDate, so a control assigned with that setter is the one whose id is
		/// returned.
		/// </summary>
		public string StartDateClientID {
			get { 
				return dtStartDate.ClientID;
			}
		}
		public string EndDateClientID {
			get { 
				return dtEndDate.ClientID;
			}
		}

		/// <summary>
		/// The setter replaces the field itself, so Page_Load, validation and UpdateUI all use the
		/// new control afterwards.
		/// </summary>
		public Brareza.Common.UI.DateTimeCtrl dtStartDate {
			get { 
				return ctrlStartDate;
			}
			set { 
				ctrlStartDate = value;
			}
		}

		public Brareza.Common.UI.DateTimeCtrl dtEndDate {
			get {
				return ctrlEndDate;
			}
			set { 
				ctrlEndDate = value;
			}
		}


		#endregion
		#region Functions
		/// <summary>
		/// Each access key is taken from the already localized text, so it follows the current
		/// language.
		/// </summary>
		private void SetLocalisedStrings() {
			try {
				cbUTC.Text					= m_resMgr.GetString( "UsingServerTime" );
				cbValidFrom.Text			= m_resMgr.GetString( "cbValidFrom" );
				cbValidTill.Text			= m_resMgr.GetString( "cbValidTill" );
				lblRemoveTitle.Text			= m_resMgr.GetString( "lblRemoveTitle" );
				lblAvailability.Text		= m_resMgr.GetString( "lblAvailability" );
				cbRemove.Text				= m_resMgr.GetString( "cbRemove" );
				lblValidFrom.Text			= m_resMgr.GetString( "lblValidFrom" );
				cbRemove.AccessKey			= Brareza.Common.UIUtilities.GetAccessKey( cbRemove.Text );
				cbUTC.AccessKey				= Brareza.Common.UIUtilities.GetAccessKey( cbUTC.Text );
				cbValidFrom.AccessKey		= Brareza.Common.UIUtilities.GetAccessKey( cbValidFrom.Text );
				cbValidTill.AccessKey		= Brareza.Common.UIUtilities.GetAccessKey( cbValidTill.Text );

				// set client side tooltips
				cbRemove.ToolTip			= m_resMgr.GetString("cbRemoveTT");
				cbValidFrom.ToolTip			= m_resMgr.GetString("cbValidFromTT");	
				cbValidTill.ToolTip			= m_resMgr.GetString("cbValidTillTT");	
			
				//Set the mindate for both start and end to a date in the past
				dtStartDate.MinDate			= new System.DateTime( 2000, 01, 01, 00, 00, 00 );		
				dtEndDate.MinDate			= dtStartDate.MinDate;

			} catch (Exception exc) {
				EventLog.ReportError( exc.Message + exc.StackTrace + ",ctrlTaskRemovalAvailability:SetLocalisedStrings" );
			}
		}

		/// <summary>
		/// The order of the tests matters. In Edit UI mode the handlers mark the page dirty and
		/// TaskRemoveOption decides the panel. Otherwise wizard mode Simple shows the panel and
		/// wizard mode Edit hides it. Any other combination adds no handlers and keeps the panel's
		/// markup visibility. The handlers call page-level script functions by name.
		/// </summary>
		private void RegisterClientScript() {
			try {
				if ( this.TaskUIMode.Equals( UIMode.Edit ) ) {
					if( TaskRemoveOption ) {
						pnlRemove.Visible		= true;
					} else {
						pnlRemove.Visible		= false;
					}
					cbRemove.Attributes.Add("onclick", "javascript:PageDirtyCtrl_SetDirty(true);" );		
					cbValidFrom.Attributes.Add("onclick", "javascript:UpdateUI();javascript:PageDirtyCtrl_SetDirty(true);" );
					ddUntil.Attributes.Add("onchange", "javascript:PageDirtyCtrl_SetDirty(true);javascript:SetToDateOptions();");
					// The start picker passes true and the end picker passes false, which tells
					// the shared handler which date changed.
					dtStartDate.OnChange = "javascript:PageDirtyCtrl_SetDirty(true);javascript:OnValidDatesChanged( true );";
					cbValidFrom.Attributes.Add("onclick", "javascript:UpdateUI();javascript:PageDirtyCtrl_SetDirty(true);" );
					dtEndDate.OnChange = "javascript:OnValidDatesChanged( false );javascript:PageDirtyCtrl_SetDirty(true);";
					cbUTC.Attributes.Add("onclick","javascript:PageDirtyCtrl_SetDirty(true)");
				} else if ( this.WizardType.Equals( Brareza.NS.UI.Controls.WizardMode.Simple ) ) {
					//Override the visibility if we are in wizard mode
					pnlRemove.Visible = true;
					// Register client side scripting to enable/disable the relevant controls for
					// the ValidFromTill checkbox.
					cbValidFrom.Attributes.Add("onclick", "javascript:UpdateUI();" );

					// Register client side scripting to enable/disable the relevant controls.
					ddUntil.Attributes.Add("onchange", "javascript:setXon();" );
					dtStartDate.OnChange = "javascript:UpdateFromToDates(true);";
					cbValidFrom.Attributes.Add("onclick", "javascript:UpdateUI();" );
					dtEndDate.OnChange = "javascript:UpdateFromToDates(false);";
				} else if ( this.WizardType.Equals( Brareza.NS.UI.Controls.WizardMode.Edit ) ) {
					pnlRemove.Visible = false;

					// Register client side scripting to enable/disable the relevant controls for
					// the ValidFromTill checkbox.
					cbValidFrom.Attributes.Add("onclick", "javascript:UpdateUI();" );

					// Register client side scripting to enable/disable the relevant controls.
					ddUntil.Attributes.Add("onchange", "javascript:setXon();" );
					dtStartDate.OnChange = "javascript:UpdateFromToDates(true);";
					cbValidFrom.Attributes.Add("onclick", "javascript:UpdateUI();" );
					dtEndDate.OnChange = "javascript:UpdateFromToDates(false);";
				}
			} catch (Exception exc) {
				EventLog.ReportError( exc.Message + exc.StackTrace + ",ctrlTaskRemovalAvailability:RegisterClientScript" );
			}
		}

		/// <summary>
		/// One flag enables or disables all seven inputs together; it does not look at any checkbox
		/// state.
		/// </summary>
		public void UpdateUI(bool bHaveWritePermission) {
			try {
				bool fEnableUI = bHaveWritePermission;
				cbRemove.Enabled = fEnableUI;
				cbUTC.Enabled = fEnableUI;
				cbValidFrom.Enabled = fEnableUI;
				cbValidTill.Enabled = fEnableUI;
				ddUntil.Enabled = fEnableUI;
				dtStartDate.Enabled = fEnableUI;
				dtEndDate.Enabled = fEnableUI;
			} catch (Exception exc) {
				EventLog.ReportError( exc.Message + exc.StackTrace + ",ctrlTaskRemovalAvailability:UpdateUI" );
			}
		}

		/// <summary>
		/// Only compares dates when both checkboxes are ticked; equal start and end dates pass.
		/// This form throws on failure, while the overload below collects the error instead.
		/// </summary>
		public void Validate() {

			if( cbValidFrom.Checked && cbValidTill.Checked && ( dtStartDate.Value > dtEndDate.Value ) ) {
				throw new BrireRenExceptions.BrireRenException( m_resMgr.GetString( "errValidityDate" ) );
			}

		}

		/// <summary>
		/// The result depends on the whole collection, not only on this check. If the caller passes
		/// a collection that already holds one error, valid dates still return false.
		/// </summary>
		public bool Validate( System.Collections.Specialized.StringCollection CollError ) {

			string message = string.Empty;

			if( cbValidFrom.Checked && cbValidTill.Checked && ( dtStartDate.Value  > dtEndDate.Value ) ) {
				message = m_resMgr.GetString( "errValidityDate" );
				CollError.Add( message );
			}

			if( CollError.Count != 0 ) {
				return false;
			}

			return true;
		}

		/// <summary>
		/// Clears the list first, so calling this again does not add the two entries twice.
		/// </summary>
		public void SetupDDLBs() {
			ddUntil.Items.Clear();
			
			// Setup the until drop down box.
			ddUntil.Items.Add(new ListItem(m_resMgr.GetString("mnuNeverExpires"), "NeverExpires"));
			ddUntil.Items.Add(new ListItem(m_resMgr.GetString("mnuExpiresOn"), "ExpiresOn"));
		}
		#endregion
	}
}
