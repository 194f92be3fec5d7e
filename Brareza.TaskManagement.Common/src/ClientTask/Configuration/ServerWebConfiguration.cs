using System;
using System.IO;
using System.Xml.Schema;
using Brareza.DotNetLib.Xml;
using Brareza.DotNetLib.Logging;
using Brareza.DotNetLib.Configuration;

namespace Brareza.TaskManagement.Common.ClientTask.Configuration
{
	/// <summary>
	/// Configuration class for the ClientTask server web settings. Deserializes the server web config file,
	/// which points to the remoting config file, into a configuration class.
	/// </summary>
    [Obsolete("Not in use since 7.5. SP1")]
	public class ServerWebConfiguration : BaseXmlConfigurationObject
	{
		#region Properties

		/// <summary>
		/// Static so the file name is available without an instance. DefaultConfigFilePath combines
		/// it with the application base directory.
		/// </summary>
		public static string ConfigurationFileName
		{
			get
			{
				return "Brareza.ClientTask.Server.Web.config";
			}
		}

		public string RemotingConfigFilePath
		{
			get
			{ 
				return m_RemotingConfigFilePath; 
			}
			
			set
			{ 
				m_RemotingConfigFilePath = value; 
			}
		}

		#endregion

		#region Private variables

		protected string m_RemotingConfigFilePath = String.Empty;

		#endregion

		#region Public class methods
		/// <summary>
		/// Server web configuration constructor.
		/// </summary>
		public ServerWebConfiguration()
		{
		}

		public override string DefaultConfigFilePath
		{
			get
			{
				return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, ConfigurationFileName);
			}
		}

		protected override void OnLoadXml(System.Xml.XmlNode Node)
		{
			XmlNodeHelper remoting = XmlNodeHelper.SelectSingleNode(Node, "remoting");

			// The path is stored exactly as written in the file; it is not resolved against any
			// directory here.
			m_RemotingConfigFilePath = remoting.GetAttribute("configPath");
		}

		protected override void OnSaveXml(System.Xml.XmlTextWriter wr)
		{
			wr.WriteStartElement("remoting");

			// Uses the same "remoting" element and "configPath" attribute names that OnLoadXml
			// reads.
			wr.WriteAttributeString("configPath", m_RemotingConfigFilePath);

			wr.WriteEndElement();
		}
		#endregion
	}
}
