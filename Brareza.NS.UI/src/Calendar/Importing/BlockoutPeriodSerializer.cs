using System;
using System.Xml;

using Brareza.Common;
using Brareza.NS.Exceptions;
using Brareza.NS.ItemManagement;
using Brareza.NS.Logging;
using Brareza.NS.Scheduling;
using Brareza.NS.Utilities;
using Brareza.NS.StandardItems.AgentSettings;

namespace Brareza.NS.UI.Calendar.Importing
{
	/// <summary>
	/// This serializer type is responsible for serializing out schedule information
	/// which illustrates the blackout periods for each client policy.
	/// </summary>
	[System.Runtime.InteropServices.Guid( "5CCCFE5D-F929-4802-9E7D-CF54D11E8C63" )]
    public class BlockoutPeriodSerializer : CalendarSerializer
	{
		#region CTor
		/// <summary>
		/// This class really does not need a constructor, since it is not persistent (per se)
		/// </summary>
		public BlockoutPeriodSerializer()
		{
		}
		#endregion

		#region ICalendarImporter Members

		/// <summary>
		/// The class we are serializing from into the calendar. Namely the ClientSettingsItem.
		/// </summary>
		public override GuidCollection ItemTypeGuids
		{
			get
			{
				// This single class Guid is also what GetAllSourceItemGuids queries, through index
				// 0.
				return new GuidCollection(new Guid("980da611-a927-40c2-ae97-331f7e88cb53"));
			}
		}

		/// <summary>
		/// The Display Name
		/// </summary>
		public override string ImportedItemGroupDisplayName
		{
			get
			{
                return ResMgr.GetString("Serializers_BlockoutPeriod_ImportedItemGroupDisplayName");
			}
		}
        
        /// <summary>
        /// The plural version of the Display Name
        /// </summary>
		public override string ImportedItemGroupDisplayNamePlural
		{
			get
			{
                return ResMgr.GetString("Serializers_BlockoutPeriod_ImportedItemGroupDisplayNamePlural");
			}
		}

		/// <summary>
		/// This should be made a priority of 10, since it is simple and will not interfere with
		/// any resources or actions that another item would have. The order that it imports in is of 
		/// little importance.
		/// </summary>
		public override int Importance
		{
			get
			{
				// This is the top of the 1 to 10 range, so this serializer is invoked with the
				// highest priority.
				return 10;
			}
		}

        /// <summary>
        /// blockops are all expanded
        /// </summary>
		public override bool SerializeOccurrencesAsSeparateItems
		{
			get { return true; }
		}

		/// <summary>
		/// All BlackoutScheduledItems must use the same name.
		/// </summary>
		public override string ScheduledItemTypeName
		{
			get
			{
                return ResMgr.GetString("Serializers_BlockoutPeriod_ScheduledItemNamePrefix");
            }
		}

		/// <summary>
		/// Blackout items should show the type name in the UI, otherwise the user will never
		/// know what it is referring to.
		/// </summary>
		public override bool ShowTypeNamePrefixInUI
		{
			get { return true; }
		}

		/// <summary>
		/// All blackout periods should be in red, since they are blackouts.
		/// </summary>
		public override string HtmlColorCode
		{
			get { return "red"; }
		}

		/// <summary>
		/// Simply pull all ClientConfigPolicies (the most direct type that GetItemXml found for
		/// this item)
		/// </summary>
		/// <returns></returns>
		public override GuidCollection GetAllSourceItemGuids()
		{
            return ItemHelper.GetGuidsByClass(ItemTypeGuids[0]);
		}

        private IScheduledItemPropertyGetter _propertyGetter;

        public override IScheduledItemPropertyGetter PropertyGetter
        {
            get
            {
                // The getter is created once on first use and then reused by this serializer
                // instance.
                if (_propertyGetter == null)
                    _propertyGetter = new BasicScheduledItemPropertyGetter();
                return _propertyGetter;
            }
        }

		/// <summary>
		/// Blockout periods are client schedules.
		/// </summary>
		public override bool ClientSchedulesOnly
		{
			get { return true; }
		}

		/// <summary>
		/// Builds the schedule information from the blockout periods of each client policy
		/// held by the ClientSettingsItem.
		/// </summary>
		/// <param name="sourceItem"></param>
		/// <returns></returns>
		public override ScheduleInfoInput GenerateScheduleInfoForSourceItem( Item sourceItem )
		{
            if (sourceItem == null)
                throw new ArgumentNullException("sourceItem");

			ClientSettingsItem theCPI = ( sourceItem as ClientSettingsItem );
			if( theCPI != null )
			{
                CalendarSchedule schedule = new CalendarSchedule();

                XmlDocument xDoc = new XmlDocument();
                try
                {
                    // Malformed exported XML is reported as an ArgumentException that carries the
                    // item's Guid.
                    xDoc.LoadXml(sourceItem.Export());
                }
                catch (XmlException x)
                {
                    throw new ArgumentException(
                        string.Format(ResMgr.GetString("CalendarSerializer_ErrorMsg_CouldNotLoadXmlForItem"),
                        sourceItem.Guid), x);
                }

                // Errors are caught per client policy, so one invalid policy is logged and skipped
                // while the other policies still add triggers.
                foreach( XmlNode cpNode in xDoc.SelectNodes( "item/clientPolicies/clientPolicy" ) )
				{
					try
                    {
                        string dataTransferXpathExpr = "communications/dataTransfer";
                        XmlNode dataTransferNode = cpNode.SelectSingleNode(dataTransferXpathExpr);
                        if (dataTransferNode == null)
                            throw new ArgumentException(string.Format(
                                ResMgr.GetString("CalendarSerializer_ErrorMsg_CouldNotLocateNodeOnXmlForItem"),
                                dataTransferXpathExpr, sourceItem.Guid));

						// load the data to determine a common time zone source
                        XmlNode useUTCNode = dataTransferNode.SelectSingleNode("blockoutUseUTC");
                        // This path is used only in error messages; the node itself is looked up
                        // relative to dataTransfer.
                        string useUTCXpathExpr = "item/clientPolicies/clientPolicy/communications/dataTransfer/blockoutUseUtc";
                        if (useUTCNode == null)
                            throw new ArgumentException(string.Format(
                                ResMgr.GetString("CalendarSerializer_ErrorMsg_CouldNotLocateNodeOnXmlForItem"),
                                useUTCXpathExpr, sourceItem.Guid));
                        else
                        {
                            if (useUTCNode.InnerText == null || useUTCNode.InnerText.Trim() == string.Empty)
                                throw new ArgumentException(
                                    string.Format(ResMgr.GetString("CalendarSerializer_ErrorMsg_NodeForItemHasNoValue"),
                                    useUTCXpathExpr, sourceItem.Guid));
                        }
                        // bool.Parse accepts only "true" or "false", ignoring case, so any other
                        // value fails this whole policy.
                        bool isUTC = bool.Parse(useUTCNode.InnerText.Trim());

						// "translate" the blackout settings into triggers
                        foreach( XmlNode blockoutNode in dataTransferNode.SelectNodes( "blockout" ) )
                        {
							Trigger t;
							try
							{
                                TriggerTimeZoneSetting timezoneSetting;
                                // UTC blockouts keep UTC triggers; otherwise the times are read in
                                // the agent's local time zone.
                                if (isUTC)
                                    timezoneSetting = TriggerTimeZoneSetting.UTC;
                                else
                                    timezoneSetting = TriggerTimeZoneSetting.Agent;

                                t = GetTriggerForBlockoutNode(blockoutNode, timezoneSetting);
							}
							catch( Exception x )
							{
								// Any parse error is rethrown with the item Guid and the offending
								// XML, then logged by the policy-level catch.
								throw new ArgumentException(
                                    string.Format(ResMgr.GetString("CalendarSerializer_ErrorMsg_CouldNotObtainScheduleInfoOnBlockoutNode"),
                                    sourceItem.Guid, blockoutNode.OuterXml ), x );
							}
							schedule.Add( t );
						}
					}
					catch( Exception x )
					{
						EventLog.ReportException(
                            string.Format(ResMgr.GetString("CalendarSerializer_ErrorMsg_ClientPolicyNodeInvalid"),
                            sourceItem.Guid), x );
					}
				}
				// for this one, we know there will be no parent/child relations

				return new ScheduleInfoInput( 
					sourceItem,
					GetType(),
                    schedule,
					ScheduleTimeContext.Client,
					ScheduledItemType.Period,
					new ReadOnlyGuidCollection( new GuidCollection() ) );
			}
			else
			{
				throw new ArgumentException( 
                    string.Format(ResMgr.GetString("CalendarSerializer_ErrorMsg_ItemPassedForSerializationIsNotA"),
                    typeof(ClientSettingsItem).FullName),
					"sourceItem" );
			}
		}

		/// <summary>
		/// A blockout becomes a daily window. For example, a startTime of 22:00 with a duration of
		/// 180 minutes gives an end of 01:00 on the next day.
		/// </summary>
		internal static Trigger GetTriggerForBlockoutNode( XmlNode blockoutNode, TriggerTimeZoneSetting timezoneSetting )
		{
			XmlAttribute blockoutEnabledAttr = blockoutNode.Attributes["enabled"];
			XmlAttribute blockoutStartTimeAttr = blockoutNode.Attributes["startTime"];
			XmlAttribute blockoutDurationAttr = blockoutNode.Attributes["duration"];

            string noAttributeFoundFormatString = ResMgr.GetString("CalendarSerializer_ErrorMsg_NoXAttributeFound");
            string attributeValueIsNullFormatString = ResMgr.GetString("CalendarSerializer_ErrorMsg_XAttributeValueIsNull");
            if (blockoutEnabledAttr == null)
                throw new ArgumentException(string.Format(noAttributeFoundFormatString, "enabled"));
            if (blockoutStartTimeAttr == null)
                throw new ArgumentException(string.Format(noAttributeFoundFormatString, "startTime"));
            if (blockoutDurationAttr == null)
                throw new ArgumentException(string.Format(noAttributeFoundFormatString, "duration"));
            if (blockoutEnabledAttr.Value == null)
                throw new ArgumentException(string.Format(attributeValueIsNullFormatString, "enabled"));
            if (blockoutStartTimeAttr.Value == null)
                throw new ArgumentException(string.Format(attributeValueIsNullFormatString, "startTime"));
            if (blockoutDurationAttr.Value == null)
                throw new ArgumentException(string.Format(attributeValueIsNullFormatString, "duration"));

			// TimeSpan.Parse expects a value such as "22:00"; the duration is read as a whole
			// number of minutes.
			TimeSpan start = TimeSpan.Parse(blockoutStartTimeAttr.Value);
			TimeSpan duration = new TimeSpan( 0, int.Parse( blockoutDurationAttr.Value ), 0 );
			TimeSpan end = start + duration;
            // lag past midnight
            TimeSpan twentyfourhours = new TimeSpan(1, 0, 0, 0);
            // An end at or past 24h is wrapped into the same day, so the end can be earlier than
            // the start for windows that run past midnight.
            if (end >= twentyfourhours)
                end -= twentyfourhours;

            // The trigger runs every day from today for 100 years, so its start date moves with
            // the day the serializer runs.
            return new Trigger(new Brareza.Common.Scheduling.TriggerDaily { RunTime = start, Duration = duration },
                DateTime.Today, DateTime.Today.AddYears(100), timezoneSetting);
        }
		#endregion
	}
}
