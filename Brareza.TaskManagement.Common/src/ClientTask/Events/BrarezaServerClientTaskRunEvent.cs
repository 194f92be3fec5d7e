/*
 * Describes a finished task run and reads it from two XML shapes. FromClientXml/OnFromClientXml
 * parse the flat client format, in which times are UTC tick strings in "tst" and "tet", the parent
 * comes from "pg" or "pig", and the resource guid is supplied by the caller. OnToXml/OnFromXml are
 * the server form: the completed-event attributes, then a "taskRun" child element with job node,
 * start ticks, version and task-server resource. Both shapes convert tick values back with
 * ToLocalTime, so times are held as local time. GeneralInfo renders the identifying fields as
 * multi-line text.
 */
using System;
using System.Globalization;
using System.Xml;

using Brareza.DotNetLib.Collections;
using Brareza.DotNetLib.Logging;
using Brareza.DotNetLib.Xml;
using Brareza.DotNetLib.Threading;

using Brareza.TaskManagement.Common;

namespace Brareza.TaskManagement.Common.ClientTask.Events
{
	[Serializable]
	public class BrarezaServerClientTaskRunEvent : BrarezaServerClientTaskCompletedEvent
	{
		protected JobNodeGuid m_jobNodeGuid;
		/// <summary>
		/// Local start time, while the inherited EventTime holds the end time.
		/// </summary>
		protected DateTime m_startTime;
		protected TaskVersionGuid m_taskVersionGuid;
        protected BrarezaResourceGuid m_taskServerResourceGuid;

        public TaskVersionGuid TaskVersionGuid
        {
            get { return m_taskVersionGuid; }
            set { m_taskVersionGuid = value; }
        }

        public DateTime StartTime
		{
            get { return m_startTime; }
            set { m_startTime = value; }
		}

        public JobNodeGuid JobNodeGuid
		{
            get { return m_jobNodeGuid; }
            set { m_jobNodeGuid = value; }
		}

        public BrarezaResourceGuid TaskServerResourceGuid
        {
            get { return m_taskServerResourceGuid; }
            set { m_taskServerResourceGuid = value; }
        }

		public BrarezaServerClientTaskRunEvent( TaskInstanceGuid taskInstanceGuid, TaskInstanceGuid parentTaskInstanceGuid, JobNodeGuid jobNodeGuid, DateTime startTime, TaskVersionGuid taskVersionGuid, BrarezaResourceGuid resourceGuid, SerializedParameterCollection outputProperties, BrarezaResourceGuid taskServerResourceGuid)
            : base( taskInstanceGuid, parentTaskInstanceGuid, resourceGuid, outputProperties )
		{
			m_jobNodeGuid = jobNodeGuid;
			m_startTime = startTime;
			m_taskVersionGuid = taskVersionGuid;
            m_taskServerResourceGuid = taskServerResourceGuid;
		}

		public BrarezaServerClientTaskRunEvent() : base()
		{
		}

        /// <summary>
        /// Builds an empty event and fills it from the client XML; the result has no task-server
        /// resource guid, since that format does not carry one.
        /// </summary>
        public static BrarezaServerClientTaskRunEvent FromClientXml(XmlTextReader r, string nodeName, BrarezaResourceGuid resourceGuid)
        {
            BrarezaServerClientTaskRunEvent taskRun = new BrarezaServerClientTaskRunEvent();
            taskRun.OnFromClientXml(r, nodeName, resourceGuid);
            return taskRun;
        }

        public void OnFromClientXml(XmlTextReader r, string nodeName, BrarezaResourceGuid resourceGuid)
        {
            // Positions the reader on the expected element so that the following GetAttribute
            // calls read its attributes.
            XmlTextReaderHelper.MoveToExpectedNode(r, nodeName);
            m_taskInstanceGuid = new TaskInstanceGuid(r.GetAttribute("tig"));

            // The new attribute for ParentTaskInstanceGuid is "pg"; however, this code is used 
            // by clients that do not have the recently added code to deserialize ParentTaskInstanceGuid
            // for PrecedingTask results.  So, this must continue to accept the "pig" as well for compatibility.
            Guid parentInstanceGuid;
            // Example: an element with pig but no pg fails the "pg" lookup and takes its guid from
            // "pig".
            if (!XmlNodeHelper.TryGetAttrGuid(r, "pg", out parentInstanceGuid))
            {
                parentInstanceGuid = XmlNodeHelper.GetAttrGuid(r, "pig");
            }
            m_parentTaskInstanceGuid = new TaskInstanceGuid(parentInstanceGuid);

            // The client XML carries no resource attribute, so the caller's value is used.
            m_resourceGuid = resourceGuid;
            string startTime = r.GetAttribute("tst");
            string endTime = r.GetAttribute("tet");
            // Read once so that both fallback paths give the start and end the same instant.
            DateTime now = DateTime.Now;

            // A missing or empty value for either time discards both, so the start is never later
            // than an end taken from a different source.
            if (string.IsNullOrEmpty(startTime) || string.IsNullOrEmpty(endTime))
            {
                m_startTime = m_EventTime = now;

                SellarixLog.ReportInformational("Task instance '{0}' status from resource '{1}' came without(or empty) task start or end time. " +
                                            "Will set both times to DateTime.Now", m_taskInstanceGuid, m_resourceGuid);
            }
            else
            {
                try
                {
                    // new DateTime(ticks) has Unspecified kind, which ToLocalTime treats as UTC;
                    // this matches how the sender writes UTC ticks.
                    m_startTime = new DateTime(Int64.Parse(startTime)).ToLocalTime();
                    m_EventTime = new DateTime(Int64.Parse(endTime)).ToLocalTime();
                }
                catch (Exception ex)
                {
                    SellarixLog.ReportException(ex, "Error '{4}' when parsing task instance startTime - '{0}' or endTime - '{1}'. Will set both to DateTime.Now. " +
                                                "Task instance '{2}' from resource '{3}'", startTime, endTime, m_taskInstanceGuid, m_resourceGuid, ex.Message);

                    // Example: tst="5" and tet="x" set the start, then the end parse throws
                    // FormatException, and both times are reset here, so no half-parsed pair
                    // survives.
                    m_startTime = m_EventTime = now;
                }
            }

			m_jobNodeGuid = new JobNodeGuid( r.GetAttribute( "jng" ) );
			m_taskVersionGuid = new TaskVersionGuid( r.GetAttribute( "tvg" ) );
			m_outputProperties = new SerializedParameterCollection();
			// Replaces any outputs with a fresh collection read from the "output" part of the
			// element.
			m_outputProperties.FromXml( r, "output" );
        }
    
        protected override void OnToXml( System.Xml.XmlTextWriter wr )
		{
			base.OnToXml( wr );

			// The child element comes after the base attributes and the output collection, and
			// OnFromXml moves to it only after the base has read those.
			using( new ElementWriter( wr, "taskRun" ) ) {
				wr.WriteAttributeString( "jng", m_jobNodeGuid.ToString() );
				// Start time as UTC ticks in invariant culture; OnFromXml parses them back and
				// calls ToLocalTime, which restores the original local time.
				wr.WriteAttributeString( "st", m_startTime.ToUniversalTime().Ticks.ToString( CultureInfo.InvariantCulture ) );
				wr.WriteAttributeString( "tvg", m_taskVersionGuid.ToString() );
				wr.WriteAttributeString( "tsrg", m_taskServerResourceGuid.ToString() );
			}
		}

		protected override void OnFromXml( System.Xml.XmlReader r )
		{
			base.OnFromXml( r );
			XmlTextReaderHelper.MoveToExpectedNode( r, "taskRun" );
			// The "taskRun" element written above has no "pti", so in that case the parent read by
			// the base stays in place.
			string parentInstanceGuid = r.GetAttribute( "pti" );
			if ( parentInstanceGuid != null ) {
				m_parentTaskInstanceGuid = new TaskInstanceGuid( r.GetAttribute( "pti" ) );
			}
			m_jobNodeGuid = new JobNodeGuid( r.GetAttribute( "jng" ) );
			m_startTime = new DateTime( long.Parse( r.GetAttribute( "st" ) ) ).ToLocalTime();
			m_taskVersionGuid = new TaskVersionGuid( r.GetAttribute( "tvg" ) );
		    m_taskServerResourceGuid = new BrarezaResourceGuid( r.GetAttribute("tsrg") );
		}
	}

    internal static class BrarezaServerClientTaskRunEventExtensions
    {
        /// <summary>
        /// Times are shown as UTC ticks, the same unit the XML uses, so log lines can be compared
        /// with the serialized values.
        /// </summary>
        internal static string GeneralInfo(this BrarezaServerClientTaskRunEvent me)
        {
            using (ICachedStringBuilder sb = Brareza.DotNetLib.Threading.StringBuilderCache.Get())
            {
                sb.AppendLine("Event " + me.GetType().Name + ":");
                sb.AppendLine("\tResourceGuid = " + me.ResourceGuid + ";");
                sb.AppendLine("\tTaskInstanceGuid = " + me.TaskInstanceGuid + ";");
                sb.AppendLine("\tParentTaskInstanceGuid = " + me.ParentTaskInstanceGuid + ";");
                sb.AppendLine("\tTaskVersionGuid = " + me.TaskVersionGuid + ";");
                sb.AppendLine("\tJobNodeGuid = " + me.JobNodeGuid + ";");
                sb.AppendLine("\tStartTime = " + me.StartTime.ToUniversalTime().Ticks + ";");
                sb.AppendLine("\tEventTime = " + me.EventTime.ToUniversalTime().Ticks + ";");

                return sb.ToString();
            }
        }
    }
}
