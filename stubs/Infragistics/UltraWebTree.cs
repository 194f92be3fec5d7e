// Stand-in for Infragistics.WebUI.UltraWebNavigator.UltraWebTree: reads its nodes from XML and renders them as nested HTML lists.
using System.Collections.Generic;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Xml;

namespace Infragistics.WebUI.UltraWebNavigator
{
	public class Node
	{
		private readonly List<Node> m_nodes = new List<Node>();

		public string Text { get; set; }
		public string TargetUrl { get; set; }
		public string ImageUrl { get; set; }
		public List<Node> Nodes { get { return m_nodes; } }
	}

	public class UltraWebTree : WebControl
	{
		private readonly List<Node> m_nodes = new List<Node>();

		public UltraWebTree() : base( HtmlTextWriterTag.Div ) { }

		public string HoverClass { get; set; }
		public string HiliteClass { get; set; }
		public string ImageDirectory { get; set; }
		public string JavaScriptFilename { get; set; } = "ig_webtree.js";
		public List<Node> Nodes { get { return m_nodes; } }

		/// Loads nodes from XML: each element is a node whose Text/TargetUrl/ImageUrl come from attributes of those names.
		public void ReadXmlText( XmlReader reader, bool clearNodes, bool includeRoot )
		{
			if ( clearNodes )
				m_nodes.Clear();
			XmlDocument doc = new XmlDocument();
			doc.XmlResolver = null;
			doc.Load( reader );
			if ( includeRoot )
				m_nodes.Add( ReadNode( doc.DocumentElement ) );
			else
				foreach ( XmlNode child in doc.DocumentElement.ChildNodes )
					if ( child is XmlElement )
						m_nodes.Add( ReadNode( (XmlElement)child ) );
		}

		private static Node ReadNode( XmlElement element )
		{
			Node node = new Node { Text = element.HasAttribute( "Text" ) ? element.GetAttribute( "Text" ) : element.Name, TargetUrl = element.GetAttribute( "TargetUrl" ), ImageUrl = element.GetAttribute( "ImageUrl" ) };
			foreach ( XmlNode child in element.ChildNodes )
				if ( child is XmlElement )
					node.Nodes.Add( ReadNode( (XmlElement)child ) );
			return node;
		}

		protected override void RenderContents( HtmlTextWriter writer )
		{
			RenderNodes( writer, m_nodes );
		}

		private void RenderNodes( HtmlTextWriter writer, List<Node> nodes )
		{
			if ( nodes.Count == 0 )
				return;
			writer.RenderBeginTag( HtmlTextWriterTag.Ul );
			foreach ( Node node in nodes )
			{
				writer.RenderBeginTag( HtmlTextWriterTag.Li );
				if ( !string.IsNullOrEmpty( node.ImageUrl ) )
				{
					writer.AddAttribute( HtmlTextWriterAttribute.Src, ( ImageDirectory ?? string.Empty ) + node.ImageUrl );
					writer.RenderBeginTag( HtmlTextWriterTag.Img );
					writer.RenderEndTag();
				}
				if ( !string.IsNullOrEmpty( node.TargetUrl ) )
					writer.AddAttribute( HtmlTextWriterAttribute.Href, node.TargetUrl );
				writer.RenderBeginTag( HtmlTextWriterTag.A );
				writer.WriteEncodedText( node.Text ?? string.Empty );
				writer.RenderEndTag();
				RenderNodes( writer, node.Nodes );
				writer.RenderEndTag();
			}
			writer.RenderEndTag();
		}
	}
}
