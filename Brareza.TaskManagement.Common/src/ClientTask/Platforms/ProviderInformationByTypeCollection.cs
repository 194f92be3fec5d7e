/*
 * Indexes provider lists by platform type and finds a provider by Guid across all of them. It is
 * written as a nodeName element holding one providerSet element per list, and only the values are
 * written: FromXml keys each loaded list by the type attribute inside it. Two sets with the same
 * type make Dictionary.Add throw ArgumentException.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Xml;

using Brareza.DotNetLib.Xml;

namespace Brareza.TaskManagement.Common.ClientTask.Platforms
{
	/// <summary>
	/// Summary description for ProviderInformationByTypeCollection.
	/// </summary>
	[Serializable]
	public class ProviderInformationByTypeCollection : Dictionary< PlatformType, ProviderBaseInformationCollection >
	{
		public ProviderInformationByTypeCollection()
		{
		}

		/// <summary>
		/// Needed by binary serialization of this Dictionary-based serializable class to rebuild
		/// its entries.
		/// </summary>
		protected ProviderInformationByTypeCollection( SerializationInfo info, 
													   StreamingContext context ) : base( info, context )
		{
		}

		public bool Contains( PlatformType type )
		{
			return this.ContainsKey( type );
		}

		/// <returns>null if the provderGuid is not found</returns>
		public ProviderBaseInformation Get( Guid providerGuid )
		{
			// Returns the first match in dictionary order, which is unspecified when two lists
			// hold the same Guid.
			foreach( PlatformType platform in this.Keys )
			{
				foreach( ProviderBaseInformation pi in this[ platform ] )
				{
					if ( pi.m_providerGuid == providerGuid )
					{
						return pi;
					}
				}
			}
			return null;
		}


		public void ToXml( XmlTextWriter wr, string nodeName )
		{
			using ( new ElementWriter( wr, nodeName ) )
			{
				foreach( ProviderBaseInformationCollection coll in this.Values )
				{
					coll.ToXml( wr, "providerSet" );
				}
			}
		}

		public void FromXml( XmlTextReader r, string nodeName )
		{
			XmlTextReaderHelper.MoveToExpectedNode( r, nodeName );
			if ( !r.IsEmptyElement )
			{
				XmlNodeSetReader nodeSetReader = new XmlNodeSetReader( r );
				while( nodeSetReader.Next() )
				{
					ProviderBaseInformationCollection coll = 
						new ProviderBaseInformationCollection( r, "providerSet" );
					this.Add( coll.PlatformType, coll );
				}
			}
		}
	}
}
