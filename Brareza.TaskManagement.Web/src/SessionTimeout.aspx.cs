/*
 * Page shown after a session timeout, offering a link whose behaviour depends on the query string.
 * With sessionTimeoutUrl, a Base64-encoded UTF-8 URL, the link reloads that URL if it points to
 * the same host over http or https, and may redirect there at once. Otherwise, with
 * closeVirtualRefreshMain, the link runs a script that reloads a frame of the top window and
 * destroys the dialog window. In every other case the link is hidden.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using Brareza.Common;
using Brareza.NS.UI;

namespace Brareza.TaskManagement.Web
{
	[Guid("a3f2c1c2-938d-4284-98ed-6f0894f91c5f")]
	public class SessionTimeout : BrarezaPage
	{
		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);

			// Ensure the child controls have been created
			EnsureChildControls();

            m_labelTitle.Text = Resources.GetString("sessionTimeoutHeader");

            String sessionTimeoutUrl = Request.QueryString["sessionTimeoutUrl"];

            if (sessionTimeoutUrl != null)
            {
                // Convert.FromBase64String throws FormatException if the value is not valid
                // Base64.
                string reloadUrl = Encoding.UTF8.GetString(Convert.FromBase64String(sessionTimeoutUrl));

                // A URL that fails the check only hides the link, and no redirect happens.
                if (IsLocalUrl(reloadUrl))
                {
                    m_link.Target = "_self";
                    m_link.NavigateUrl = reloadUrl;
                    m_link.Text = Resources.GetString("clickToReloadPage");

                    // Any value of autoRedir, even an empty one, triggers the redirect, and
                    // Response.Redirect(string) ends the response.
                    if (Request.QueryString["autoRedir"] != null)
                        Response.Redirect(m_link.NavigateUrl);
                }
                else
                    m_link.Visible = false;
            }
            else 
            {
                if (Request.QueryString["closeVirtualRefreshMain"] != null)
                {
                    StringWriter script = new StringWriter();

                    // On page load, the control window is cleared with the return value, then refresh the opener window and close this window

                    script.WriteLine("<script type='text/javascript'>");
                    script.WriteLine("function closeAndRefreshMain()");
                    script.WriteLine("{");
                    script.WriteLine("// set the return value");
                    script.WriteLine(Escaping.Escape("window.returnValue = \"<dialog result='canceled'/>\";", EscapeFor.Xml));
                    script.WriteLine("// try to close with");
                    // Assigning the frame's location.href to itself reloads that frame.
                    script.WriteLine("top.frames[0].frames[1].location.href = top.frames[0].frames[1].location.href;");
                    script.WriteLine("top.windowManager.destroyWindow( top.getDialogWindow( window ) );");

                    script.WriteLine("}");
                    script.WriteLine("</script>");

                    Page.ClientScript.RegisterClientScriptBlock(typeof(string), "virtualCloseAndRefresh", script.ToString());

                    m_link.NavigateUrl = "#";
                    m_link.Attributes.Add("onclick", "javascript:closeAndRefreshMain()");
                    m_link.Text = Resources.GetString("clickToCloseRefresh");
                }
                else
                    m_link.Visible = false;           
            }
		}

        /// <summary>
        /// Rejects null, empty and any URL containing a control character such as a newline or tab.
        /// Relative URLs are resolved against the current request URL, so "/Brareza/x.aspx" takes
        /// the request's host and passes. The result must use http or https and match the request
        /// host case-insensitively, so "javascript:..." fails on the scheme and "//other.host/x"
        /// fails on the host. Ports are not compared.
        /// </summary>
        private bool IsLocalUrl(string url)
        {
            if (string.IsNullOrEmpty(url))
                return false;

            foreach (char c in url)
            {
                if (char.IsControl(c))
                    return false;
            }

            Uri target;
            if (!Uri.TryCreate(Request.Url, url, out target))
                return false;

            return (target.Scheme == Uri.UriSchemeHttp || target.Scheme == Uri.UriSchemeHttps)
                && string.Equals(target.Host, Request.Url.Host, StringComparison.OrdinalIgnoreCase);
        }

        protected System.Web.UI.HtmlControls.HtmlTitle title;
        protected System.Web.UI.HtmlControls.HtmlForm mainForm;
        protected System.Web.UI.WebControls.Label m_labelTitle;
        protected System.Web.UI.WebControls.HyperLink m_link;
	}
}
