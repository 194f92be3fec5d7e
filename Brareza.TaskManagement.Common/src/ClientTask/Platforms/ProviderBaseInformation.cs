/*
 * Pairs a provider Guid with a type-and-assembly string and reads and writes them as the guid and
 * type attributes of one element.
 */
using System;
using System.Xml;

using Brareza.DotNetLib.Xml;

namespace Brareza.TaskManagement.Common.ClientTask.Platforms
{
	/// <summary>
	/// Summary description for ProviderBaseInformation.
	/// </summary>
	public class ProviderBaseInformation
	{
		public Guid		m_providerGuid;
		public string	m_typeAndAssembly;

		public ProviderBaseInformation() 
		{
			m_providerGuid = Guid.Empty;
			m_typeAndAssembly = String.Empty;
		}
		
		public ProviderBaseInformation( Guid providerGuid, string typeAndAssembly ) 
		{
			m_providerGuid = providerGuid;
			m_typeAndAssembly = typeAndAssembly;
		}

		public ProviderBaseInformation( XmlTextReader r, string nodeName )
		{
			FromXml( r, nodeName );
		}

		public void ToXml( XmlTextWriter wr, string nodeName )
		{
			using ( new ElementWriter( wr, nodeName ) )
			{
				// Default Guid text form, which the Guid string constructor in FromXml accepts.
				wr.WriteAttributeString( "guid", m_providerGuid.ToString() );
				wr.WriteAttributeString( "type", m_typeAndAssembly );
			}
		}

		public void FromXml( XmlTextReader r, string nodeName )
		{
			XmlTextReaderHelper.MoveToExpectedNode( r, nodeName );
			// A missing guid attribute throws ArgumentNullException and malformed text throws
			// FormatException.
			m_providerGuid = new Guid( r.GetAttribute( "guid" ) );
			m_typeAndAssembly = r.GetAttribute( "type" );
		}
	
	}
}
