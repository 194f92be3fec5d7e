using System;
using System.Xml;
using Brareza.DotNetLib.Threading;

namespace Brareza.DotNetLib.Xml
{

    /// <summary>
    /// Utility code for writing/creating Xml documents using the <see cref="XmlWriter"/>.
    /// </summary>
    public static class XmlWriterHelper
    {
        /// <summary>
        /// Creates a valid Xml escape sequence for the <paramref name="xml">xml</paramref> string.
        /// If the <see cref="string">string</see> is null or empty string is returned.
        /// </summary>
        /// <param name="xml"></param>
        /// <param name="escapeQuotes">Pass <c>true</c> to escape the double quotes.</param>
        /// <returns><see cref="string">string</see></returns>
        public static string EscapeXmlText(string xml, bool escapeQuotes)
        {
            // Null and empty input both give an empty string, so callers cannot tell them apart.
            if (string.IsNullOrEmpty(xml))
                return string.Empty;

            string escapedXml = StringBuilderCache.ToXml("a", wr =>
            {
                wr.WriteString(xml);
            });

            // Drops the "<a>" prefix (3 chars) and the "</a>" suffix (4 chars); for "x&y" the
            // writer gives "<a>x&amp;y</a>" and this yields "x&amp;y".
            string textInNodeA = escapedXml.Substring(3, escapedXml.Length - 7);

            // WriteString leaves double quotes in element text as they are, so they are replaced
            // only when the result is meant for an attribute.
            if (escapeQuotes)
                return textInNodeA.Replace("\"", "&quot;");

            return textInNodeA;
        }

        /// <summary>
        /// Creates a valid Xml escape sequence for the <paramref name="xml">xml</paramref> string.
        /// If the <see cref="string">string</see> is null or empty string is returned.
        /// </summary>
        /// <param name="xml"></param>
        /// <returns><see cref="string">string</see></returns>
        public static string EscapeXmlText(string xml)
        {
            return EscapeXmlText(xml, false);
        }
    }
}
