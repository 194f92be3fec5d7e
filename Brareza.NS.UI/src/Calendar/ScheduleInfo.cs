using System;
using System.Collections.Generic;
using System.Web;

using Brareza.Common;
using Brareza.NS.Exceptions;
using Brareza.NS.ItemManagement;
using Brareza.NS.Logging;
using Brareza.NS.Scheduling;
using Brareza.NS.Targeting;
using Brareza.NS.Security;
using Brareza.NS.UI.Calendar.Importing;
using Brareza.NS.UI.Calendar.Store;

namespace Brareza.NS.UI.Calendar
{	
	/// <summary>
	/// Contains information about a scheduled item.
	/// </summary>
	public abstract class ScheduleInfo
	{
		protected Guid m_sourceItemTypeGuid = Guid.Empty;
		protected Guid m_serializerTypeGuid = Guid.Empty;
		
		protected Item					m_sourceItem;
		protected string				m_calendarScheduleXml;
		protected ScheduleTimeContext	m_timeContext;

		protected ScheduledItemType m_scheduledItemType;
		protected Guid m_sharedScheduleGuid;

		protected ReadOnlyGuidCollection m_resourceGuids;
		protected ReadOnlyGuidCollection m_nonScopeConsumerResourceGuids = new ReadOnlyGuidCollection( new GuidCollection() );

		private IResourceTargetList _resourceTargets;
		private IScheduledItemPropertyGetter _propertyGetter;		
		private string _sourceItemName;
		private CalendarSchedule _schedule;

		/// <summary>
		/// Built once on first use from the first registered item of the serializer class; throws
		/// if none is found or it is not a CalendarSerializer.
		/// </summary>
		protected IScheduledItemPropertyGetter PropertyGetter
		{
			get
			{
				// Lazy instantiation.
				if (_propertyGetter == null)
				{
					// Don't *load* here, because that's really for the
					// viewer. Just get an instance in memory, because
					// we need it here.
					ItemCollection items = ItemHelper.GetItemsByClass(
									SerializerTypeGuid,
									ItemLoadFlags.IgnoreSecurity );

					if (items == null || items.Count == 0 || items[0] == null)
					{
						throw new BrireRenException(string.Format(
							"Could not find an instance of a {0} for {1}. " +
							"It has probably been de-registered somehow.",
							typeof(CalendarSerializer).Name,
							SourceItemGuid));
					}
	
					// Use the instance that is registered.
					CalendarSerializer serializer = items[0] as CalendarSerializer;

					if (serializer == null)
					{
						throw new BrireRenException(
							string.Format(
								"Could not cast instance of {0} to {1}.",
								items[0].ToString(),
								typeof(CalendarSerializer).Name));
					}
					_propertyGetter = serializer.PropertyGetter;
				}

				return _propertyGetter;
			}
		}
		
		public string SourceItemName
		{
			// Cached after the first lookup; needs m_sourceItem to be set, as does SourceItemGuid.
			get { if ( _sourceItemName == null ) _sourceItemName = PropertyGetter.GetName ( m_sourceItem ); return _sourceItemName; }
		}

		public Guid SourceItemTypeGuid
		{
			get { return m_sourceItemTypeGuid; }
		}

		public Guid SerializerTypeGuid
		{
			get { return m_serializerTypeGuid; }
		}

		[Obsolete ( "Use SerializerTypeGuid." )]
		public Guid ImporterTypeGuid
		{
			get { return m_serializerTypeGuid; }
		}

		public Guid SourceItemGuid
		{
			get { return m_sourceItem.Guid; }
		}

		public string CalendarScheduleXml
		{
			get { return m_calendarScheduleXml; }
		}

		public ScheduleTimeContext TimeContext
		{
			get { return m_timeContext; }
		}

		public ScheduledItemType ScheduledItemType
		{
			get { return m_scheduledItemType; }
		}

		public Guid SharedScheduleGuid
		{
			get { return m_sharedScheduleGuid; }
		}

		/// <summary>
		/// Loaded from the calendar store on first access and cached; later store changes are not
		/// seen by this instance.
		/// </summary>
		public ReadOnlyGuidCollection ResourceGuids
		{
			get
			{
				if (m_resourceGuids == null)
				{ 
					m_resourceGuids = new ReadOnlyGuidCollection(
						new GuidCollection(
							CalendarStore.GetInstance().GetStoredResourcesForScheduledItem(SourceItemGuid) ) ); 
				}

				return m_resourceGuids; 
			}
		}

		public CalendarSchedule Schedule
		{
			get { return _schedule; }
		}

		public ScheduleInfo()
		{
			// Blank
		}

		/// <summary>
		/// Template Method for subclass constructors.
		/// </summary>
		/// <param name="sourceItem">The object that is scheduled.</param>
		/// <param name="timeContext">The time context within which the schedule takes place.</param>
		/// <param name="calendarSchedule">The schedule.</param>
		/// <param name="sharedScheduleGuid">The shared schedule used.</param>
		/// <param name="serializerTypeGuid">The type of serializer to use on export, import, and copy.</param>
		/// <param name="scheduledItemType">The type of scheduled item.</param>
		protected void InitForItemInstance(
				Item sourceItem,
				ScheduleTimeContext timeContext,
				CalendarSchedule calendarSchedule,
				Guid sharedScheduleGuid,
				Guid serializerTypeGuid,
				ScheduledItemType scheduledItemType )			
		{
			if ( sourceItem == null )
				throw new ArgumentNullException ( "sourceItem" );

			m_sharedScheduleGuid = sharedScheduleGuid;

			if ( calendarSchedule == null )
			{
				if ( m_sharedScheduleGuid == Guid.Empty )
					throw new ArgumentException ( string.Format ( "When creating a new instance of {0}, need to supply either a {1} or a source item with non-empty shared schedule Guid.",
						typeof ( ScheduleInfo ).FullName,
						typeof ( CalendarSchedule ).FullName ) );
			}
			// If the shared schedule is supplied, the local schedule wins!!!
			else 
			{
				m_sharedScheduleGuid = Guid.Empty;
			}

			m_sourceItem = sourceItem;
			m_timeContext = timeContext;
			m_scheduledItemType = scheduledItemType;
			m_serializerTypeGuid = serializerTypeGuid;
			m_sourceItemTypeGuid = sourceItem.GetType().GUID;
			// With no local schedule the XML is empty and Schedule stays null; the shared schedule
			// Guid then defines the timing.
			m_calendarScheduleXml = calendarSchedule == null ? string.Empty : calendarSchedule.ToCalendarXml();
			_schedule = calendarSchedule;
		}
	
		/// <summary>
		/// Gets the <see cref="IResourceTargetList"/> object associated with
		/// <see cref="ScopeConsumer"/> associated with the source item, if any.
		/// </summary>
		/// <returns>The <see cref="IResourceTargetList"/> object associated wiith the <see cref="ScopeConsumer"/>,
		/// or null if none.</returns>
		public IResourceTargetList GetResourceTargets()
		{
			// Returns null, without caching, when the item is not a scope consumer. Otherwise the
			// result is cached, and a failed lookup leaves an empty list.
			if ( _resourceTargets == null )
			{
				IScopeConsumer sc = m_sourceItem as IScopeConsumer;

				if ( sc == null )
				{
					return null;
				}
				else
				{
					try
					{
						_resourceTargets = sc.ResourceTargets;
					}
					// Note: This may still happen if the item has been removed! Hence need
					// to always supply a fall-back list.
					catch ( InvalidOperationException iex )
					{
						EventLog.ReportInfo ( string.Format ( "Unable to obtain resource targets for scope consumer: {0}. This is to be expected in some cases, especially with some Task Server items.\r\n\r\nMessage: {1}", sc, iex.Message ) );
					}
					catch ( Exception ex )
					{
						EventLog.ReportException ( string.Format ( "Unable to obtain resource targets for scope consumer: {0}.", sc ), ex );
					}
					finally
					{
						// Worst case ... return a default.
						if ( _resourceTargets == null )
							_resourceTargets = new Brareza.NS.StandardItems.Targeting.ResourceTargetList();			
					}
				}

				// The extra resource Guids are appended only once, when the list is first built,
				// because later calls return the cached list.
				_resourceTargets.AddRange( m_nonScopeConsumerResourceGuids );
			}

			return _resourceTargets;
		}

		/// <summary>
		/// Gets the <see cref="ScheduleInfo.SharedScheduleGuid"/> associated with 
		/// the passed <see cref="Item"/>.
		/// </summary>
		/// <param name="item">The scheduled <see cref="Item"/>.</param>
		/// <returns>The <see cref="ScheduleInfo.SharedScheduleGuid"/> associated with  
		/// the passed <see cref="Item"/>.</returns>
		protected static Guid GetSharedScheduleGuidSafely ( IItem item )
		{
			// Items that do not support scheduling get Guid.Empty rather than an exception.
			Guid guid = Guid.Empty;

			if ( item is IItemScheduling )
				guid = (item as IItemScheduling).SharedScheduleGuid;

			return guid;		
		}

		protected CalendarSerializer GetSerializer()
		{
			if ( Brareza.NS.Scheduling.CalendarSerializerFactory.Serializers.ContainsKey ( SerializerTypeGuid ) )
				return (CalendarSerializer) Brareza.NS.Scheduling.CalendarSerializerFactory.Serializers [ SerializerTypeGuid ];
			else
				throw new BrireRenException ( string.Format ( "Could not obtain {0} for {1}. Must have been unregistered somehow.",
					typeof ( CalendarSerializer ).Name,
					SourceItemGuid ) );
		}
	}
}
