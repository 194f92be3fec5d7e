/*
 * Holds the tickle listener's TCP port and interval, and stores them as attributes of one "tickle"
 * element. The base XML configuration object calls OnLoadXml and OnSaveXml to read and write that
 * element. With no path given, the file is looked for in the running application's base directory.
 * The remoting path is kept only through its property, and the XML methods neither read nor write
 * it.
 */
using System;
using System.Xml;
using System.IO;
using Brareza.DotNetLib.Configuration;
using Brareza.DotNetLib.Xml;


namespace Brareza.TaskManagement.Common.ClientTask.Configuration
{
	[Obsolete( "Obsoleted in 8.0. Will be removed in a future release. Please use the type 'Brareza.TaskManagement.Common.ClientTask.Tickle.TickleServiceConfiguration' instead.")]
	public class TickleServiceConfiguration
	: BaseXmlConfigurationObject
	{
		public const string FileName = "Brareza.ClientTask.TickleService.config";

		protected int m_tickleIntervalMSec;
		[Obsolete( "Not in use since 7.5. SP1" )]
		protected string m_remotingConfigPath;
		protected int m_tickleTcpPort;

		public int TickleTcpPort
		{
			get { return m_tickleTcpPort; }
			set { m_tickleTcpPort = value; }
		}

		[Obsolete( "Not in use since 7.5. SP1")]
		public string RemotingConfigPath
		{
			get { return m_remotingConfigPath; }
			set { m_remotingConfigPath = value; }
		}

		public int TickleIntervalMSec
		{
			get { return m_tickleIntervalMSec; }
			set { m_tickleIntervalMSec = value; }
		}


		public TickleServiceConfiguration()
		{
		}

		public TickleServiceConfiguration(string fileFilePath)
		: base(fileFilePath)
		{
		}

		public override string DefaultConfigFilePath
		{
			get { return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, FileName); }
		}

		protected override void OnLoadXml(XmlNode Node)
		{
			// Both integers are read from the "tickle" child of the passed node. The interval gets
			// no lower bound here, so a stored 1000 stays 1000.
			XmlNodeHelper work = XmlNodeHelper.SelectSingleNode(Node, "tickle");
			m_tickleTcpPort = work.GetIntAttribute("tcpPort");
			m_tickleIntervalMSec = work.GetIntAttribute("intervalMSec");
		}

		protected override void OnSaveXml(XmlTextWriter wr)
		{
			wr.WriteStartElement("tickle");
			wr.WriteAttributeString("tcpPort", m_tickleTcpPort.ToString());
			wr.WriteAttributeString("intervalMSec", m_tickleIntervalMSec.ToString());
			wr.WriteEndElement();
		}
	}
}
