/*
 * Writes an XML start element on construction and the matching end element on Dispose, so a using
 * block encloses nested content.
 */
using System;
using System.Xml;

namespace Brareza.WebControls
{
	internal class SimpleGridElementWriter : IDisposable
	{
		protected XmlWriter m_wr;
		public SimpleGridElementWriter(XmlWriter wr, string elementName)
		{
			m_wr = wr;
			m_wr.WriteStartElement(elementName);
		}

		public void Dispose()
		{
			m_wr.WriteEndElement();

		}
	}
}
