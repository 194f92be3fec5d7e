/*
 * Keeps the client-task sub-path and secret Guid, reads them from and writes them to one
 * brarezaServer element, and builds the full client-task address from the server web root.
 * OnLoadXml and OnSaveXml override hooks of the base configuration class and use the same two
 * attribute names, so a saved file loads back into the same values.
 */
using System;
using System.IO;
using System.Xml;

using Brareza.DotNetLib;
using Brareza.DotNetLib.Configuration;
using Brareza.DotNetLib.Xml;

using Brareza.TaskManagement.Common.ClientTask;

namespace Brareza.TaskManagement.Common.ClientTask.Configuration
{
	/// <summary>
	/// Summary description for RemoteApiConfiguration.
	/// </summary>
	[System.Obsolete( "Obsoleted in 8.0. Will be removed in a future release. It has been used only for our Client Task Data Reporting Service." )]
	public class RemoteApiConfiguration : BaseXmlConfigurationObject
	{
		/// <summary>
		/// Default used until OnLoadXml replaces it; it is relative to the server web root and
		/// already ends in a slash.
		/// </summary>
		protected string m_clientTaskSubWeb = "/TaskManagement/ClientTask/";
		public string ClientTaskSubWeb 
		{
			get { return m_clientTaskSubWeb; }
			set { m_clientTaskSubWeb = value; }
		}

		public string ClientTaskWeb 
		{
			get { 
				// Recomputed on every read, so a later change to the server web root or to
				// ClientTaskSubWeb shows up at once.
				string w = BrarezaAgentConfiguration.BrarezaServerWeb;
				return Brareza.DotNetLib.Web.UrlBuilder.Combine( w, this.ClientTaskSubWeb ); 
			}
		}

		protected Guid m_clientTaskWebSecret;
		public Guid ClientTaskWebSecret 
		{
			get { return m_clientTaskWebSecret; }
			set { m_clientTaskWebSecret = value; }
		}
		
		public RemoteApiConfiguration()
		{
		}

		public RemoteApiConfiguration( string fileFilePath ) : base( fileFilePath )
		{
		}
		
		public override string DefaultConfigFilePath
		{
			get 
			{
				return System.IO.Path.Combine( System.AppDomain.CurrentDomain.BaseDirectory,
											   "Brareza.ClientTask.RemoteApi.config" );
			}

		}

		protected override void OnLoadXml(XmlNode Node)
		{
			XmlNodeHelper helper = XmlNodeHelper.SelectSingleNode( Node, "brarezaServer" );
			
			this.m_clientTaskSubWeb = helper.GetAttribute( "clientTaskSubWeb" );

			// Only loaded values get the trailing slash, while the setter stores its value as
			// given; for example "/TaskManagement/ClientTask" becomes
			// "/TaskManagement/ClientTask/".
			if ( !m_clientTaskSubWeb.EndsWith( "/" ) )
			{
				m_clientTaskSubWeb += "/";
			}

			this.m_clientTaskWebSecret = helper.GetGuidAttribute( "clientTaskWebSecret" );
		}

		protected override void OnSaveXml(XmlTextWriter wr)
		{
			wr.WriteStartElement( "brarezaServer" );
			wr.WriteAttributeString( "clientTaskSubWeb", this.ClientTaskSubWeb );
			wr.WriteAttributeString( "clientTaskWebSecret", this.ClientTaskWebSecret.ToString() );

			wr.WriteEndElement();
		}
	}
}
