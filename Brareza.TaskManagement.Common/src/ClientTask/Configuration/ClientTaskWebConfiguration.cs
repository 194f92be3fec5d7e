/*
 * Configuration object for a client task web component that keeps a remoting config path and a
 * task reporting port in memory. Its XML load and save hooks are empty, so neither value is read
 * from or written to the file. Both keep their defaults, an empty path and port 50120, unless set
 * in code.
 */
using System;
using System.IO;
using System.Xml;
using Brareza.DotNetLib.Configuration;

namespace Brareza.TaskManagement.Common.ClientTask.Configuration
{
    [Obsolete("Not in use since 7.5. SP1")]
    public class ClientTaskWebConfiguration : BaseXmlConfigurationObject
    {
        public static string ConfigurationFileName => "Brareza.ClientTask.Web.config";

        public static string DefaultConfigurationRelativeFolder => "Web\\ClientTask";

        public string RemotingConfigFilePath
        {
            get => m_RemotingConfigFilePath;
            set => m_RemotingConfigFilePath = value;
        }

        public int TaskReportingPort
        {
            get => m_taskReportingPort;
            set => m_taskReportingPort = value;
        }

        protected string m_RemotingConfigFilePath = "";
        protected int m_taskReportingPort = 50120;

        public ClientTaskWebConfiguration()
        {
        }

        public ClientTaskWebConfiguration(string filePath)
            : base(filePath)
        {
        }

        /// <summary>
        /// Resolves the fixed file name against the current AppDomain's base directory.
        /// </summary>
        public override string DefaultConfigFilePath => Path.Combine(AppDomain.CurrentDomain.BaseDirectory, ConfigurationFileName);

        protected override void OnLoadXml(XmlNode Node)
        {
        }

        protected override void OnSaveXml(XmlTextWriter wr)
        {
        }
    }
}
