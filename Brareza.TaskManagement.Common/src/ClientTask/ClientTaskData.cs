/*
 * Carries a client task's identity, version, descriptive text and agent handler map, plus raw
 * handler and advanced-property XML, and serializes it in two XML shapes. ToXml and FromXml use a
 * nested node holding handlerXml, agentList and a task element with guid, version and text
 * children, and FromXml reads these in exactly that order. TaskXml builds a separate client-facing
 * document once and caches it in m_taskVersionXml under DataLocker. No setter clears that cache,
 * so later property changes are not reflected in TaskXml.
 */
using Brareza.DotNetLib.Threading;
using Brareza.DotNetLib.Xml;
using Brareza.TaskManagement.Common.ClientTask.Interfaces.Tasks;
using System;
using System.Globalization;
using System.Threading;
using System.Xml;

namespace Brareza.TaskManagement.Common.ClientTask
{
    public class ClientTaskData : IClientTaskBase
    {
        public virtual TaskVersionGuid TaskVersionGuid
        {
            get => m_TaskVersionGuid;
            set => m_TaskVersionGuid = value;
        }

        public Guid Guid
        {
            get => m_ItemGuid;
            set => m_ItemGuid = value;
        }

        public int Version
        {
            get => m_nVersion;
            set => m_nVersion = value;
        }

        /// <summary>
        /// Always reads as empty and discards writes. The modified attribute written by ToXml is
        /// therefore empty, and the value FromXml reads is dropped.
        /// </summary>
        public string VersionModifiedBy
        {
            get => String.Empty;
            set { }
        }

        [Obsolete("Not in use since 7.5: always returns current time (UTC)")]
        public DateTime VersionModifiedDate
        {
            get => DateTime.UtcNow;
            set { }
        }

        public string ClientAgentHandlerXml
        {
            get => m_ClientAgentHandlerXml;
            set => m_ClientAgentHandlerXml = value;
        }

        public ClientAgentHandlerCollection ClientTaskHandlerList
        {
            get => m_TaskHandlerList;
            set => m_TaskHandlerList = value;
        }

        public string Name
        {
            get => m_Name;
            set => m_Name = value;
        }

        public string Description
        {
            get => m_Description;
            set => m_Description = value;
        }

        public string ClientTaskName
        {
            get => m_clientTaskName;
            set => m_clientTaskName = value;
        }

        public string AdvancedPropertyXml
        {
            get => m_advancedPropertyXml;
            set => m_advancedPropertyXml = value;
        }

        public Guid TaskStatusDetailControl => Guid.Empty;

        /// <summary>
        /// Double-checked lazy build: the unlocked read skips the lock once the XML exists. The
        /// second check inside DataLocker stops two threads that both saw null from each building
        /// and assigning their own copy.
        /// </summary>
        public string TaskXml
        {
            get
            {
                if (m_taskVersionXml != null)
                {
                    return m_taskVersionXml;
                }
                string xml;
                lock (DataLocker)
                {
                    if (m_taskVersionXml != null)
                    {
                        return m_taskVersionXml;
                    }
                    xml = ToClientXml();
                    //Memory barrier will ensure no reads or writes can be reordered across the following line
                    //ToClientXml must be completed prior to action controlled by the next memory barrier, assignment of m_taskVersion.
                    Thread.MemoryBarrier();
                    m_taskVersionXml = xml;
                }
                return xml;
            }
        }

        /// <summary>
        /// Guards only the TaskXml cache build; the other properties read and write their fields
        /// without taking it.
        /// </summary>
        protected object DataLocker = new object();

        /// <summary>
        /// Task data mutex
        /// </summary>
        [Obsolete("Not in use since 7.5. Please use the lock object \"DataLocker\" instead.")]
        protected Mutex m_accessThis;

        /// <summary>
        /// Raw fragment placed under handlerXml by both serializers. ToClientXml inserts it
        /// unescaped with WriteRaw, while ToXml writes it as escaped element text.
        /// </summary>
        protected string m_ClientAgentHandlerXml;

        protected ClientAgentHandlerCollection m_TaskHandlerList;

        /// <summary>
        /// The name of this Task
        /// </summary>
        protected string m_Name;

        /// <summary>
        /// A text description of the Task.
        /// </summary>
        protected string m_Description;

        /// <summary>
        /// The task GUID
        /// </summary>
        protected TaskVersionGuid m_TaskVersionGuid;

        /// <summary>
        /// The Item GUID primarily for associating the task with the resource guid in NS/CS.
        /// </summary>
        protected Guid m_ItemGuid;

        /// <summary>
        /// The version number.
        /// </summary>
        protected int m_nVersion;

        /// <summary>
        /// Cache behind TaskXml, where null means the XML has not been built yet.
        /// </summary>
        protected string m_taskVersionXml;

        /// <summary>
        /// The complete class name of the ClientTask.
        /// </summary>
        protected string m_clientTaskName;

        /// <summary>
        /// The serialized advanced property UI.
        /// </summary>
        protected string m_advancedPropertyXml;

        public ClientTaskData()
        {
        }

        public ClientTaskData(XmlTextReader r, string nodeName)
        {
            FromXml(r, nodeName);
        }

        /// <summary>
        /// Writes the client-facing shape returned by TaskXml. m_TaskHandlerList must be non-null
        /// or the ToXml call throws. The two raw fragments are inserted verbatim, so the output is
        /// well-formed only if they already are.
        /// </summary>
        protected void ToClientXml(XmlTextWriter wr)
        {
            using (new ElementWriter(wr, "task"))
            {
                wr.WriteAttributeString("guid", m_TaskVersionGuid.ToString());
                wr.WriteElementString("name", m_Name);
                wr.WriteElementString("description", m_Description);
                m_TaskHandlerList.ToXml(wr, "agents");
                using (new ElementWriter(wr, "handlerXml"))
                {
                    // HandlerXml is the client component and plugin-xml - write it out as written
                    wr.WriteRaw(m_ClientAgentHandlerXml);
                }
                using (new ElementWriter(wr, "advanced"))
                {
                    wr.WriteRaw(m_advancedPropertyXml);
                }
            }
        }

        protected string ToClientXml() => StringBuilderCache.ToXml(ToClientXml);

        /// <summary>
        /// The date attribute is the current UTC time in ticks at the moment of writing, not a
        /// stored value, and FromXml never reads it back.
        /// </summary>
        public virtual void ToXml(XmlTextWriter wr, string nodeName)
        {
            using (new ElementWriter(wr, nodeName))
            {
                wr.WriteElementString("handlerXml", ClientAgentHandlerXml);
                ClientTaskHandlerList.ToXml(wr, "agentList");
                using (new ElementWriter(wr, "task"))
                {
                    wr.WriteAttributeString("guid", Guid.ToString());
                    wr.WriteAttributeString("versionGuid", TaskVersionGuid.ToString());
                    wr.WriteAttributeString("version", Version.ToString(CultureInfo.InvariantCulture));
                    wr.WriteAttributeString("modified", VersionModifiedBy);
                    wr.WriteAttributeString("date", DateTime.UtcNow.Ticks.ToString(CultureInfo.InvariantCulture));
                    wr.WriteElementString("typeName", ClientTaskName);
                    wr.WriteElementString("name", Name);
                    wr.WriteElementString("description", Description);
                    using (new ElementWriter(wr, "advanced"))
                    {
                        wr.WriteRaw(AdvancedPropertyXml);
                    }
                }
            }
        }

        /// <summary>
        /// Consumes the reader forward in the same fixed order ToXml writes. The Guid constructor
        /// and Int32.Parse throw when the guid or version attribute is missing or malformed.
        /// </summary>
        protected virtual void FromXml(XmlTextReader r, string nodeName)
        {
            XmlTextReaderHelper.MoveToExpectedNode(r, nodeName);

            XmlTextReaderHelper.MoveToExpectedNode(r, "handlerXml");
            ClientAgentHandlerXml = XmlTextReaderHelper.ReadInnerText(r);
            ClientTaskHandlerList = new ClientAgentHandlerCollection(r, "agentList");

            XmlTextReaderHelper.MoveToExpectedNode(r, "task");
            Guid = new Guid(r.GetAttribute("guid"));
            TaskVersionGuid = new TaskVersionGuid(r.GetAttribute("versionGuid"));
            Version = Int32.Parse(r.GetAttribute("version"));
            // Goes through the setter that discards the value, so nothing is kept.
            VersionModifiedBy = r.GetAttribute("modified");

            XmlTextReaderHelper.MoveToExpectedNode(r, "typeName");
            m_clientTaskName = r.ReadString();

            XmlTextReaderHelper.MoveToExpectedNode(r, "name");
            m_Name = r.ReadString();

            XmlTextReaderHelper.MoveToExpectedNode(r, "description");
            m_Description = r.ReadString();

            XmlTextReaderHelper.MoveToExpectedNode(r, "advanced");
            // ReadInnerXml returns the advanced content as markup, matching the WriteRaw that
            // produced it in ToXml.
            m_advancedPropertyXml = r.ReadInnerXml();
        }
    }
}
