/*
 * Holds at most one platform description per platform type and reads and writes them as a nodeName
 * element with one platform child each.
 */
using System.Collections.Generic;
using System.Xml;

using Brareza.DotNetLib.Xml;

namespace Brareza.TaskManagement.Common.ClientTask.Platforms
{
	/// <summary>
	/// Summary description for PlatformInformationCollection.
	/// </summary>
    public class PlatformInformationCollection : Dictionary< PlatformType, PlatformInformation >
	{
		public PlatformInformationCollection()
		{
		}

		public PlatformInformationCollection( XmlTextReader r, string nodeName )
		{
			FromXml( r, nodeName );
		}

		public void Add( PlatformInformation info )
		{
			// Dictionary.Add throws ArgumentException when a description of the same type is
			// already present.
			this.Add( info.PlatformType, info );
		}

		public void ToXml( XmlTextWriter wr, string nodeName )
		{
			wr.WriteStartElement( nodeName );

			foreach(PlatformInformation pi in this.Values )
			{
				pi.ToXml( wr, "platform" );
			}

			wr.WriteEndElement();
		}

		public void FromXml( XmlTextReader r, string nodeName )
		{
			XmlTextReaderHelper.MoveToExpectedNode( r, nodeName );
			// An empty element leaves the collection unchanged; each child is parsed as a platform
			// element, the name ToXml writes.
			if ( !r.IsEmptyElement )
			{
				XmlNodeSetReader reader = new XmlNodeSetReader( r );
				while( reader.Next() )
				{
					PlatformInformation p = new PlatformInformation( r, "platform" );
					this.Add( p );
				}
			}
		}
	}
	
}
