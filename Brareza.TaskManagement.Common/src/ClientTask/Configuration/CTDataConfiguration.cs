/*
 * Holds the task-reporting settings kept under a single taskReporting element: a scan interval
 * plus type, assembly and config-path strings. OnLoadXml reads the four attributes from that
 * element into the protected fields, and OnSaveXml writes the same four back as attributes of a
 * new taskReporting element, so both sides must use the same attribute names. The default file is
 * ctdataloader.config in the application domain's base directory.
 */
using System;
using System.IO;
using System.Xml;

using Brareza.DotNetLib;
using Brareza.DotNetLib.Configuration;
using Brareza.DotNetLib.Xml;

namespace Brareza.TaskManagement.Common.ClientTask.Configuration
{
    [Obsolete( "Obsoleted in 8.0. Will be removed in a future release. Please use the type 'Brareza.TaskManagement.Common.Data.ClientTaskDataReportingConfiguration' instead.", false )]
    public class CTDataConfiguration : BaseXmlConfigurationObject
    {
        protected int m_scanInterval;

        /// <summary>
        /// These strings start empty rather than null, so a new instance that was never loaded
        /// reports empty strings from its properties.
        /// </summary>
        protected string m_TaskReportingType = string.Empty;
        protected string m_TaskReportingAssembly = string.Empty;
        protected string m_TaskReportingConfigPath = string.Empty;


        /// <summary>
        /// Gets or sets the interval for checking for cleanup.
        /// When 0 is specified, cleaning up resources will be disabled .
        /// </summary>
        public int ScanInterval
        {
            get { return m_scanInterval; }
            set { m_scanInterval = value; }
        }

        public string TaskReportingType
        {
            get { return m_TaskReportingType; }
            set { m_TaskReportingType = value; }
        }

        public string TaskReportingAssembly
        {
            get { return m_TaskReportingAssembly; }
            set { m_TaskReportingAssembly = value; }
        }

        public string TaskReportingConfigPath
        {
            get { return m_TaskReportingConfigPath; }
            set { m_TaskReportingConfigPath = value; }
        }

		/// <summary>
		/// Gets or sets the remoting port.
		/// </summary>
		[Obsolete( "Not in use since 7.5. SP1" )]
		public int RemotingPort
        {
            get { return m_remotingPort; }
            set { m_remotingPort = value; }
        }

		/// <summary>
		/// The remoting port.
		/// </summary>
		[Obsolete( "Not in use since 7.5. SP1" )]
		protected int m_remotingPort = 50120;

		public static string ConfigurationFileName
        {
            get { return "ctdataloader.config"; }
        }


        public CTDataConfiguration()
        {
        }

        public CTDataConfiguration( string filePath )
            : base( filePath )
        {
        }

        public override string DefaultConfigFilePath
        {
            // Resolves against the application domain's base directory, not the process's current
            // directory, so the default file is looked up next to the application wherever it was
            // started from.
            get { return Path.Combine( AppDomain.CurrentDomain.BaseDirectory, ConfigurationFileName ); }
        }


        protected override void OnLoadXml( XmlNode Node )
        {
            XmlNodeHelper reader = XmlNodeHelper.SelectSingleNode( Node, "taskReporting" );

            // RemotingPort is neither read here nor written in OnSaveXml, so it keeps its initial
            // 50120 unless set in code.
            m_scanInterval = reader.GetIntAttribute( "scanInterval" );

            m_TaskReportingType = reader.GetAttribute( "type" );
            m_TaskReportingAssembly = reader.GetAttribute( "assembly" );
            m_TaskReportingConfigPath = reader.GetAttribute( "configPath" );
        }


        protected override void OnSaveXml( XmlTextWriter wr )
        {
            wr.WriteStartElement( "taskReporting" );
            // These attribute names must match those read in OnLoadXml; renaming one side breaks
            // reading back a saved file.
            wr.WriteAttributeString( "scanInterval", m_scanInterval.ToString() );
            wr.WriteAttributeString( "type", m_TaskReportingType );
            wr.WriteAttributeString( "assembly", m_TaskReportingAssembly );
            wr.WriteAttributeString( "configPath", m_TaskReportingConfigPath );
            wr.WriteEndElement();
        }
    }
}
