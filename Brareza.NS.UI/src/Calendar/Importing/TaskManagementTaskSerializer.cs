using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.InteropServices;
using Brareza.Common;
using Brareza.NS;
using Brareza.NS.Exceptions;
using Brareza.NS.ItemManagement;
using Brareza.NS.Logging;
using Brareza.NS.StandardItems;
using Brareza.NS.StandardItems.Targeting;
using Brareza.NS.Scheduling;
using Brareza.Resource;

namespace Brareza.NS.UI.Calendar.Importing
{
	/// <summary>
	/// Serializer for instances of "vTaskSchedule".
	/// </summary>
	[Guid("8DE3E5B8-4D50-4d0d-A823-AF676DAE5439")]
	public class TaskManagementTaskSerializer : CalendarSerializer
	{
		/// <summary>
		/// The only vTaskSchedule instance type. Each task schedule must run on exactly one defined task.
		/// </summary>
		public override GuidCollection ItemTypeGuids
		{
			get
			{
				// The returned collection is always built fresh, so a caller that modifies it
				// leaves this property and later calls unchanged.
				return new GuidCollection() { new Guid( "2C8D08C3-A9BA-4E39-A6EA-08701FBA4A6E" ) };
			}
		}


		/// <summary>
		/// Used to specify the singular name of the item type. Is used by the serialization framework to provide serializer execution
		/// messages.
		/// </summary>
		public override string ImportedItemGroupDisplayName
		{
			get
			{
				return CalendarSerializer.ResMgr.GetString("Serializers_TaskManagementTask_ImportedItemGroupDisplayName");
			}
		}


		/// <summary>
		/// Used to specify the plural name of the item type. Is used by the serialization framework to provide serializer execution
		/// messages.
		/// </summary>
		public override string ImportedItemGroupDisplayNamePlural
		{
			get
			{
				return CalendarSerializer.ResMgr.GetString("Serializers_TaskManagementTask_ImportedItemGroupDisplayNamePlural");
			}
		}


		/// <summary>
		/// Importance values are used to determine serializer execution order. Lowest to highest.
		/// </summary>
		public override int Importance
		{
			get
			{
				// Lowest runs first, so this value places the serializer near the end of the
				// serializer order.
				return Int32.MaxValue - 100;
			}
		}


		/// <summary>
		/// Task schedules must always at all times be represented as a single item in Calendar.
		/// </summary>
		public override bool SerializeOccurrencesAsSeparateItems
		{
			get
			{
				return false;
			}
		}


		/// <summary>
		/// The prefix used when displaying the names of task schedules.
		/// </summary>
		public override string ScheduledItemTypeName
		{
			get
			{
				return CalendarSerializer.ResMgr.GetString("Serializers_TaskManagementTask_ScheduledItemNamePrefix");
			}
		}


		/// <summary>
		/// Because ScheduleItemTypeName is a prefix for strings returned by GetName()
		/// this should be true.
		/// </summary>
		public override bool ShowTypeNamePrefixInUI
		{
			get
			{
				return true;
			}
		}


		/// <summary>
		/// This is a hard coded hex value, similar to "#FF00FF", that identifies the color in Calendar
		/// that should be used when representing an instance of this schedule in the monthly, weekly,
		/// and daily views. This must start with a '#' character.
		/// </summary>
		public override string HtmlColorCode
		{
			get
			{
				return "#ffffff";
			}
		}


		private IScheduledItemPropertyGetter _propertyGetter;
		/// <summary>
		/// See <see cref="IScheduledItemPropertyGetter"/>
		/// </summary>
		public override IScheduledItemPropertyGetter PropertyGetter
		{
			get
			{
				// The getter is created on first use and reused after that; the check is not
				// locked.
				if ( _propertyGetter == null )
				{
					_propertyGetter = new TaskSchedulePropertyGetter();
				}

				return _propertyGetter;
			}
		}


		/// <summary>
		/// Is false because for the most part task schedules can be executed from both the client and the server.
		/// </summary>
		public override bool ClientSchedulesOnly
		{
			get
			{
				return false;
			}
		}


		/// <summary>
		/// This is the only method that must be overriden for the serializer to work. Retrieves
		/// all possible Guids of items that define schedules that could be converted to calendar data.
		/// </summary>
		/// <returns>A strongly typed GuidCollection of <see cref="Guid"/> instances.</returns>
		public override GuidCollection GetAllSourceItemGuids()
		{
			// Index 0 is valid because ItemTypeGuids always returns exactly one Guid.
			return ItemHelper.GetGuidsByClass(ItemTypeGuids[0]);
		}


		/// <summary>
		/// This method is called for every guid returned from GetAllSourceItemGuids().
		/// </summary>
		/// <param name="sourceItem">The <see cref="Item"/> instance to convert to a schedule.</param>
		/// <exception cref="ArgumentNullException">sourceItem is null.</exception>
		/// <exception cref="ArgumentException">sourceItem does not implement <see cref="IItemScheduling"/>.</exception>
		/// <exception cref="BrireRenException">sourceItem schedule XML data could not be parsed.</exception>
		public override ScheduleInfoInput GenerateScheduleInfoForSourceItem( Item sourceItem )
		{
			// Validate sourceItem
			if ( sourceItem == null ) throw new ArgumentNullException( "sourceItem" );

			IItemScheduling taskSchedule = null;
			try
			{
				// A direct cast is used so that a wrong item type surfaces as
				// InvalidCastException, which is rethrown below as an ArgumentException naming the
				// item.
				taskSchedule = (IItemScheduling)sourceItem;
			}
			catch( InvalidCastException ice )
			{
				throw new ArgumentException( string.Format( "Item: {0} does not implement IItemScheduling", sourceItem.Guid ), "sourceItem", ice );
			}

			// Because live schedules are generally in the NameSpace database schedule xml could
			// be GUID-based with the master part stored as a separate item, or vise versa. This
			// is why we have the somewhat unusual calls to ScheduleEnabled, ScheduleXml, and
			// SharedScheduleGuid when getting the schedule xml for a schedule object.


			// Is this schedule object actually enabled? If not, skip it and return null.
			if ( taskSchedule.ScheduleEnabled == false ) return null;

			// The task that this schedule runs must be a server task.
			const string serverTaskTypeName = "Brareza.TaskManagement.ServerTasks.BaseServerTask";

			// A null result, returned when TaskToRunGuid is empty, means the schedule is
			// skipped.
			IItem taskToRun = GetTaskToRunItemForTaskSchedule( sourceItem );
			if ( taskToRun == null ) return null;
			Type taskToRunType = taskToRun.GetType();

			try
			{
				// Only the exception matters here; the returned Type is discarded.
				GetNamedTypeFromTypeObject( serverTaskTypeName, taskToRunType );
			}
			catch ( ArgumentException ae )
			{
				throw new ArgumentException( string.Format( "Item: {0} does not inherit from the {1} type, and so cannot be processed. This is a bug.", taskToRun, serverTaskTypeName ), "sourceItem", ae );
			}

			// Figure out the CalendarSchedule that represents the time that the schedule
			// task should occur.
			string scheduleXml = taskSchedule.ScheduleXml;

			if ( scheduleXml == null )
			{
				// FromScheduleXml is always given a non-null string.
				scheduleXml = string.Empty;
			}

			Guid scheduleGuid = taskSchedule.SharedScheduleGuid;
			CalendarSchedule calendarSchedule = null;

			// Is this a non-shared schedule?
			if ( scheduleGuid == Guid.Empty )
			{
				// For a shared schedule calendarSchedule stays null and is passed on as null in
				// the ScheduleInfoInput.
				calendarSchedule = CalendarSchedule.FromScheduleXml( scheduleXml );
			}

			// Figure out the user resources and resource targets that the schedule
			// task applies to.
			ReadOnlyGuidCollection assignedResourceGuids =
			    new ReadOnlyGuidCollection( GetResourceGuidsFromTaskSchedule( taskSchedule ) );

			GuidCollection specifiedResourceGuids = new GuidCollection();
			GuidCollection specifiedResourceTargetGuids = new GuidCollection();

			// A Guid that is neither a ResourceItem nor a ResourceTarget is dropped without a
			// warning.
			foreach ( Guid assignedGuid in assignedResourceGuids )
			{
				if ( ItemHelper.IsItemInstanceOfClass( assignedGuid, typeof(ResourceItem).GUID ) )
				{
					specifiedResourceGuids.Add( assignedGuid );
				}
				else if ( ItemHelper.IsItemInstanceOfClass( assignedGuid, typeof(ResourceTarget).GUID ) )
				{
					specifiedResourceTargetGuids.Add( assignedGuid );
				}
			}

			// If all of this data is good, and we are not a client task
			// then save the calendar schedule to the calendar database.
			// Otherwise client tasks with zero resources and zero resource
			// targets would be added to Calendar and would always try to
			// schedule every resource in the database to execute the client task.
			if ( specifiedResourceGuids.Count > 0 || specifiedResourceTargetGuids.Count > 0 || this.IsTaskAClientTask( taskToRun ) == false )
			{
				return new ScheduleInfoInput(
				    sourceItem,
				    GetType(),
				    calendarSchedule,
				    ScheduleTimeContext.UTC,
				    ScheduledItemType.Event,
				    new ReadOnlyGuidCollection( specifiedResourceGuids ),
				    new ReadOnlyGuidCollection( specifiedResourceTargetGuids ) );
			}
			// else warn about it being inconsistent
			EventLog.ReportWarning( string.Format( "A client task schedule ({0}) was saved with no resources or resource targets assigned. It has not been saved to the Calendar.", sourceItem.Guid ) );

			// Callers must treat null as "skip this item"; the disabled-schedule case above also
			// returns null.
			return null;
		}


		/// <summary>
		/// Reads the assigned resources from the input parameter values of a "vTaskSchedule" item.
		/// </summary>
		/// <param name="taskScheduleItem">The "vTaskSchedule" schedule instance.</param>
		/// <returns>The Guids of the assigned resources; empty if none are assigned.</returns>
		private static GuidCollection GetResourceGuidsFromTaskSchedule( IItemScheduling taskScheduleItem )
		{
			if ( taskScheduleItem == null ) throw new ArgumentNullException( "taskScheduleItem" );

			const string propertyName = "TaskInputParameterValues";

			IItem scheduleItem = (IItem)taskScheduleItem;

			// The property is read by reflection, and the item must derive from the TaskSchedule
			// type named here or an BrireRenException is thrown.
			object parameterValuesObject = GetPropertyValueForTypeSpecificItem( scheduleItem, "Brareza.TaskManagement.UI.TaskSchedule", propertyName );

			// A null here also covers failures that GetPropertyValueForTypeSpecificItem only
			// logged, so every read failure ends up as an BrireRenException.
			if ( parameterValuesObject == null )
			{
				throw new BrireRenException( String.Format( "Could not obtain property value for {0} from Item: {1}.", propertyName, scheduleItem.Guid ) );
			}

			Dictionary<string, object> parameterValues = null;
			try
			{
				parameterValues = (Dictionary<string, object>)parameterValuesObject;
			}
			catch ( InvalidCastException ice )
			{
				throw new BrireRenException( String.Format( "Could not cast TaskInputParameterValues property for {0} to a Dictionary<string, object>.", scheduleItem.Guid ), ice );
			}

			GuidCollection resourceGuids = null;

			// A missing key and a null value both give an empty collection, so an empty result
			// means no resources are assigned.
			if ( parameterValues.ContainsKey( "@AssignedResources" ) )
			{
				object assignedResources = parameterValues["@AssignedResources"];

				if ( assignedResources == null )
				{
					resourceGuids = new GuidCollection();
				}
				else
				{
					try
					{
						resourceGuids = (GuidCollection)assignedResources;
					}
					catch ( InvalidCastException ice )
					{
						throw new BrireRenException( String.Format( "Could not cast the \"@AssignedResources\" property of Item: {0} to a GuidCollection.", taskScheduleItem ), ice );
					}
				}
			}
			else
			{
				resourceGuids = new GuidCollection();
			}

			return resourceGuids;
		}


		/// <summary>
		/// Reads the value of a named property from an item that must be an instance of the type specified.
		/// </summary>
		/// <param name="item">The item to read the property from.</param>
		/// <param name="typeFullName">FullName of the type the item must inherit from.</param>
		/// <param name="propertyName">Name of the property to read.</param>
		/// <returns>The property value, or null if it could not be read.</returns>
		private static object GetPropertyValueForTypeSpecificItem( IItem item, string typeFullName, string propertyName )
		{
			if ( item == null ) throw new ArgumentNullException( "item" );
			if ( typeFullName == null ) throw new ArgumentNullException( "typeFullName" );
			if ( propertyName == null ) throw new ArgumentNullException( "propertyName" );
			if ( typeFullName == string.Empty ) throw new ArgumentException( "typeFullName" );
			if ( propertyName == string.Empty ) throw new ArgumentException( "propertyName" );

			if ( !IsObjectInstanceOfType( item, typeFullName ) )
			{
				throw new BrireRenException( String.Format( "Item: {0} is not a {1} item.", item.Guid, typeFullName ) );
			}

			Type itemType = item.GetType();
			PropertyInfo propInfo = null;

			try
			{
				// GetProperty throws AmbiguousMatchException when more than one property has this
				// name; the exception is logged and the code falls through to the null check
				// below.
				propInfo = itemType.GetProperty( propertyName );
			}
			catch ( Exception e )
			{
				EventLog.ReportException( String.Format( "Could not obtain PropertyInfo for {0} property on Item: {1}.", propertyName, item.Guid ), e );
			}

			if ( propInfo == null )
			{
				EventLog.ReportError( String.Format( "Could not obtain PropertyInfo for {0} property on Item: {1}.", propertyName, item.Guid ) );
				return null;
			}

			object propertyValue = null;

			try
			{
				// A getter that throws is logged, not rethrown, and null is returned, the same as
				// when the property is missing.
				propertyValue = propInfo.GetValue( item, null );
			}
			catch ( Exception e )
			{
				EventLog.ReportException( String.Format( "Could not obtain property value for {0} property on Item: {1}.", propertyName, item.Guid ), e );
			}

			return propertyValue;
		}


		/// <summary>
		/// Returns the underlying <see cref="IItem"/> instance that the <see cref="IItemScheduling"/> instance points to. The
		/// <see cref="IItemScheduling"/> item is a "vTaskSchedule" item instance, which contains the schedule for running an underlying
		/// task. This method returns the underlying AcideTaskVersion item that is tied to the schedule.
		/// </summary>
		/// <param name="taskSchedule">The "vTaskSchedule" schedule instance.</param>
		/// <returns>Returns an itemBase of "AcideTaskVersion" type.</returns>
		internal static IItem GetTaskToRunItemForTaskSchedule( IItem taskSchedule )
		{
			if ( taskSchedule == null ) throw new ArgumentNullException( "taskScheduleItem" );

			const string propertyName = "TaskToRunGuid";

			object taskToRunGuid = GetPropertyValueForTypeSpecificItem( taskSchedule, "Brareza.TaskManagement.UI.TaskSchedule", propertyName );

			if ( taskToRunGuid == null )
			{
				throw new BrireRenException( String.Format( "Could not obtain property value for {0} from Item: {1}.", propertyName, taskSchedule.Guid ) );
			}

			// Throws ArgumentException when the value is not a TaskVersionGuid.
			Guid taskToRunItemGuid = GetGuidFromTaskVersionGuidUsingReflection( taskToRunGuid );

			if ( taskToRunItemGuid == Guid.Empty )
			{
				// A warning is logged and null returned instead of throwing, so every caller must
				// handle a null item.
				EventLog.ReportWarning( String.Format( "TaskSchedule object: {0} had its TaskToRunGuid set to an empty Guid. The TaskSchedule could therefore not be processed.", taskSchedule ) );

				return null;
			}

			return Item.GetItem( taskToRunItemGuid );
		}


		/// <summary>
		/// Recursively checks all of the base types of the type of the instance until the fullname
		/// of one of the types matches the string specified.
		/// </summary>
		/// <param name="searchType">FullName of a specific Type that is used in the iteration.</param>
		/// <param name="typeObj">The Type instance to start the iteration from.</param>
		/// <returns>The Type object representation of the type that matches the FullName specified.</returns>
		/// <exception cref="ArgumentException">throws an ArgumentException if the typeObj instance supplied does not inherit from the Type specified.</exception>
		private Type GetNamedTypeFromTypeObject( string searchType, Type typeObj )
		{
			Type itemType = typeObj;
			// Types are matched by FullName rather than by Type identity. A Type from another
			// assembly with the same FullName also matches.
			while ( itemType.FullName != searchType )
			{
				// Keep moving up the type hierarchy.
				itemType = itemType.BaseType;

				// The check runs only after moving up a level, so it never tests the starting type
				// and never tests System.Object by name.
				if ( itemType == typeof(object) )
				{
					throw new ArgumentException( String.Format( "Type object does not inherit from {0}.", searchType ) );
				}
			}

			return itemType;
		}


		/// <summary>
		/// Exceptions are used for control flow here: a failed search counts as "not a client
		/// task".
		/// </summary>
		private bool IsTaskAClientTask( object taskObject )
		{
			try
			{
				GetNamedTypeFromTypeObject( "Brareza.TaskManagement.ClientTask.BaseClientTask", taskObject.GetType() );
			}
			catch ( ArgumentException )
			{
				return false;
			}
			return true;
		}

		private static bool IsObjectInstanceOfType( object obj, string testTypeFullName )
		{
			Type currentInstanceType = obj.GetType();
			// Like GetNamedTypeFromTypeObject, but it returns false rather than throwing.
			while ( currentInstanceType.FullName != testTypeFullName )
			{
				currentInstanceType = currentInstanceType.BaseType;

				// This condition only happens if we reach System.Object without finding a match.
				// It means the testTypeFullName parameter was never found.
				if ( currentInstanceType == typeof(object) )
				{
					return false;
				}
			}

			return true;
		}


		/// <summary>
		/// This method should only be used when obtaining a guid object that does not
		/// have a convenient way to query the property directly. Given a boxed Guid object instance, 
		/// this method will return the value of its Guid property.
		/// </summary>
		/// <param name="taskVersionGuidObject">An object instance of "Brareza.TaskManagement.Common.TaskVersionGuid"</param>
		/// <returns>The System.Guid value of the Guid property.</returns>
		private static Guid GetGuidFromTaskVersionGuidUsingReflection( object taskVersionGuidObject )
		{
			Type taskVersionGuidType = taskVersionGuidObject.GetType();

			if ( taskVersionGuidType.FullName != "Brareza.TaskManagement.Common.TaskVersionGuid" )
			{
				throw new ArgumentException( "Object is not an instance of Brareza.TaskManagement.Common.TaskVersionGuid.", "taskVersionGuidObject" );
			}

			Guid extractedGuid = Guid.Empty;

			try
			{
				PropertyInfo taskGuidPropInfo = taskVersionGuidType.GetProperty( "Guid" );
				// The unboxing cast throws when the property is not a Guid, and a missing property
				// gives a NullReferenceException; both are wrapped in an BrireRenException.
				extractedGuid = (Guid)taskGuidPropInfo.GetValue( taskVersionGuidObject, null );
			}
			catch ( Exception e )
			{
				throw new BrireRenException( "Error reading Guid property from TaskVersionGuid instance via reflection.", e );
			}

			return extractedGuid;
		}
	}


	/// <summary>
	/// Given a specific item (vTaskSchedule instance type), returns values for properties that represent schedules.
	/// </summary>
	internal class TaskSchedulePropertyGetter : IScheduledItemPropertyGetter
	{
		public string GetName( IItem sourceItem )
		{
			if ( sourceItem == null ) throw new ArgumentNullException( "sourceItem" );

			IItem taskVersion = TaskManagementTaskSerializer.GetTaskToRunItemForTaskSchedule( sourceItem );

			// Throws NullReferenceException when the schedule's TaskToRunGuid is empty, because
			// the helper then returns null.
			return taskVersion.Name;
		}


		public string GetDescription( IItem sourceItem )
		{
			IItem taskVersion = TaskManagementTaskSerializer.GetTaskToRunItemForTaskSchedule( sourceItem );

			return taskVersion.Description;
		}


		public string GetPresentationPageUrl( IItem sourceItem )
		{
			IItem taskVersion = TaskManagementTaskSerializer.GetTaskToRunItemForTaskSchedule( sourceItem );

			if ( taskVersion is IItemPresentation )
			{
				IItemPresentation taskVersionPresentation = (IItemPresentation)taskVersion;
				// An empty Hashtable means no extra URL parameters are passed.
				return taskVersionPresentation.GetUrl( new Hashtable() );
			}

			return string.Empty;
		}


		public string GetIconUrl( IItem sourceItem )
		{
			IItem taskVersion = TaskManagementTaskSerializer.GetTaskToRunItemForTaskSchedule( sourceItem );

			if ( taskVersion is IItemPresentation )
			{
				IItemPresentation taskVersionPresentation = (IItemPresentation)taskVersion;
				string retVal = taskVersionPresentation.GetTreeNodeImage( TreeNodeImage.Default );

				if ( retVal == null )
				{
					// Callers get an empty string rather than null when the task has no tree-node
					// image.
					retVal = string.Empty;
				}

				return retVal;
			}

			return string.Empty;
		}
	}
}
