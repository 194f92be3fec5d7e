/*
 * Reads and writes the ClientTask remoting settings: two TCP port numbers from a "tcp" element,
 * and a channel secret GUID plus a parameter-validation flag from a "security" element. OnLoadXml
 * and OnSaveXml override the base configuration object and map those attributes onto protected
 * fields. The public properties only read and write the same fields. A load therefore replaces any
 * values set through the properties beforehand.
 */
using System;
using System.IO;
using System.Xml.Schema;
using Brareza.DotNetLib.Xml;
using Brareza.DotNetLib.Logging;
using Brareza.DotNetLib.Configuration;

namespace Brareza.TaskManagement.Common.ClientTask.Configuration
{
    /// <summary>
    /// Configuration class for ClientTask Configuration Server Client channel and remoting. Deserializes Remotnig.config file
    /// into a con figuration class.
    /// </summary>
    [Obsolete("Not in use since 7.5. SP1")]
    public class CTRemotingConfiguration : BaseXmlConfigurationObject
    {
        #region Private variables
        /// <summary>
        /// The GUID that determines if a channel is secured.
        /// </summary>
        protected Guid m_RemotingChannelSecret = Guid.Empty;
        #endregion

        #region Properties
        /// <summary>
        /// The GUID that determines if a channel is secured.
        /// </summary>
        public Guid RemotingChannelSecret
        {
            get
            {
                return m_RemotingChannelSecret;
            }
            set
            {
                m_RemotingChannelSecret = value;
            }
        }

        /// <summary>
        /// The validate function parameters
        /// </summary>
        public bool ValidateFunctionParameters
        {
            get
            {
                return m_bValidateFunctionParameters;
            }
            set
            {
                m_bValidateFunctionParameters = value;
            }
        }
        #endregion

        #region Public class methods
        /// <summary>
        /// Remoting configuration constructor. Not recommended for use.  Use the Constructor to <see cref="CTRemotingConfiguration(string)"/>.
        /// </summary>
        public CTRemotingConfiguration()
        {
        }

        /// <summary>
        /// Creates an object containing the remoting configuration setting.
        /// </summary>
        /// <param name="filePath"></param>
        public CTRemotingConfiguration(string filePath)
            : base(filePath)
        {
        }

        /// <summary>
        /// Resolved against the application domain's base directory rather than the working
        /// directory, so the default file is found next to the application however the process was
        /// started.
        /// </summary>
        public override string DefaultConfigFilePath
        {
            get
            {
                return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Brareza.ClientTask.Remoting.config");
            }
        }

        protected override void OnLoadXml(System.Xml.XmlNode Node)
        {
            // Both "tcp" and "security" are looked up as children of the node passed in, so that
            // node must be the configuration root that contains them.
            XmlNodeHelper tcp = XmlNodeHelper.SelectSingleNode(Node, "tcp");

            // The ports are taken as plain integers with no range check here, so a value such as
            // 70000 is stored unchanged.
            m_remoteApiPort = tcp.GetIntAttribute("remoteApiPort");
            m_remoteApiTicklePort = tcp.GetIntAttribute("remoteApiTicklePort");

            XmlNodeHelper security = XmlNodeHelper.SelectSingleNode(Node, "security");

            // The secret is read without a default argument, unlike the flag below.
            m_RemotingChannelSecret = security.GetGuidAttribute("remotingChannelSecret");
            // A missing validateFunctionParameters attribute yields false rather than failing the
            // load.
            m_bValidateFunctionParameters = security.GetBoolAttribute("validateFunctionParameters", false);
        }

        /// <summary>
        /// Emits the same element and attribute names that OnLoadXml reads, so a saved file loads
        /// back into equal field values.
        /// </summary>
        protected override void OnSaveXml(System.Xml.XmlTextWriter wr)
        {
            wr.WriteStartElement("tcp");

            wr.WriteAttributeString("remoteApiPort", m_remoteApiPort.ToString());
            wr.WriteAttributeString("remoteApiTicklePort", m_remoteApiTicklePort.ToString());

            wr.WriteEndElement();

            wr.WriteStartElement("security");

            wr.WriteAttributeString("remotingChannelSecret", m_RemotingChannelSecret.ToString());
            // bool.ToString writes "True" or "False", which is the form the boolean attribute is
            // expected to hold when read back.
            wr.WriteAttributeString("validateFunctionParameters", m_bValidateFunctionParameters.ToString());

            wr.WriteEndElement();
        }
        #endregion

        #region Private variables

        /// <summary>
        /// These fields are declared after the methods that use them; C# allows this within a
        /// class.
        /// </summary>
        protected int m_remoteApiTicklePort;
        protected int m_remoteApiPort;
        protected bool m_bValidateFunctionParameters;
        #endregion


        #region Properties

        public int RemoteApiPort
        {
            get
            {
                return m_remoteApiPort;
            }
            set
            {
                m_remoteApiPort = value;
            }
        }

        public int RemoteApiTicklePort
        {
            get
            {
                return m_remoteApiTicklePort;
            }
            set
            {
                m_remoteApiTicklePort = value;
            }
        }
        #endregion
    }
}
