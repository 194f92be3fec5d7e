using System;
using Brareza.Common;
using Brareza.NS;
using Brareza.NS.ItemManagement;
using Brareza.NS.Logging;
using Brareza.NS.Scheduling;

namespace Brareza.NS.UI.Calendar
{
	/// <summary>
	/// Input scheduling information for an item.
	/// </summary>
	public class ScheduleInfoInput : ScheduleInfo
	{
		/// <summary>
		/// Holds the shared schedule guid of the source item.
		/// </summary>
		public Guid ParentGuid { get { return this._parentGuid; } }
		private Guid _parentGuid = Guid.Empty;

		/// <summary>
		/// Initializes a new scheduling info input instance.
		/// </summary>
		/// <param name="sourceItem">The item to which this schedule belongs.</param>
		/// <param name="importerType">The type of serializer to which you are saving this schedule.</param>
		/// <param name="calendarSchedule">The underlying .NET object representation of the schedule.</param>
		/// <param name="timeContext">The timezone in which the times of the schedule apply.</param>
		/// <param name="scheduledItemType">The specific type of item the sheduled item is.</param>
		/// <param name="resourceGuids">The guids of the resources to which this instance may apply (the item itself is excluded from this collection).</param>
		public ScheduleInfoInput(Item sourceItem, Type importerType, CalendarSchedule calendarSchedule, ScheduleTimeContext timeContext, ScheduledItemType scheduledItemType, ReadOnlyGuidCollection resourceGuids)
		{
			// The importer is identified by the GUID of its type, so a serializer class needs a
			// stable Guid attribute for schedules to map back to it across runs.
			Guid importerGuid = importerType.GUID;

			// Base initialisation runs first; the parent guid and normalised resource list are
			// assigned afterwards and replace whatever the base set for them.
			InitForItemInstance(sourceItem, timeContext, calendarSchedule, GetSharedScheduleGuidSafely(sourceItem), importerGuid, scheduledItemType);

			this._parentGuid = GetSharedScheduleGuidSafely(sourceItem);

			// Resource guids are deduplicated here, and a warning is logged when any duplicates
			// were dropped.
			this.m_resourceGuids = NormaliseResourceGuidCollection(sourceItem.Guid, resourceGuids);
		}

		/// <summary>
		/// Initializes a new scheduling info input instance.
		/// </summary>
		/// <param name="sourceItem">The item to which this schedule belongs.</param>
		/// <param name="importerType">The type of serializer to which you are saving this schedule.</param>
		/// <param name="calendarSchedule">The underlying .NET object representation of the schedule.</param>
		/// <param name="timeContext">The timezone in which the times of the schedule apply.</param>
		/// <param name="scheduledItemType">The specific type of item the sheduled item is.</param>
		/// <param name="resourceGuids">The guids of the resources to which this instance may apply (the item itself is excluded from this collection).</param>
		/// <param name="additionalResourceTargetGuids">The target guids for additional, non-scope-adhering instance generation (IE: this may be used to allow instances for maintnenance windows
		/// to apply not only to machine, but also to users, departments, or systems, etc, or any other combination)</param>
		public ScheduleInfoInput(Item sourceItem, Type importerType, CalendarSchedule calendarSchedule, ScheduleTimeContext timeContext, ScheduledItemType scheduledItemType, ReadOnlyGuidCollection resourceGuids, ReadOnlyGuidCollection additionalResourceTargetGuids)
			: this(sourceItem, importerType, calendarSchedule, timeContext, scheduledItemType, resourceGuids)
		{
			// Checked only after the chained constructor has run, so a null collection still costs
			// a full base initialisation before the throw.
			if (additionalResourceTargetGuids == null)
				throw new ArgumentNullException("additionalResourceTargetGuids");

			this.m_nonScopeConsumerResourceGuids = additionalResourceTargetGuids;
		}

		/// <summary>
		/// Initializes a new scheduling info input instance.
		/// </summary>
		/// <param name="sourceItem">The item to which this schedule belongs (must implement ItemManagement.IItemScheduling)</param>
		/// <param name="importerType">The type of serializer to which you are saving this schedule.</param>
		/// <param name="timeContext">The timezone in which the times of the schedule apply.</param>
		/// <param name="scheduledItemType">The specific type of item the sheduled item is.</param>
		/// <param name="resourceGuids">The guids of the resource to which this instance may apply (the item itself is excluded from this collection)</param>
		public ScheduleInfoInput(NS.ItemManagement.IItemScheduling sourceItem, Type importerType, ScheduleTimeContext timeContext, ScheduledItemType scheduledItemType, ReadOnlyGuidCollection resourceGuids)
		{
			// The scheduling interface alone is not enough; base initialisation needs a concrete
			// Item, so other implementations are rejected here.
			ItemManagement.Item item = sourceItem as ItemManagement.Item;

			if (item == null)
				throw new System.ArgumentException(
					string.Format("The Item with the Guid: {0} implements {1}, but cannot be cast to {2}.", sourceItem.Guid, typeof(ItemManagement.IItemScheduling).FullName, typeof(ItemManagement.Item).FullName)
					, "sourceItem");

			CalendarSchedule calSchedule = null;

			// A null or empty schedule text leaves the calendar schedule null instead of failing
			// to parse.
			if (!String.IsNullOrEmpty(sourceItem.ScheduleXml))
				calSchedule = CalendarSchedule.FromScheduleXml(sourceItem.ScheduleXml);

			InitForItemInstance(sourceItem as ItemManagement.Item, timeContext, calSchedule, GetSharedScheduleGuidSafely(sourceItem), importerType.GUID, scheduledItemType);

			// Unlike the other constructor, this reads SharedScheduleGuid directly rather than
			// through the safe getter.
			this._parentGuid = sourceItem.SharedScheduleGuid;

			this.m_resourceGuids = NormaliseResourceGuidCollection(sourceItem.Guid, resourceGuids);
		}

		/// <summary>
		/// Returns a new read-only collection with duplicates removed; the input collection must
		/// not be null. For example, five guids with two repeats give three and one warning naming
		/// the item.
		/// </summary>
		private static ReadOnlyGuidCollection NormaliseResourceGuidCollection(Guid sourceItemGuid, ReadOnlyGuidCollection resourceGuids)
		{
			int originalCount = resourceGuids.Count;
			resourceGuids = new ReadOnlyGuidCollection(new GuidCollection(resourceGuids).RemoveDuplicates());
			if (resourceGuids.Count < originalCount)
				EventLog.ReportWarning(string.Format("Detected duplicate resource assignment GUIDs for the scheduled item: {0}", sourceItemGuid.ToString()));
			return resourceGuids;
		}
	}
}
