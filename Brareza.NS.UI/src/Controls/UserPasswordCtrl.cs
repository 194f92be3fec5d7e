using System;
using System.Text;
using System.Reflection;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.ComponentModel;
using System.Runtime.InteropServices;
using Brareza.NS.Logging;
using Brareza.NS.Security.Cryptography;
using Brareza.NS.UI;
using Brareza.NS.Utilities;
using System.Security.Cryptography;

namespace Brareza.NS.UI.Controls
{
	/// <summary>
	/// User/Password controller which will encrypt the password while in memory.
	/// </summary>
	[ DefaultProperty("User")]
	[ ToolboxData("<{0}:UserPasswordCtrl runat=server></{0}:UserPasswordCtrl>")]
	[ Guid("2995E4CD-2632-45EB-B674-799EEF5DEFDC")]
	public class UserPasswordCtrl : WebControl, INamingContainer
	{
		#region UserPasswordCtrl Controls
		protected System.Web.UI.WebControls.Label lblConfirmPassword;
		protected System.Web.UI.WebControls.Label lblPassword;
		protected System.Web.UI.WebControls.Label lblUser;
		protected System.Web.UI.WebControls.TextBox txtConfirmPassword;
		protected System.Web.UI.WebControls.TextBox txtPassword;
		protected System.Web.UI.WebControls.TextBox txtUser;
		#endregion

		#region Data Members
		///<summary>
		///The resource manager for this control.
		///</summary>
		protected System.Resources.ResourceManager m_rm = new Brareza.NS.Utilities.BrarezaResourceManager(MethodInfo.GetCurrentMethod().ReflectedType);

		private string m_confirmPwdEnterFunction = "";
		private string m_confirmPwdExitFunction = "";
		private string m_formatUsernameFunction = string.Empty;
		private string m_confirmPwdLabelText = "";
		private string m_errorMessage = "";
		protected bool m_passwordRequired = false;
		private string m_passwordLabelText = "";
		private string m_passwordEnterFunction = "";
		private string m_passwordExitFunction = "";
		private string m_userLabelText = "";
		private bool m_showConfirmPassword = true;
		private string m_onchange = "";
		private bool m_isValid = false;
		private bool m_useDpapi = false;

        ///<summary>
        ///A constant which cannot be produced by encrypting or hashing a string.
        ///</summary>
        public const string S_DEFAULT_PASSWORD = "{password}_";
		#endregion

		#region Construction
		/// <summary>
		/// Constructs a UserPasswordCtrl
		/// </summary>
		public UserPasswordCtrl()
		{
			// load labels from resources
			m_confirmPwdLabelText = m_rm.GetString("ConfirmPasswordLabel");
			m_passwordLabelText = m_rm.GetString("PasswordLabel");
			m_userLabelText = m_rm.GetString("UserLabel");
		}
		#endregion

		#region View state
		/// <summary>
		/// Restores the passwords from the encrypted values kept in the view state.
		/// </summary>
		/// <param name="savedState">The saved view state.</param>
		protected override void LoadViewState(object savedState)
		{
			// The base view state must be restored before the encrypted entries can be read, and
			// the text boxes must exist before their Text is set.
			base.LoadViewState(savedState);
			this.EnsureChildControls();
			// An entry that is missing or empty comes back as is, so a page without saved
			// passwords restores null or empty text.
			txtPassword.Text = DecryptString(ViewState["Password"] as string);
			txtConfirmPassword.Text = DecryptString(ViewState["ConfirmPassword"] as string);
		}

		/// <summary>
		/// Stores the passwords encrypted in the view state.
		/// </summary>
		/// <returns>The saved view state.</returns>
		protected override object SaveViewState()
		{
			// These entries are written before base.SaveViewState so that they are part of the
			// state it returns; written after, they would not travel with the page.
			ViewState["Password"] = EncryptString(txtPassword.Text);
			ViewState["ConfirmPassword"] = EncryptString(txtConfirmPassword.Text);
			return base.SaveViewState();
		}
		#endregion

		protected override void CreateChildControls()
		{
			Controls.Clear();
			base.CreateChildControls ();

			#region user
			lblUser = new Label();
			lblUser.ID = "lblUser";
			lblUser.Text = m_userLabelText;
			lblUser.CssClass = "txtFldLabel";
			this.Controls.Add(lblUser);

			
				// The user box is built as a FilteredTextBox but kept in a TextBox field, so only
				// TextBox members are used on it here.
				txtUser = new Common.UI.Controls.FilteredTextBox();			
				txtUser.ID = "txtUser";
				txtUser.AccessKey = Brareza.Common.UIUtilities.GetAccessKey(m_userLabelText);

				// The function name comes from the type name, not the client ID, so every instance
				// on a page shares one formatter function and one script block.
				m_formatUsernameFunction = string.Format("{0}_FormatUsername", this.GetType().Name);
				// The handler is appended to any existing onchange text; setting OnChange later
				// replaces the whole attribute, formatter included.
				txtUser.Attributes ["onchange"] +=
                    string.Format("javascript:{0}(this);", m_formatUsernameFunction);


			this.Controls.Add(txtUser);
			#endregion

			#region password
			lblPassword = new Label();
			lblPassword.ID = "lblPassword";
			lblPassword.Text = m_passwordLabelText;
			lblPassword.CssClass = "txtFldLabel";
			this.Controls.Add(lblPassword);

			txtPassword = new Common.UI.Controls.FilteredTextBox();
			txtPassword.ID = "txtPassword";
			txtPassword.AccessKey = Brareza.Common.UIUtilities.GetAccessKey(m_passwordLabelText);

			// The enter and exit names use the ClientID, so each instance gets its own script
			// functions, unlike the username formatter.
			m_passwordEnterFunction = txtPassword.ClientID + "_OnEnter";

			txtPassword.TextMode = TextBoxMode.Password;
			// When no password is required both boxes start with S_DEFAULT_PASSWORD, so an
			// untouched box can be told apart from one the user cleared.
			string txt = string.Empty;
			// PasswordRequired is read while the children are built, so a value set after this
			// call does not change this initial text.
			if(!PasswordRequired)
			{
				txt = S_DEFAULT_PASSWORD;
			}			
			txtPassword.Text = txt;
			txtPassword.Attributes.Add ("onfocus", string.Format("{0}()",m_passwordEnterFunction));

			m_passwordExitFunction = txtPassword.ClientID + "_OnExit";
			txtPassword.Attributes.Add ("onblur", string.Format("{0}()",m_passwordExitFunction ));
			this.Controls.Add(txtPassword);
			#endregion

			#region confirm password
			lblConfirmPassword = new Label();
			lblConfirmPassword.ID = "lblConfirmPassword";
			// Hidden by visibility only, so the label still takes its space; ShowConfirmPassword
			// also sets display to collapse it.
			lblConfirmPassword.Style.Add("VISIBILITY", m_showConfirmPassword ? "visible" : "hidden");
			lblConfirmPassword.CssClass = "txtFldLabel";
			lblConfirmPassword.Text = m_confirmPwdLabelText;
			this.Controls.Add(lblConfirmPassword);


			txtConfirmPassword = new Common.UI.Controls.FilteredTextBox();
			txtConfirmPassword.ID = "txtConfirmPassword";
			txtConfirmPassword.AccessKey = Brareza.Common.UIUtilities.GetAccessKey(m_confirmPwdLabelText);

			txtConfirmPassword.Style.Add("VISIBILITY", m_showConfirmPassword ? "visible" : "hidden");
			txtConfirmPassword.Style.Add("WIDTH", "90%");

			m_confirmPwdEnterFunction = txtConfirmPassword.ClientID + "_OnEnter";
			txtConfirmPassword.TextMode = TextBoxMode.Password;
			txtConfirmPassword.Text = txt;
			txtConfirmPassword.Attributes.Add ("onfocus", string.Format("{0}()",m_confirmPwdEnterFunction));

			m_confirmPwdExitFunction = txtConfirmPassword.ClientID + "_OnExit";
			txtConfirmPassword.Attributes.Add ("onblur", string.Format("{0}()",m_confirmPwdExitFunction));

			this.Controls.Add(txtConfirmPassword);
			#endregion
		}

        #region private methods

        /// <summary>
        /// Returns base64 text. With DPAPI the data is bound to the current Windows user, so the
        /// same account must decrypt it; otherwise a named symmetric key is read while
        /// impersonating the service account.
        /// </summary>
        private string EncryptString(string str)
        {
            if (UseDPAPI)
            {
                // The plain bytes are held by an Eraser that is disposed as soon as the block
                // ends.
                using (Eraser<byte> plainData = Encoding.Unicode.GetBytes(str))
                {
                    byte[] encryptedData = ProtectedData.Protect(plainData.Value, null, DataProtectionScope.CurrentUser);
                    return Convert.ToBase64String(encryptedData);
                }
            }
            else
            {
                using (ImpersonationContext ctx = Brareza.NS.Utilities.Impersonate.ImpersonateAsSvc())
                {
                    using (Brareza.NS.Security.Cryptography.SymmetricKeyInfo key = SymmetricKeyManager.GetKey("NS.UserPassCtrl", SymmetricKeyTemplate.Default))
                    {
                        return Brareza.NS.Utilities.BasicCrypto.EncryptToBase64String(str, key);
                    }
                }
            }
        }

        /// <summary>
        /// Must use the same UseDPAPI setting as the encryption; a DPAPI string cannot be read with
        /// the symmetric key or the other way round.
        /// </summary>
        private string DecryptString(string str)
        {
            // Null or empty input is returned unchanged, without touching DPAPI or the key store.
            if ( string.IsNullOrEmpty( str ) )
            {
                return str;
            }

            if (UseDPAPI)
            {
                // Throws FormatException if the text is not valid base64.
                byte[] encryptedData = Convert.FromBase64String(str);
                using (Eraser<byte> data = ProtectedData.Unprotect(encryptedData, null, DataProtectionScope.CurrentUser))
                {
                    return Encoding.Unicode.GetString(data.Value);
                }
            }
            else
            {
                using (ImpersonationContext ctx = Brareza.NS.Utilities.Impersonate.ImpersonateAsSvc())
                {
                    using (Brareza.NS.Security.Cryptography.SymmetricKeyInfo key = SymmetricKeyManager.GetKey("NS.UserPassCtrl"))
                    {
                        return Brareza.NS.Utilities.BasicCrypto.DecryptStringFromBase64String(str, key);
                    }
                }
            }
        }
        #endregion

		protected override void Render(HtmlTextWriter writer)
		{
			RenderControlTop(writer);
			RenderControlContents(writer);
			RenderControlBottom(writer);
		}

		#region Properties
		///<summary>
		///If <code>true</code> then a value is required for the password.
		/// If <code>false</code> then a blank value is allowed as a password.
		///</summary>
		[DefaultValue("")]
		[Category("Behavior")]
		[Bindable(false)]
		public bool PasswordRequired
		{
			get { return m_passwordRequired; }
			set 
			{
				// The children are built here so that CreateChildControls reads the old flag, not
				// the value being set.
				EnsureChildControls();
				m_passwordRequired = value;
			}
		}

		///<summary>
		///Gets/sets the client-side javascript code that is ran whenever the text in the control
		/// is changed.
		///</summary>
		[
		DefaultValue(""),
		Category("Behavior"),
		Bindable(false),
		Description("The optional client-side code to run whenever the text in any of the fields changes.")
		]
		public string OnChange
		{
			get
			{
				return m_onchange;
			}
			set
			{
				// The given code replaces, not joins, the onchange text of all three boxes, which
				// drops the username formatter call added at creation.
				EnsureChildControls();
				m_onchange = value;
				txtConfirmPassword.Attributes.Add("onchange", m_onchange);
				txtPassword.Attributes.Add("onchange", m_onchange);
				txtUser.Attributes.Add("onchange", m_onchange);
			}
		}

		///<summary>
		///Gets/sets a value which indicates whether the passwords are protected with DPAPI
		/// instead of the symmetric key.
		///</summary>
		[
		Category("Behavior"),
		Bindable(false),
		DefaultValue(false)
		]
		public bool UseDPAPI
		{
			get
			{
				return m_useDpapi;
			}
			set
			{
				m_useDpapi = value;
			}
		}

		///<summary>
		///Gets the user from the user text box.
		///</summary>
		[
		Bindable(false),
		Category("Behavior"),
		DefaultValue("")
		]
		public string User
		{  
			get
			{
				EnsureChildControls();
				return txtUser.Text;
			}
			set
			{
				EnsureChildControls();
				// A null user is stored as empty and any other value is trimmed, so reading User
				// may not return what was set.
				txtUser.Text = (value == null) ? String.Empty : value.Trim();

				// An empty user makes a password required; any other user allows the placeholder
				// password.
				if(value == null || value == String.Empty)
				{
					PasswordRequired = true;
				}
				else
				{
					PasswordRequired = false;
				}
			}
		}

		///<summary>
		///Gets the bound password.
		///</summary>
		[
		Bindable(false),
		Browsable(false),
		Category("Behavior"),
		DefaultValue("")
		]
		public string Password
		{
			get
			{
				EnsureChildControls();
				string txt = txtPassword.Text;

				// The placeholder means the user left the box alone, so the real value is
				// decrypted from the Password attribute and written back into the box.
				if(txt == S_DEFAULT_PASSWORD)
				{
					txtPassword.Text = DecryptString(txtPassword.Attributes["Password"]);
				}

				return txtPassword.Text;
			}
			set
			{
				EnsureChildControls();
				txtPassword.Text = value;
				// This will always be set before PreRender so it is safe to still encrypt it
				txtPassword.Attributes["Password"] = EncryptString(txtPassword.Text);
			}
		}

		///<summary>
		///Gets the bound password.
		///</summary>
		[
		Bindable(false),
		Browsable(false),
		Category("Behavior"),
		DefaultValue("")
		]
		public string ConfirmPassword
		{
			get
			{
				EnsureChildControls();
				string txt = txtConfirmPassword.Text;
				if(txt == S_DEFAULT_PASSWORD)
				{
					txtConfirmPassword.Text = DecryptString(txtConfirmPassword.Attributes["Password"]);
				}
	
				return txtConfirmPassword.Text;
			}
			set
			{
				EnsureChildControls();
				txtConfirmPassword.Text = value;
				// This will always be set before PreRender so it is safe to still encrypt it
				txtConfirmPassword.Attributes["Password"] = EncryptString(txtConfirmPassword.Text);
			}
		}

		///<summary>
		///Returns true if the password has been changed since being databound.
		///</summary>
		[
		Bindable(false),
		Category("Behavior"),
		DefaultValue(false)
		]
		public bool PasswordChanged
		{
			get
			{
				bool ret = false;
				if(PasswordRequired)
				{
					// With a password required, any text in either box counts as a change; without
					// one, anything other than the placeholder in either box counts.
					if(txtPassword.Text != string.Empty || txtConfirmPassword.Text != string.Empty)
					{
						ret = true;
					}
				}
				else
				{
					if(txtPassword.Text != S_DEFAULT_PASSWORD || txtConfirmPassword.Text != S_DEFAULT_PASSWORD)
					{
						ret = true;
					}
				}

				return ret;
			}
		}

		///<summary>
		/// Gets/sets a value which indicates whether or not the confirm password
		/// should be shown.
		///</summary>
		[
		Bindable(false),
		Category("Appearance"),
		DefaultValue(true)
		]
		public bool ShowConfirmPassword
		{
			get
			{
				return m_showConfirmPassword;
			}
			set
			{
				EnsureChildControls();
				m_showConfirmPassword = value;
				// Both visibility and display are set: visibility alone would leave an empty gap
				// in the table.
				lblConfirmPassword.Style.Add("VISIBILITY", value ? "visible" : "hidden");
				txtConfirmPassword.Style.Add("VISIBILITY", value ? "visible" : "hidden");
				lblConfirmPassword.Style.Add("DISPLAY", value ? "block" : "none");
				txtConfirmPassword.Style.Add("DISPLAY", value ? "block" : "none");
			}
		}

		///<summary>
		/// Gets a value which indicates whether or not the password and the
		/// confirm password are equal.
		///</summary>
		[
		Bindable(false),
		Browsable(false),
		Category("Behavior"),
		DefaultValue(true)
		]
		public bool IsValid
		{
			get
			{
				return m_isValid;
			}
		}

		///<summary>
		/// A description of the errors that may be generated by a call to 
		/// Validate.
		///</summary>
		[
		Bindable(false),
		Browsable(false),
		Category("Behavior"),
		DefaultValue("")
		]
		public string ErrorMessage
		{
			get
			{
				return m_errorMessage;
			}
		}

		///<summary>
		///Gets/sets the text value for the confirm password label.
		///</summary>
		[
		Bindable(false),
		Category("Appearance"),
		DefaultValue("")
		]
		public string ConfirmPasswordLabel
		{
			get
			{
				EnsureChildControls();
				return lblConfirmPassword.Text;
			}
			set
			{
				EnsureChildControls();
				m_confirmPwdLabelText = value;
				lblConfirmPassword.Text = value;
				txtConfirmPassword.AccessKey = Brareza.Common.UIUtilities.GetAccessKey(m_confirmPwdLabelText);
			}
		}

		///<summary>
		///Gets/sets the text value for the password label.
		///</summary>
		[
		DefaultValue(""),
		Category("Appearance"),
		Bindable(false)
		]
		public string PasswordLabel
		{			
			get
			{
				EnsureChildControls();
				return lblPassword.Text;
			}
			set
			{
				EnsureChildControls();
				m_passwordLabelText = value;
				lblPassword.Text = value;
				txtPassword.AccessKey = Brareza.Common.UIUtilities.GetAccessKey(m_passwordLabelText);
			}
		}

		///<summary>
		///Gets/sets the text value for the user label.
		///</summary>
		[
		Bindable(false),
		Category("Appearance"),
		DefaultValue("")
		]
		public string UserLabel
		{
			get
			{
				EnsureChildControls();
				return lblUser.Text;
			}
			set
			{
				EnsureChildControls();
				m_userLabelText = value;
				lblUser.Text = value;
				txtUser.AccessKey = Brareza.Common.UIUtilities.GetAccessKey(m_userLabelText);
			}
		}
		#endregion

		#region Users
		protected virtual void RenderControlTop(HtmlTextWriter writer)
		{
			AddAttributesToRender(writer);
			writer.AddAttribute(HtmlTextWriterAttribute.Cellpadding, "0", false);
			// The table opened here is closed by RenderControlBottom, so overrides must keep the
			// two paired.
			writer.RenderBeginTag(HtmlTextWriterTag.Table);
		}

		protected virtual void RenderControlContents(HtmlTextWriter writer)
		{
			// ## row - domain

			// begin outer table
			writer.RenderBeginTag (HtmlTextWriterTag.Tr);

			// border gap
			writer.AddAttribute (HtmlTextWriterAttribute.Style, "WIDTH: 5%");
			writer.RenderBeginTag (HtmlTextWriterTag.Td);
			writer.RenderEndTag ();

			// label
			writer.AddAttribute (HtmlTextWriterAttribute.Style, "WIDTH: 40%");
			writer.RenderBeginTag (HtmlTextWriterTag.Td);
			lblUser.RenderControl (writer);
			writer.RenderEndTag ();

			// textbox
			writer.AddAttribute (HtmlTextWriterAttribute.Style, "WIDTH: 55%");
			writer.RenderBeginTag (HtmlTextWriterTag.Td);
			// This width is taken by the text box's own tag, since AddAttribute applies to the
			// next tag written.
			writer.AddAttribute (HtmlTextWriterAttribute.Style, "WIDTH: 90%");
			txtUser.RenderControl (writer);
			writer.RenderEndTag ();

			// end outer table
			writer.RenderEndTag ();

			// ## row - password

			// start outer table
			writer.RenderBeginTag (HtmlTextWriterTag.Tr);
		
			// border gap
			writer.RenderBeginTag (HtmlTextWriterTag.Td);
			writer.RenderEndTag ();

			// label
			writer.RenderBeginTag (HtmlTextWriterTag.Td);
			lblPassword.RenderControl (writer);
			writer.RenderEndTag ();

			// textbox
			writer.RenderBeginTag (HtmlTextWriterTag.Td);
			writer.AddAttribute (HtmlTextWriterAttribute.Style, "WIDTH: 90%");
			txtPassword.RenderControl (writer);
			writer.RenderEndTag ();

			// end outer table
			writer.RenderEndTag ();

			// ## row - confirm password

			// start outer table
			writer.RenderBeginTag (HtmlTextWriterTag.Tr);

			// border gap
			writer.RenderBeginTag (HtmlTextWriterTag.Td);
			writer.RenderEndTag ();
	
			// label
			writer.RenderBeginTag (HtmlTextWriterTag.Td);
			lblConfirmPassword.RenderControl (writer);
			writer.RenderEndTag ();

			// textbox
			writer.RenderBeginTag (HtmlTextWriterTag.Td);
			writer.AddAttribute (HtmlTextWriterAttribute.Style, "WIDTH: 100%");
			txtConfirmPassword.RenderControl (writer);
			writer.RenderEndTag ();

			// end outer table
			writer.RenderEndTag();

		}

		protected virtual void RenderControlBottom(HtmlTextWriter writer)
		{
			// end top level table
			writer.RenderEndTag();
		}
		#endregion

		protected override void OnLoad (EventArgs e)
		{
			// Make sure to create the controls if not already created
			this.EnsureChildControls();

			// Ensure that we are on a page
			if (Page != null)
			{
				// Register the functions
				if (!Page.ClientScript.IsClientScriptBlockRegistered(typeof (UserPasswordCtrl), m_passwordEnterFunction))
				{
					// Registered once per function name, so two instances never write the same
					// block twice.
					Page.ClientScript.RegisterClientScriptBlock(typeof(UserPasswordCtrl), m_passwordEnterFunction,
						string.Format(
@"<script language=javascript>
function {0}() {{
event.srcElement.select();
}} </script>", m_passwordEnterFunction, txtPassword.UniqueID ));
				}

				if (!Page.ClientScript.IsClientScriptBlockRegistered(typeof (UserPasswordCtrl), m_passwordExitFunction))
				{
					Page.ClientScript.RegisterClientScriptBlock(typeof(UserPasswordCtrl), m_passwordExitFunction,
						string.Format(
@"<script language=javascript>
function {0}() {{
var obj = event.srcElement; 
obj.value = obj.value;
}} </script>", m_passwordExitFunction, txtPassword.UniqueID ));
				}

				if (!Page.ClientScript.IsClientScriptBlockRegistered(typeof (UserPasswordCtrl), m_confirmPwdEnterFunction))
				{
					Page.ClientScript.RegisterClientScriptBlock(typeof(UserPasswordCtrl), m_confirmPwdEnterFunction,
						string.Format(
@"<script language=javascript>
function {0}() {{
event.srcElement.select();
}} </script>", m_confirmPwdEnterFunction, txtConfirmPassword.ClientID));
				}

				if (!Page.ClientScript.IsClientScriptBlockRegistered(typeof (UserPasswordCtrl), m_confirmPwdExitFunction))
				{
					Page.ClientScript.RegisterClientScriptBlock(typeof(UserPasswordCtrl), m_confirmPwdExitFunction,
						string.Format(
@"<script language=javascript>
function {0}() {{
var obj = event.srcElement; 
obj.value = obj.value;
}} </script>", m_confirmPwdExitFunction, txtConfirmPassword.ClientID));
				}

				// Format the username
				if (!Page.ClientScript.IsClientScriptBlockRegistered(
					typeof (UserPasswordCtrl), m_formatUsernameFunction))
				{
					// Replace is used instead of string.Format because the script holds braces and
					// a {1} inside the regex that Format would reject or fill in.
					Page.ClientScript.RegisterClientScriptBlock(
						typeof(UserPasswordCtrl), 
						m_formatUsernameFunction,
@"<script language=javascript>
								function {0}(input)
								{
									var regex = /^[^\\]+\\{1}/;
									var domain = input.value.match(regex);
									if (domain != null && domain.length > 0)
									{
										input.value = input.value.replace(domain[0], domain[0].toUpperCase());
									}
								}
								</script>".Replace("{0}", m_formatUsernameFunction));
				}
				
			}
			base.OnLoad (e);
		}

		protected override void OnPreRender(EventArgs e)
		{
			base.OnPreRender (e);
			
			// Execute the username formatter the first time just to make it looks nice
			if (!Page.ClientScript.IsStartupScriptRegistered(
				typeof(UserPasswordCtrl), 
				m_formatUsernameFunction))
			{
				Page.ClientScript.RegisterStartupScript(
					typeof(UserPasswordCtrl), 
					m_formatUsernameFunction,

@"
				<script language = 'javascript'>
				{0}(document.getElementById('{1}'));
				</script>
				".Replace("{0}", m_formatUsernameFunction).Replace("{1}", txtUser.ClientID)
					);
			}

			// Need to pre-set and pre-encrypt some things to support load, with not encryption.
			txtPassword.Attributes["Value"] = PasswordRequired ? string.Empty : S_DEFAULT_PASSWORD;
			// The current text is encrypted into the Password attribute at prerender, so the
			// getter can recover it when a post brings back only the placeholder.
			txtPassword.Attributes["Password"] = EncryptString(txtPassword.Text);

			txtConfirmPassword.Attributes["Value"] = PasswordRequired ? string.Empty : S_DEFAULT_PASSWORD;
			txtConfirmPassword.Attributes["Password"] = EncryptString(txtConfirmPassword.Text);
		}

		/// <summary>
		/// Compares the password and confirm password.
		/// </summary>
		public void Validate()
		{
			// With the confirm box hidden the control is always valid and the passwords are not
			// compared.
			m_isValid = (m_showConfirmPassword == false);
			if(m_isValid)
			{
				// it's ok if confirm password is hidden
				m_errorMessage = "";
			}
			else 
			{
				// check the passwords
				m_isValid = (String.Compare(Password, ConfirmPassword)==0);
				if(m_isValid)
				{
					// password and confirm are the same
					m_errorMessage = "";
				}
				else
				{
					// password and confirm are different
					m_errorMessage = m_rm.GetString("PasswordErrorMessage");
				}
			}
		}

		/// <summary>
		/// Used for unit testing purposes to test the confirm password functions.
		/// </summary>
		/// <exception cref="System.ApplicationException">Thrown when the encryption and or decryption fails.</exception>
		public void Test_EncryptDecryptString()
		{
			// Encrypts and decrypts a fixed string with the current UseDPAPI setting and throws
			// ApplicationException if the round trip does not give it back.
			string input = "myTestSecret";
			string intermediateCryptoString = EncryptString(input);
			string output = DecryptString(intermediateCryptoString);

			// this should not differ
			if(input != output)
			{
				throw new ApplicationException("Test failed... expected "
					+ input + " but received " + output);
			}
		}
	}
}
