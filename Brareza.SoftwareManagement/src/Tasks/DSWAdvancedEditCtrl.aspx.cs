/*
 * Builds the advanced options editor for a software delivery task as a web control. One section
 * picks the account a script runs under, with domain, username and password fields; the other
 * picks the logon restriction, interactive mode and start window. ResetControl copies a task's
 * AdvancedOptions into the controls, SaveTaskValues validates the inputs and writes them back, and
 * OnPreRender reapplies enabled states and registers client scripts that enforce the same rules in
 * the browser. Reset, prerender and save all depend on the fixed list item order set up in the
 * Build methods. m_task must be set through ResetControl, SaveTaskValues or SetTaskInstance before
 * prerender, because OnPreRender reads its RunRestriction.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using Brareza.TaskManagement.UI;
using Brareza.TaskManagement.UI.Exceptions;
using Brareza.DotNetLib;
using Brareza.DotNetLib.UI.Web;
using Brareza.NS.UI;
using Brareza.NS.StandardItems;
using Brareza.NS.StandardItems.SoftwareDelivery;
using Brareza.NS;
using Brareza.NS.Exceptions;
using Brareza.Common;
using Brareza.NS.Utilities;
using Brareza.Resource;
using Brareza.WebControls;
using Brareza.TaskManagement;
using System.Text;

namespace Brareza.SoftwareManagement.Tasks
{
	/// <summary>
	/// Implements ITaskEditControl, so a caller hands it a task to load with ResetControl and to
	/// store with SaveTaskValues. INamingContainer prefixes every child ClientID with this
	/// control's ID, and the generated scripts build element lookups from those IDs.
	/// </summary>
	[System.Runtime.InteropServices.Guid("CB826015-91A5-4456-A055-49A6B00EDD65")]
	public class DSWAdvancedEditCtrl : System.Web.UI.WebControls.WebControl, INamingContainer, TaskManagement.UI.ITaskEditControl
	{
		#region Constants

        /// <summary>
        /// Script include keys. OnPreRender registers the includes under the same literal strings,
        /// so both spellings name the same registrations.
        /// </summary>
        private static class Constants
        {
            internal static class Keys
            {
                internal const String Cryptography = "ScriptCryptographyKey";
                internal const String JSEncrypt = "ScriptJSEncryptKey";
            }
        }

		#endregion

		/// <summary>
		/// Every label, list item text and validation message is looked up by key through this
		/// manager, scoped to this control's type.
		/// </summary>
		readonly BrarezaResourceManager _resourceManager = new BrarezaResourceManager(typeof(DSWAdvancedEditCtrl));

		#region Controls

		/// <summary>
		/// Child controls exist from construction. The Build methods give them IDs, text and a
		/// place in the tree, after which ResetControl and SaveTaskValues read and write them.
		/// </summary>
		protected CheckBox m_cbSendEvents = new CheckBox();
		protected CheckBox m_cbIsInteractive = new CheckBox();
		protected RadioButton m_radioLocalSystem = new RadioButton();
		protected RadioButton m_radioLoggedOnUser = new RadioButton();
		protected RadioButton m_radioSpecifyUsername = new RadioButton();
		protected DropDownList m_listLogonOptions = new DropDownList();
		protected Label m_labelLogonOptions = new Label();
		protected Label m_labelDomain = new Label();
		protected Label m_labelUsername = new Label();
		protected Label m_labelPassword = new Label();
		protected Label m_labelConfirm = new Label();
		protected TextBox m_textUsername = new TextBox();
		/// <summary>
		/// These boxes are read and written through Password rather than Text. ResetControl puts a
		/// placeholder there and SaveTaskValues compares against it.
		/// </summary>
		protected Brareza.NS.UI.Controls.NSPasswordTextBox m_textPassword = new Brareza.NS.UI.Controls.NSPasswordTextBox();
		protected Brareza.NS.UI.Controls.NSPasswordTextBox m_textConfirm = new Brareza.NS.UI.Controls.NSPasswordTextBox();
		protected TextBox m_textDomain = new TextBox();
		protected Label m_labelScriptWindow = new Label();
		protected DropDownList m_listScriptWindow = new DropDownList();
		protected CheckBox m_checkCollectOutput = new CheckBox();
		protected Brareza.DotNetLib.UI.WebControls.InitializedViewControl m_initialized = new Brareza.DotNetLib.UI.WebControls.InitializedViewControl();
		/// <summary>
		/// Task whose AdvancedOptions are edited. It is assigned by ResetControl, SaveTaskValues or
		/// SetTaskInstance and read by OnPreRender.
		/// </summary>
		protected ISWDAdvancedOptionsTask m_task;

		#endregion

		#region Security Build Method
		/// <summary>
		/// Fills currentCell with a five-row table: a heading, three account radio buttons and a
		/// nested table of credential fields. The radios share the group name security, so the
		/// browser lets only one be checked. A null cell throws.
		/// </summary>
		protected void BuildSecuritySection(TableCell currentCell)
		{
			if (currentCell == null)
			{
				throw new BrireRenNullReferenceException();
			}

			Table tableController = new Table();
			currentCell.Controls.Add(tableController);
			// The rows below are indexed 0 to 4 in cell 0, so this call must produce at least five
			// rows with one cell each.
			TableHelper.SetupTable(tableController, 1, 5);
			tableController.Width = Unit.Percentage(100);
			tableController.CellSpacing = 0;
			tableController.CellPadding = 0;
			tableController.Rows[0].VerticalAlign = VerticalAlign.Top;
			tableController.Rows[1].VerticalAlign = VerticalAlign.Top;
			tableController.Rows[2].VerticalAlign = VerticalAlign.Top;
			tableController.Rows[3].VerticalAlign = VerticalAlign.Top;
			tableController.Rows[4].VerticalAlign = VerticalAlign.Top;


			var m_labelSecurity = new SectionHeadingControl
			{
				ID = "m_securityHeader",
				Text = _resourceManager.GetString("security"),
			};
			tableController.Rows[0].Cells[0].Controls.Add(m_labelSecurity);


			m_radioLocalSystem.ID = "m_radioLocalSystem";
			tableController.Rows[1].Cells[0].Controls.Add(m_radioLocalSystem);
			m_radioLocalSystem.Text = _resourceManager.GetString("localsystem");
			m_radioLocalSystem.GroupName = "security";


			m_radioLoggedOnUser.ID = "m_radioLoggedOnUser";
			tableController.Rows[2].Cells[0].Controls.Add(m_radioLoggedOnUser);
			m_radioLoggedOnUser.Text = _resourceManager.GetString("loggedonuser");
			m_radioLoggedOnUser.GroupName = "security";

			m_radioSpecifyUsername.ID = "m_radioSpecifyUsername";
			tableController.Rows[3].Cells[0].Controls.Add(m_radioSpecifyUsername);
			m_radioSpecifyUsername.Text = _resourceManager.GetString("specify");
			m_radioSpecifyUsername.GroupName = "security";


			// Credential grid. Column 0 is an indent 20 px wide, column 1 holds labels and column
			// 2 holds inputs, with one row each for domain, username, password and confirmation.
			Table tableCreds = new Table();
			tableController.Rows[4].Cells[0].Controls.Add(tableCreds);
			TableHelper.SetupTable(tableCreds, 3, 4);

			tableCreds.CellPadding = 0;
			tableCreds.CellSpacing = 0;
			tableCreds.Rows[0].Cells[0].Width = Unit.Pixel(20);
			tableCreds.Rows[0].VerticalAlign = VerticalAlign.Top;
			tableCreds.Rows[1].VerticalAlign = VerticalAlign.Top;
			tableCreds.Rows[2].VerticalAlign = VerticalAlign.Top;
			tableCreds.Rows[3].VerticalAlign = VerticalAlign.Top;

			// Domain
			m_labelDomain.ID = "m_labelDomain";
			tableCreds.Rows[0].Cells[1].Controls.Add(m_labelDomain);
			m_labelDomain.Text = _resourceManager.GetString("domain");

			m_textDomain.ID = "m_textDomain";
			m_textDomain.CssClass = "EditDisplay";
			m_textDomain.Width = Unit.Pixel(200);
			m_textDomain.MaxLength = 80;
			tableCreds.Rows[0].Cells[2].Controls.Add(m_textDomain);


			// Username
			m_labelUsername.ID = "m_labelUsername";
			tableCreds.Rows[1].Cells[1].Controls.Add(m_labelUsername);
			m_labelUsername.Text = _resourceManager.GetString("username");

			m_textUsername.ID = "m_textUsername";
			m_textUsername.CssClass = "EditDisplay";
			m_textUsername.Width = Unit.Pixel(200);
			// The browser caps the username at 20 characters. SaveTaskValues separately rejects an
			// empty name or one longer than 512 characters.
			m_textUsername.MaxLength = 20;
			tableCreds.Rows[1].Cells[2].Controls.Add(m_textUsername);

			//Password
			m_labelPassword.ID = "m_labelPassword";
			tableCreds.Rows[2].Cells[1].Controls.Add(m_labelPassword);
			m_labelPassword.Text = _resourceManager.GetString("password");

			m_textPassword.ID = "m_textPassword";
			m_textPassword.CssClass = "EditDisplay";
			m_textPassword.Width = Unit.Pixel(200);
			tableCreds.Rows[2].Cells[2].Controls.Add(m_textPassword);
			m_textPassword.TextMode = TextBoxMode.Password;
            m_textPassword.MaxLength = 245;

			//Confirm Password
			m_labelConfirm.ID = "m_labelConfirm";
			tableCreds.Rows[3].Cells[1].Controls.Add(m_labelConfirm);
			m_labelConfirm.Text = _resourceManager.GetString("confirm");

			m_textConfirm.ID = "m_textConfirm";
			m_textConfirm.CssClass = "EditDisplay";
			m_textConfirm.Width = Unit.Pixel(200);
			tableCreds.Rows[3].Cells[2].Controls.Add(m_textConfirm);
			m_textConfirm.TextMode = TextBoxMode.Password;
            m_textConfirm.MaxLength = 245;

		}
		#endregion

		#region UserRun Build Method
		/// <summary>
		/// Builds the run conditions section: a heading row, then a nested four-row table. The
		/// logon list is on row 1, the interactive check box on row 2 and the start window list,
		/// indented 20 px, on row 3, while row 0 stays empty. The method is virtual, so a derived
		/// control can replace the section.
		/// </summary>
		protected virtual void BuildUserRunSection(TableCell currentCell)
		{
			Table tableController = new Table();
			currentCell.Controls.Add(tableController);
			TableHelper.SetupTable(tableController, 1, 4);
			tableController.Width = Unit.Percentage(100);
			tableController.CellSpacing = 0;
			tableController.CellPadding = 0;

			tableController.Rows[0].VerticalAlign = VerticalAlign.Top;
			tableController.Rows[1].VerticalAlign = VerticalAlign.Top;
		    var sectionHeading = new SectionHeadingControl
		    {
		        ID = "m_otherHeader",
		        Text = _resourceManager.GetString("userRunConditions"),
		    };
		    tableController.Rows[0].Cells[0].Controls.Add(sectionHeading);
			
			Table m_scriptOptions = TableHelper.Create("m_scriptOptions", 1, 4, tableController.Rows[1].Cells[0].Controls);
			m_scriptOptions.Rows[0].VerticalAlign = VerticalAlign.Top;
			m_scriptOptions.CellSpacing = 0;
			m_scriptOptions.CellPadding = 0;

			m_labelLogonOptions.ID = "m_labelLogonOptions";
			m_scriptOptions.Rows[1].Cells[0].Style.Add(HtmlTextWriterStyle.PaddingLeft, "2px");
			m_scriptOptions.Rows[1].Cells[0].Style.Add(HtmlTextWriterStyle.PaddingTop, "2px");
			m_scriptOptions.Rows[1].Cells[0].Style.Add(HtmlTextWriterStyle.PaddingBottom, "2px");
			m_scriptOptions.Rows[1].Cells[0].Controls.Add(m_labelLogonOptions);
			m_labelLogonOptions.Text = _resourceManager.GetString("logonoptionstext");
			m_scriptOptions.Rows[1].Cells[0].Controls.Add(new LiteralControl("&nbsp;"));

			m_listLogonOptions.ID = "m_listLogonOptions";
			m_listLogonOptions.CssClass = "EditDisplay";
			m_scriptOptions.Rows[1].Cells[0].Controls.Add(m_listLogonOptions);
			// Item order is a contract. OnPreRender and SaveTaskValues map RunRestriction to index
			// 0 usermustlogon, 1 usermaylogon and 2 usernotloggedon, and the client script resets
			// the list to index 0.
			m_listLogonOptions.Items.Clear();
			m_listLogonOptions.Items.Add(new ListItem(_resourceManager.GetString("usermustlogon"), "usermustlogon"));
			m_listLogonOptions.Items.Add(new ListItem(_resourceManager.GetString("usermaylogon"), "usermaylogon"));
			m_listLogonOptions.Items.Add(new ListItem(_resourceManager.GetString("usernotloggedon"), "usernotloggedon"));

			m_cbIsInteractive.ID = "m_cbIsInteractive";
			m_cbIsInteractive.Text = _resourceManager.GetString("cbIsInteractive");
			// The access key is derived from the resource text, so a translated label can change
			// which key triggers the check box.
			m_cbIsInteractive.AccessKey = Common.UIUtilities.GetAccessKey(m_cbIsInteractive.Text);
			m_scriptOptions.Rows[2].Cells[0].Controls.Add(m_cbIsInteractive);

			m_labelScriptWindow.ID = "m_labelScriptWindow";
			m_scriptOptions.Rows[3].Cells[0].Style.Add( HtmlTextWriterStyle.PaddingLeft, "20px" );
			m_scriptOptions.Rows[3].Cells[0].Controls.Add( m_labelScriptWindow ) ;
			m_labelScriptWindow.Text = _resourceManager.GetString("window");
			m_scriptOptions.Rows[3].Cells[0].Controls.Add( new LiteralControl( "&nbsp;" ) );

			m_listScriptWindow.ID = "m_listScriptWindow";
			m_listScriptWindow.CssClass = "EditDisplay";
			m_scriptOptions.Rows[3].Cells[0].Controls.Add( m_listScriptWindow ) ;
			// The order shownormal, hide, minimize, maximize must match the StartWindow switches
			// in ResetControl and SaveTaskValues.
			m_listScriptWindow.Items.Clear();
			m_listScriptWindow.Items.Add(new ListItem(_resourceManager.GetString("shownormal"), "shownormal"));
			m_listScriptWindow.Items.Add(new ListItem(_resourceManager.GetString("hide"), "hide"));
			m_listScriptWindow.Items.Add(new ListItem(_resourceManager.GetString("minimize"), "minimize"));
			m_listScriptWindow.Items.Add(new ListItem(_resourceManager.GetString("maximize"), "maximize"));
		}
		#endregion

		#region Scripts for Page

		/// <summary>
		/// Returns the page script block. As a side effect it adds the onclick and onchange
		/// attributes that call these scripts to the radios, the check box and the logon list.
		/// Because it embeds ClientID values, it must run once the control tree exists, as it does
		/// from OnPreRender.
		/// </summary>
		private string GeneratePageScripts() {
		    // Once the page has loaded, if the logon list is not at index 0, the start window list
		    // and its label are enabled only when the interactive box is checked. The per-instance
		    // click handler, named with this control's ClientID prefix, reapplies that rule on
		    // each toggle.
		    var pageScripts = "" +
@"<script language='javascript'>
window.document.onreadystatechange = function(){
if (document.readyState == 'complete'){
if (document.getElementById('" + m_listLogonOptions.ClientID + @"').selectedIndex != 0){
var chk = document.getElementById('" + m_cbIsInteractive.ClientID + @"').checked;
document.getElementById('" + m_listScriptWindow.ClientID + @"').disabled = !chk;
document.getElementById('" + m_labelScriptWindow.ClientID + @"').disabled = !chk;
}
}
}
function " + ClientID + @"_onIsInteractiveClicked(bChecked){
document.getElementById('" + m_listScriptWindow.ClientID + @"').disabled = !bChecked;
document.getElementById('" + m_labelScriptWindow.ClientID + @"').disabled = !bChecked;
}
";

			// Global handler for the logon list's onchange. It reapplies the interactive rule to
			// the start window list and label.
			string onUserlogonChangedScript = @"function OnUserLogonChange(){
var chk = document.getElementById('" + m_cbIsInteractive.ClientID + @"').checked;
document.getElementById('" + m_listScriptWindow.ClientID + @"').disabled = !chk;
document.getElementById('" + m_labelScriptWindow.ClientID + @"').disabled = !chk;
}
";

			// SWMngPass_OnEnter selects the whole value of the element that raised the event.
			// SWMngPass_OnExit assigns an element's value back to itself.
			string closeScript = @"function SWMngPass_OnEnter(){event.srcElement.select();}
function SWMngPass_OnExit() {var obj = event.srcElement; obj.value = obj.value;}
";

			// selIndex is the index each radio passes below. At 2, for a specified account, the
			// four credential boxes are enabled on white. At 0 or 1 they are disabled and greyed
			// to #f0f0f0, matching OnPreRender. At 1, the logged-on user, the logon list is also
			// forced back to index 0.
			string usernameEnableOnClickScript = @"function " + ClientID + @"_modifyUsername( selIndex )
   {
      var textDomain = document.getElementById( '" + m_textDomain.ClientID + @"' );
      var textUsername = document.getElementById( '" + m_textUsername.ClientID + @"' );
      var textPassword = document.getElementById( '" + m_textPassword.ClientID + @"' );
      var textConfirm = document.getElementById( '" + m_textConfirm.ClientID + @"' );

      if( selIndex == 2 )
      {
         textDomain.disabled = false;
         textUsername.disabled = false;
         textPassword.disabled = false;
         textConfirm.disabled = false;
         textDomain.style.backgroundColor = 'white';
         textUsername.style.backgroundColor = 'white';
         textPassword.style.backgroundColor = 'white';
         textConfirm.style.backgroundColor = 'white';
      }
      else
      {
         textDomain.style.backgroundColor = '#f0f0f0';
         textUsername.style.backgroundColor = '#f0f0f0';
         textPassword.style.backgroundColor = '#f0f0f0';
         textConfirm.style.backgroundColor = '#f0f0f0';
         textDomain.disabled = true;
         textUsername.disabled = true;
         textPassword.disabled = true;
         textConfirm.disabled = true;
      }
      var bEnable = ( selIndex != 1 );" +
@"      if( !bEnable )
      {
document.getElementById('" + m_listLogonOptions.ClientID + @"').selectedIndex = 0;
      }
var chk = document.getElementById('" + m_cbIsInteractive.ClientID + @"').checked;
document.getElementById('" + m_labelScriptWindow.ClientID + @"').disabled = !chk;
document.getElementById('" + m_listScriptWindow.ClientID + @"').disabled = !chk;

   }
</script>";

			// Each radio passes its own index, so the browser updates the fields without a
			// postback.
			m_radioSpecifyUsername.Attributes.Add("onclick", "javascript:" + ClientID + "_modifyUsername( 2 );");
			m_radioLocalSystem.Attributes.Add("onclick", "javascript:" + ClientID + "_modifyUsername( 0 );");
			m_radioLoggedOnUser.Attributes.Add("onclick", "javascript:" + ClientID + "_modifyUsername( 1 );");
			m_cbIsInteractive.Attributes.Add("onclick", "javascript:" + ClientID + "_onIsInteractiveClicked(this.checked);");
			m_listLogonOptions.Attributes.Add("onchange", "javascript:OnUserLogonChange();");

			// The first string opens the script tag and the last one closes it, so they must be
			// joined in this order.
			String scripts = pageScripts + onUserlogonChangedScript + closeScript + usernameEnableOnClickScript;
			return scripts;
		}
		#endregion

		#region Page Render Methods
		/// <summary>
		/// Runs on each request before rendering. It registers the script includes and derives
		/// enabled states from the controls' current check state. It also selects the logon option
		/// from the task and registers the page scripts.
		/// </summary>
		protected override void OnPreRender(EventArgs e)
		{
			base.OnPreRender(e);

            // Includes are keyed per page, so several instances of this control add each file only
            // once.
            if (!Page.ClientScript.IsClientScriptIncludeRegistered("ScriptJSEncryptKey"))
            {
                var scriptJSEncrypt = Page.ClientScript.GetWebResourceUrl(GetType(), "Brareza.SoftwareManagement.Include.jsencrypt.js");
                Page.ClientScript.RegisterClientScriptInclude("ScriptJSEncryptKey", scriptJSEncrypt);
            }

            if (!Page.ClientScript.IsClientScriptIncludeRegistered("ScriptCryptographyKey"))
            {
                var scriptCryptography = Page.ClientScript.GetWebResourceUrl(GetType(), "Brareza.SoftwareManagement.Include.cryptography.js");
                Page.ClientScript.RegisterClientScriptInclude("ScriptCryptographyKey", scriptCryptography);
            }

			// The list is disabled while the logged-on user radio is checked. In the browser,
			// choosing that radio resets the list to index 0 instead.
			m_listLogonOptions.Enabled = !m_radioLoggedOnUser.Checked;

			// The selection follows the task's stored RunRestriction, not the posted list value.
			// UserIsLoggedOn gives 0, None gives 1, and any other value, such as
			// UserIsNotLoggedOn, gives 2. This reverses the switch in SaveTaskValues and needs
			// m_task to be set.
			switch (m_task.AdvancedOptions.RunRestriction)
			{
				case RunRestriction.UserIsLoggedOn:
					m_listLogonOptions.SelectedIndex = 0;
					break;
				case RunRestriction.None:
					m_listLogonOptions.SelectedIndex = 1;
					break;
				default:
					m_listLogonOptions.SelectedIndex = 2;
					break;
			}

			// The credential boxes are usable only for a specified account. Otherwise they are
			// disabled and greyed with the same colour the client script uses. Re-enabling removes
			// the background style.
			if (!m_radioSpecifyUsername.Checked)
			{
				m_textDomain.Enabled = false;
				m_textDomain.Style.Add("background-color", "#f0f0f0");
				m_textUsername.Enabled = false;
				m_textUsername.Style.Add("background-color", "#f0f0f0");
				m_textPassword.Enabled = false;
				m_textPassword.Style.Add("background-color", "#f0f0f0");
				m_textConfirm.Enabled = false;
				m_textConfirm.Style.Add("background-color", "#f0f0f0");
			}
			else
			{
				m_textDomain.Enabled = true;
				m_textDomain.Style.Remove("background-color");
				m_textUsername.Enabled = true;
				m_textUsername.Style.Remove("background-color");
				m_textPassword.Enabled = true;
				m_textPassword.Style.Remove("background-color");
				m_textConfirm.Enabled = true;
				m_textConfirm.Style.Remove("background-color");
			}

			// The start window choice applies only to interactive runs, so the list and its label
			// follow the check box.
			bool isInteractive = m_cbIsInteractive.Checked;
			m_labelScriptWindow.Enabled = isInteractive;
			m_listScriptWindow.Enabled = isInteractive;

			// This is registered on every prerender. The page keeps a single registration for a
			// given type and key, so it is emitted only once.
			Page.ClientScript.RegisterStartupScript(typeof(string), "SMFStartup",
				"<script>setWindowSize(475, 500)</script>");

			// Registered once per page under this type and key. Because GeneratePageScripts also
			// adds the handler attributes, they are attached only when the block is registered
			// here.
			if (!Page.ClientScript.IsClientScriptBlockRegistered("PageScripts"))
			{
				Page.ClientScript.RegisterClientScriptBlock(GetType(), "PageScripts", this.GeneratePageScripts());
			
			}
		}
		/// <summary>
		/// Lays out five rows of one cell each: padding, security section, padding, run conditions,
		/// padding. They are wrapped in literal body tags, with m_initialized appended last. This
		/// runs through EnsureChildControls, which ResetControl calls before setting any control
		/// value.
		/// </summary>
		protected override void CreateChildControls()
		{
			base.CreateChildControls();

			Controls.Add(new LiteralControl("<body onload=PageLoadScript()>"));
			Table tableController = new Table();
			Controls.Add(tableController);
			tableController.Width = Unit.Percentage(100);
			tableController.CellSpacing = 0;
			tableController.CellPadding = 0;

			TableHelper.SetupTable(tableController, 1, 5);

			// Section for padding
			tableController.Rows[0].Cells[0].Text = "&nbsp;";

			// Security Section
			BuildSecuritySection(tableController.Rows[1].Cells[0]);


			// Section for padding
			tableController.Rows[2].Cells[0].Text = "&nbsp;";

			// User Run Section
			BuildUserRunSection(tableController.Rows[3].Cells[0]);

			// Section for padding
			tableController.Rows[4].Cells[0].Text = "&nbsp;";	

			m_initialized.ID = "m_advOptionsIntialized";
			Controls.Add(m_initialized);
			Controls.Add(new LiteralControl("</body>"));
		}

		#endregion

		#region ITaskEditControl Members
		
		/// <summary>
		/// Dialog title text, taken from the DialogHeader resource.
		/// </summary>
		public string ControlDescription
		{
			get
			{
				return _resourceManager.GetString("DialogHeader");
			}
		}


		/// <summary>
		/// Loads a task into the controls. EnsureChildControls runs first so the tree, IDs and list
		/// items exist before values and selections are set. The cast throws if the task is not an
		/// ISWDAdvancedOptionsTask.
		/// </summary>
		public void ResetControl( TaskManagement.IBaseTask task )
		{
			if ( task == null )
			{
				throw new BrireRenNullReferenceException("Unable to reset task options, because the task is null");
			}

			m_task = (ISWDAdvancedOptionsTask)task;

			EnsureChildControls();

			ISWDAdvancedOptions advOptions = m_task.AdvancedOptions;

			m_cbIsInteractive.Checked = advOptions.RunInteractive;

			// Exactly one radio is checked for the three known contexts, and none for any other
			// value. In that case SaveTaskValues stores SystemAccount, since neither the specify
			// nor the logged-on radio is checked.
			m_radioLocalSystem.Checked = (advOptions.ExecutionContext == ExecutionContext.SystemAccount);
			m_radioLoggedOnUser.Checked = (advOptions.ExecutionContext == ExecutionContext.LoggedInAccount);
			m_radioSpecifyUsername.Checked = (advOptions.ExecutionContext == ExecutionContext.SpecifiedAccount);

			m_textUsername.Text = advOptions.UserName;
			m_textDomain.Text = advOptions.UserDomain;

			// The stored password is not loaded into the page. When a username exists, both boxes
			// get the placeholder, so the confirmation check passes and SaveTaskValues keeps the
			// stored password. With no username, the boxes are left as they are.
			if (!string.IsNullOrEmpty(m_textUsername.Text))
			{
				m_textPassword.Password = "{password}_";
				m_textConfirm.Password = "{password}_";
			}

			// Reverse of the StartWindow switch in SaveTaskValues. Any value that is not Hidden,
			// Minimized or Maximized shows as "shownormal".
			switch( advOptions.StartWindow )
			{
				case Brareza.NS.StandardItems.SoftwareDelivery.StartWindow.Hidden:
					m_listScriptWindow.SelectedIndex = 1;
					break;
				case Brareza.NS.StandardItems.SoftwareDelivery.StartWindow.Minimized:
					m_listScriptWindow.SelectedIndex = 2;
					break;
				case Brareza.NS.StandardItems.SoftwareDelivery.StartWindow.Maximized:
					m_listScriptWindow.SelectedIndex = 3;
					break;
				default:
					m_listScriptWindow.SelectedIndex = 0;
					break;
			}
		}

		/// <summary>
		/// Validates the posted values and writes them into the task's AdvancedOptions. Validation
		/// throws UIValidationException before any option changes, so a rejected save leaves the
		/// task as it was.
		/// </summary>
		public void SaveTaskValues( TaskManagement.IBaseTask task )
		{
			if( task == null )
			{
				throw new BrireRenNullReferenceException( "Unable to save the task values, because the task is null" );
			}

			// Make sure the values entered in the username text box pass validation
			if( m_radioSpecifyUsername.Checked )
			{
				// If Specify Username has been selected then the textbox must contain some text.
				if( ( m_textUsername.Text.Length == 0 )
					|| ( m_textUsername.Text.Length > 512 ) )
				{
					// Only length is checked. An empty name or a 513-character name fails, but a
					// name of spaces passes.
					throw new UIValidationException( _resourceManager.GetString("specifyusername") );
				}

				// The Text boxes for Password and Confirm password must have the same value
				if (m_textPassword.Password != m_textConfirm.Password)
				{
					// The raw Password values are compared. Two untouched placeholders match,
					// while retyping only the password makes the pair differ and fail.
					throw new UIValidationException( _resourceManager.GetString("samepassword") );
				}
			}


			// The task is cast from the argument rather than taken from m_task, so a save works
			// even when ResetControl was never called.
			m_task = (ISWDAdvancedOptionsTask)task;

			ISWDAdvancedOptions advOptions = m_task.AdvancedOptions;
			advOptions.RunInteractive = m_cbIsInteractive.Checked;

			// Indexes follow the item order added in BuildUserRunSection: 0 is UserIsLoggedOn, 1 is
			// None, and any other value, including -1 for no selection, is UserIsNotLoggedOn.
			// Reordering those items changes what is saved.
			int logonOption = m_listLogonOptions.SelectedIndex;
			switch ( logonOption )
			{
			case 0:
				advOptions.RunRestriction = Brareza.NS.StandardItems.SoftwareDelivery.RunRestriction.UserIsLoggedOn;
				break;
			case 1:
				advOptions.RunRestriction = Brareza.NS.StandardItems.SoftwareDelivery.RunRestriction.None;
				break;
			default:
				advOptions.RunRestriction = Brareza.NS.StandardItems.SoftwareDelivery.RunRestriction.UserIsNotLoggedOn;
				break;
			}

			if (m_radioSpecifyUsername.Checked)
			{
				advOptions.ExecutionContext = ExecutionContext.SpecifiedAccount;
				advOptions.UserName = m_textUsername.Text;
				advOptions.UserDomain = m_textDomain.Text;
				// Only a changed password is stored. If the box still holds the placeholder from
				// ResetControl, UserPassword keeps its earlier value. For example, editing only
				// the domain leaves the saved password unchanged.
				if (m_textPassword.Password != "{password}_")
				{
					advOptions.UserPassword = m_textPassword.Password;
				}
			}
			else
			{
				// Any account other than a specified one clears the stored credentials. Switching
				// to local system, saving, then switching back means the password must be entered
				// again.
				advOptions.UserName = string.Empty;
				advOptions.UserPassword = string.Empty;
				advOptions.UserDomain = string.Empty;
				// The logged-on user radio maps to LoggedInAccount. Every other case, including no
				// radio checked, becomes SystemAccount.
				advOptions.ExecutionContext = m_radioLoggedOnUser.Checked ? ExecutionContext.LoggedInAccount : ExecutionContext.SystemAccount;
			}

			// Indexes match the order of items in m_listScriptWindow: shownormal, hide, minimize,
			// maximize. Any other index, including -1, is saved as Normal.
			switch( m_listScriptWindow.SelectedIndex )
			{
				case 1:
					advOptions.StartWindow = Brareza.NS.StandardItems.SoftwareDelivery.StartWindow.Hidden;
					break;
				case 2:
					advOptions.StartWindow = Brareza.NS.StandardItems.SoftwareDelivery.StartWindow.Minimized;
					break;
				case 3:
					advOptions.StartWindow = Brareza.NS.StandardItems.SoftwareDelivery.StartWindow.Maximized;
					break;
				default:
					advOptions.StartWindow = Brareza.NS.StandardItems.SoftwareDelivery.StartWindow.Normal;
					break;
			}

		}

		/// <summary>
		/// Only binds the task. Unlike ResetControl it neither builds child controls nor loads
		/// values, but it does give OnPreRender the m_task it needs.
		/// </summary>
		public void SetTaskInstance(TaskManagement.IBaseTask task)
		{
			m_task = (ISWDAdvancedOptionsTask)task;
		}
		#endregion
	}
}
