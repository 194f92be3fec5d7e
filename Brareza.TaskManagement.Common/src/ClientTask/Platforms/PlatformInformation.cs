/*
 * Describes a platform type plus a list of platform names, reads and writes it as XML, and decides
 * whether two descriptions are compatible. ToXml writes a nodeName element with a type attribute
 * and a nested platforms list of platform elements; the reader-based FromXml walks that same
 * shape, parsing the type case-insensitively and collecting each name attribute until the matching
 * end element. The default constructor gives type Any with an empty name list.
 */
using System;
using System.Collections.Specialized;
using System.Xml;

using Brareza.DotNetLib.Xml;

namespace Brareza.TaskManagement.Common.ClientTask.Platforms
{
	/// <summary>
	/// Summary description for PlatformInformation.
	/// </summary>
	[Serializable]
	public class PlatformInformation
	{
		protected PlatformType m_platformType;
		protected StringCollection m_platformNames;

		public PlatformType PlatformType 
		{
			get { return m_platformType; }
			set { m_platformType = value; }
		}
		
		public StringCollection PlatformNames
		{
			get { return m_platformNames; }
			set { m_platformNames = value; }
		}
		
		public PlatformInformation()
		{
			m_platformType = PlatformType.Any;
			m_platformNames = new StringCollection();
		}

		public PlatformInformation( XmlTextReader r, string nodeName )
		{
			FromXml( r, nodeName );
		}

		
		/// <summary>
		/// Stores the caller's collection itself, so changes made through either reference are seen
		/// by both; a null collection makes ToXml, and ArePlatformsCompatible once past its type
		/// rules, throw when they enumerate it.
		/// </summary>
		public PlatformInformation( PlatformType platformType, StringCollection platformNames )
		{
			m_platformType = platformType;
			m_platformNames = platformNames;
		}

		public static PlatformInformation ParseXml( XmlReader r, string rootNode )
		{
			PlatformInformation platformInfo = new PlatformInformation();
			
			platformInfo.FromXml( r, rootNode );
			return platformInfo;
		}
		
		public void ToXml( XmlTextWriter wr, string nodeName )
		{
			wr.WriteStartElement( nodeName );
			wr.WriteAttributeString( "type", m_platformType.ToString() );

			wr.WriteStartElement( "platforms" );
			
			foreach( string platformName in m_platformNames )
			{
				wr.WriteStartElement( "platform" );
				wr.WriteAttributeString( "name", platformName );
				wr.WriteEndElement();
			}
			wr.WriteEndElement();
			wr.WriteEndElement();
		}
		
		public void FromXml( XmlNode node, string nodeName )
		{
			XmlNode n2 = XmlNodeHelper.SelectSingleNode( nodeName, node );
			m_platformType = (PlatformType)System.Enum.Parse( typeof( PlatformType ), 
				XmlNodeHelper.GetAttr(n2, "type", true) , true ); 

			// Names come from the fixed path platformInfo/platforms/platform under node, not from
			// the nodeName child the type was read from.
			m_platformNames = new StringCollection();

			XmlNodeList list = node.SelectNodes( "platformInfo/platforms/platform" );

			foreach( XmlNode platform in list )
			{
				m_platformNames.Add( XmlNodeHelper.GetAttr(platform, "name", true) );
			}
		}

		public void FromXml( XmlReader r, string nodeName )
		{
			XmlTextReaderHelper.MoveToExpectedNode( r, nodeName );
			
			// The start depth is kept so the loop stops on this element's own end tag and not on a
			// nested element of the same name.
			int nDepth = r.Depth;
			
			m_platformType = (PlatformType)System.Enum.Parse( typeof( PlatformType ), 
				r.GetAttribute( "type" ), true ); 

			m_platformNames = new StringCollection();
			// Loops until an end element at the start depth whose name equals nodeName, compared
			// case-sensitively.
			do
			{
				// Input ran out before the end tag; the names gathered so far are kept.
				if ( !r.Read() )
				{
					return;
				}

				// MoveToContent skips whitespace and comments; only platform elements add a name,
				// so the platforms wrapper passes through.
				if ( XmlNodeType.Element == r.MoveToContent() )
				{
					if ( r.LocalName == "platform" )
					{
						m_platformNames.Add( r.GetAttribute( "name" ) );
					}
				}
				
			} while ( !( ( r.Depth == nDepth )
				&& ( r.NodeType == XmlNodeType.EndElement )
				&& ( 0 == string.Compare( r.LocalName, nodeName ) ) ) );
		}

		/// <summary>
		/// Rules in order: a null check means no restriction; a null current fails; a current of
		/// type Any matches only a check of type Any; otherwise types must be equal unless check is
		/// Any; then at least one name must match ignoring case. Example: current of type T with
		/// names ["A"] and check of type Any with ["a"] pass the type rule and match by name,
		/// giving true; an empty name list on either side gives false.
		/// </summary>
		public static bool ArePlatformsCompatible( PlatformInformation current, 
												   PlatformInformation check )
		{
			if ( check == null )
			{
				//no check means don't check specific platforms
				return true;
			}
			
			if ( current == null )
			{
				return false;
			}
			
			if ( PlatformType.Any == current.PlatformType )
			{
				return ( PlatformType.Any == check.PlatformType );
			}
			
			if ( ( current.m_platformType != check.m_platformType )
				&& ( PlatformType.Any != check.m_platformType ) )
			{
				return false;
			}

			foreach( string checkPlatform in current.m_platformNames )
			{
				foreach( string platform in check.m_platformNames )
				{
					if ( string.Compare( checkPlatform, platform, true ) == 0 )	
					{
						return true;
					}
				}
				
			}
			return false;
		}

		public override string ToString()
		{
			// Only the type is shown; the names are left out.
			return this.PlatformType.ToString();
		}

	}
}
