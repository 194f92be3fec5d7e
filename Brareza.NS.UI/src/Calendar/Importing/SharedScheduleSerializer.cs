/*
 * Publishes shared schedule items to the calendar and keeps the calendar store current for them.
 * SharedScheduleSerializer lists every item of the schedule class and builds a UTC period
 * ScheduleInfoInput for a schedule only if the schedule and at least one of its triggers are
 * enabled. CalendarScheduleRefreshItem is itself a scheduled item. When it runs, it takes the
 * store entries last updated in a date range. It deletes the stored data of entries whose item no
 * longer exists and asks the item's serializer to regenerate the rest. It logs how many entries
 * were refreshed, deleted and skipped.
 */
using System;
using System.Collections.Generic;
using System.Text;

using Brareza.Common;
using Brareza.NS.ItemManagement;
using Brareza.NS.UI.Calendar.Store;
using Brareza.NS.UI.Calendar.Importing;

using Brareza.NS.Scheduling;
using Brareza.NS.Utilities;

using System.Runtime.InteropServices;
using System.Resources;

namespace Brareza.NS.UI.Calendar.Importing
{
	/// <summary>
	/// Serializes shared schedules into the calendar.
	/// </summary>
    [Guid("4D26262B-68F3-411f-93FF-A944B8117F70")]
	public class SharedScheduleSerializer : CalendarSerializer
	{
		/// <summary>
		/// Created on the first read of PropertyGetter and reused afterwards.
		/// </summary>
		private IScheduledItemPropertyGetter _propertyGetter;

		#region Properties

		public override GuidCollection ItemTypeGuids
		{
			get
			{
				// Holds exactly one GUID, which GetAllSourceItemGuids reads as index 0.
				return new GuidCollection() { Schedule.ScheduleGuid };
			}
		}

		public override string ImportedItemGroupDisplayName
		{
			get
			{
				return ResMgr.GetString("Serializers_SharedSchedule_ImportedItemGroupDisplayName");
			}
		}

		public override string ImportedItemGroupDisplayNamePlural
		{
			get
			{
				return ResMgr.GetString("Serializers_SharedSchedule_ImportedItemGroupDisplayNamePlural");
			}
		}

		public override int Importance
		{
			get
			{
				return int.MaxValue - 1;
			}
		}

		public override bool SerializeOccurrencesAsSeparateItems
		{
			get
			{
				return false;
			}
		}

		public override string ScheduledItemTypeName
		{
			get
			{
				return ResMgr.GetString("Serializers_SharedSchedule_ScheduledItemNamePrefix");
			}
		}

		public override bool ShowTypeNamePrefixInUI
		{
			get
			{
				return true;
			}
		}

		public override string HtmlColorCode
		{
			get { return "#CCCC66"; }
		}

		public override IScheduledItemPropertyGetter PropertyGetter
		{
			get
			{
				// A new getter is built only on the first call; later calls return the cached
				// instance.
				if (_propertyGetter == null)
				{
					_propertyGetter = new BasicScheduledItemPropertyGetter();
				}

				return _propertyGetter;
			}
		}

		public override bool ClientSchedulesOnly
		{
			get
			{
				return false;
			}
		}

		#endregion

		public SharedScheduleSerializer()
		{
		}

		public override GuidCollection GetAllSourceItemGuids()
		{
			GuidCollection guids = new GuidCollection();

			ItemCollection col = ItemHelper.GetItemsByClass(ItemTypeGuids[0]);
			// The foreach casts each returned item to Schedule, so an item of another type would
			// throw InvalidCastException.
			foreach (Schedule sched in col)
			{
				guids.Add(sched.Guid);
			}

			return guids;
		}

		public override ScheduleInfoInput GenerateScheduleInfoForSourceItem(Item sharedSchedule)
		{
			if (sharedSchedule == null)
			{
				throw new ArgumentNullException("sharedSchedule");
			}

			// Throws InvalidCastException if the item does not implement IItemScheduling.
			IItemScheduling sched = (IItemScheduling) sharedSchedule;

			if ( ! sched.ScheduleEnabled )
			{
				// disabled
				return null;
			}
			else
			{
				// Built before the trigger check because the triggers are read through
				// si.Schedule.
				ScheduleInfoInput si = 
					new ScheduleInfoInput(
					sched, 
					this.GetType(), 
					ScheduleTimeContext.UTC,
					ScheduledItemType.Period,
					new ReadOnlyGuidCollection( new GuidCollection() ) );

				// enabled
				// iterate the scheduled item (schedule?) to find if it's disabled in all triggers.  If all triggers are disabled, we should skip this item. 
				foreach ( Brareza.NS.Scheduling.Trigger trigger in si.Schedule.Triggers )
				{
					// The first enabled trigger returns the info. With three triggers where only
					// the second is enabled, it returns on the second. With no triggers, or all of
					// them disabled, the loop ends and null is returned.
					if ( trigger.Enabled )
					{
						return si;
					}
				}

				// no trigger found, it's disabled.... return null.
				return null;
			}
		}
	}

	#region RefreshItem

    [Guid("A0813D42-F215-4335-9290-9F7EF9A843EE")]
	public class CalendarScheduleRefreshItem : Item, IItemScheduling
	{
		#region Static sync stuff
		/// <summary>
		/// Static, so one lock covers every instance, and refreshes run one at a time.
		/// </summary>
		private static object syncRoot = new object();
		#endregion

		public override void OnSchedule(string identifier)
		{
			// The range runs from the SQL Server minimum date to midnight at the start of
			// yesterday, since DateTime.Today is today's midnight.
			RefreshCurrentStoreItemsInDateRange(
                Brareza.NS.UI.Calendar.Store.DatabaseStore.SqlServerMinimumDateValue, 
				DateTime.Today.AddDays(-1));
		}

		public static void RefreshCurrentStoreItemsInDateRange(DateTime startTime, DateTime endTime)
		{
			lock (syncRoot)
			{
				// The profiler may be null, so it is checked both before adding parameters and
				// before disposing in finally.
				Profiling.CodeProfiling.CodeProfiler profiler = Profiling.CodeProfiling.CodeProfiler.StartProfiling("Calendar", "RefreshCurrentStoreItemsInDateRange");

				try
				{
					if (profiler != null)
					{
						Profiling.CodeProfiling.CodeProfiler.AttachFunctionParameter("startTime", startTime);
						Profiling.CodeProfiling.CodeProfiler.AttachFunctionParameter("endTime", endTime);
					}

					BrarezaResourceManager res = new BrarezaResourceManager(typeof(CalendarStrings));
					Logging.EventLog.ReportInfo(res.GetString("CalendarScheduledRefreshItem_Msg_Starting"), "CalendarScheduleRefreshItem");

					Dictionary<Guid, DateTime> ids;
					CalendarStore store;

					using (Brareza.Profiling.CodeProfiling.CodeProfiler.StartProfilingNamedSubOperation("Calendar", "FindScheduledItemsInStoreForRefresh"))
					{
						store = CalendarStore.GetInstance();
						// Only the keys (item GUIDs) are used below; the last-update times are
						// ignored.
						ids = store.GetScheduledItemsByLastUpdateTime(startTime, endTime);
					}

					int numItemsRefreshed = 0;
					int numItemsDeleted = 0;
					foreach (Guid guid in ids.Keys)
					{
						IItem item;

						using (Brareza.Profiling.CodeProfiling.CodeProfiler.StartProfilingNamedSubOperation("Calendar", "GetItemInstance"))
						{
							item = Item.GetItem(guid);
						}

						// The item is gone, so its scheduled item and occurrences are removed from
						// the store.
						if (item == null)
						{
							using (Brareza.Profiling.CodeProfiling.CodeProfiler.StartProfilingNamedSubOperation("Calendar", "DeleteScheduledItemAndOccurrences"))
							{
								store.DeleteScheduledItemAndOccurrences(guid);
								numItemsDeleted++;
							}
						}
						else
						{
							ICalendarSerializer serializer;

							using (Brareza.Profiling.CodeProfiling.CodeProfiler.StartProfilingNamedSubOperation("Calendar", "GetSerializerForItem"))
							{
								serializer = CalendarSerializerFactory.GetSerializerForItem(item);
							}
							
							// An item with no serializer is neither refreshed nor deleted, so it
							// counts as skipped.
							if (serializer != null)
							{
								using (Brareza.Profiling.CodeProfiling.CodeProfiler.StartProfilingNamedSubOperation("Calendar", "RegenerateStoreDataForScheduledItem"))
								{
									Item it = item as Item;

									// A cast failure is only logged, and the item counts as
									// skipped.
									if (it != null)
									{
										serializer.UpdateSingleItem(it);
										numItemsRefreshed++;
									}
									else
									{
										Logging.EventLog.ReportError(string.Format("Was unable to convert IItem instance: {0} to an Item instance.", guid));
									}
								}
							}
						}
					}

					// For example, 10 found, 6 refreshed and 2 deleted gives 2 skipped.
					int numItemsSkipped = ids.Count - numItemsRefreshed - numItemsDeleted;

					Logging.EventLog.ReportInfo(
						string.Format(
						  res.GetString("CalendarScheduledRefreshItem_Msg_Finishing"),
						  numItemsRefreshed.ToString(),
						  numItemsDeleted.ToString(),
						  numItemsSkipped.ToString()),
						"CalendarScheduleRefreshItem");
				}
				finally
				{
					if (profiler != null)
					{
						profiler.Dispose();
					}
				}
			}
		}
	}
	#endregion
}
