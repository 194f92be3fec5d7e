using System;
using System.Collections;
using System.Collections.Specialized;
using System.Configuration;
using System.Web;

namespace Brareza.Common
{
    /// <summary>
    /// Helpers of the console pages: access keys of labels, URL parameters and where the web services are called.
    /// </summary>
    public static partial class UIUtilities
    {
        /// <summary>
        /// The hot key a label marks as &lt;u&gt;K&lt;/u&gt;; an empty string when it marks none.
        /// </summary>
        public static string GetAccessKey(string labelText)
        {
            if (string.IsNullOrEmpty(labelText))
                return string.Empty;
            int start = labelText.IndexOf("<u>", StringComparison.OrdinalIgnoreCase);
            if (start < 0 || start + 3 >= labelText.Length)
                return string.Empty;
            return labelText.Substring(start + 3, 1);
        }

        public static string EscapeForUrl(string value)
        {
            return value.Escape(EscapeFor.QueryString);
        }

        /// <summary>
        /// The query parameters of a URL, by name (values decoded).
        /// </summary>
        public static Hashtable ConstructUrlParamHashtable(string url)
        {
            Hashtable parameters = new Hashtable();
            NameValueCollection query = ConstructUrlParamNameValueCollection(url);
            foreach (string name in query.Keys)
            {
                if (name != null)
                    parameters[name] = query[name];
            }
            return parameters;
        }

        public static NameValueCollection ConstructUrlParamNameValueCollection(string url)
        {
            int queryStart = url.IndexOf('?');
            return HttpUtility.ParseQueryString(queryStart < 0 ? string.Empty : url.Substring(queryStart + 1));
        }

        /// <summary>
        /// True when the application setting UseLocalWebServices says the pages call the web services of their own
        /// application rather than the console's.
        /// </summary>
        public static bool UseLocalWebServices()
        {
            bool useLocal;
            return bool.TryParse(ConfigurationManager.AppSettings["UseLocalWebServices"], out useLocal) && useLocal;
        }
    }
}
