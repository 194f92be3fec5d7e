/*
 * Shows a clickable link that opens a password control, and stores the new password in session
 * state. CreateChildControls adds both children, and OnLoad sets the OK-click callback and
 * subscribes to PasswordChanged. OnPreRender emits script: showPasswordReset opens the control, a
 * window object named after ClientID shows or hides the link, and the OK callback marks the page
 * dirty when m_basePageDirtyCtrl exists.
 */
using System;
using System.Text;
using System.Web.UI;
using System.Web.UI.WebControls;
using Brareza.WebControls;
using System.IO;

namespace Brareza.TaskManagement.UI.Controls
{
    public class ResetPasswordControl : WebControl
    {
        private bool m_visible = false;
        private PasswordControl m_password = new PasswordControl();
        private Label m_passwordText = new System.Web.UI.WebControls.Label();
        private string m_showPasswordScript = "showPasswordReset";
        /// <summary>
        /// Session key under which PasswordChanged stores the entered password; callers set
        /// SessionPasswordName to read it back.
        /// </summary>
        private string m_sessionPasswordName = "SpecificUserPassword";

        public string SessionPasswordName
        {
            get { return m_sessionPasswordName; }
            set { m_sessionPasswordName = value; }
        }

        public override bool Visible
        {
            get
            {
                EnsureChildControls();
                return base.Visible;
            }
            // Only the link's display style changes here, and the value is kept in m_visible;
            // base.Visible, which the getter returns, is left as it is.
            set
            {
                EnsureChildControls();
                m_passwordText.Attributes.Add("style", "color:blue; text-decoration:underline; cursor:pointer;display:" + (value? "block;" : "none;"));
                m_visible = value;
            }
        }

        protected override void CreateChildControls()
        {
            m_password.ID = "passwordControl";
            m_passwordText.ID = "m_passwordText";
            m_passwordText.Text = Resources.GetString("changepasswordtext");
            // Clicking the link passes the link element to showPasswordReset, which calls show on
            // the password control's client object with it.
            m_passwordText.Attributes.Add("onclick", m_showPasswordScript + "(this)");
            Controls.Add(m_password);
            Controls.Add(m_passwordText);
            
            base.CreateChildControls();
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            m_password.ClientSideOnOkClick = string.Format("{0}_passwordOkClick", ClientID);
            // Subscribed on every load, since event handlers are not kept between requests.
            m_password.PasswordChanged += new PasswordControl.PasswordEventHandler(PasswordChanged);
        }

        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);
            StringWriter script = new StringWriter();
            script.WriteLine("<script language='javascript'>");
            script.WriteLine("function {0}(opener)", m_showPasswordScript);
            script.WriteLine("{");
            script.WriteLine("{0}.show(opener);", m_password.ClientID);
            script.WriteLine("}");
            script.WriteLine("function Brareza_TaskManagement_ResetPasswordControl()");
            script.WriteLine("{}");
            script.WriteLine("Brareza_TaskManagement_ResetPasswordControl.prototype.show = function()");
            script.WriteLine("{");
            script.WriteLine("{0}.style.display = 'block';", m_passwordText.ClientID);
            script.WriteLine("}");
            script.WriteLine("Brareza_TaskManagement_ResetPasswordControl.prototype.hide = function()");
            script.WriteLine("{");
            script.WriteLine("{0}.style.display = 'none';", m_passwordText.ClientID);
            script.WriteLine("}");
            script.WriteLine("window." + this.ClientID + " = new Brareza_TaskManagement_ResetPasswordControl();");
            script.WriteLine("function {0}_passwordOkClick()", ClientID);
            script.WriteLine("{");
            // The try/catch lets pages without m_basePageDirtyCtrl accept the password without a
            // script error.
            script.WriteLine("try {{ m_basePageDirtyCtrl.setDirty(); }} catch(err) {{}}");
            script.WriteLine("}");
            script.WriteLine("</script>");

            // Registered under typeof(string) with a fixed key, so only the first such script on a
            // page is emitted.
            Page.ClientScript.RegisterStartupScript(typeof(string), "showPasswordReset", script.ToString());
        }

        protected void PasswordChanged(object sender, PasswordControl.PasswordEventArgs e)
        {
            string password = e.password;
            Page.Session[SessionPasswordName] = password;
        }
    }
}
