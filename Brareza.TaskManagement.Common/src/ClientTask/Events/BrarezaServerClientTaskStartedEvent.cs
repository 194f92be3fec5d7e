/*
 * Records that a task has started on a resource, adding parent instance, job node, task version
 * and task-server resource guids to the base status event. OnToXml lets the base write its
 * attributes on the "statusEvt" element and then adds a "serverStartedEvt" child element holding
 * this event's four guids. OnFromXml reads in the same order: first the base attributes, then it
 * moves to the child element. The attribute names differ from those of the run event ("jg" and
 * "ptg" here, "jng" and "pti" there), so the two shapes cannot be read with each other's code.
 */
using System;
using Brareza.DotNetLib.Xml;

namespace Brareza.TaskManagement.Common.ClientTask.Events
{
	[Serializable]
	public class BrarezaServerClientTaskStartedEvent : BrarezaServerStatusEvent
	{
        protected TaskInstanceGuid m_parentTaskInstanceGuid;
		protected TaskVersionGuid m_taskVersionGuid;
		protected JobNodeGuid m_jobNodeGuid;
        protected BrarezaResourceGuid m_taskServerResourceGuid;

        public TaskInstanceGuid ParentTaskInstanceGuid
        {
            get { return m_parentTaskInstanceGuid; }
            set { m_parentTaskInstanceGuid = value; }
        }

		public JobNodeGuid JobNodeGuid
		{
			get { return m_jobNodeGuid; }
			set { m_jobNodeGuid = value; }
		}

		public TaskVersionGuid TaskVersionGuid
		{
			get { return m_taskVersionGuid; }
			set { m_taskVersionGuid = value; }
		}

        public BrarezaResourceGuid TaskServerResourceGuid
        {
            get { return m_taskServerResourceGuid; }
            set { m_taskServerResourceGuid = value; }
        }

        public BrarezaServerClientTaskStartedEvent(TaskInstanceGuid taskInstanceGuid, BrarezaResourceGuid resourceGuid, TaskVersionGuid taskVersionGuid, TaskInstanceGuid parentTaskInstanceGuid, JobNodeGuid jobNodeGuid, BrarezaResourceGuid taskServerResourceGuid)
            : base(taskInstanceGuid, resourceGuid)
		{
            m_parentTaskInstanceGuid = parentTaskInstanceGuid;
			m_taskVersionGuid = taskVersionGuid;
			m_jobNodeGuid = jobNodeGuid;
            m_taskServerResourceGuid = taskServerResourceGuid;
		}

		public BrarezaServerClientTaskStartedEvent() : base()
		{
		}

		protected override void OnToXml( System.Xml.XmlTextWriter wr )
		{
			base.OnToXml( wr );

			// Opened only after base.OnToXml, because XmlTextWriter cannot add attributes to the
			// outer element once child content has started.
			using( new ElementWriter( wr, "serverStartedEvt" ) ) 
			{
				wr.WriteAttributeString( "jg", this.JobNodeGuid.ToString() );
                wr.WriteAttributeString( "ptg", ParentTaskInstanceGuid.ToString() );
				wr.WriteAttributeString( "tvg", this.TaskVersionGuid.ToString() );
                wr.WriteAttributeString( "tsrg", m_taskServerResourceGuid.ToString() );
			}
		}

		protected override void OnFromXml( System.Xml.XmlReader r )
		{
			base.OnFromXml( r );

			// The base must read its attributes first, because moving to the child element leaves
			// the outer element's attributes behind.
			XmlTextReaderHelper.MoveToExpectedNode( r, "serverStartedEvt" );
			m_jobNodeGuid = new JobNodeGuid( r.GetAttribute( "jg" ) );
            // Unlike "pti" in the completed event, "ptg" is always written, so it is read without
            // a null check.
            m_parentTaskInstanceGuid = new TaskInstanceGuid(r.GetAttribute("ptg"));
			m_taskVersionGuid = new TaskVersionGuid( r.GetAttribute( "tvg" ) );
            m_taskServerResourceGuid = new BrarezaResourceGuid(r.GetAttribute("tsrg"));
		}
	}
}
