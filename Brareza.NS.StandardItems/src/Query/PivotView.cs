/*
 * Keeps a pivot view's settings as one XML string and round-trips it through the view XML format
 * handled by ViewBase. While no XML has been set, PivotXml returns a built-in default block and
 * IsDefault is true. Only explicitly set XML is written, as CDATA inside a PivotXml element, so
 * reading back a default view yields the default state again. ToXml wraps the base and pivot
 * content in a view element with type="pivot".
 */
using System;
using System.Data;
using System.Xml;

using Brareza.NS;
using Brareza.NS.Presentation;

namespace Brareza.NS.StandardItems.Query
{
    /// <summary>
    /// ManagedItem for storing pivot view information.
    /// </summary>
	[Serializable]
    [Obsolete("6.0 reporting will be removed at some future date.")]
	public class PivotView : ViewBase, IView
	{
        /// <summary>
        /// Returned by PivotXml only while the backing field is null; ToXmlContent never writes it.
        /// </summary>
        private const string m_defaultXml =
            "<xml id=\"xmlSettings\" xmlns:x=\"urn:schemas-microsoft-com:office:excel\">\r\n\t\t\t\t\t <x:PivotTable>\r\n\t\t\t\t\t\t<x:OWCVersion>9.0.0.2710</x:OWCVersion>\r\n\t\t\t\t\t\t<x:CacheDetails/>\r\n\t\t\t\t\t\t<x:ConnectionString></x:ConnectionString>\r\n\t\t\t\t\t\t<x:CommandText></x:CommandText>\r\n\t\t\t\t\t\t\t\r\n\t\t\t\t\t\t<x:Name>PivotTable</x:Name>\r\n\t\t\t\t\t\t<x:NoRowGrand/>\r\n\t\t\t\t\t\t<x:NoColumnGrand/>\r\n\t\t\t\t\t  </x:PivotTable>\r\n\t\t\t  </xml>";

        /// <summary>
        /// PivotView xml.
        /// </summary>
        public string PivotXml
        {
            get
            {
                // Null means "use the default"; an empty string counts as set and is returned
                // unchanged.
                if (m_pivotXml != null)
                    return m_pivotXml;
                else
                    return m_defaultXml;
            }
            set
            {
                m_pivotXml = value;
            }
        }

        public bool IsDefault
        {
            // Stays true until PivotXml is given a non-null value or FromXml finds a PivotXml
            // element.
            get { return m_pivotXml == null; }
        }

        private string m_pivotXml = null;

        /// <summary>
        /// Empty constructor.
        /// </summary>
        public PivotView()
		{
            m_pivotXml = null;
		}

        /// <summary>
        /// Constructor that initializes view with xml node.
        /// </summary>
        /// <param name="xmlNode">xml node to populate item from.</param>
        public PivotView(XmlNode xmlNode)
        {
            FromXml(xmlNode);
        }
		/// <summary>
		/// Populates a xml writer.
		/// </summary>
		/// <param name="xw"></param>
		public override void ToXml( XmlWriter xw )
		{
            xw.WriteStartElement("view");
            xw.WriteAttributeString("type", "pivot");

            ToXmlContent(xw);

            xw.WriteEndElement();
		}

		protected override void ToXmlContent( XmlWriter xw )
		{
            base.ToXmlContent(xw);

            // Omitting the element for the default pairs with FromXml's absent-element branch,
            // which restores null.
            if (m_pivotXml != null)
            {
                xw.WriteStartElement("PivotXml");
                xw.WriteCData(m_pivotXml);
                xw.WriteEndElement();
            }
		}

		public override void FromXml( XmlNode xmlNode )
		{
            base.FromXml(xmlNode);
            XmlNode pivotNode = xmlNode.SelectSingleNode("PivotXml");
            if (pivotNode != null)
            {
                // InnerText yields the CDATA text written by ToXmlContent.
                m_pivotXml = pivotNode.InnerText;
            }
            else
            {
                // Clearing the field keeps a reused instance from holding XML from an earlier
                // load.
                m_pivotXml = null;
            }
        }

        public override string ToCopyString(DataView view)
        {
            // Pivot views give no copy text; every call returns an empty string.
            return "";
        }

        protected override string RenderingControlAssembly
        {
            get { return "Brareza"; }
        }

        protected override string RenderingControlName
        {
            get { return "Brareza.NS.UI.Controls.ViewControls.PivotViewCtrl"; }
        }
    }
}
