using System.Xml;
using Brareza.TaskManagement.Common.ClientTask.Interfaces.Tasks;
using Brareza.TaskManagement.Common.ClientTask.Platforms;
using Brareza.DotNetLib.Xml;

namespace Brareza.TaskManagement.Common.ClientTask
{
    /// <summary>
    /// Wraps the base task XML in an outer node, with the remote properties and platforms first.
    /// </summary>
    public class RemoteClientTaskData : ClientTaskData, IRemoteClientTaskBase
    {
        /// <summary>
        /// Used to store the advanced properties of a remote client task.
        /// </summary>
        public RemoteExecClientTaskAdvancedProperties RemoteAdvancedProperties
        {
            get { return m_remoteAdvancedProps; }
            set { m_remoteAdvancedProps = value; }
        }

        /// <summary>
        /// Used to store the supported platform names and information about those platforms.
        /// </summary>
        public PlatformInformationCollection SupportedAgentPlatforms
        {
            get { return m_platformInformation; }
            set { m_platformInformation = value; }
        }

        public RemoteClientTaskData()
            : base()
        {
        }

        public RemoteClientTaskData(XmlTextReader r, string nodeName)
            : base()
        {
            // Uses the override below, so the outer node and the remote fields are read before the
            // base part.
            FromXml(r, nodeName);
        }

        public override void ToXml(XmlTextWriter wr, string nodeName)
        {
            using (new ElementWriter(wr, nodeName))
            {
                // Both remote fields must be set before writing, or this throws.
                m_remoteAdvancedProps.ToXml(wr, "remoteAdvanced");
                m_platformInformation.ToXml(wr, "agentPlatforms");
                // Nested under a "base" element, which FromXml expects by that name.
                base.ToXml(wr, "base");
            }
        }

        protected override void FromXml(XmlTextReader r, string nodeName)
        {
            XmlTextReaderHelper.MoveToExpectedNode(r, nodeName);

            // Order must match ToXml: remoteAdvanced, agentPlatforms, then base.
            m_remoteAdvancedProps = RemoteExecClientTaskAdvancedProperties.ParseXml(r, "remoteAdvanced");
            m_platformInformation = new PlatformInformationCollection(r, "agentPlatforms");
            base.FromXml(r, "base");
        }

        /// <summary>
        /// Used to save the advanced properties.
        /// </summary>
        protected RemoteExecClientTaskAdvancedProperties m_remoteAdvancedProps;

        /// <summary>
        /// Used to store the supported platform names and information about those platforms.
        /// </summary>
        protected PlatformInformationCollection m_platformInformation;
    }
}
