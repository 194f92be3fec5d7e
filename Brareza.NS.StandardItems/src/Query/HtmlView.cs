using System;
using System.Data;
using System.Xml;

using Brareza.NS;
using Brareza.NS.Presentation;

namespace Brareza.NS.StandardItems.Query
{
    /// <summary>
    /// A view that shows an HTML document, in which the report's parameters are substituted.
    /// </summary>
	[Serializable]
    [Obsolete("6.0 reporting will be removed at some future date.")]
	public class HtmlView : ViewBase, IView
	{
        private string m_document = string.Empty;

        /// <summary>
        /// The HTML shown.
        /// </summary>
        public string Document
        {
            get { return m_document; }
            set { m_document = value ?? string.Empty; }
        }

        public HtmlView()
		{
		}

        public HtmlView(XmlNode xmlNode)
        {
            FromXml(xmlNode);
        }

		public override void ToXml( XmlWriter xw )
		{
            xw.WriteStartElement("view");
            xw.WriteAttributeString("type", "html");

            ToXmlContent(xw);

            xw.WriteEndElement();
		}

		protected override void ToXmlContent( XmlWriter xw )
		{
            base.ToXmlContent(xw);

            xw.WriteStartElement("Document");
            xw.WriteCData(m_document);
            xw.WriteEndElement();
		}

		public override void FromXml( XmlNode xmlNode )
		{
            base.FromXml(xmlNode);
            XmlNode documentNode = xmlNode.SelectSingleNode("Document");
            m_document = documentNode == null ? string.Empty : documentNode.InnerText;
        }

        public override string ToCopyString(DataView view)
        {
            return m_document;
        }

        protected override string RenderingControlAssembly
        {
            get { return "Brareza"; }
        }

        protected override string RenderingControlName
        {
            get { return "Brareza.NS.UI.Controls.ViewControls.HtmlViewCtrl"; }
        }
    }
}
