/*
 * Sets up an online client task that asks agents to report on installed files matching a set of
 * file keys. The keys travel as a raw XML fragment in FileKeyXml. That fragment is saved into the
 * task's version XML and written unchanged into the handler XML sent to the agent. One "Win32"
 * handler is registered and declared for both Windows and Mac OS X.
 */
using Brareza.Common;

using System.Xml;

using Brareza.NS;
using Brareza.NS.ItemManagement;

using Brareza.TaskManagement;
using Brareza.TaskManagement.ClientTask;
using Brareza.TaskManagement.Common;
using Brareza.TaskManagement.Common.ClientTask;
using Brareza.TaskManagement.Common.ClientTask.Platforms;
using System;


namespace Brareza.SoftwareManagement.ClientTasks
{
    /// <summary>
    /// Client Task to instruct the client to report on a subset of installed files matching a list of specified file keys.
    /// </summary>
    [System.Runtime.InteropServices.GuidAttribute("23c7f57c-b4a3-46f9-a2c2-f186cfcabbca")]
    public class DetailedFileInventoryClientTask : OnlineClientTask
    {
        /// <summary>
        /// Written with WriteRaw, so it is not escaped and must already be well-formed XML; an
        /// empty string adds nothing.
        /// </summary>
        public string FileKeyXml = string.Empty;

        public DetailedFileInventoryClientTask() : base()
        {	
        }

        protected override void OnToVersionXml(XmlTextWriter xmlBuilder)
        {
            base.OnToVersionXml(xmlBuilder);
            xmlBuilder.WriteRaw(this.FileKeyXml);
        }

        protected override void OnFromVersionXml(XmlNode itemNode)
        {
            // Takes the whole inner XML of the node, including any content the base class wrote,
            // before the base reads the same node. The cast throws if the node is not an element.
            this.FileKeyXml = ((XmlElement)itemNode).InnerXml;
            base.OnFromVersionXml(itemNode);
        }

        public override ClientAgentHandlerCollection ClientTaskHandlerList
        {
            get
            {
                // A new collection is built on each read, so changes made by callers are not kept.
                ClientAgentHandlerCollection ClientTaskHandlers = new ClientAgentHandlerCollection();
                ClientTaskHandlers.Add(@"Win32", @"SMFAgent.DetailedFileInventory_Task");
                return ClientTaskHandlers;
            }
        }

        protected override void OnGetClientAgentHandlerXml(XmlTextWriter wr)
        {
            base.OnGetClientAgentHandlerXml(wr);
            wr.WriteRaw(this.FileKeyXml);
        }

        public override TaskEditControlClassGuid TaskEditControl
        {
            // Guid.Empty means no edit control class is tied to this task.
            get { return new TaskEditControlClassGuid(Guid.Empty); }
        }
        
        public override TaskTypeItemGuid TaskTypeItem
        {
            get { return new TaskTypeItemGuid("1553e420-a6b1-45b1-8997-c34452731949"); }
        }

        public override PlatformInformationCollection SupportedAgentPlatforms
        {
            get
            {
                PlatformInformationCollection platforms = new PlatformInformationCollection();
                // Every handler key found in this list is shared by every platform added below.
                ClientAgentHandlerCollection handlerList = this.ClientTaskHandlerList;
                System.Collections.Specialized.StringCollection handlers = new System.Collections.Specialized.StringCollection();
                foreach (string handler in handlerList.Keys)
                {
                    handlers.Add(handler);
                }
                platforms.Add(new PlatformInformation(PlatformType.Windows, handlers));
                // Mac OS X gets the same handler keys as Windows.
                platforms.Add(new PlatformInformation(PlatformType.MacOsX, handlers));
                return platforms;
            }

        }
    }
}
