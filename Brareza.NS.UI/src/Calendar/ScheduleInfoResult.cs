using System;
using System.Collections.Generic;
using System.Text;
using System.Xml.Serialization;
using System.Xml;
using System.Xml.Schema;
using Brareza.NS;
using Brareza.NS.Utilities;
using Brareza.NS.Logging;
using Brareza.NS.Exceptions;
using Brareza.NS.ItemManagement;
using Brareza.NS.Scheduling;
using Brareza.NS.Targeting;
using System.Collections.ObjectModel;

namespace Brareza.NS.UI.Calendar
{
	/// <summary>
	/// Xml serializable class that contains the schedule item information.
	/// 
	/// </summary>
	public class ScheduleInfoResult : ScheduleInfo, IXmlSerializable
	{
		#region Fields

		/// <summary>
		/// Collection of all 'child' schedule items represented by this result (only applicable to a period item).
		/// </summary>
		private List<ScheduleInfoResult> _childItems = new List<ScheduleInfoResult>();

		/// <summary>
		/// An optional item name prefix to display in the default calendar.
		/// </summary>
		private string _namePrefix = String.Empty;

		/// <summary>
		/// The URL to the source item's presentation page (if any).
		/// </summary>
		private string _presentationPageUrl = String.Empty;

		/// <summary>
		/// The source item description, if any.
		/// </summary>
		private string _description = String.Empty;

		/// <summary>
		/// The URL to the source item's icon (if any).
		/// </summary>
		private string _iconUrl = String.Empty;

		private static BrarezaResourceManager resMgr = new BrarezaResourceManager(typeof(CalendarStrings));

		private ScheduledItemOccurrenceGroup[] _occurrences;
		private DateTime _occurrenceStartTime;
		private DateTime _occurrenceEndTime;
		private string _resourcesAffected;

		private bool _includeChildItemsInSerializerOutput;

		#endregion Fields

		#region Properties

		/// <summary>
		/// Gets the list of child items represented by this result (only applicable to a period item).
		/// </summary>
		/// <value>The child items.</value>
		public List<ScheduleInfoResult> ChildItems
		{
			get { return _childItems; }
		}


		/// <summary>
		/// Gets the occurrences.
		/// </summary>
		/// <value>The occurrences.</value>
		public ScheduledItemOccurrenceGroup[] Occurrences
		{
			// Occurrences are worked out once, on first read, for the window given to the
			// constructor. An instance made with the parameterless constructor has a default start
			// and end.
			get
			{
				if (this._occurrences == null)
				{

					// see if the schedule data is loaded

					if (this.Schedule != null)
					{
						// A schedule with no XML behind it is treated as an error instead of
						// yielding no occurrences.
						if (String.IsNullOrEmpty(m_calendarScheduleXml))
						{
							throw new BrireRenException(String.Format("Could not calculate occurrence data for a {0} with no schedule XML defined.",
								this.GetType().FullName));

						}

						CalendarSchedule calSchedule = CalendarSchedule.FromCalendarXml(this.m_calendarScheduleXml);

						this._occurrences = calSchedule.GetOccurrencesForSchedule(this._occurrenceStartTime, this._occurrenceEndTime);
					}
					else
					{
						// With no schedule the result is an empty array, never null, so WriteXml
						// can read Length safely.
						this._occurrences = new ScheduledItemOccurrenceGroup[0];
					}
				}

				return this._occurrences;
			}
		}

		/// <summary>
		/// Gets the display name for the item.
		/// </summary>
		/// <value>The display name.</value>
		public string DisplayName
		{
			get
			{
				string typeName = string.Empty;
				bool attachNamePrefix = false;
				// The "TypeName: " prefix is added only when a serializer is registered for this
				// type and asks for it. For example, type "Task" and name "Backup" give "Task:
				// Backup".
				if (CalendarSerializerFactory.Serializers.ContainsKey(SerializerTypeGuid))
				{
					UI.Calendar.Importing.CalendarSerializer serializer =
						(UI.Calendar.Importing.CalendarSerializer)CalendarSerializerFactory.Serializers[SerializerTypeGuid];
					if (serializer == null)
						throw new BrireRenException("Could not obtain CalendarSerializer item with the GUID: " + SerializerTypeGuid);
					attachNamePrefix = serializer.ShowTypeNamePrefixInUI;
					typeName = serializer.ScheduledItemTypeName;
					if (typeName == null)
						typeName = string.Empty;
				}

				return attachNamePrefix ? typeName + ": " + SourceItemName : SourceItemName;

			}
		}

		/// <summary>
		/// Gets URL to the source item's presentation page (if any).
		/// </summary>
		/// <value>The presentation page URL.</value>
		public string PresentationPageUrl
		{
			get { return _presentationPageUrl; }
		}

		/// <summary>
		/// Gets the source item description, if any.
		/// </summary>
		/// <value>The description.</value>
		public string Description
		{
			get { return _description; }
		}

		/// <summary>
		/// Gets the URL to the source item's icon (if any).
		/// </summary>
		/// <value>The URL to the source item's icon (if any).</value>
		public string IconUrl
		{
			get { return _iconUrl; }
		}

		/// <summary>
		/// Gets display text for the resources which this particular schedule affects.
		/// </summary>
		/// <value>The resources affected.</value>
		public string ResourcesAffected
		{
			// Built once and cached. Target names come first, then resource-GUID names, joined
			// with ", ". A nameless entry shows its GUID, and an item that cannot be found shows
			// the "UnknownResource" text.
			get
			{
				if (_resourcesAffected == null)
				{

					_resourcesAffected = string.Empty;

					IResourceTargetList resourceTargetList = GetResourceTargets();

					// N/A appears only when there is neither a target list nor any resource GUID.
					// An empty target list with no GUIDs gives an empty string.
					if (resourceTargetList == null && ResourceGuids.Count == 0)
					{
						// use language resource file for abbreviated N/A 
						_resourcesAffected = resMgr.GetString("NotApplicableAbbreviation");
					}
					else
					{

						List<string> names = new List<string>();

						// process any resource targets

						if (resourceTargetList != null)
						{
							foreach (IResourceTarget target in resourceTargetList)
							{
								// Null targets are logged and skipped instead of failing the whole
								// list.
								if (target == null)
								{
									EventLog.ReportWarning(
										String.Format("A null resource target was encountered while enumerating the targets in a resource target list for " +
										"the item: {0}. The null target is being ignored.", this.SourceItemGuid));
								}
								else
								{
									if (String.IsNullOrEmpty(target.Name))
									{
										names.Add(target.Guid.ToString());
									}
									else
									{
										names.Add(target.Name);
									}
								}
							}
						}

						// process any resource guids

						IItem resource;

						foreach (Guid resourceGuid in ResourceGuids)
						{

							resource = Item.GetItem(resourceGuid);

							if ( resource == null )
							{
								names.Add(String.Format(((System.Resources.ResourceManager)resMgr).GetString("UnknownResource"), resourceGuid.ToString()));
							}
							else
							{
								if (String.IsNullOrEmpty(resource.Name))
								{
									names.Add(resource.Guid.ToString());
								}
								else
								{
									names.Add(resource.Name);
								}
		
							}
						}

						if (names.Count > 0)
						{
							_resourcesAffected += String.Join(", ", names.ToArray());
						}
					}

				}
					return _resourcesAffected;
			}
		}

		internal bool IncludeChildItemsInSerializerOutput
		{
			get { return _includeChildItemsInSerializerOutput; }
			set { _includeChildItemsInSerializerOutput = value; }
		}

		public string HtmlColorCode
		{
			get { return GetSerializer().HtmlColorCode; }
		}

		public bool IsClientSchedule
		{
			get { return GetSerializer().ClientSchedulesOnly; }
		}

		#endregion Properties

		#region Constructors

		/// <summary>
		/// Initializes a new instance of the <see cref="ScheduleInfoResult"/> class.
		/// </summary>
		public ScheduleInfoResult()
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="ScheduleInfoResult"/> class.
		/// </summary>
		/// <param name="sourceItem">The source item.</param>
		/// <param name="importerTypeGuid">The importer type guid.</param>
		/// <param name="calendarXml">The calendar XML.</param>
		/// <param name="scheduledItemType">Type of the scheduled item.</param>
		internal ScheduleInfoResult(Brareza.NS.ItemManagement.Item sourceItem, Guid importerTypeGuid,
			string calendarXml, ScheduleTimeContext timeContext, ScheduledItemType scheduledItemType, Guid sharedScheduleGuid,
			DateTime occurrenceStartTime, DateTime occurrenceEndTime)
		{

			this._occurrenceStartTime = occurrenceStartTime;
			this._occurrenceEndTime = occurrenceEndTime;

			// Only an exactly empty string means no schedule; a null string goes on to
			// FromCalendarXml.
			CalendarSchedule schedule = (calendarXml == string.Empty)
				? null : CalendarSchedule.FromCalendarXml(calendarXml);

			InitForItemInstance(sourceItem, timeContext, schedule, sharedScheduleGuid, importerTypeGuid, scheduledItemType);
			// The getters may return null. They are normalised to empty strings because WriteXml
			// tests them against string.Empty.
			_presentationPageUrl = PropertyGetter.GetPresentationPageUrl(sourceItem);
			if (_presentationPageUrl == null)
				_presentationPageUrl = String.Empty;
			_description = PropertyGetter.GetDescription(sourceItem);
			if (_description == null)
				_description = string.Empty;
			_iconUrl = PropertyGetter.GetIconUrl(sourceItem);
			if (_iconUrl == null)
				_iconUrl = string.Empty;
		}

		#endregion Constructors

		#region Methods

		/// <summary>
		/// Adds a child item to this object.
		/// </summary>
		/// <param name="childItem">The child item.</param>
		internal void AddChildItem(ScheduleInfoResult childItem)
		{

			// Only a period item can have children, and only one level deep, since a period item
			// can never be a child.
			if (this.ScheduledItemType != ScheduledItemType.Period)
				throw new InvalidOperationException("Cannot add a child item to a schedule that isn't a period item.");
			if (childItem.ScheduledItemType == ScheduledItemType.Period)
				throw new ArgumentException("Cannot add a period item as a child item.");

			_childItems.Add(childItem);
		}

		#endregion Methods

		#region IXmlSerializable Members

		/// <summary>
		/// The type is write-only; reading it back is not supported.
		/// </summary>
		public void ReadXml(XmlReader reader)
		{
			throw new NotImplementedException( String.Format( "De-serialization of the {0} class is not supported.", this.GetType().FullName ) );
		}

		public XmlSchema GetSchema()
		{
			throw new NotImplementedException("The method or operation is not implemented.");
		}

		/// <summary>
		/// Optional attributes are left out when empty. ChildItemsCount is always written, even
		/// when the children themselves are not.
		/// </summary>
		public void WriteXml(XmlWriter writer)
		{
			writer.WriteAttributeString("SourceItemGuid", SourceItemGuid.ToString());
			writer.WriteAttributeString("ItemTypeGuid", m_serializerTypeGuid.ToString());
			writer.WriteAttributeString("SourceItemName", SourceItemName);
			writer.WriteAttributeString("DisplayName", DisplayName);
			writer.WriteAttributeString("TimeContext", this.TimeContext.ToString());
			writer.WriteAttributeString("ChildItemsCount", _childItems.Count.ToString());

			if (this.Description != string.Empty)
				writer.WriteAttributeString("Description", Description);
			if (this.PresentationPageUrl != string.Empty)
				writer.WriteAttributeString("PresentationPageUrl", PresentationPageUrl);
			// HtmlColorCode, IsClientSchedule and WriteXml's color check call GetSerializer on
			// every read.
			if (HtmlColorCode != string.Empty)
				writer.WriteAttributeString("HtmlColorCode", HtmlColorCode);
			writer.WriteAttributeString("ResourcesAffected", ResourcesAffected);

			if (IconUrl != string.Empty)
				writer.WriteAttributeString("IconUrl", IconUrl);

			if (this.Occurrences.Length > 0)
			{
				writer.WriteStartElement("OccurrenceGroups");
				XmlSerializer serializer = new XmlSerializer(typeof(ScheduledItemOccurrence));

				foreach (ScheduledItemOccurrenceGroup group in this.Occurrences)
				{
					writer.WriteStartElement("OccurrenceGroup");

					foreach (ScheduledItemOccurrence occurrence in group.Occurrences)
						serializer.Serialize(writer, occurrence);

					writer.WriteEndElement();
				}

				writer.WriteEndElement();


			}

			// Children are written only when the flag is set. Each child is written with its own
			// flag, which defaults to false, so nesting stops after one level unless it is set on
			// the child too.
			if (IncludeChildItemsInSerializerOutput && this.ChildItems.Count > 0)
			{
				writer.WriteStartElement("ChildItems");

				XmlSerializer serializer = new XmlSerializer(typeof(ScheduleInfoResult));
				foreach (ScheduleInfoResult childItem in this.ChildItems)
				{
					serializer.Serialize(writer, childItem);
				}

				writer.WriteEndElement();

			}
		}

		#endregion

	}
}
