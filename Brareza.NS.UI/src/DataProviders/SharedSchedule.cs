using Brareza.WebControls;

namespace Brareza.NS.UI.DataProviders
{
	/// <summary>
	/// An implementation of <see cref="ISharedSchedule"/>
	/// </summary>
	public class SharedSchedule : ISharedSchedule
	{
		/// <summary>
		/// <para>Constructor for instantiating a shared schedule object.</para>
		/// </summary>
		/// <param name="text">The text value to be displayed in the corresponding UI element.</param>
		/// <param name="value">The business value related to the <paramref name="text"/> param to be sent back to the calling environment in any return element.</param>
		/// <param name="scheduleXml">XML representing the schedule.</param>
		/// <param name="scheduleGuid">The GUID of the Schedule instance that the <paramref name="scheduleXml"/> represents.</param>
		public SharedSchedule(string text, string value, string scheduleXml, string scheduleGuid)
		{
			// Values are stored as given, with no null or format check. ScheduleGuid is a plain
			// string and may not parse as a GUID.
			m_text = text;
			m_value = value;
			m_scheduleXml = scheduleXml;
			m_scheduleGuid = scheduleGuid;
		}

		#region ISharedSchedule Members

		/// <summary>
		/// The text value to be displayed in the corresponding UI element.
		/// </summary>
		public virtual string Text
		{
			get
			{
				return m_text;
			}
			set
			{
				m_text = value;
			}
		}
		/// <summary>
		/// The business value related to the <see cref="Text"/> param to be sent back to the calling environment in any return element.
		/// </summary>
		public virtual string Value
		{
			get
			{
				return m_value;
			}
			set
			{
				m_value = value;
			}
		}

		/// <summary>
		/// XML representing the schedule.
		/// </summary>
		public virtual string ScheduleXml
		{
			get
			{
				return m_scheduleXml;
			}
			// ScheduleXml and ScheduleGuid are set on their own, and nothing keeps them describing
			// the same schedule.
			set
			{
				m_scheduleXml = value;
			}
		}

		/// <summary>
		/// The GUID of the Schedule instance that the <see cref="ScheduleXml"/> represents.
		/// </summary>
		public virtual string ScheduleGuid
		{
			get { return m_scheduleGuid; }
			set { m_scheduleGuid = value; }
		}

		/// <summary>
		/// These protected fields back the virtual properties. A subclass that overrides a property
		/// must keep them in step, because the base getters return them.
		/// </summary>
		protected string m_text;
		protected string m_value;
		protected string m_scheduleXml;
		protected string m_scheduleGuid;
		#endregion
	}
}
