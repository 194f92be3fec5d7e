using System;
using System.Web.UI.WebControls;
using System.Xml;

namespace Brareza.NS.UI.Controls
{
	/// <summary>
	/// Common base of the console's tree controls: the tree's XML, the page and frame its links open, and the selected node's XPath.
	/// </summary>
	public abstract class BaseTreeViewCtrl : WebControl
	{
		private string m_xml = "";
		private string m_selectedXPath = "";

		public string Xml
		{
			get { return m_xml; }
			set { m_xml = value ?? ""; }
		}

		public string Target { get; set; } = "";

		public string DefaultPage { get; set; } = "";

		public abstract string ImagePath { get; set; }

		public virtual string SelectedXPath
		{
			get { return m_selectedXPath; }
			set { m_selectedXPath = value ?? ""; }
		}

		/// <summary>
		/// Ends a non-empty path with '/', so file names can be appended to it.
		/// </summary>
		protected static string AppendSeparator( string path )
		{
			if ( path.Length > 0 && !path.EndsWith( "/" ) && !path.EndsWith( "\\" ) )
				return path + "/";
			return path;
		}

		/// <summary>
		/// Clears the selected XPath when it selects no node of the tree's XML.
		/// </summary>
		protected void EnsureXPath()
		{
			if ( SelectedXPath.Length > 0 && SelectNode( SelectedXPath ) == null )
				SelectedXPath = "";
		}

		/// <summary>
		/// Marks the node at the XPath and every ancestor expanded (expanded="true"), so the selection shows.
		/// </summary>
		protected void ExpandDescendants( string xpath )
		{
			XmlNode node = SelectNode( xpath );
			if ( node == null )
				return;
			for ( XmlElement element = node as XmlElement; element != null; element = element.ParentNode as XmlElement )
				element.SetAttribute( "expanded", "true" );
			Xml = node.OwnerDocument.OuterXml;
		}

		/// <summary>
		/// The position, in document order, of the element the XPath selects ("0" for none), as the client script numbers nodes.
		/// </summary>
		protected string FindNode( string xpath )
		{
			XmlNode node = SelectNode( xpath );
			if ( node == null )
				return "0";
			XmlNodeList all = node.OwnerDocument.SelectNodes( "//*" );
			for ( int i = 0; i < all.Count; i++ )
				if ( all[i] == node )
					return i.ToString();
			return "0";
		}

		private XmlNode SelectNode( string xpath )
		{
			if ( Xml.Length == 0 || xpath.Length == 0 )
				return null;
			XmlDocument doc = new XmlDocument();
			doc.XmlResolver = null;
			doc.LoadXml( Xml );
			try
			{
				return doc.SelectSingleNode( xpath );
			}
			catch ( System.Xml.XPath.XPathException )
			{
				return null;
			}
		}
	}
}
