using System;
using System.Text;
using System.Xml;
using System.Resources;

using Brareza.Common;
using Brareza.NS.ContextManagement;
using Brareza.NS.ItemManagement;
using Brareza.NS.Logging;
using Brareza.NS.Scheduling;
using Brareza.NS.UI.Calendar.Store;
using Brareza.NS.Utilities;

namespace Brareza.NS.UI.Calendar.Importing
{
	/// <summary>
	/// This custom item class is responsible for storing the information for the Serializer item. The Serializer 
	/// serializes information out of other BrireRen items and into the Calendar Store.
	/// </summary>
	[System.Runtime.InteropServices.Guid( "59E446F9-C7F1-4FB1-8F5C-3D8379C807B1" )]
	public abstract class CalendarSerializer : ManagementItem, ICalendarSerializer
	{
        #region Protected Attributes

        /// <summary>
        /// Gets the ResourceManager for this class.
        /// </summary>
        protected static BrarezaResourceManager ResMgr
        {
            get { return _rm; }
        }

		#endregion

		#region Public Methods
		/// <summary>
		/// This method will remove all of the items of your type from the Calendar Store.
		/// </summary>
		public void RemoveAllOfThisTypeFromStore()
		{
			CalendarStore retStore = CalendarStore.GetInstance();
			// This removes every scheduled item and occurrence recorded under this serializer's
			// runtime type, so each subclass clears only its own entries.
			retStore.DeleteAllScheduledItemsAndOccurrencesForImporter(GetType());
        }

        /// <summary>
        /// This method is intended to be called during an import, or anytime else it is necessary 
        /// to calculate a schedule for just one source item and save it to the Calendar store.
        /// This method will also take care of updating relations to parents and children.
        /// </summary>
        /// <param name="sourceItem"></param>
        public void UpdateSingleItem(Item sourceItem)
        {
            UpdateSingleItem(sourceItem, new OccurrenceGenerationSettings(), false);
        }

        private void UpdateSingleItem(Item sourceItem, OccurrenceGenerationSettings settings, bool failOnError)
        {
            if (sourceItem == null)
                throw new ArgumentNullException("sourceItem");

            // Every failure past the null check is logged by the outer catch; with failOnError it
            // is passed on to the caller instead.
            try
            {
                EventLog.ReportVerbose(
                    string.Format(ResMgr.GetString("CalendarSerializer_SerializingItem"),
                        ScheduledItemTypeName, sourceItem.Guid));

                // check for hidden command scripts not to be serialized for the calendar
                if (IsScheduledItemHidden(sourceItem))
                {
                    EventLog.ReportVerbose("Item: " + sourceItem.Guid + " is hidden, so it will not be serialized to the Calendar store.");
                    // hidden items were not serialized to the Calendar store. Just exit from here, which
                    // will leave them in their original unserialized state.
                    return;
                }

                ScheduleInfoInput scheduleInfo = null;
                try
                {
                    // If schedule extraction fails, the store is left unchanged for this item and
                    // the error is only logged, or passed on with failOnError.
                    scheduleInfo = GenerateScheduleInfoForSourceItem(sourceItem);
                }
                catch (Exception x)
                {
                    if (failOnError)
                        throw;
                    EventLog.ReportException(
                        string.Format(ResMgr.GetString("CalendarSerializer_ErrorMsg_FailedToExtractScheduleInfo"),
                        ScheduledItemTypeName, sourceItem.Guid), x);
                    return;
                }
				
				CalendarStore calendarStore = CalendarStore.GetInstance();
                if (scheduleInfo != null)
                {
                    // The upsert, the relation reset and the parent link run in one transaction; a
                    // failure in any step rolls back all three.
                    using (DatabaseContext context = DatabaseContext.GetContext(true))
                    {
                        // insert or update the "parent" item for this source item
                        try
                        {
                            calendarStore.InsertOrUpdateScheduledItem(scheduleInfo, settings);
                        }
                        catch (Exception x)
                        {
                            context.Rollback();
                            throw new Exceptions.BrireRenException(
                                string.Format("Unable to insert scheduled item info."), x);
                        }
                        // break all current relations where this item is a "child".
                        // this effectively deletes them for now. These relations will also be
                        // overwritten or deleted below (thus recreated or not, respectively),
                        // depending on if this item
                        // has a parent, because this function is splitting multiple occurrences
                        // together based on their source item. It breaks all the children, so that 
                        // the BuildScheduledItemAndOccurrences.sql sproc won't see any orphan children 
                        // and create a new scheduled item "parent" for them. We will tell it 
                        // about their new relations here.
                        try
                        {
                            // Relations where this item is the child are cleared first, so only
                            // the parent named in scheduleInfo (if any) remains afterwards.
                            calendarStore.BreakRelationsToChild(scheduleInfo.SourceItemGuid);
                        }
                        catch (Exception x)
                        {
                            context.Rollback();
                            throw new Exceptions.BrireRenException(
                                string.Format("Unable to break scheduled item relations where " +
                                "{0} is a child.", scheduleInfo.SourceItemGuid), x);
                        }
                        // link to the parent, if one is specified in the ScheduleInfo
                        if (scheduleInfo.ParentGuid != Guid.Empty)
                        {
                            try
                            {
                                calendarStore.RelateScheduledItems(scheduleInfo.ParentGuid, scheduleInfo.SourceItemGuid);
                            }
                            catch (Exception x)
                            {
                                context.Rollback();
                                throw new Exceptions.BrireRenException(
                                    string.Format("Unable to insert scheduled item parent-child info."), x);
                            }
                        }
                        // mark the transaction complete if we've gotten this far without an exception being thrown
                        context.Commit();
                        return;
                    }
                }
                else
                {
                    EventLog.ReportVerbose(
                        string.Format(ResMgr.GetString("CalendarSerializer_ErrorMsg_ScheduleInfoNull"),
                        this.GetType().Name, sourceItem.Guid));
                    // A null schedule means the item no longer produces entries, so any existing
                    // entries for it are deleted instead of updated.
                    DeleteSingleItem(sourceItem.Guid);
                    return;
                }
            }
            catch (Exception x)
            {
                if (failOnError)
                    throw;
                EventLog.ReportException("Unable to save schedule information for Item: " + sourceItem.Guid +
                    " to the Calendar.", x);
            }
        }

        /// <summary>
        /// This method is intended to remove a single source item from the Calendar
        /// </summary>
        /// <param name="sourceItemGuid"></param>
		public void DeleteSingleItem( Guid sourceItemGuid )
		{
			// Deleting through the store lets the stored procedure clean up child references, so
			// child relations need no separate handling here.
			CalendarStore calendarStore = CalendarStore.GetInstance();
			// just call the sproc for this. The only right way to do this is to
			// delete the item and let the sproc handle cleaning up any potential
			// child item references (for which no appropriate parent was found and
			// updated when it was deleted).
			calendarStore.DeleteScheduledItemAndOccurrences( sourceItemGuid );
		}

		/// <summary>
		/// This method will cycle through all items of the corresponding type and regenerate 
		/// all of their scheduled occurrences. All other scheduled items of the same type
		/// will be first deleted from the Calendar Store.
		/// </summary>
		public void UpdateAll()
		{
            UpdateAll( false, new OccurrenceGenerationSettings() );
		}

		/// <param name="failOnError">If true, a thrown exception will cause processing to stop.
		/// If false, errors induced by individual item serializations will be logged, but will
		/// not bring the entire export to a halt.</param>
		public void UpdateAll( bool failOnError )
		{
			UpdateAll( failOnError, new OccurrenceGenerationSettings() );
		}

        /// <summary>
        /// All of this type's entries are removed first, so the store ends up holding only items
        /// rebuilt in this pass, even if some fail.
        /// </summary>
        public void UpdateAll( bool failOnError, OccurrenceGenerationSettings settings )
		{
			// before we do anything, log a message
            EventLog.ReportInfo(
                string.Format(ResMgr.GetString("CalendarSerializer_BeginningUpdateAll"), ScheduledItemTypeName));

            RemoveAllOfThisTypeFromStore();

			GuidCollection sourceItemGuids = GetAllSourceItemGuids();

			CalendarStore calendarStore = CalendarStore.GetInstance();

			foreach( Guid sourceItemGuid in sourceItemGuids )
			{
				IItem itemToImport = Item.GetItem( sourceItemGuid );

				// currently, serializers only support serializing Items. 
				Item itm = ( itemToImport as Item );
				// Only concrete Item instances can be serialized; a null or other IItem is
				// reported as a cast failure.
				if( itm != null )
				{
					try
					{
						UpdateSingleItem(itm, settings, failOnError);
					}
					catch( Exception x )
					{
                        // With failOnError false, one bad item is logged and the loop moves on to
                        // the next item.
                        if (failOnError)
							throw;
                        EventLog.ReportException(
                            string.Format(ResMgr.GetString("CalendarSerializer_FailedToSerializeItem"), itm.Guid), x);
                    }
				}
				else
				{
					string msg = string.Format(
						"Unable to cast an {0} instance (\"{1}\", {2}) to the {3} type.",
						typeof( IItem ).FullName,
						itemToImport != null ? itemToImport.Name : null, 
						sourceItemGuid, 
						typeof( Item ).FullName 
						);
					if( failOnError == true )
						throw new Exceptions.BrireRenException( msg );
					else
						EventLog.ReportWarning( msg + ". " + Environment.StackTrace );
				}
			}

            EventLog.ReportInfo("Completed update of all scheduled items handled by the " +
                GetType().FullName + " calendar serializer.");
		}

		/// <summary>
		/// Returns true if the source item is marked as hidden and therefore should not be
		/// serialized to the Calendar store.
		/// </summary>
		/// <param name="sourceItem"></param>
		/// <returns></returns>
		public virtual bool IsScheduledItemHidden(IItem sourceItem)
		{
			if (sourceItem == null)
				throw new ArgumentNullException("sourceItem");

			// The item is hidden only when the Hidden bit is set in its attribute flags.
			return (sourceItem.ItemAttributes & ItemAttributes.Hidden) == ItemAttributes.Hidden;
		}
		#endregion

		#region CTor
		/// <summary>
		/// Empty constructor. No set up required.
		/// </summary>
        protected CalendarSerializer() {}
		#endregion

        #region Protected Overridden Methods

        /// <summary>
        /// We will use this event to invalidate the serializer cache so
        /// that the serializers check defaultCalendarSerializers.xml for
        /// new serializers added just through the import without 
        /// recompiling a DLL.
        /// </summary>
        /// <param name="itemNode"></param>
        protected override void OnPostImport(XmlNode itemNode)
        {
            base.OnPostImport(itemNode);
            // The cache is cleared after import so that serializers added through an import are
            // picked up without rebuilding the assembly.
            CalendarSerializerFactory.InvalidateSerializerCache();
        }

        #endregion

        #region Protected Attributes

        // Private Data

        // Here we intentionally use CalendarStrings within CalendarSerializers. By design, the reusable
        // concepts here are meant to be able to be used "outside" the Calendar - this one class is in the middle 
        // of both of those worlds; it "moves data" in and out of the Calendar, so it makes sense to stick to the Calendar
        // context here.
        private static BrarezaResourceManager _rm = new BrarezaResourceManager(typeof(CalendarStrings));

        #endregion

        #region Protected Methods

        /// <summary>
        /// This method is intended to make a simple hook that takes care of handling
        /// all ItemRelationsSerialized events.
        /// </summary>
        /// <param name="parentGuid"></param>
        /// <param name="childGuid"></param>
        protected void NotifyScheduledItemRelationship(Guid parentGuid, Guid childGuid)
        {
            // This only records the relation; it runs outside any transaction opened by
            // UpdateSingleItem.
            CalendarStore calendarStore = CalendarStore.GetInstance();
            calendarStore.RelateScheduledItems(parentGuid, childGuid);
        }

        #endregion

        #region Public Constants

        /// <summary>
        /// Use this constant anywhere when you need to "find" the correct CalendarSerializer. Otherwise,
        /// like other NS management items, you would need to use GetItem, which is not possible given our odd-ball requirement
        /// that we don't want just one is allowed to be created.
        /// </summary>
        [Obsolete("This is redundant. Use 'typeof(CalendarSerializer).GUID' instead.")]
        public static Guid CalendarSerializerGuid
        {
            // This returns the same value as the class's Guid attribute; both must be kept
            // identical.
            get { return new Guid("59E446F9-C7F1-4FB1-8F5C-3D8379C807B1"); }
        }

        #endregion

        #region ICalendarSerializer Members

        /// <summary>
        /// A List of Guids of all the item types that this serializer will be retrieving. After the serializer
        /// is instantiated, this.ItemTypeGuids.Match( sourceItem.ItemManagementProperties.GetItemClasses() ) 
        /// should return true.
        /// </summary>
        public abstract GuidCollection ItemTypeGuids { get; }

        /// <summary>
        /// Intended to be used as a text label in the User interface.
        /// </summary>
        public abstract string ImportedItemGroupDisplayName { get; }

        /// <summary>
        /// Intended to be used as a text label in the User interface.
        /// This field should be a plural version of ImportedItemGroupDisplayName.
        /// </summary>
        public abstract string ImportedItemGroupDisplayNamePlural { get; }

        /// <summary>
        /// Between one and ten inclusively indicating priority.  10 is highest priority, 
        /// 1 is lowest.  Serializers are invoked in order of priority.
        /// </summary>
        public abstract int Importance { get; }

        /// <summary>
        /// This field should be the same for any given ScheduledItem  generated 
        /// by this serializer. All ScheduledItems of the same type should 
        /// have the same ScheduledItemTypeName. This data will be used for 
        /// querying schedules, much in the same way Classes are broken down for Items.
        /// </summary>
        public abstract string ScheduledItemTypeName { get; }

        /// <summary>
        /// Should the scheduled type prefix be shown in the UI?  It might be prefered to simply
        /// show a generic word such as "Alert" or "Task", in which case this property would return false.
        /// </summary>
        public abstract bool ShowTypeNamePrefixInUI { get; }

        /// <summary>
        /// Should return the Html color code indicating the default color that items serialized by
        /// this serializer should receive.  This value will be set as the default most of the time,
        /// though users can change colors manually.  When a new color needs to be added,
        /// the admin can run a checker which will assign a new random color to any scheduled item
        /// whose color was not set manually.
        /// </summary>
        public abstract string HtmlColorCode { get; }

        /// <summary>
        /// If this property is true, the calendar will serialize all occurrences within a particular
        /// date range and with their frequency and intervals set to a particular setting.  If this property
        /// is false, a single ScheduledItem occurrence will be created for each InstanceData object returned
        /// from the GenerateScheduleInfoForSourceItem function.
        /// </summary>
        /// <remarks>
        /// Note to implementers: This should be false unless you're specifically trying to "serialize occurrences" 
        /// as opposed to what we're trying to do here, which is to serialize "things" which have a schedule.
        /// </remarks>
        public abstract bool SerializeOccurrencesAsSeparateItems { get; }

        /// <summary>
        /// This property is required in order to fill in columns in the database that may or may share
        /// data with other serializers.  Returns a IScheduledItemPropertyGetter object that contains
        /// all the necessary information.
        /// </summary>
        public abstract IScheduledItemPropertyGetter PropertyGetter { get; }

        /// <summary>
        /// If this is true, all scheduled items from this serializer will be considered to be client schedules.
        /// This means that they will be ignored if ComputerTargeted = false
        /// </summary>
        public abstract bool ClientSchedulesOnly { get; }

        /// <summary>
        /// Implement this method to return a GuidCollection of Guids that referred to all "source items" that are used
        /// to create ScheduledItems with this serializer.
        /// </summary>
        /// <returns></returns>
        public abstract GuidCollection GetAllSourceItemGuids();


        /// <summary>
        /// This method should be overridden to extract the proper ScheduleInfo (that is, the start/end time and the
        /// trigger) from the item node for the given item types called in ItemTypesToTrack.
        /// </summary>
        /// <param name="sourceItem">The item being saved (after update or creation).</param>
        /// <returns></returns>
        /// <remarks>
        /// <para>To mark something as a hidden item, mark its storage type as hidden (for an example, see TchInventoryScriptSerializer ).</para>
        /// </remarks>
        public abstract ScheduleInfoInput GenerateScheduleInfoForSourceItem(Item sourceItem);

        #endregion
    }
}
