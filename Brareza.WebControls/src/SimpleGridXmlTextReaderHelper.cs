/*
 * Static helpers that move a reader forward to element nodes, skipping content such as whitespace.
 * Some then check the element's local name and either throw XmlException or return false when it
 * differs.
 */
using System.Resources;
using System.Xml;
using Brareza.Common;

namespace Brareza.WebControls
{
	public class SimpleGridXmlTextReaderHelper
	{

		public SimpleGridXmlTextReaderHelper(  )
		{
		}

		/// <summary>
		/// Always reads before checking, so the current node is never the match; only the first
		/// element reached is compared, case-sensitively.
		/// </summary>
		public static void MoveToExpectedNodePreRead( XmlTextReader r , string nodeName )
		{
			while (r.Read())
			{	r.MoveToContent();
				if (XmlNodeType.Element == r.NodeType)
				{
					break;
				}
			}
			if (string.Compare( r.LocalName, nodeName ) != 0)
			{
				string message = "Unable to find node named \"" + nodeName + "\".  Found node \"" + r.LocalName + "\" instead";
				throw new XmlException( message );
			}
		}

		public static void MoveToExpectedNode( XmlReader r , string nodeName )
		{
			if(!MoveToExpectedNodeNE(r, nodeName))
			{
				string message = "Unable to find node named \"" + nodeName + "\".  Found node \"" + r.LocalName + "\" instead";
				throw new XmlException( message );
			}
		}

		/// <summary>
		/// Returns true at once if the reader is already on the named element; otherwise it
		/// advances to the next element and compares only that one, without searching further.
		/// </summary>
		public static bool MoveToExpectedNodeNE( XmlReader r , string nodeName )
		{
			if ((string.Compare(r.LocalName, nodeName) == 0) && (XmlNodeType.Element == r.NodeType))
				return true;

			while (r.Read())
			{
				r.MoveToContent();
				if(XmlNodeType.Element==r.NodeType)
					break;
			}
			
			if (string.Compare( r.LocalName, nodeName ) != 0)
			{
				return false;
			}
			return true;
		}

			
		public static bool MoveToNextElementPreRead(  XmlTextReader r  )
		{	
			while (r.Read())
			{	
				r.MoveToContent();
				if ( XmlNodeType.Element == r.NodeType )
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Unlike MoveToNextElementPreRead, this stays put when already on an element; false means
		/// the reader reached the end first.
		/// </summary>
		public static bool MoveToNextElement(  XmlTextReader r  )
		{
			while(XmlNodeType.Element != r.NodeType)
			{
				if(!r.Read())
					return false;
				r.MoveToContent();
			}
			return true;
		}

	}
}
