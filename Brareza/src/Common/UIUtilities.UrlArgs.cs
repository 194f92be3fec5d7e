using System;
using System.Collections;
using System.Text;

namespace Brareza.Common
{
    public static partial class UIUtilities
    {
        /// <summary>
        /// The URL up to and including the last '/' of its path (query and fragment left out): the folder a page's relative links start from.
        /// </summary>
        public static string BasePath(string url)
        {
            int end = url.IndexOfAny(new[] { '?', '#' });
            string path = end < 0 ? url : url.Substring(0, end);
            return path.Substring(0, path.LastIndexOf('/') + 1);
        }

        /// <summary>
        /// Appends query arguments ("a=1&amp;b=2") to a URL, after '?' or '&amp;' as the URL needs.
        /// </summary>
        public static string AppendArgsToUrl(string url, string args)
        {
            if (string.IsNullOrEmpty(args))
                return url;
            args = args.TrimStart('?', '&');
            if (url.IndexOf('?') < 0)
                return url + "?" + args;
            return url.EndsWith("?") || url.EndsWith("&") ? url + args : url + "&" + args;
        }

        /// <summary>
        /// Appends each entry of the table as an escaped name=value query argument.
        /// </summary>
        public static string AppendArgsToUrl(string url, Hashtable args)
        {
            if (args == null)
                return url;
            StringBuilder query = new StringBuilder();
            foreach (DictionaryEntry arg in args)
            {
                if (query.Length > 0)
                    query.Append('&');
                query.Append(EscapeForUrl(Convert.ToString(arg.Key))).Append('=').Append(EscapeForUrl(Convert.ToString(arg.Value)));
            }
            return AppendArgsToUrl(url, query.ToString());
        }
    }
}
