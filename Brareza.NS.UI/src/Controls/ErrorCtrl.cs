/*
 * Renders three message panels (error, status, warning) as hand-built HTML, plus client JavaScript
 * that lets browser code later fill, hide, query and scroll to those panels. Server code adds
 * strings to the three public collections. Render then picks one non-empty collection, errors
 * first, then warnings, then status, and turns it into markup with the matching Format*Message
 * helper. The Get*PanelScript overloads wrap each message in an opening panel template closed by
 * endPanelScript. Every panel is always emitted, with empty ones hidden, so the client functions
 * can find them by their fixed ids.
 */
using System;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace Brareza.NS.UI.Controls
{
    [DefaultProperty("ErrorText"),
    ToolboxData("<{0}:ErrorCtrl runat=server></{0}:ErrorCtrl>")]
    public class ErrorCtrl : WebControl
    {

        /// <summary>
        /// These collections are plain fields with no view state handling here, so messages must be
        /// added again on each request before Render runs.
        /// </summary>
        private StringCollection errorMessages = new StringCollection();
        private StringCollection warningMessages = new StringCollection();
        private StringCollection statusMessages = new StringCollection();

        /// <summary>
        /// Returns the live collection instead of a copy; callers add messages to it, and there is
        /// no setter, so the instance lasts as long as the control.
        /// </summary>
        [Bindable(true),
            Category("Appearance")]
        public StringCollection ErrorsMessages
        {
            get
            {
                return this.errorMessages;
            }
        }

        [Bindable(true),
            Category("Appearance")]
        public StringCollection WarningMessages
        {
            get
            {
                return this.warningMessages;
            }
        }

        [Bindable(true),
            Category("Appearance")]
        public StringCollection StatusMessages
        {
            get
            {
                return this.statusMessages;
            }
        }

        /// <summary>
        /// Opening half of the error panel: DIV, TABLE, row, icon cell and the start of the message
        /// span. {0} is filled by string.Format with the CSS display value. The markup is left
        /// open, so the message and then endPanelScript must follow. The ids divErrorApply and
        /// lblErrorApply are looked up by the client functions written in Render, so both places
        /// must change together.
        /// </summary>
        private string errorPanelScript=
            "<DIV class='frameErrorMessage' id='divErrorApply' style='DISPLAY: {0}'>\r\n\t\t\t\t\t\t\t\t\t" +
            "<TABLE cellSpacing='0' cellPadding='0' width='98%'>\r\n\t\t\t\t\t\t\t\t\t\t<TR vAlign='top'>\r\n\t\t\t\t\t\t\t\t\t\t\t" +
            "<TD width='2%' nowrap><IMG src='/Brareza/images/Ani-Critical.gif' border='0'>&nbsp;\r\n\t\t\t\t\t\t\t\t\t\t\t</TD>\r\n\t\t\t\t\t\t\t\t\t\t\t" +
            "<TD width='98%'>\r\n\t\t\t\t\t\t\t\t\t\t\t\t<SPAN class='ErrorMessageText' id='lblErrorApply'>";

        /// <summary>
        /// Same shape as the error template; its ids divStatusApply and lblStatusApply are used by
        /// DisplayErrorControlStatus, HaveErrorControlStatus and ClearErrorControlMessages.
        /// </summary>
        private string statusPanelScript=
            "<DIV class='frameStatusMessage' id='divStatusApply' style='DISPLAY: {0}'>\r\n\t\t\t\t\t\t\t\t\t" +
            "<TABLE cellSpacing='0' cellPadding='0' width='98%'>\r\n\t\t\t\t\t\t\t\t\t\t<TR vAlign='top'>\r\n\t\t\t\t\t\t\t\t\t\t\t" +
            "<TD width='2%' nowrap><IMG src='/Brareza/images/icn20Info.gif' border='0'>&nbsp;\r\n\t\t\t\t\t\t\t\t\t\t\t</TD>\r\n\t\t\t\t\t\t\t\t\t\t\t" +
            "<TD width='98%'>\r\n\t\t\t\t\t\t\t\t\t\t\t\t<SPAN class='lblStatusApply' id='lblStatusApply'>";

        /// <summary>
        /// Same shape again; divWarningApply and lblWarningApply are the ids the client warning
        /// functions depend on.
        /// </summary>
        private string warningPanelScript=
             "<DIV class='frameWarningMessage' id='divWarningApply' style='DISPLAY: {0}'>\r\n\t\t\t\t\t\t\t\t\t" +
             "<TABLE cellSpacing='0' cellPadding='0' width='98%'>\r\n\t\t\t\t\t\t\t\t\t\t<TR vAlign='top'>\r\n\t\t\t\t\t\t\t\t\t\t\t" +
             "<TD width='2%' nowrap><IMG src='/Brareza/images/icn20Exclaim.gif' border='0'>&nbsp;\r\n\t\t\t\t\t\t\t\t\t\t\t</TD>\r\n\t\t\t\t\t\t\t\t\t\t\t" +
             "<TD width='98%'>\r\n\t\t\t\t\t\t\t\t\t\t\t\t<SPAN class='lblWarningApply' id='lblWarningApply'>";

        /// <summary>
        /// Closes, in reverse order, the SPAN, TD, TR, TABLE and DIV opened by any of the three
        /// templates, so all three panels share it.
        /// </summary>
        private string endPanelScript=
            "</SPAN>\r\n\t\t\t\t\t\t\t\t\t\t\t</TD>\r\n\t\t\t\t\t\t\t\t\t\t</TR>\r\n\t\t\t\t\t\t\t\t\t</TABLE>\r\n\t\t\t\t\t\t\t\t</DIV>";

        /// <summary>
        /// Client helper that chains onload handlers. If window.onload is empty, eSafeAddOnload
        /// sets it directly. Otherwise it moves the existing handler to slot 0 of egeSafeOnload and
        /// installs eSafeOnload, which calls every stored function in order. The Display* client
        /// functions call eSafeAddOnload, so this block has to be on the page.
        /// </summary>
        private string genericClientScript =
            "\r\n\t\t\t\t\t" +
            "<script language='javascript'>\r\n\t\t\t\t\t\t" +
            "// Body onload utility (supports multiple onload functions)\r\n\t\t\t\t\t\t" +
            "var egeSafeOnload = new Array();\r\n\t\t\t\t\t\tfunction eSafeAddOnload(f)\r\n\t\t\t\t\t\t{{\r\n\t\t\t\t\t\t\t" +
            "if  (window.onload)\r\n\t\t\t\t\t\t\t{{\r\n\t\t\t\t\t\t\t\tif (window.onload != eSafeOnload)\r\n\t\t\t\t\t\t\t\t{{\r\n\t\t\t\t\t\t\t\t\t" +
            "egeSafeOnload[0] = window.onload;\r\n\t\t\t\t\t\t\t\t\t" +
            "window.onload = eSafeOnload;\r\n\t\t\t\t\t\t\t\t}}\t\t\r\n\t\t\t\t\t\t\t\t" +
            "egeSafeOnload[egeSafeOnload.length] = f;\r\n\t\t\t\t\t\t\t}}\r\n\t\t\t\t\t\t\t" +
            "else\r\n\t\t\t\t\t\t\t\twindow.onload = f;\r\n\t\t\t\t\t\t}}\r\n\r\n\t\t\t\t\t\t" +
            "function eSafeOnload()\r\n\t\t\t\t\t\t{{\r\n\t\t\t\t\t\t\t" +
            "for (var i=0;i<egeSafeOnload.length;i++)\r\n\t\t\t\t\t\t\t\t" +
            "egeSafeOnload[i]();\r\n\t\t\t\t\t\t}}\r\n\t\t\t\t\t</script>";

        /// <summary>
        /// Builds an error panel from the errorMessages collection and always appends the onload
        /// helper, with no choice of display value or script as the overload below offers.
        /// </summary>
        public string GetErrorPanelScript()
        {
            string errorMessageElement = string.Format("{0}{1}{2}{3}",
                string.Format(this.errorPanelScript, "visibile"),
                FormatErrorMessage(this.errorMessages),
                this.endPanelScript,
                this.genericClientScript
                );

            return errorMessageElement;
        }

        /// <summary>
        /// Wraps an already formatted message. hidden selects display none instead of block, and
        /// showGenericScript decides whether the onload helper follows the panel. The message is
        /// inserted unchanged, so it may carry HTML such as FormatErrorMessage output.
        /// </summary>
        public string GetErrorPanelScript(
            string error, bool hidden, bool showGenericScript)
        {
            string display = "block";
            if (hidden)
            {
                display = "none";
            }

            string generic = string.Empty;
            if (showGenericScript)
            {
                generic = this.genericClientScript;
            }

            string errorMessageElement = string.Format("{0}{1}{2}{3}",
                string.Format(this.errorPanelScript, display),
                error,
                this.endPanelScript,
                generic
                );

            return errorMessageElement;
        }

        /// <summary>
        /// Status counterpart of the parameterless error overload, formatting statusMessages the
        /// same way.
        /// </summary>
        public string GetStatusPanelScript()
        {
            string errorMessageElement = string.Format("{0}{1}{2}{3}",
                string.Format(
                    this.statusPanelScript, "visibile"),
                FormatStatusMessage(this.statusMessages),
                this.endPanelScript,
                this.genericClientScript
                );

            return errorMessageElement;
        }

        /// <summary>
        /// Status counterpart of the error overload above, with the same order of template,
        /// message, closing markup and optional helper script.
        /// </summary>
        public string GetStatusPanelScript(
            string status, bool hidden, bool showGenericScript)
        {
            string display = "block";
            if (hidden)
            {
                display = "none";
            }

            string generic = string.Empty;
            if (showGenericScript)
            {
                generic = this.genericClientScript;
            }

            string errorMessageElement = string.Format("{0}{1}{2}{3}",
                string.Format(
                    this.statusPanelScript, display),
                status,
                this.endPanelScript,
                generic
                );

            return errorMessageElement;
        }

        /// <summary>
        /// Warning counterpart of the parameterless error overload.
        /// </summary>
        public string GetWarningPanelScript()
        {
            string warningMessageElement = string.Format("{0}{1}{2}{3}",
                string.Format(this.warningPanelScript, "visibile"),
                FormatWarningMessage(this.warningMessages),
                this.endPanelScript,
                this.genericClientScript
                );

            return warningMessageElement;
        }

        /// <summary>
        /// Warning counterpart of the error overload; Render calls this one with showGenericScript
        /// true.
        /// </summary>
        public string GetWarningPanelScript(
            string warning, bool hidden, bool showGenericScript)
        {
            string display = "block";
            if (hidden)
            {
                display = "none";
            }

            string generic = string.Empty;
            if (showGenericScript)
            {
                generic = this.genericClientScript;
            }

            string warningMessageElement = string.Format("{0}{1}{2}{3}",
                string.Format(this.warningPanelScript, display),
                warning,
                this.endPanelScript,
                generic);

            return warningMessageElement;
        }

        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);
        }

        /// <summary>
        /// Writes one wrapper div holding the panels in the order error, status, warning, followed
        /// by the client function block. Each panel is emitted even when empty, so client code can
        /// show any of them later.
        /// </summary>
        protected override void Render(HtmlTextWriter output)
        {
            string errorMessage = string.Empty;
            bool errorHide = true;

            string warningMessage = string.Empty;
            bool warningHide = true;

            string statusMessage = string.Empty;
            bool statusHide = true;

            // In the designer only placeholder text is set. errorHide stays true, so the
            // placeholder is emitted inside a panel with display none.
            if (this.Site != null && this.Site.DesignMode)
            {
                errorMessage = "[Error Panel]";
            }
            else if (this.errorMessages.Count > 0)
            {
                // The else-if chain shows one category only. For example, with 2 errors and 1
                // warning the error panel becomes visible with a two-item list, and the warning
                // text is not rendered at all.
                errorMessage = FormatErrorMessage(this.errorMessages);
                errorHide = false;
            }
            else if (this.warningMessages.Count > 0)
            {
                warningMessage = FormatWarningMessage(this.warningMessages);
                warningHide = false;
            }
            else if (this.statusMessages.Count > 0)
            {
                statusMessage = FormatStatusMessage(this.statusMessages);
                statusHide = false;
            }

            string text = string.Empty;

            try
            {
                System.Text.StringBuilder builder = new System.Text.StringBuilder();
                builder.Append("<div id='errorControlDiv' visible='visible'>");

                builder.Append(GetErrorPanelScript(
                    errorMessage, errorHide, false));

                builder.Append(
                    GetStatusPanelScript(statusMessage, statusHide, false));

                // This is the only call that passes true, so the onload helper is written once per
                // control, ahead of the script block whose Display* functions call it.
                builder.Append(
                    GetWarningPanelScript(warningMessage, warningHide, true));

                // Client API for the panels. ClearErrorControlMessages empties and hides all
                // three. The HaveErrorControl* functions test for display block. Each
                // DisplayErrorControl* function sets the span content, shows its panel and
                // registers a scroll-into-view through eSafeAddOnload. The ids here must match the
                // panel templates.
                builder.Append(@"
						<script language='javascript'>
							// Clear error control messages.
							function ClearErrorControlMessages()
							{{
								var visibility = 'none';

								document.getElementById('lblErrorApply').innerHTML = """";
								document.getElementById('divErrorApply').style.display = visibility;
								document.getElementById('lblStatusApply').innerHTML = """";
								document.getElementById('divStatusApply').style.display = visibility;
								document.getElementById('lblWarningApply').innerHTML = """";
								document.getElementById('divWarningApply').style.display = visibility;
							}}

							// Are we currently displaying an error
							function HaveErrorControlError()
							{{
								return document.getElementById('divErrorApply').style.display == 'block';
							}}

							// Show an error message
							function DisplayErrorControlError(error)
							{{
								var message = ""<span style='color: red;'>"" + error + ""</span>"";
								document.getElementById('lblErrorApply').innerHTML = message;
								document.getElementById('divErrorApply').style.display = 'block';

								// Call the following with your function as the argument
								eSafeAddOnload(scrollToError);
							}}

							// Scroll to error panel.
							function scrollToError()
							{{
								document.all.lblErrorApply.scrollIntoView();
							}}

							// Are we currently displaying a warning
							function HaveErrorControlWarning()
							{{
								return document.getElementById('divWarningApply').style.display == 'block';
							}}

							// Show a warning message
							function DisplayErrorControlWarning(error)
							{{
								var message = ""<span>"" + error + ""</span>"";
								document.getElementById('lblWarningApply').innerHTML = message;
								document.getElementById('divWarningApply').style.display = 'block';

								// Call the following with your function as the argument
								eSafeAddOnload(scrollToWarning);
							}}

							// Scroll to warning panel.
							function scrollToWarning()
							{{
								document.all.lblWarningApply.scrollIntoView();
							}}


							// Are we currently displaying a warning
							function HaveErrorControlStatus()
							{{
								return document.getElementById('divStatusApply').style.display == 'block';
							}}

							// Show a status message
							function DisplayErrorControlStatus(error)
							{{
								var message = ""<span style='color: gray;'>"" + error + ""</span>"";
								document.getElementById('lblStatusApply').innerHTML = message;
								document.getElementById('divStatusApply').style.display = 'block';

								// Call the following with your function as the argument
								eSafeAddOnload(scrollToStatus);
							}}

							// Scroll to status panel.
							function scrollToStatus()
							{{
								document.all.lblStatusApply.scrollIntoView();
							}}
						</script>
							");

                builder.Append(@"</div>");

                text = builder.ToString();
            }
            catch (Exception eError)
            {
                // On any failure the message is reported and text stays empty, so the control
                // writes nothing instead of a partly built panel.
                string strError = eError.Message;
                Brareza.NS.Logging.EventLog.ReportError(string.Format(
                    "Unable to display messages in status panels. {0}", strError));
            }

            output.Write(text);
        }

        

        /// <summary>
        /// One message becomes a single gray span. Any other count becomes a UL with one gray LI
        /// per message, so two messages give two LI items. An empty collection yields an empty
        /// list, though Render calls this only when Count is above zero.
        /// </summary>
        private string FormatStatusMessage(StringCollection messages)
        {
            //If the collection has only one message, just use that.
            if (messages.Count == 1)
                return "<span style='color: gray;'>" + messages[0] + "</span>";

            //Otherwise, make a bulleted list of the messages.
            string message = "<UL>\n";

            foreach (string s in messages)
            {
                message += "<LI style='color: gray;'>" + s + "</LI>\n";
            }

            return message + "</UL>\n";
        }

        /// <summary>
        /// Same one-or-list rule as FormatStatusMessage, with no inline color style.
        /// </summary>
        private string FormatWarningMessage(StringCollection messages)
        {
            //If the collection has only one message, just use that.
            if (messages.Count == 1)
                return "<span>" + messages[0] + "</span>";

            //Otherwise, make a bulleted list of the messages.
            string message = "<UL>\n";

            foreach (string s in messages)
            {
                message += "<LI>" + s + "</LI>\n";
            }

            return message + "</UL>\n";
        }

        /// <summary>
        /// Same rule with red text. The single-message span matches the markup that
        /// DisplayErrorControlError builds in the browser.
        /// </summary>
        private string FormatErrorMessage(StringCollection messages)
        {
            //If the collection has only one message, just use that.
            if (messages.Count == 1)
                return "<span style='color: red;'>" + messages[0] + "</span>";

            //Otherwise, make a bulleted list of the messages.
            string message = "<UL>\n";

            foreach (string s in messages)
            {
                message += "<LI style='color: red;'>" + s + "</LI>\n";
            }

            return message + "</UL>\n";
        }
    }
}
