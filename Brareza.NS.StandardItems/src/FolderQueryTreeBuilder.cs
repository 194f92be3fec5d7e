using System;
using System.Collections.Generic;
using System.Xml;
using Brareza.NS.Tree;
using Brareza.NS.Utilities;

namespace Brareza.NS.StandardItems
{
	// A query tree rooted at one folder: the folder and the items below it.
	public abstract class FolderQueryTreeBuilder : QueryItemTreeBuilder
	{
		public Guid RootFolderGuid { get; set; }

		public override IList<Guid> RetrieveRootNodes()
		{
			if ( RootFolderGuid == Guid.Empty )
				return base.RetrieveRootNodes();
			return new List<Guid> { RootFolderGuid };
		}

		protected override void OnToXml( XmlTextWriter writer )
		{
			base.OnToXml( writer );
			writer.WriteElementString( "rootFolderGuid", RootFolderGuid.ToString( "D" ) );
		}

		protected override void OnFromXml( XmlNode itemNode )
		{
			base.OnFromXml( itemNode );
			RootFolderGuid = XmlUtils.GetXmlNodeGuid( itemNode, "//rootFolderGuid", Guid.Empty );
		}
	}
}
