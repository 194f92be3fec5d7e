/*
 * Supplies a tree view rooted at one folder item. GetNode first checks that the start guid loads
 * as a folder. It then builds a query tree builder whose root query selects only that guid, and
 * fetches either the fragment along the given node path or one limited to the given depth. The
 * fragment is written to XML and parsed back. Its top node element becomes the returned tree node,
 * and its child elements are added through AddNode.
 */
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml;
using Brareza.Common;
using Brareza.NS.Exceptions;
using Brareza.NS.ItemManagement;
using Brareza.NS.Logging;
using Brareza.NS.Security;

using Brareza.NS.Tree;
using Brareza.NS.UI.Controls;
using Brareza.WebControls;
using System;
using System.Data.Common;
using System.Data.SqlClient;

namespace Brareza.NS.UI.DataProviders
{
	/// <summary>
	/// Summary description for TreeViewProvider.
	/// </summary>
	public class NSTreeViewFromStartNodeProvider : NSTreeViewProvider
	{
		protected Guid  m_startNode = Guid.Empty;

		public NSTreeViewFromStartNodeProvider() : base()
		{}

		public NSTreeViewFromStartNodeProvider( Guid startGuid )
		{
			m_startNode = startGuid;
		}
		protected override ITreeViewNode GetNode(IList<Guid> nodesList,int depth)
		{
			Folder folder = Item.GetItem<Folder>( m_startNode );

			if ( folder != null )
			{
				QueryItemTreeBuilder tb = new QueryItemTreeBuilder();
				tb.RootQuery  = string.Format("SELECT i.[Guid] FROM [vInstalledItem] i WHERE i.[Guid] = '{0}'" , m_startNode );
				// With an empty path, the fragment is fetched by depth alone.
				TreeFragment tf = (nodesList.Count > 0 ) ? tb.RetrieveFragment(nodesList,depth) : tb.RetrieveFragment(depth) ;

				StringBuilder sb = new StringBuilder();

				XmlWriter writer = XmlWriter.Create(sb);

				tf.OldWriteXml(writer);
				writer.Close();

				XmlDocument xd = new XmlDocument();

				xd.LoadXml( sb.ToString() );

				// Selects a top-level element named node; each attribute read below must be
				// present, or the lookup throws.
				XmlElement xe =( XmlElement ) xd.SelectSingleNode("node");
				TreeViewNodeClass tvn = new TreeViewNodeClass();
				tvn.Expanded = bool.Parse( xe.Attributes["expanded"].Value);
				tvn.Id = xe.Attributes["guid"].Value;
				tvn.ImageUrl = xe.Attributes["img"].Value;
				tvn.Text = Escaping.Escape( xe.Attributes["name"].Value, EscapeMode );

				foreach (XmlElement kid in xe.ChildNodes)
				{
					AddNode ( kid , tvn );
				}

				return tvn;
				
			}
			else
			{
				string strError = string.Format("The provided starting node {0} is not a NS folder and could not create a tree" , m_startNode );
				EventLog.ReportException( strError , new BrireRenException( strError ) );

				// When the start guid is not a folder, the error is logged and null is returned
				// instead of thrown.
				return null;
			}

		}
	}
}
