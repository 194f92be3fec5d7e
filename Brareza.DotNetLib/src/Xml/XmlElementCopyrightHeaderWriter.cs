using System;
using System.Xml;

namespace Brareza.DotNetLib.Xml
{
    /// <summary>
    /// A writer that starts a document with a copyright comment and ends it when disposed.
    /// </summary>
    internal sealed class XmlElementCopyrightHeaderWriter : IDisposable
    {
        /// <summary>
        /// Written as an XML comment, so the text must never contain "--" or end with "-".
        /// </summary>
        private const string CopyrightHeader =
            "NORTHWIND:     Copyright (c) 2017 Northwind Software. All rights reserved.\r\n" +
            "\r\n" +
            "THIS SOFTWARE CONTAINS CONFIDENTIAL INFORMATION AND TRADE SECRETS OF NORTHWIND SOFTWARE. USE, \r\n" +
            "DISCLOSURE OR REPRODUCTION IS PROHIBITED WITHOUT THE PRIOR EXPRESS WRITTEN PERMISSION OF NORTHWIND\r\n" +
            "SOFTWARE.\r\n" +
            "\r\n" +
            "The Licensed Software and Documentation are deemed to be commercial computer software as defined\r\n" +
            "in FAR 12.212 and subject to restricted rights as defined in FAR Section 52.227-19 \"Commercial\r\n" +
            "Computer Software - Restricted Rights\" and DFARS 227.7202, Rights in \"Commercial Computer Software\r\n" +
            "or Commercial Computer Software Documentation\", as applicable, and any successor regulations,\r\n" +
            "whether delivered by Northwind as on premises or hosted services.  Any use, modification, reproduction\r\n" +
            "release, performance, display or disclosure of the Licensed Software and Documentation by the U.S.\r\n" +
            "Government shall be solely in accordance with the terms of this Agreement.\r\n";

        private readonly XmlWriter _wr;

        /// <summary>
        /// Writes the start of the document followed by the copyright comment.
        /// </summary>
        /// <param name="wr">The writer to use.</param>
        public XmlElementCopyrightHeaderWriter(XmlWriter wr)
        {
            _wr = wr;
            // Writes the XML declaration, so this must be the first call on the writer.
            _wr.WriteStartDocument();
            _wr.WriteComment(CopyrightHeader);
        }

        /// <summary>
        /// Ends the document.
        /// </summary>
        public void Dispose()
        {
            // Closes any elements still open and ends the document; nothing may be written
            // afterwards.
            _wr.WriteEndDocument();
        }
    }
}
