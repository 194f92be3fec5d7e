/*
 * Defines the events that report on remote client tasks. The notification event is a TaskEvent
 * carrying a notification and response type, and it wakes its own task instance.
 * RemoteClientTaskEvent carries a remote instance guid, parent, job node, resource and output
 * values, and it wakes the parent instance. It is built either directly for sending, with outputs
 * or with an exception turned into outputs, or from the client's "statusEvt" XML with the resource
 * supplied by the caller. The removed event is a variant with empty outputs, and GeneralInfo
 * formats an event for logs.
 */
using System;
using System.Xml;

using Brareza.DotNetLib.Collections;
using Brareza.DotNetLib.Threading;
using Brareza.DotNetLib.Xml;

using Brareza.TaskManagement.Common;

namespace Brareza.TaskManagement.Common.ClientTask.Events
{
    [Serializable]
    public class RemoteClientTaskNotificationEvent : TaskEvent, IWakeupTaskInstance
    {
        protected NotificationType m_notificationType;

        protected ResponseType m_responseType;

        public NotificationType NotificationType
        {
            get { return m_notificationType; }
        }

        public ResponseType ResponseType
        {
            get { return m_responseType; }
        }

        public RemoteClientTaskNotificationEvent(TaskInstanceGuid taskInstanceGuid, 
                                                 ResponseType responseType,
                                                 NotificationType notificationType)
        {
            // The implicit TaskEvent() runs first, so the parent guid is a new TaskInstanceGuid
            // and the job node is EmptyNode; only the instance guid is replaced here.
            m_taskInstanceGuid = taskInstanceGuid;
            m_responseType = responseType;
            m_notificationType = notificationType;
        }

        /// <summary>
        /// Wakes this event's own instance, while RemoteClientTaskEvent wakes its parent.
        /// </summary>
        public TaskInstanceGuid WakeupTaskInstanceGuid
        {
            get { return TaskInstanceGuid; }
        }
    }

    [Serializable]
    public class RemoteClientTaskEvent : Brareza.DotNetLib.EventSystem.BaseEvent, IWakeupTaskInstance
    {
        protected RemoteTaskInstanceGuid m_taskInstanceGuid;
        public RemoteTaskInstanceGuid TaskInstanceGuid { get { return m_taskInstanceGuid; } }

        protected TaskInstanceGuid m_parentTaskInstanceGuid;
        public TaskInstanceGuid ParentTaskInstanceGuid { get { return m_parentTaskInstanceGuid; } }

        /// <summary>
        /// The initializer also covers the protected constructors, so JobNodeGuid holds EmptyNode
        /// until XML provides a value.
        /// </summary>
        protected JobNodeGuid m_jobNodeGuid = JobNodeGuid.EmptyNode;
        public JobNodeGuid JobNodeGuid { get { return m_jobNodeGuid; } }

        protected BrarezaResourceGuid m_resourceGuid;
        public BrarezaResourceGuid ResourceGuid
        {
            get { return m_resourceGuid; }
            set { m_resourceGuid = value; }
        }

        protected ParameterValueCollection m_outputProperties;
        public ParameterValueCollection OutputProperties { get { return m_outputProperties; } }


        // For constructing outgoing event.
        public RemoteClientTaskEvent(RemoteTaskInstanceGuid taskInstanceGuid,
                                     TaskInstanceGuid parentTaskInstanceGuid,
                                     BrarezaResourceGuid resourceGuid,
                                     ParameterValueCollection outputProperties)
        {
            m_jobNodeGuid = JobNodeGuid.EmptyNode;
            m_taskInstanceGuid = taskInstanceGuid;
            m_parentTaskInstanceGuid = parentTaskInstanceGuid;
            m_resourceGuid = resourceGuid;
            m_outputProperties = outputProperties;
        }

        /// <summary>
        /// Turns the exception into two output values: the full exception text from ToString, which
        /// includes the message and stack trace, and the short type name.
        /// </summary>
        public RemoteClientTaskEvent(RemoteTaskInstanceGuid taskInstanceGuid,
                                     TaskInstanceGuid parentTaskInstanceGuid,
                                     BrarezaResourceGuid resourceGuid,
                                     Exception e)
        {
            m_jobNodeGuid = JobNodeGuid.EmptyNode;
            m_taskInstanceGuid = taskInstanceGuid;
            m_parentTaskInstanceGuid = parentTaskInstanceGuid;
            m_resourceGuid = resourceGuid;

            m_outputProperties = new ParameterValueCollection();
            m_outputProperties.Add(OutputPropertyConstants.Exception, e.ToString());
            m_outputProperties.Add(OutputPropertyConstants.ExceptionType, e.GetType().Name);
        }

        // For incoming constructor and fromXML (used on client)
        protected RemoteClientTaskEvent(BrarezaResourceGuid resourceGuid)
        {
            m_resourceGuid = resourceGuid;
        }

        // For server to construct an incoming event (when deserializing raw Xml from client)
        protected RemoteClientTaskEvent()
        {

        }

        /// <summary>
        /// The resource guid is passed in because the client XML does not carry one.
        /// </summary>
        public static RemoteClientTaskEvent FromXml(XmlReader r, BrarezaResourceGuid resourceGuid)
        {
            RemoteClientTaskEvent taskRun = new RemoteClientTaskEvent(resourceGuid);
            taskRun.FromXml(r);

            return taskRun;
        }

        public void FromXml(System.Xml.XmlReader r)
        {
            // Reads the client format ("tig", "pig", "jng"), not the attributes that
            // BrarezaServerStatusEvent writes, even though the element name is the same.
            XmlTextReaderHelper.MoveToExpectedNode(r, "statusEvt");
            OnFromXml(r);
        }

        /// <summary>
        /// The client format has only "pig" for the parent, with no "pg" fallback, and the job node
        /// read here replaces EmptyNode.
        /// </summary>
        public virtual void OnFromXml(System.Xml.XmlReader r)
        {
            m_taskInstanceGuid = new RemoteTaskInstanceGuid(r.GetAttribute("tig"));
            m_parentTaskInstanceGuid = new TaskInstanceGuid(r.GetAttribute("pig"));
            m_jobNodeGuid = new JobNodeGuid(r.GetAttribute("jng"));
            // The returned collection replaces any outputs already held.
            m_outputProperties = ParameterValueCollection.FromXml(r, "output");
        }

        #region IWakeupTaskInstance

        /// <summary>
        /// Returns the parent guid, so delivering this event wakes the parent task and not the
        /// remote one.
        /// </summary>
        public TaskInstanceGuid WakeupTaskInstanceGuid
        {
            get { return m_parentTaskInstanceGuid; }
        }

        #endregion
    }

    internal static class RemoteClientTaskEventExtensions
    {
        internal static string GeneralInfo(this RemoteClientTaskEvent me)
        {
            // The cached builder is used inside using, so it is disposed once the string is built;
            // the argument passed to Get is its requested capacity.
            using (ICachedStringBuilder sb = Brareza.DotNetLib.Threading.StringBuilderCache.Get( 420 ))
            {
                sb.AppendLine("Event " + me.GetType().Name + ":");
                sb.AppendLine("\tResourceGuid = " + me.ResourceGuid + ";");
                sb.AppendLine("\tTaskInstanceGuid = " + me.TaskInstanceGuid + ";");
                sb.AppendLine("\tParentTaskInstanceGuid = " + me.ParentTaskInstanceGuid + ";");
                sb.AppendLine("\tWakeupTaskInstanceGuid = " + me.WakeupTaskInstanceGuid + ";");
                sb.AppendLine("\tJobNodeGuid = " + me.JobNodeGuid + ";");
                sb.AppendLine("\tEventTime = " + me.EventTime.ToUniversalTime().Ticks + ";");
            
                return sb.ToString();
            }
        }
    }

    [Serializable]
    public class RemoteClientTaskRemovedEvent : RemoteClientTaskEvent
    {
        /// <summary>
        /// Passes an empty collection, so OutputProperties of a removed event is never null when
        /// built this way.
        /// </summary>
        public RemoteClientTaskRemovedEvent(RemoteTaskInstanceGuid taskInstanceGuid, TaskInstanceGuid parentInstanceGuid, BrarezaResourceGuid resourceGuid)
            : base(taskInstanceGuid, parentInstanceGuid, resourceGuid, new ParameterValueCollection())
        {
        }

        /// <summary>
        /// Uses the protected parameterless base constructor, which leaves the resource unset and
        /// the job node as EmptyNode.
        /// </summary>
        public RemoteClientTaskRemovedEvent()
        {

        }
    }
}
