using System;
using System.Xml;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using Brareza.Common;

namespace Brareza.NS.UI
{
	/// <summary>
	/// Holds the XML of the navigation tree and the XPath of its selected node.
	/// </summary>
	[Serializable]
	[Obsolete( "This class is being made internal to the platform." )]
	public class TreeViewCtrlProxy
	{
		/// <summary>
		/// Creates a new instance of a TreeViewCtrlProxy
		/// </summary>
		public TreeViewCtrlProxy()
		{
            // Both fields start empty so SelectRoot and the SelectedXPath setter can test length
            // without a null check. While Xml is empty, SelectRoot leaves the selection empty.
            selectedXPath = "";
            xml = "";
		}

		/// <summary>
		/// Gets the XPath for the given guid. Note that this method does not actually
		/// cause the found node to be selected.
		/// </summary>
		/// <param name="nodeGuid">The guid of the node whose XPath is desired</param>
		/// <returns>The XPath of the node with the given guid.</returns>
		public string GetXPath( string nodeGuid )
		{
			XmlDocument doc = new XmlDocument();
			doc.LoadXml( Xml );
			
			XmlNode node;
			string lastPath;
			// The guid is lower-cased after escaping, so a lookup only matches tree nodes whose
			// guid attribute is stored in lower case.
			string escapedGuid = Escaping.Escape( nodeGuid, EscapeFor.XPath ).ToLower();

			node = doc.SelectSingleNode( "//node[@guid=" + escapedGuid + "]" );
			if( node == null )
				node = doc.SelectSingleNode( "//node[@guid=" + escapedGuid + "]" );
			if( node == null )
				node = doc.SelectSingleNode( "//node[@guid=" + escapedGuid + "]" );
			if( node == null )
				throw new ArgumentException( "Given GUID is not the GUID of a node in the tree" );

			lastPath = "";

			// The path is built bottom-up and is relative to the document element, which is how
			// the SelectedXPath setter evaluates it. Example: node A under node B under the tree
			// gives "node[@guid=B]/node[@guid=A]".
			do
			{
				if( node.Name.ToLower() == "node" )
				{
					lastPath =
						"node[@guid=" + Escaping.Escape( node.Attributes[ "guid" ].Value, EscapeFor.XPath ) + "]" +
						( lastPath.Length == 0 ? "" : "/" + lastPath );
				}
				else if( node.Name.ToLower() == "nodestyle" )
				{
					// A nodestyle ancestor adds a step with its own element name rather than a guid step.
					lastPath = node.Name + ( lastPath.Length == 0 ? "" : "/" + lastPath );
				}
				else
				{
					// Any element other than node or nodestyle between the found node and the tree
					// root is rejected.
					throw new Brareza.NS.Exceptions.BrireRenException( "Invalid XML encountered" );
				}

				// The loop stops at an element named tree or at the document element, so the root
				// element itself never appears in the path.
				node = node.ParentNode;
			} while( node != null && node.ParentNode != null && node.Name.ToLower() != "tree" );

			return lastPath;
		}

		/// <summary>
		/// Gets or sets the guid of the selected node
		/// </summary>
		public string SelectedNode
		{
			get
			{
				XmlDocument doc = new XmlDocument();
				doc.LoadXml( Xml );
				// An empty or unmatched SelectedXPath makes this getter throw instead of returning
				// null.
				XmlNode node = doc.DocumentElement.SelectSingleNode( SelectedXPath );
				return ( node.Attributes[ "guid" ].Value.ToLower() );
			}
			set
			{
				// The value goes through GetXPath, so an unknown guid throws ArgumentException and
				// leaves the current selection unchanged.
				SelectedXPath = GetXPath( value );
			}
		}

		/// <summary>
		/// Sets the selection to the root of the navigation tree.
		/// </summary>
		public void SelectRoot()
		{
			XmlDocument doc;

			XmlNode root = null;

			if( Xml.Trim().Length > 0 )
			{
				doc = new XmlDocument();
				doc.LoadXml( Xml );

				// This takes the first direct child element named "node". Text or other children
				// before it are skipped.
				root = doc.DocumentElement.FirstChild;
				while( root != null && root.Name != "node" )
					root = root.NextSibling;
			}

			if( root != null )
			{
				// The guid is quoted and lower-cased here, while GetXPath uses the escaped form.
				// Both forms are relative to the document element.
				SelectedXPath = "node[@guid=\"" + root.Attributes[ "guid" ].Value.ToLower() + "\"]";
			}
			else
			{
				SelectedXPath = "";
			}
		}

		/// <summary>
		/// Gets or sets the XPath of the selected node
		/// </summary>
		public string SelectedXPath
		{
			get
			{
				return selectedXPath;
			}
			set
			{
				XmlDocument doc;
				XmlNode node;
				// An empty or whitespace value clears the selection without parsing Xml. Any other
				// value must match a node in the current Xml.
				if( value.Trim().Length > 0 )
				{
					doc = new XmlDocument();
					doc.LoadXml( Xml );
					node = doc.DocumentElement.SelectSingleNode( value );
					if( node == null )
						throw new ArgumentException( "Item is not present in the tree" );
				}

				selectedXPath = value;
			}
		}

		/// <summary>
		/// Gets or sets the XML representation of the navigation tree
		/// </summary>
		public string Xml
		{
			get
			{
				return xml;
			}
			set
			{
				// Replacing the XML does not revalidate SelectedXPath, so the selection may name a
				// node that is no longer present.
				xml = value;
			}
		}

		#region Private Data

		private string selectedXPath;
		private string xml;

		#endregion
	}
}
