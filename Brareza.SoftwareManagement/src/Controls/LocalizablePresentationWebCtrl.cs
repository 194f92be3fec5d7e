using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;
using System.Runtime.InteropServices;
using System.Web.UI.WebControls;
using System.Security;

using Brareza.Common;
using Brareza.TaskManagement.Data;
using Brareza.TaskManagement.UI;
using Brareza.NS.Utilities;

namespace Brareza.SoftwareManagement.Controls
{
    /// <summary>
    /// Fixed COM identity of the control; changing it makes it a different control.
    /// </summary>
    [Guid("B9BDF005-E48B-4738-8B9D-03063C79F377")]
    public class LocalizablePresentationWebCtrl : Literal, ITaskPropertyDisplayCtrl
    {
        /// <summary>
        /// Matches either a {[key]} text token or a run of inline text up to the next {[, so each
        /// match fills only one of the two groups.
        /// </summary>
        private static Regex rx = new Regex(@"(\{\[(?<TextToken>((.|\n)*?))\]\})|((?<DataToken>(\b((?!\{\[)(.|\n))*\b)))",
            RegexOptions.Compiled | RegexOptions.IgnoreCase | RegexOptions.ExplicitCapture | RegexOptions.Multiline);
        /// <summary>
        /// Counts {n} placeholders so missing arguments can be padded before formatting.
        /// </summary>
        private static Regex rxFormatParams = new Regex(@"\{\d+?\}", RegexOptions.IgnoreCase | RegexOptions.Compiled);
        /// <summary>
        /// String table that keys in {[...]} tokens are looked up in.
        /// </summary>
        protected Guid m_stringGuid = new Guid("1F3DA417-D58F-4c7f-9348-39E82114D977");

        public LocalizablePresentationWebCtrl()
        {
        }

        /// <summary>
        /// The first text token becomes the format template; later text tokens and all inline data,
        /// in order, become its arguments.
        /// </summary>
        public void Initialize(Attribute parameterAttribute, string propertyName, ITaskExecutionInstance instance)
        {
            string inputString = ((Dictionary<string, object>)instance.OutputPropertyValues)[propertyName].ToString();
            string html;

            List<string> arguments = new List<string>();
            string formatStr = null;
            string dataToken = null;
            string textToken = null;
            try
            {
                // A String can contain both Text (ref) tokens ({[...]}) and inline text (non-ref tokens).
				// We want to take the first text token (if one exists) as the template for our output string.
				// The rest will be used as arguments. 
				// E.g. we want to conver this to a string. "{[MyPanelMessage]}My FirstName:{[MyFirstName]};My LastName:{[MyLastName]}"
                MatchCollection matches = rx.Matches(inputString);
                foreach (Match m in matches)
                {
                    dataToken = m.Groups["DataToken"].Value;
                    textToken = m.Groups["TextToken"].Value;
                    if (String.IsNullOrEmpty(formatStr) && !String.IsNullOrEmpty(textToken))
                    {
                        formatStr = GetLocalizedString(textToken);
                    }
                    else if (!String.IsNullOrEmpty(textToken))
                    {
                        arguments.Add(GetLocalizedString(textToken));
                    }
                    if (!String.IsNullOrEmpty(dataToken))
                    {
                        DateTime dateVal;
                        // Inline values in the invariant "yyyy-MM-dd HH:mm:ss" form are shown in
                        // the current culture's date format.
                        if (DateTime.TryParseExact(dataToken, "yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture, DateTimeStyles.AllowWhiteSpaces, out dateVal))
                        {
                            dataToken = dateVal.ToString();
                        }

                        arguments.Add(dataToken);
                    }
                }
                if (!String.IsNullOrEmpty(formatStr))
                {
                    // Pads with empty strings so a template with more placeholders than arguments
                    // still formats; e.g. 3 placeholders and 1 argument add 2.
                    int parmCount = (int)rxFormatParams.Matches(formatStr).Count;
                    int tmpArguCount = arguments.Count;
                    for (int index = 0; index < parmCount - tmpArguCount; index++)
                    {
                        arguments.Add(String.Empty);
                    }

                    html = String.Format(formatStr, arguments.ToArray());
                }
                else
                {
                    // With no text token the whole input is looked up as a single key.
                    html = GetLocalizedString(inputString);
                }
            }   
            catch (Exception)
            {
                // A bad template makes String.Format throw; the whole input is then shown as a
                // single looked-up key instead.
                html = GetLocalizedString(inputString);
            }
            
            // HTML-encode the result
            html = SecurityElement.Escape(html);

            // Standard carriage returns to markup
            html = html.Replace("\r\n", "<br>");
            // Runs after the \r\n replace so a Windows line ending gives one break, not two.
            html = html.Replace("\n", "<br>");
            html = html.Replace("\r", "<br>");

            // Strip out any preceding line breaks - do not strip trailing linebreaks
            while (html.StartsWith("<br>"))
            {
                // Removes one "<br>" (4 characters) per loop.
                html = html.Substring(4);
            }

            Text = html;
        }

        /// <summary>
        /// Gets whether or not the taskPropertyDisplayCtrl should be displayed
        /// </summary>
        public bool ShouldDisplay
        {
            get
            {
                // Empty output hides the control.
                return (Text.Length != 0);
            }
        }

        /// <summary>
        /// Falls back to the key itself when no localized text is found.
        /// </summary>
        private string GetLocalizedString(string stringRef)
        {
            string retVal = StringManager.GetString(m_stringGuid, stringRef);
            if (!String.IsNullOrEmpty(retVal))
            {
                return retVal;
            }
            //it is possible that the given (stringRef)erence could not be found in the database,
            //so simply return the given input just in case. 
            return stringRef;
        }
    }
}
