/*
 * Carries the completion of a task on a resource: the task instance and resource guids from the
 * base status event, plus a parent task instance guid and the serialized output properties.
 * OnToXml and OnFromXml each call the base first, so the base attributes come before the "pti"
 * attribute and the "output" collection. The run event subclass extends both methods by the same
 * chaining.
 */
using System;

using Brareza.DotNetLib.Collections;

using Brareza.TaskManagement.Common;

namespace Brareza.TaskManagement.Common.ClientTask.Events
{
	[Serializable]
	public class BrarezaServerClientTaskCompletedEvent : BrarezaServerStatusEvent
	{
	    protected TaskInstanceGuid m_parentTaskInstanceGuid;
	    protected SerializedParameterCollection m_outputProperties;

	    public TaskInstanceGuid ParentTaskInstanceGuid
	    {
	        get { return m_parentTaskInstanceGuid; }
	    }
		public SerializedParameterCollection OutputProperties
		{
			get { return m_outputProperties; }
		}

		public BrarezaServerClientTaskCompletedEvent() : base()
		{
		}

		/// <summary>
		/// Forwards to the four-argument constructor with TaskInstanceGuid.EmptyInstance as the
		/// parent.
		/// </summary>
		[Obsolete( "Obsoleted in 8.0. Will be removed in a future release. Please use the constructor with 4  parameters." )]
		public BrarezaServerClientTaskCompletedEvent( TaskInstanceGuid taskInstanceGuid, BrarezaResourceGuid resourceGuid, SerializedParameterCollection outputProperties )
            : this( taskInstanceGuid, TaskInstanceGuid.EmptyInstance, resourceGuid, outputProperties )
		{
		}

        public BrarezaServerClientTaskCompletedEvent(TaskInstanceGuid taskInstanceGuid, TaskInstanceGuid parentTaskInstanceGuid, BrarezaResourceGuid resourceGuid, SerializedParameterCollection outputProperties)
            : base(taskInstanceGuid, resourceGuid)
        {
			m_parentTaskInstanceGuid = parentTaskInstanceGuid;
			m_outputProperties = outputProperties;
		}

		protected override void OnToXml( System.Xml.XmlTextWriter wr )
		{
			base.OnToXml( wr );
            // The parent guid is written as an attribute of the same element the base writes into,
            // before the output collection is serialized.
            wr.WriteAttributeString("pti", m_parentTaskInstanceGuid.ToString());
			OutputProperties.ToXml( wr, "output" );
		}

		protected override void OnFromXml( System.Xml.XmlReader r )
		{
			base.OnFromXml( r );
            string pti = r.GetAttribute("pti");
            // When "pti" is absent, the parent guid keeps whatever value it already had.
            if (pti != null)
            {
                m_parentTaskInstanceGuid = new TaskInstanceGuid(r.GetAttribute("pti"));
            }
			// A fresh collection replaces any existing one before reading, so outputs from an
			// earlier read never carry over.
			m_outputProperties = new SerializedParameterCollection();
			m_outputProperties.FromXml( r, "output" );
		}
	}
}
