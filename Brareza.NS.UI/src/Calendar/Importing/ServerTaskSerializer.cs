#pragma warning disable 1591
using System;
using System.Collections.Generic;
using System.Text;
using System.Security.Permissions;
using System.Resources;
using System.Data;
using System.Runtime.InteropServices;
using System.Diagnostics;

using Brareza.Common;
using Brareza.Common.Collections.Generic;
using Brareza.NS;
using Brareza.NS.ItemManagement;
using Brareza.NS.Security;
using Brareza.NS.Scheduling;
using Brareza.NS.Logging;
using Brareza.NS.Exceptions;
using Brareza.NS.UI.Controls.DataAccessLayer;
using Brareza.NS.UI.Calendar.Importing.DataAccessLayer;
using Brareza.NS.Utilities;
using Brareza.NS.DataAccessLayer;
using EventLog = Brareza.NS.Logging.EventLog;

namespace Brareza.NS.UI.Calendar.Importing
{
	/// <summary>
	/// Serializer for <see cref="IItemScheduling"/> objects
	/// </summary>
	[Guid("1ED881D6-FCF4-4DEC-9CA6-573A16A65D08")]
	public class ServerTaskSerializer : CalendarSerializer
	{
		/// <summary>
		/// Backs the set of item classes whose scheduled items are placed on the calendar as server
		/// tasks.
		/// </summary>
		private ClassStore _classStore = new ClassStore();

		/// <summary>
		/// Backing store for <see cref="ItemTypeGuids"/>
		/// </summary>
		private GuidCollection _itemTypeGuids;

		private IScheduledItemPropertyGetter _propertyGetter;

		/// <summary>
		/// GUID of the attribute rule hierarchy class.  It will be used to exclude all of its child classes from
		/// defining a server task to sync the associated Hierarchy Rules with this calendar.
		/// </summary>
		private readonly Guid _urgentHierarchyRuleGuid = new Guid("8122C5CA-182C-490E-8D22-602F896F5E25");
		
		#region ICalendarSerializer Members

		/// <summary>
		/// Gets the GUIDs of all items from the source calendar to be serialized with this instance.
		/// </summary>
		public override GuidCollection ItemTypeGuids
		{
			get
			{
				// Computed once per instance and cached; later changes to classes or exclusions
				// are not seen until a new instance is made.
				if ( this._itemTypeGuids == null )
				{
					Set<Guid> itemTypeGuids = new Set<Guid>();

					// Get all classes that implement IItemScheduling and are not restricted by the excluded types guid collection
					foreach ( GuidDataSetRow guidRow in ImportingDal.Instance.spCalendarSelectClassesImplementingInterface( typeof( IItemScheduling ).GUID ) )
					{
						itemTypeGuids.Add( guidRow.Guid );
					}
					
					List<string> excludedTypesAsStrings = new List<string>();
					foreach( Guid guid in ExcludedTypes )
					{
						excludedTypesAsStrings.Add( guid.ToString() );	
					}

					// Logs the excluded class GUIDs as a comma-separated list, e.g. "a, b", or an
					// empty list when there are none.
					EventLog.ReportVerbose( string.Format( "The following types have been excluded from Calendar serialization by ServerTaskSerializer: {0}.", string.Join( ", ", excludedTypesAsStrings.ToArray() ) ) );
					
					// Exclusion runs after all implementing classes are gathered, so an excluded
					// class is dropped even when it implements IItemScheduling.
					itemTypeGuids.RemoveRange( ExcludedTypes );

					this._itemTypeGuids = new GuidCollection( itemTypeGuids );
				}

				return this._itemTypeGuids;
			}
		}

		public override string ImportedItemGroupDisplayName
		{
			get { return CalendarSerializer.ResMgr.GetString( "Serializers_Internal_ImportedItemGroupDisplayName" ); }
		}

		public override string ImportedItemGroupDisplayNamePlural
		{
			get { return CalendarSerializer.ResMgr.GetString( "Serializers_Internal_ImportedItemGroupDisplayNamePlural" ); }
		}

		public override string ScheduledItemTypeName
		{
			get { return CalendarSerializer.ResMgr.GetString( "Serializers_Internal_ScheduledItemNamePrefix" ); }
		}

		public override bool ShowTypeNamePrefixInUI
		{
			get { return false; }
		}

		public override string HtmlColorCode
		{
			// Server tasks are shown in white on the calendar.
			get { return "#FFFFFF"; }
		}

		public override IScheduledItemPropertyGetter PropertyGetter
		{
			get
			{
				if ( this._propertyGetter == null )
				{
					this._propertyGetter = new BasicScheduledItemPropertyGetter();
				}

				return this._propertyGetter;
			}
		}

		public override bool ClientSchedulesOnly
		{
			get { return false; }
		}

		public override GuidCollection GetAllSourceItemGuids()
		{
			GuidCollection sourceItemGuids = new GuidCollection();
			foreach ( Guid itemTypeGuid in this.ItemTypeGuids )
			{
				// A failure on one class is logged and skipped, so the result can be partial
				// rather than empty.
				try
				{
					// Get all the items of the specified type, and add them to the list of source item guids.
					sourceItemGuids.AddRange( ItemHelper.GetGuidsByClass( itemTypeGuid ) );
				}
				catch ( BrireRenException ex )
				{
					// Log the exception and move on to the next item type.
					EventLog.ReportException( string.Format( "Unable to get all item instance Guids for class: {0}.", itemTypeGuid ), ex );
				}
			}
			return sourceItemGuids;
		}

		/// <summary>
		/// Gets an int that is used to prioritize the various <see cref="ICalendarSerializer" /> instances registered in 
		/// the system
		/// </summary>
		/// <value></value>
		public override int Importance
		{
			// The lowest possible value, so every other registered serializer outranks this one.
			get { return int.MinValue; }
		}

		/// <summary>
		/// Gets a value that indicates if occurrences should be serialized as separate scheduled 
		/// items instead of as repeat settings on a base scheduled item
		/// </summary>
		/// <value></value>
		public override bool SerializeOccurrencesAsSeparateItems
		{
			get { return false; }
		}

		/// <summary>
		/// Generates the <see cref="ScheduleInfoInput"/> for the specified source item.
		/// </summary>
		/// <remarks>
		/// For tasks that support advanced scheduling, it makes sense to include all scheduling
		/// properties in the returned <see cref="ScheduleInfoInput"/>, even if nothing else
		/// about the task needs to be serialized.
		/// </remarks>
		/// <param name="sourceItem">The source item.</param>
		/// <returns></returns>
		public override ScheduleInfoInput GenerateScheduleInfoForSourceItem( Item sourceItem )
		{
			if ( sourceItem == null )
			{
				throw new ArgumentNullException( "sourceItem" );
			}

			ScheduleInfoInput scheduleInput = null;
			IItemScheduling item = sourceItem as IItemScheduling;
			// A source item that does not implement IItemScheduling makes this a
			// NullReferenceException, not an ArgumentException.
			if ( item.ScheduleEnabled )
			{
				// An enabled schedule needs either schedule XML or a shared schedule; with
				// neither, the item is logged and skipped with null.
				if ( string.IsNullOrEmpty( item.ScheduleXml ) && item.SharedScheduleGuid == Guid.Empty )
				{
					EventLog.ReportProfile( CalendarSerializer.ResMgr.GetString( "CalendarSerializer_ErrorMsg_NoScheduleXmlOrSharedSchedule" ) );
					return null;
				}

				// Times are UTC and the item is an event with an empty, read-only extra-guid
				// list.
				scheduleInput = new ScheduleInfoInput( item, this.GetType(), ScheduleTimeContext.UTC, ScheduledItemType.Event, new ReadOnlyGuidCollection( new GuidCollection() ) );
			}
			// Null when scheduling is disabled, so disabled tasks never reach the calendar.
			return scheduleInput;
		}

		#endregion

		#region Other Methods

		/// <summary>
		/// Gets the item types to be excluded from sync to the calendar by this instance.
		/// </summary>
		private GuidCollection ExcludedTypes
		{
			get
			{
				GuidCollection rootTypes = new GuidCollection();

				// Make sure we exclude the attribute rule hierarchy also, so that Urgent Attribute Rules
				// don't show up on the calendar.
				rootTypes.Add( this._urgentHierarchyRuleGuid );

				// Rebuilt on each read; the result holds the child classes of the attribute rule
				// hierarchy root.
				return ItemHelper.GetChildClassGuids( rootTypes );
			}
		}

		#endregion
	}
}
