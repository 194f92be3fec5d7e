/*
 * Lists provider descriptions for one platform type, written as a nodeName element with a type
 * attribute and a nested providers element holding one provider element each. FromXml reads that
 * shape back: it parses the type, then expects each child to be a providers element and appends
 * every provider inside it, so several providers wrappers end up in one list. The reader-based
 * constructor relies on FromXml to set the type.
 */
using System;
using System.Collections.Generic;
using System.Xml;

using Brareza.DotNetLib.Xml;

namespace Brareza.TaskManagement.Common.ClientTask.Platforms
{
	/// <summary>
	/// Summary description for ProviderBaseInformationCollection.
	/// </summary>
	public class ProviderBaseInformationCollection : List< ProviderBaseInformation >
	{
		protected PlatformType m_platformType;

		public PlatformType PlatformType
		{
			get { return m_platformType; }
			set { m_platformType = value; }
		}

		public ProviderBaseInformationCollection( PlatformType platformType )
		{
			m_platformType = platformType;
		}

		public ProviderBaseInformationCollection( XmlTextReader r, string nodeName )
		{
			FromXml( r, nodeName );
		}

		/// <summary>
		/// Matches on provider Guid alone; List.Add does not stop duplicates, so this finds the
		/// first of them.
		/// </summary>
		public bool Contains( Guid providerGuid )
		{
			foreach( ProviderBaseInformation pi in this )
			{
				if ( pi.m_providerGuid == providerGuid )
				{
					return true;
				}
			}
			return false;
		}

		public void ToXml( XmlTextWriter wr, string nodeName )
		{
			using ( new ElementWriter( wr, nodeName ) )
			{
				wr.WriteAttributeString( "type", m_platformType.ToString() );
				
				using ( new ElementWriter( wr, "providers" ) )
				{
					foreach( ProviderBaseInformation pi in this )
					{
						pi.ToXml( wr, "provider" );
					}
				}
			}
		}

		public void FromXml( XmlTextReader r, string nodeName )
		{
			XmlTextReaderHelper.MoveToExpectedNode( r, nodeName );

			// Parsed case-insensitively, matching the enum name ToXml writes; a missing type
			// attribute throws ArgumentNullException.
			m_platformType = (PlatformType)System.Enum.Parse( typeof( PlatformType ), 
															  r.GetAttribute( "type" ), true );

			if (!r.IsEmptyElement)
			{
				XmlNodeSetReader outer = new XmlNodeSetReader( r );
				while( outer.Next() )
				{
					XmlTextReaderHelper.MoveToExpectedNode( r, "providers" );
					if (!r.IsEmptyElement)
					{
						XmlNodeSetReader reader = new XmlNodeSetReader( r );
						while( reader.Next() )
						{
							ProviderBaseInformation p = new ProviderBaseInformation( r, "provider" );
							this.Add( p );
						}
					}
				}
			}
		}
	}
}
