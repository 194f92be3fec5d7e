using Brareza.NS.ItemManagement;
using Brareza.Profiling.CodeProfiling;
using Brareza.TaskManagement.Common.ClientTask.Platforms;
using Brareza.TaskManagement.ClientTask.UI.TaskControls;
using Brareza.TaskManagement.Common;
using Brareza.TaskManagement.Common.ClientTask;
using Brareza.TaskManagement.Common.ClientTask.Interfaces.Data;
using Brareza.TaskManagement.Common.ClientTask.Interfaces.Tasks;
using System.Collections.Specialized;
using System.Runtime.InteropServices;
using System.Xml;
using TaskControlList = Brareza.TaskManagement.TaskControlList;

namespace Brareza.TaskManagement.ClientTask
{
    /// <summary>
    /// This class extends base class and implements IRemoteClientTask interface
    /// </summary>
    [Guid("957efc60-f2ef-4c2d-8e03-b44c1b551552")]
    public abstract class RemoteExecClientTask : BaseClientTask, IRemoteClientTask
    {
        #region Member variable(s)
        private const string LogCategory = "RemoteExecClientTask";

        /// <summary>
        /// Holds Remote Advanced properties
        /// </summary>
        protected RemoteExecClientTaskAdvancedProperties m_remoteAdvancedProperties = new RemoteExecClientTaskAdvancedProperties();
        #endregion

        #region public properties
        /// <summary>
        /// Gets or Sets value of Advanced properties
        /// </summary>
        public virtual RemoteExecClientTaskAdvancedProperties RemoteAdvancedProperties
        {
            get { return m_remoteAdvancedProperties; }
            set { m_remoteAdvancedProperties = value; }
        }

        /// <summary>
        /// Gets/sets the Task Kill Properties this task will use.
        /// </summary>
        public override TaskKillProperties TaskKillProperties
        {
            // Kill properties live inside the advanced properties, so replacing
            // RemoteAdvancedProperties also replaces these.
            get { return m_remoteAdvancedProperties.TaskKillProperties; }
            set { m_remoteAdvancedProperties.TaskKillProperties = value; }
        }

        /// <summary>
        /// Returns Platform information supported for this task
        /// </summary>
        public virtual PlatformInformationCollection SupportedAgentPlatforms
        {
            get
            {
                // Each key of the handler list becomes a supported platform name, all grouped
                // under the single Windows platform entry.
                ClientAgentHandlerCollection handlerList = ClientTaskHandlerList;
                StringCollection collection = new StringCollection();
                // An empty handler list still yields one Windows entry, just with no platform
                // names.
                foreach (string key in handlerList.Keys)
                {
                    collection.Add(key);
                }
                PlatformInformationCollection platforms = new PlatformInformationCollection();
                platforms.Add(new PlatformInformation(PlatformType.Windows, collection));
                return platforms;
            }
        }

        /// <summary>
        /// Parse an AgentTask item (defined by its XML node) and populate Job object member variable members with its retrieved values.
        /// This method is automatically called by the NS Object Factory.
        /// </summary>
        /// <param name="itemNode"></param>
        protected override void OnFromVersionXml(XmlNode itemNode)
        {
            using (CodeProfiler.StartProfiling(LogCategory, "OnFromVersionXml"))
            {
                // The base class parses its own part of the node first; this class then replaces
                // its advanced properties wholesale with the parsed result.
                base.OnFromVersionXml(itemNode);
                // The element name "remoteExecAdvanced" must match the one written in
                // OnToVersionXml and OnSaveAdvancedProperties, or saved advanced settings are not
                // read back.
                m_remoteAdvancedProperties = RemoteExecClientTaskAdvancedProperties.ParseXml(itemNode, "remoteExecAdvanced");
            }
        }

        /// <summary>
        /// Serializes an XML description of itself and appends it to the Writer object (passed as an argument).
        /// </summary>
        /// <param name="xmlBuilder"></param>
        protected override void OnToVersionXml(XmlTextWriter xmlBuilder)
        {
            using (CodeProfiler.StartProfiling(LogCategory, "OnToVersionXml"))
            {
                base.OnToVersionXml(xmlBuilder);
                // Written after the base content so the stored element order matches the order
                // OnFromVersionXml reads it in.
                m_remoteAdvancedProperties.ToXml(xmlBuilder, "remoteExecAdvanced");
            }
        }

        /// <summary>
        /// Gets collection of Controls to be used by the Advanced properties UI.
        /// </summary>
        /// <param name="controls"></param>
        protected override void OnGetAdvancedEditControls(TaskControlList controls)
        {
            base.OnGetAdvancedEditControls(controls);
            controls.Add(typeof(RemoteExecClientTaskAdvancedEditControl).GUID);
        }

        /// <summary>
        /// Serializes task data in XML to be used by the taskserver services.
        /// </summary>
        /// <param name="wr"></param>
        protected override void OnSaveAdvancedProperties(XmlTextWriter wr)
        {
            base.OnSaveAdvancedProperties(wr);
            // Uses the same element name as the version XML, so the task server sees the same
            // advanced settings that are saved with the item.
            m_remoteAdvancedProperties.ToXml(wr, "remoteExecAdvanced");
        }

        public override bool ShowAdvancedPlatform
        {
            get
            {
                // The platform choice is only worth showing when more than one handler is
                // registered; with one or none there is nothing to pick.
                return (ClientTaskHandlerList.Count > 1);
            }
        }

        #endregion
    }

    [Guid("7fbefde6-6cfc-4c8b-b4b2-ebe952a32717")]
    public abstract class OnlineClientTask : RemoteExecClientTask, IOnlineClientTask
    {
        /// <summary>
        /// Gets the name of the xml-element attribute that should be added to the RemoteExecHandlerProperty xml element.
        /// </summary>
        public static string XmlElementAttributeSensitiveData
        {
            // A fixed attribute name; readers of the handler XML look for exactly this string.
            get
            {
                return "processSensitiveData";
            }
        }
    }
}
