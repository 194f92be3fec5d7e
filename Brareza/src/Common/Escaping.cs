using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Web;
using System.Web.UI;

namespace Brareza.Common
{
    /// <summary>
    /// Escapes strings for the place they are written to.
    /// </summary>
    public static class Escaping
    {
        private const char ListSeparator = ',';
        private const char ListEscape = '\\';

        /// <summary>
        /// Client script that defines EncodeForWebService(text), which percent-encodes text for a web service call.
        /// </summary>
        public const string ClientSideEncodeForWebService =
            "function EncodeForWebService(text) { return (text == null) ? text : encodeURIComponent(text); }";

        public static string Escape(string text)
        {
            return Escape(text, EscapeFor.Html);
        }

        public static string Escape(this string text, EscapeFor escapeFor)
        {
            if (text == null)
            {
                return escapeFor == EscapeFor.XPath ? "''" : string.Empty;
            }
            switch (escapeFor)
            {
                case EscapeFor.None:
                    return text;
                case EscapeFor.Html:
                case EscapeFor.Xml:
                    return EscapeMarkup(text);
                case EscapeFor.JavaScript:
                    return HttpUtility.JavaScriptStringEncode(text);
                case EscapeFor.JavaScriptStringWithIndividualCharacters:
                    return EscapeEachCharacter(text);
                case EscapeFor.QueryString:
                    return System.Uri.EscapeDataString(text);
                case EscapeFor.Uri:
                    return System.Uri.EscapeUriString(text);
                case EscapeFor.Sql:
                    return text.Replace("'", "''");
                case EscapeFor.XPath:
                    return XPathLiteral(text);
                case EscapeFor.Backslash:
                    return text.Replace("\\", "\\\\").Replace("'", "\\'").Replace("\"", "\\\"");
                default:
                    throw new ArgumentOutOfRangeException("escapeFor", escapeFor, null);
            }
        }

        public static string Escaped(this string text, EscapeFor escapeFor)
        {
            return Escape(text, escapeFor);
        }

        private static string EscapeMarkup(string text)
        {
            StringBuilder sb = new StringBuilder(text.Length + 16);
            foreach (char c in text)
            {
                switch (c)
                {
                    case '&': sb.Append("&amp;"); break;
                    case '<': sb.Append("&lt;"); break;
                    case '>': sb.Append("&gt;"); break;
                    case '"': sb.Append("&quot;"); break;
                    case '\'': sb.Append("&#39;"); break;
                    default: sb.Append(c); break;
                }
            }
            return sb.ToString();
        }

        private static string EscapeEachCharacter(string text)
        {
            StringBuilder sb = new StringBuilder(text.Length * 2);
            foreach (char c in text)
            {
                if ((c >= 'a' && c <= 'z') || (c >= 'A' && c <= 'Z') || (c >= '0' && c <= '9'))
                {
                    sb.Append(c);
                }
                else
                {
                    sb.Append("\\u").Append(((int)c).ToString("x4", CultureInfo.InvariantCulture));
                }
            }
            return sb.ToString();
        }

        /// <summary>
        /// XPath 1.0 has no escape inside a literal, so text holding both quote kinds is built with concat().
        /// </summary>
        private static string XPathLiteral(string text)
        {
            if (text.IndexOf('\'') < 0)
            {
                return "'" + text + "'";
            }
            if (text.IndexOf('"') < 0)
            {
                return "\"" + text + "\"";
            }
            return "concat('" + text.Replace("'", "', \"'\", '") + "')";
        }

        /// <summary>
        /// The items as a SQL IN list: each is quoted, with its single quotes doubled, e.g. 'a','b''c'.
        /// </summary>
        public static string EscapeListForSql(IEnumerable items)
        {
            StringBuilder sb = new StringBuilder();
            foreach (object item in items)
            {
                if (sb.Length > 0)
                {
                    sb.Append(',');
                }
                sb.Append('\'').Append(Escape(Convert.ToString(item, CultureInfo.InvariantCulture), EscapeFor.Sql)).Append('\'');
            }
            return sb.ToString();
        }

        /// <summary>
        /// Joins the items with commas; a comma or backslash inside an item gets a backslash before it.
        /// DecodeList reverses it.
        /// </summary>
        public static string EncodeList(IEnumerable items)
        {
            StringBuilder sb = new StringBuilder();
            bool first = true;
            foreach (object item in items)
            {
                if (!first)
                {
                    sb.Append(ListSeparator);
                }
                first = false;
                foreach (char c in Convert.ToString(item, CultureInfo.InvariantCulture) ?? string.Empty)
                {
                    if (c == ListSeparator || c == ListEscape)
                    {
                        sb.Append(ListEscape);
                    }
                    sb.Append(c);
                }
            }
            return sb.ToString();
        }

        public static string[] DecodeList(string encoded)
        {
            List<string> items = new List<string>();
            if (string.IsNullOrEmpty(encoded))
            {
                return items.ToArray();
            }
            StringBuilder item = new StringBuilder();
            for (int i = 0; i < encoded.Length; i++)
            {
                char c = encoded[i];
                if (c == ListEscape && i + 1 < encoded.Length)
                {
                    item.Append(encoded[++i]);
                }
                else if (c == ListSeparator)
                {
                    items.Add(item.ToString());
                    item.Length = 0;
                }
                else
                {
                    item.Append(c);
                }
            }
            items.Add(item.ToString());
            return items.ToArray();
        }

        public static IList<Guid> DecodeGuidList(string encoded, ParseErrorAction errorAction)
        {
            List<Guid> guids = new List<Guid>();
            foreach (string item in DecodeList(encoded))
            {
                Guid guid;
                if (Guid.TryParse(item, out guid))
                {
                    guids.Add(guid);
                }
                else if (errorAction == ParseErrorAction.ThrowException)
                {
                    throw new FormatException(string.Format(CultureInfo.InvariantCulture, "'{0}' in the list is not a GUID.", item));
                }
            }
            return guids;
        }

        /// <summary>
        /// Puts client-side escaping functions on the page: _EscapeForHtml and _EscapeForXml,
        /// _EscapeForJavaScript, _EscapeForQueryString, for the kinds given.
        /// </summary>
        public static void RegisterEscapingFunctions(ClientScriptManager clientScript, EscapeFor[] kinds)
        {
            foreach (EscapeFor kind in kinds)
            {
                string key = "Brareza.Common.Escaping." + (int)kind;
                if (clientScript.IsClientScriptBlockRegistered(typeof(Escaping), key))
                {
                    continue;
                }
                string script;
                switch (kind)
                {
                    case EscapeFor.Html:
                    case EscapeFor.Xml:
                        const string markup = "(text) { return (text == null) ? '' : String(text).replace(/&/g, '&amp;').replace(/</g, '&lt;').replace(/>/g, '&gt;').replace(/\"/g, '&quot;').replace(/'/g, '&#39;'); }\n";
                        script = "function _EscapeForHtml" + markup + "function _EscapeForXml" + markup;
                        break;
                    case EscapeFor.JavaScript:
                        script = "function _EscapeForJavaScript(text) { return (text == null) ? '' : String(text).replace(/\\\\/g, '\\\\\\\\').replace(/'/g, \"\\\\'\").replace(/\"/g, '\\\\\"').replace(/\\r/g, '\\\\r').replace(/\\n/g, '\\\\n').replace(/</g, '\\\\u003c').replace(/>/g, '\\\\u003e'); }\n";
                        break;
                    case EscapeFor.QueryString:
                        script = "function _EscapeForQueryString(text) { return (text == null) ? '' : encodeURIComponent(String(text)); }\n";
                        break;
                    default:
                        throw new ArgumentOutOfRangeException("kinds", kind, "No client-side escaping function for this kind.");
                }
                clientScript.RegisterClientScriptBlock(typeof(Escaping), key, script, true);
            }
        }
    }
}
