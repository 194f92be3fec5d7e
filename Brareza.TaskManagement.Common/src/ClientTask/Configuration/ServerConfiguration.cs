using System;
using System.IO;
using System.Xml;
using System.Xml.Schema;
using System.Globalization;
using Brareza.DotNetLib.Xml;
using Brareza.DotNetLib.Configuration;
using Brareza.TaskManagement.Common.ClientTask.Platforms;
using Brareza.TaskManagement.Common.Execution.Engine;

namespace Brareza.TaskManagement.Common.ClientTask.Configuration
{
    [Obsolete("Obsoleted in 8.0. Will be removed in a future release. Please use the class Brareza.TaskManagement.Common.Configuration.TaskServerConfiguration.")]
	public class ServerConfiguration : BaseXmlConfigurationObject
	{
		#region Fields

		protected ClientTaskServerConfiguration m_clientTaskServerConfiguration = new ClientTaskServerConfiguration();
		protected TaskExecutionEngineConfiguration m_taskExecutionEngineConfiguration = new TaskExecutionEngineConfiguration();

	    [Obsolete("Obsoleted in 8.0. Will be removed in a future release.")]
		protected ServerTaskExecutionEngineConfiguration m_serverExecutionEngineConfiguration = new ServerTaskExecutionEngineConfiguration();

		protected RemoteClientTaskManagerConfiguration m_remoteClientTaskManagerConfiguration = new RemoteClientTaskManagerConfiguration();

		protected ProviderInformationByTypeCollection m_platformProviders = new ProviderInformationByTypeCollection();
		protected int m_maxRetriesToSetPlatform;

		#endregion

		#region Properties

		public ClientTaskServerConfiguration ClientTaskServerConfiguration
		{
			get { return m_clientTaskServerConfiguration; }
			set { m_clientTaskServerConfiguration = value; }
		}

		/// <summary>
		/// There is no setter; OnLoadXml reloads this section in place.
		/// </summary>
		public TaskExecutionEngineConfiguration TaskExecutionEngineConfiguration
		{
			get { return m_taskExecutionEngineConfiguration; }
		}

        /// <summary>
        /// Obsolete - Obsoleted in 8.0. Will be removed in a future release.
        /// </summary>
		[Obsolete("Obsoleted in 8.0. Will be removed in a future release.")]
		public ServerTaskExecutionEngineConfiguration ServerExecutionEngineConfiguration
		{
			get { return m_serverExecutionEngineConfiguration; }
		}

		public RemoteClientTaskManagerConfiguration RemoteClientTaskManagerConfiguration
		{
			get { return m_remoteClientTaskManagerConfiguration; }
		}

		public ProviderInformationByTypeCollection PlatformProviders
		{
			get
			{
				return m_platformProviders;
			}
			set
			{
				m_platformProviders = value;
			}
		}

		public int MaxRetriesToSetPlatform
		{
			get
			{
				return m_maxRetriesToSetPlatform;
			}
			set
			{
				m_maxRetriesToSetPlatform = value;
			}
		}

		/// <summary>
		/// The server's resource node Guid
		/// </summary>
		public BrarezaResourceGuid ResourceGuid
		{
			// Forwards to the client task server section. Because OnLoadXml reloads that section,
			// a value set here before a load may be overwritten.
			get
			{
				return m_clientTaskServerConfiguration.ResourceGuid;
			}
			set
			{
				m_clientTaskServerConfiguration.ResourceGuid = value;
			}
		}

        /// <summary>
        /// Server secret is not used in versions since 7.5
        /// </summary>
		[Obsolete("Server secret is not used in versions since 7.5")]
		public Guid ServerSecret
		{
			get
			{
				return m_clientTaskServerConfiguration.ServerSecret;
			}
		}
		#endregion

		#region constructors

		/// <summary>
		/// Server configuration constructor. Not recommended for use.  Use the Constructor to <see cref="ServerConfiguration(string)"/>.
		/// </summary>
		public ServerConfiguration()
		{
		}

		/// <summary>
		/// Creates an object containing the server configuration setting.
		/// </summary>
		/// <param name="filePath"></param>
		public ServerConfiguration(string filePath) :
			base(filePath)
		{
		}
		#endregion

		public override string DefaultConfigFilePath
		{
			get
			{
				return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Brareza.ClientTask.Server.config");
			}
		}

		#region serialization methods

		/// <summary>
		/// Deserializes server configuration settings from XML.
		/// </summary>
		/// <param name="node"></param>
		protected override void OnLoadXml(XmlNode node)
		{
			// The existing section objects are reused, so listeners subscribed to their change
			// notifications stay attached across reloads.
			m_clientTaskServerConfiguration.FromXml(node);

			m_taskExecutionEngineConfiguration.FromXml(node);

			m_remoteClientTaskManagerConfiguration.FromXml(node);

			// The platformInfo element and its maxRetriesToSetPlatform attribute are read on every
			// load; OnSaveXml always writes both.
			XmlNode nodePlatformInfo = XmlNodeHelper.SelectSingleNode("platformInfo", node);
			m_maxRetriesToSetPlatform =  XmlNodeHelper.GetAttrInt(nodePlatformInfo, "maxRetriesToSetPlatform");

			XmlNode nodePlatformManager = XmlNodeHelper.SelectSingleNode("platformInfo/platformManager", node);
			// The provider collection loads from a reader, so the platformManager node's outer XML
			// is re-read through a new text reader. That reader's first element is
			// "platformManager", the tag FromXml expects.
			XmlTextReader xr = new XmlTextReader(new StringReader(nodePlatformManager.OuterXml));
			// As with the other sections, the existing provider collection object is reused here
			// rather than recreated before loading.
			m_platformProviders.FromXml(xr, "platformManager");
		}

		/// <summary>
		/// Serializes the xml.
		/// </summary>
		/// <param name="wr"></param>
		protected override void OnSaveXml(XmlTextWriter wr)
		{
			// Sections are written in the same order OnLoadXml reads them, with platformInfo last
			// and containing platformManager.
			m_clientTaskServerConfiguration.ToXml(wr);

			m_taskExecutionEngineConfiguration.ToXml(wr);

			m_remoteClientTaskManagerConfiguration.ToXml(wr);

			using (new ElementWriter(wr, "platformInfo"))
			{
				// Invariant culture keeps the number's text the same on any machine locale.
				wr.WriteAttributeString("maxRetriesToSetPlatform", m_maxRetriesToSetPlatform.ToString(CultureInfo.InvariantCulture));
				m_platformProviders.ToXml(wr, "platformManager");
			}
		}

		#endregion
	}
}
