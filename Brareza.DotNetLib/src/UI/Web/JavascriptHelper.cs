using System.Text;

namespace Brareza.DotNetLib.UI.Web
{
    public static class JavascriptHelper
    {
        /// <summary>
        /// Makes the text safe inside a single- or double-quoted script string; null becomes empty.
        /// </summary>
        public static string EscapeScriptString(string text)
        {
            if (text == null)
            {
                return string.Empty;
            }
            return text.Replace("\\", "\\\\").Replace("'", "\\'").Replace("\"", "\\\"")
                .Replace("\r", "\\r").Replace("\n", "\\n").Replace("</", "<\\/");
        }

        /// <summary>
        /// Makes a name usable as a control id (and script identifier): other characters become '_'.
        /// </summary>
        public static string FixControlName(string name)
        {
            StringBuilder sb = new StringBuilder(name ?? string.Empty);
            for (int i = 0; i < sb.Length; ++i)
            {
                if (!char.IsLetterOrDigit(sb[i]) && sb[i] != '_')
                {
                    sb[i] = '_';
                }
            }
            return sb.ToString();
        }
    }
}
