/*
 * Renders a hidden 720 by 540 virtual window that holds an iframe, followed by an inline script
 * that builds a client-side dialog object stored on window under the control's client ID. The
 * script file is included once per page during load. The iframe's onload handler calls that
 * object's onFrameLoaded when it exists, so the iframe ID and window property names used in the
 * markup and in the script must stay in step. A static helper registers closeDialog and
 * getDialogArguments for pages shown inside the dialog.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using Brareza.WebControls;
using Brareza.NS.UI.Controls;
using Brareza.NS.UI;
using Brareza.NS.ItemManagement;
using Brareza.NS.Security;
using Brareza.NS.Exceptions;
using Brareza.NS.Logging;
using Brareza.NS.ContextManagement;
using Brareza.NS;
using System.Web.UI.Design;
using Brareza.Common.Collections.Generic;

namespace Brareza.NS.UI.Controls
{
    /// <summary>
    /// Shows an HTML element that emulates a modal dialog.  Can be used to select multiple
    /// items (ResourceSelector control).  When a dialog is showing the main page is
    /// effectively frozen/disabled.
    /// </summary>
    [ToolboxData("<{0}:ModalDialog runat=\"server\"></{0}:ModalDialog>")]
    [System.Obsolete("Use VirtualWindowControlManager instead.")]
    public class ModalDialog : WebControl
    {
        /// <summary>
        /// NonSerialized keeps the child window out of any serialization of the control;
        /// CreateChildControls builds it again.
        /// </summary>
        [NonSerialized]
        private VirtualWindowControl dialogVirtualWindow = null;

        protected override void CreateChildControls()
        {
            dialogVirtualWindow = new VirtualWindowControl();
            dialogVirtualWindow.ID = "dialogVirtualWindow";
            dialogVirtualWindow.Width = 720;
            dialogVirtualWindow.Height = 540;
            // The window starts hidden, so nothing shows until it is made visible.
            dialogVirtualWindow.Visible = false;
            Controls.Add(dialogVirtualWindow);
            LiteralControl iframeHtml = new LiteralControl();
            // The iframe ID is the window's client ID plus _iframe, the same ID the script written
            // in Render passes as its third argument. The doubled braces come out as literal
            // braces in the format result.
            iframeHtml.Text = string.Format(
                "<iframe id=\"{0}\" style=\"width:100%;height:100%;border:none;\" onload=\"if (window.{1} != null && window.{1}.onFrameLoaded != null) {{ window.{1}.onFrameLoaded(); }}\"></iframe>",
                this.dialogVirtualWindow.ClientID + "_iframe",
                this.ClientID
            );

            dialogVirtualWindow.Controls.Add(iframeHtml);
            base.CreateChildControls();
        }

        protected override void OnLoad(EventArgs e)
        {
            const string key = "ModalDialog";

            // The include is keyed by type and name, so several dialogs on one page share a single
            // script tag.
            if (!Page.ClientScript.IsClientScriptIncludeRegistered(typeof(ModalDialog), key))
            {
                Page.ClientScript.RegisterClientScriptInclude(typeof(ModalDialog), key, "/Brareza/NS/includes/ModalDialog.js");
            }

            base.OnLoad(e);
        }

        protected override void Render(HtmlTextWriter writer)
        {
            // Ensures dialogVirtualWindow exists before its ClientID is read below.
            EnsureChildControls();
            
            base.Render(writer);
            writer.WriteBeginTag("script");
            writer.WriteAttribute("type", "text/javascript");
            writer.WriteLine(">");
            // Assigns the object to the window property named by ClientID, which is the name the
            // iframe's onload handler looks up.
            writer.WriteLine(
                "window.{0} = new Brareza_NS_UI_Controls_ModalDialog('{0}', '{1}', '{1}_iframe');",
                this.ClientID, this.dialogVirtualWindow.ClientID
            );
            writer.WriteEndTag("script");

        }

        /// <summary>
        /// Registers client script functions that can be called by modal dialog content.
        /// </summary>
        public static void RegisterModalDialogContentFunctions(ClientScriptManager scriptManager)
        {
            // The ModalDialogHelpers key makes repeated calls register the block only once, and
            // false means the text already carries its own script tags. Both functions use the
            // parent's active dialog and fall back to the window itself when the parent offers
            // none.
            scriptManager.RegisterClientScriptBlock(
                typeof(ModalDialog),
                "ModalDialogHelpers",
                @"
            <script type=""text/javascript"">
                function closeDialog()
                {
                    if (parent != null && parent.getActiveModalDialog != null)
                        parent.getActiveModalDialog().close();
                    else
                        window.close();
                }
                function getDialogArguments()
                {
                    if (parent != null && parent.activeModalDialog != null)
                        return parent.getActiveModalDialog().dialogArguments;
                    else
                        return window.dialogArguments;
                }
            </script>
            ",
                false
            );
        }
    }
}
