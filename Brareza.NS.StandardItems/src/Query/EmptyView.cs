/*
 * A view with no content of its own: ToXml wraps the base content in a view element marked
 * type="empty", and FromXml leaves all parsing to ViewBase. Copy text comes from a throwaway
 * GridView, so copying an empty view gives the same text as a table view of that data. The two
 * overridden properties name the rendering control.
 */
using System;
using System.Xml;
using System.Data;
using Brareza.NS.Presentation;

namespace Brareza.NS.StandardItems.Query
{
    [Serializable]
    [Obsolete("6.0 reporting will be removed at some future date.")]
    public class EmptyView : ViewBase, IView
    {
        public EmptyView() { }

        public override void ToXml(XmlWriter xw)
        {
            xw.WriteStartElement("view");
            xw.WriteAttributeString("type", "empty");
            ToXmlContent(xw);
            xw.WriteEndElement();
        }

        public override void FromXml(System.Xml.XmlNode xmlNode)
        {
            base.FromXml(xmlNode);
        }

        public override string ToCopyString(DataView view)
        {
            GridView grid = new GridView();
            return grid.ToCopyString(view);
        }

        protected override string RenderingControlAssembly
        {
            get
            {
                return "Brareza";
            }
        }

        protected override string RenderingControlName
        {
            get
            {
                return "Brareza.NS.UI.Controls.ViewControls.EmptyViewCtrl";
            }
        }

    }
}
