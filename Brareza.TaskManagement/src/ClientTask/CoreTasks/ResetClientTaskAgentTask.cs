using Brareza.NS.ItemManagement;
using Brareza.NS.Utilities;
using Brareza.TaskManagement.Common;
using Brareza.TaskManagement.Common.ClientTask;
using Brareza.TaskManagement.Common.ClientTask.Interfaces.Tasks;
using System;
using System.Runtime.InteropServices;
using System.Xml;

namespace Brareza.TaskManagement.ClientTask.CoreTasks
{
    [Guid("8a5e297b-9044-4245-81f2-25811184a853")]
    public class ResetClientTaskAgentTask : OnlineClientTask
    {
        /// <summary>
        /// Defaults to true, so a task with no stored reset element forces a server list refresh.
        /// </summary>
        protected bool m_bCheckNSForUpdatedSiteServerList = true;

        public bool CheckNSForUpdatedSiteServerList
        {
            get { return m_bCheckNSForUpdatedSiteServerList; }
            set { m_bCheckNSForUpdatedSiteServerList = value; }
        }

        #region Constructor(s)
        public ResetClientTaskAgentTask()
            : base()
        { }
        #endregion

        /// <summary>
        /// Serializes an XML description of itself and appends it to the Writer object (passed as an argument).
        /// </summary>
        /// <param name="xmlBuilder"></param>
        protected override void OnToVersionXml(XmlTextWriter xmlBuilder)
        {
            base.OnToVersionXml(xmlBuilder);

            xmlBuilder.WriteStartElement("resetAgent");
            // bool.ToString writes "True" or "False", which bool.Parse in OnFromVersionXml accepts
            // when reading it back.
            xmlBuilder.WriteAttributeString("forceUpdateServerList", m_bCheckNSForUpdatedSiteServerList.ToString());
            xmlBuilder.WriteEndElement();
        }

        /// <summary>
        /// Parse an AgentTask item (defined by its XML node) and populate Job object member variable members with its retrieved values.
        /// This method is automatically called by the NS Object Factory.
        /// </summary>
        /// <param name="itemNode"></param>
        protected override void OnFromVersionXml(XmlNode itemNode)
        {
            base.OnFromVersionXml(itemNode);

            XmlNode resetAgentProperties = itemNode.SelectSingleNode("resetAgent");

            // Older items with no reset element keep the default rather than failing to load.
            if (resetAgentProperties != null)
            {
                // A missing attribute gives an empty string and a value other than true or false,
                // both of which make bool.Parse throw.
                m_bCheckNSForUpdatedSiteServerList = bool.Parse(
                    ((XmlElement)resetAgentProperties).GetAttribute("forceUpdateServerList"));
            }
        }

        /// <summary>
        /// Sets collection of Handler to be used while configuring tasks for other platform.
        /// </summary>
        /// <param name="handlerList">collection of handler to be used in taskmanager service.</param>
        protected override void OnGetClientTaskHandlerList(ClientAgentHandlerCollection handlerList)
        {
            // Added before the base call so this Win32 handler sits ahead of any handlers the base
            // adds.
            handlerList.Add("Win32", "Brareza.ResetClientTaskAgent");
            base.OnGetClientTaskHandlerList(handlerList);
        }

        /// <summary>
        /// Serializes client agent handler task data in XML to be used by the taskserver services.
        /// Should set writer to a valid XML snippet for use by the client handler on the client.
        /// </summary>
        /// <param name="wr"></param>
        protected override void OnGetClientAgentHandlerXml(XmlTextWriter wr)
        {
            base.OnGetClientAgentHandlerXml(wr);

            wr.WriteStartElement("resetAgent");
            // The client handler gets the same element and attribute as the stored version XML, so
            // both share one format.
            wr.WriteAttributeString("forceUpdateServerList", m_bCheckNSForUpdatedSiteServerList.ToString());
            wr.WriteEndElement();
        }

        /// <summary>
        /// Returns an item that is associated with the new task.
        /// </summary>
        public override TaskEditControlClassGuid TaskEditControl
        {
            get
            {
                // Ties this task to its edit control through the control's Guid attribute;
                // changing that Guid breaks the link.
                return new TaskEditControlClassGuid(typeof(ResetClientTaskAgentTaskEditControl).GUID);
            }
        }

        /// <summary>
        /// Returns a task created with this task type.
        /// </summary>
        public override TaskTypeItemGuid TaskTypeItem
        {
            get
            {
                return new TaskTypeItemGuid("c672353c-0e6a-4061-86fe-3e6c6b33333e");
            }
        }

        protected override string OnGetTreeNodeImage(TreeNodeImage treeNodeImage)
        {
            return "/Brareza/TaskManagement/Images/resetagent.gif";
        }

        /// <summary>
        /// These are the filters that may be applied to this task type while using the job wizard.  
        /// Override this if you need a different set overall, or if you need to modify, or remove anything from it.
        /// </summary>
        /// <param name="filterCollectionGuids">A default set of Client filters</param>
        /// <returns></returns>
        protected override void OnGetFilterCollectionGuids(Brareza.Common.Collections.Generic.ISet<Guid> filterCollectionGuids)
        {
            base.OnGetFilterCollectionGuids(filterCollectionGuids);
            // Adds one more client filter to the base set; the set ignores a Guid that is already
            // there.
            filterCollectionGuids.Add(new Guid("eb3a1a12-e1c7-4431-b060-f0333e4e488c"));
        }


    }
}
