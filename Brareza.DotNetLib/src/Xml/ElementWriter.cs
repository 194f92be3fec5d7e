using System;
using System.Xml;

namespace Brareza.DotNetLib.Xml
{
    /// <summary>
    /// A writer that writes start- and end- tags when instantiated and disposed.
    /// </summary>
    public sealed class ElementWriter : IDisposable
    {
        /// <summary>
        /// Meant for a using block: the start tag is written on construction, and the end tag on
        /// dispose.
        /// </summary>
        private readonly XmlWriter _wr;

        /// <summary>
        /// Initializes a new instance of the <see cref="ElementWriter"/> class.
        /// </summary>
        /// <param name="wr">The writer to use.</param>
        /// <param name="elementName">The name of the element.</param>
        public ElementWriter(XmlWriter wr, string elementName)
        {
            _wr = wr;
            _wr.WriteStartElement(elementName);
        }

        /// <summary>
        /// Finalizes the underlying writer.
        /// </summary>
        public void Dispose()
        {
            // Not guarded against a second call; disposing twice closes an extra, enclosing
            // element.
            _wr.WriteEndElement();
        }
    }
}
