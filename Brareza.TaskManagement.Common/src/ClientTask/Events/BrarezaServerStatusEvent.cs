/*
 * Base class for server-side task status events, which are identified by a task instance guid and
 * a resource guid and timed by the inherited EventTime. ToXml opens a "statusEvt" element, stores
 * the concrete type's assembly-qualified name in "type", and then calls the virtual OnToXml. The
 * static FromXml reads that name, creates an instance of the named type through ObjectCreator, and
 * calls the virtual OnFromXml, so each subclass reads its own data. Subclasses overriding either
 * hook call the base first, which keeps the attribute order in step between writing and reading.
 */
using System;

using Brareza.DotNetLib.EventSystem;
using Brareza.DotNetLib.Xml;
using Brareza.DotNetLib.Reflection;

using Brareza.TaskManagement.Common;

namespace Brareza.TaskManagement.Common.ClientTask.Events
{
	[Serializable]
	public abstract class BrarezaServerStatusEvent : BaseEvent, IToXmlObject
	{
	    protected TaskInstanceGuid m_taskInstanceGuid;
	    protected BrarezaResourceGuid m_resourceGuid;
		/// <summary>
		/// InsertRetries is kept in memory only; neither XML method writes or reads it.
		/// </summary>
		protected int m_insertRetries;

		public int InsertRetries
		{
			get { return m_insertRetries; }
			set { m_insertRetries = value; }
		}

		public TaskInstanceGuid TaskInstanceGuid
		{
			get { return m_taskInstanceGuid; }
			set { m_taskInstanceGuid = value; }
		}

		public BrarezaResourceGuid ResourceGuid
		{
			get { return m_resourceGuid; }
			set { m_resourceGuid = value; }
		}

        public BrarezaServerStatusEvent(TaskInstanceGuid taskInstanceGuid, BrarezaResourceGuid resourceGuid)
		{
			m_taskInstanceGuid = taskInstanceGuid;
			m_resourceGuid = resourceGuid;
		}


		public BrarezaServerStatusEvent() { }

		#region IToXml interface
		public void ToXml( System.Xml.XmlTextWriter wr )
		{
			using( new ElementWriter( wr, "statusEvt" ) ) {
				wr.WriteAttributeString( "type", GetType().AssemblyQualifiedName ); // this way I know exactly which subtype we have here

				// Subclass data is written inside the "statusEvt" element, after the type
				// attribute.
				OnToXml( wr );
			}
		}

		protected virtual void OnToXml( System.Xml.XmlTextWriter wr )
		{
			wr.WriteAttributeString( "tg", m_taskInstanceGuid.ToString() );
			wr.WriteAttributeString( "rg", m_resourceGuid.ToString() );
			// Stored as UTC ticks, so reading on a machine in another time zone still gives the
			// same instant.
			wr.WriteAttributeString( "t", m_EventTime.ToUniversalTime().Ticks.ToString() );
		}

		public static BrarezaServerStatusEvent FromXml( System.Xml.XmlReader r )
		{
			XmlTextReaderHelper.MoveToExpectedNode( r, "statusEvt" );
			string className = r.GetAttribute( "type" );
			
			// The concrete subtype comes from the XML, so OnFromXml below dispatches to that
			// subtype's override.
			BrarezaServerStatusEvent statusEvt = ObjectCreator.Create<BrarezaServerStatusEvent>( className );
			statusEvt.OnFromXml( r );

			return statusEvt;
		}

		protected virtual void OnFromXml( System.Xml.XmlReader r )
		{
			m_taskInstanceGuid = new TaskInstanceGuid( r.GetAttribute( "tg" ) );
			m_resourceGuid = new BrarezaResourceGuid( r.GetAttribute( "rg" ) );
			// The ticks are UTC, and ToLocalTime treats an Unspecified-kind value as UTC, which
			// restores the local time.
			m_EventTime = new DateTime( long.Parse( r.GetAttribute( "t" ) ) ).ToLocalTime();
		}

        #endregion IToXml interface

        public override string ToString()
        {
            return string.Format( "Event type: " + this.GetType().Name + ", TaskInstance: " + (TaskInstanceGuid == null ? "<null>" : TaskInstanceGuid.ToString()) + ", Time: " + base.EventTime );
        }
    }
}
