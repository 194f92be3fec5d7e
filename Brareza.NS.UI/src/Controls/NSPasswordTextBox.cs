/*
 * Renders a password field whose visible value is a fixed placeholder, while the password itself
 * is kept RSA-encrypted and base64 encoded in a "Password" attribute. On pre-render the control
 * registers a script that runs on form submit and encrypts the typed value on the client, unless
 * that value is still the placeholder. The public key for this is placed in a hidden field.
 * Reading Password tells the two cases apart: the placeholder means the stored attribute is
 * decrypted, and any other text is taken as new ciphertext and moved into the attribute.
 * Encryption and decryption run under service impersonation.
 */
using System;
using System.ComponentModel;
using System.Text;
using System.Web.UI;
using System.Web.UI.WebControls;
using Brareza.NS.Security.Cryptography;
using Brareza.NS.Utilities;
using Brareza.WebControls;

namespace Brareza.NS.UI.Controls
{
	[ToolboxData("<{0}:PasswordTextBox runat=server></{0}:PasswordTextBox>")]
	[DefaultProperty("Text")]
	public class NSPasswordTextBox:FilteredTextBoxControl
	{
		#region Members

		/// <summary>
		/// A submitted value that equals this placeholder exactly is treated as an unchanged
		/// password.
		/// </summary>
		public const string S_DEFAULT_PASSWORD = "{password}_";
		protected bool m_passwordRequired = false;
		#endregion

		#region Properties
		[
		Category("Behavior"),
		DefaultValue(""),
		Bindable(false)
		]
		public bool PasswordRequired
		{
			get{return m_passwordRequired;}
			set
			{
				this.EnsureChildControls();
				m_passwordRequired = value;
			}
		}
		[
		Bindable(false),
		Category("Behavior"),
		DefaultValue(""),
		Browsable(false)
		]
		public string Password
		{
			get
			{
				this.EnsureChildControls();
				if(string.IsNullOrEmpty(Text))
				{
					return string.Empty;
				}
				else
				{
					string text = Text;										
					// Check if the input is original masked Password. In that case
					// extract password from the atribute in the custom HTML tag.
					if(text == S_DEFAULT_PASSWORD)
					{
						// If the placeholder is present but no attribute is stored, the
						// placeholder itself is returned as the password.
						if(Attributes["Password"] == null)
						{
							return S_DEFAULT_PASSWORD;
						}
						else
						{
							return RSADecryptString((string)Attributes["Password"]);
						}
					}
												
					// Set the Password attribute from the actual Password
					Attributes["Password"] = Text;
					Text = S_DEFAULT_PASSWORD;					
					
					Attributes["value"] = S_DEFAULT_PASSWORD;
					
					return RSADecryptString((string)Attributes["Password"]);
				}
			}
			set
			{
				this.EnsureChildControls();
				// Only the encrypted form is kept, and the box shows the placeholder.
				Attributes["Password"] = RSAEncryptString(value);
				Attributes["value"] = S_DEFAULT_PASSWORD;
				Text = S_DEFAULT_PASSWORD;
			}
		}
		#endregion
		#region Overridden Methods
		protected override void OnPreRender(EventArgs e)
		{
			base.OnPreRender(e);
			string scriptFunction = string.Format("{0}_Submit", ClientID);
			if(!this.Page.ClientScript.IsClientScriptBlockRegistered(typeof(NSPasswordTextBox), scriptFunction))
			{
				this.Page.ClientScript.RegisterClientScriptBlock(typeof(NSPasswordTextBox), scriptFunction, string.Format(
				@"<script language=javascript>
            function {0}()
            {{                
			    var usrpwdCltr_passwordNameCtrl = document.getElementById('{1}');
    
		        if (usrpwdCltr_passwordNameCtrl != null && usrpwdCltr_passwordNameCtrl.value != '{2}')
		        {{
		            usrpwdCltr_passwordNameCtrl.value = RSAEncryptString(usrpwdCltr_passwordNameCtrl.value);		  
		        }}
            }}
            </script>", scriptFunction, ClientID, S_DEFAULT_PASSWORD));
			}
			// Always register this - required since ASP.NET records the script on onsubmit only once - so if earlier NSPasswordTextbox with its OnSubmit statement was
			// not posted back (when we change the view from one tab to another) then the successive postbacks will not work.
			this.Page.ClientScript.RegisterHiddenField("hiddenNSPublicKey", AsymmetricKeyEncryption.GetPublicKeyForWebPEM());
			this.Page.ClientScript.RegisterOnSubmitStatement(typeof(NSPasswordTextBox), this.GetType().FullName + scriptFunction,
				string.Format("{0}();", scriptFunction));
			// When a password is required, the rendered value is empty, so the user must type one.
			Attributes["value"] = PasswordRequired?string.Empty:S_DEFAULT_PASSWORD;
			// Reading Password here may first move newly submitted ciphertext into the attribute;
			// the decrypted result is then encrypted again for rendering.
			Attributes["Password"] = RSAEncryptString(Password);
		}

		protected override void CreateChildControls()
		{
			Controls.Clear();
			base.CreateChildControls();
			TextMode = TextBoxMode.Password;
		}
		#endregion
		#region Private Methods

		private static string RSAEncryptString(string str)
		{
			string encString;
			using (Impersonate.ImpersonateAsSvc())
			{
				// The encrypted bytes are base64 encoded; RSADecryptString reverses this and reads
				// the decrypted bytes as UTF-8.
				encString = Convert.ToBase64String(AsymmetricKeyEncryption.EncryptWebData(str));
			}
			return encString;
		}
		private static string RSADecryptString(string str)
		{
			string strDecString;
			using (Impersonate.ImpersonateAsSvc())
			{
				strDecString = Encoding.UTF8.GetString(AsymmetricKeyEncryption.DecryptWebData(str));		
			}
			return strDecString;
		}		
		#endregion
	}
}
