/*
 * Sends power-management commands, client-config refresh or Wake-on-LAN, to one machine or to
 * every member of a collection. It also creates or updates a PowerManagerScheduler item that wakes
 * target machines ahead of a client schedule. Both CreateWOLSchedulerItem overloads follow the
 * same path: load or create the item, set name, command and targets, rewrite the schedule, then
 * save. In the rewrite, a Type -1 trigger is replaced by an immediate trigger from
 * GenerateClientScheduleXml and the schedule is moved ten minutes earlier. Failures are logged and
 * reported as Guid.Empty.
 */
using System;
using System.Xml;
using System.Xml.XPath;
using System.Xml.Xsl;
using System.Data;
using System.IO;
using System.Text;

using Brareza.Common;

using Brareza.NS;
using Brareza.NS.Exceptions;
using Brareza.NS.Logging;
using Brareza.NS.ItemManagement;
using Brareza.NS.StandardItems.SoftwareDelivery;
using Brareza.NS.PowerManagement;

using Brareza.SV.Resources;

namespace Brareza.SV.Utilities
{
	/// <summary>
	/// Interface out to client.
	/// </summary>
	public class ClientConnector
	{
		protected static ResourceManagerEx m_resMgr = new ResourceManagerEx(typeof(ClientConnector));
		/// <summary>
		/// Resolves the collection to its member machines and asks each to fetch its client
		/// configuration.
		/// </summary>
		public static void TickleCollection(Guid CollectionGuid)
		{
			GuidCollection colMachines = ItemUtilities.GetCollectionMembers(CollectionGuid);
			PowerManager.Interface.RunCommands((GuidCollection) colMachines, Commands.GetClientConfig);
		}
		public static void TickleMachine(System.Guid machineGuid)
		{
			PowerManager.Interface.RunCommands(machineGuid, Commands.GetClientConfig);
		}
		/// <summary>
		/// Same resolution as TickleCollection, but sends the Wake-on-LAN command to every member.
		/// </summary>
		public static void WOLCollection(Guid CollectionGuid)
		{
			GuidCollection colMachines = ItemUtilities.GetCollectionMembers(CollectionGuid);
			PowerManager.Interface.RunCommands((GuidCollection) colMachines, Commands.WOL);
		}
		/// <summary>
		/// An empty guidWOLItem creates a new item; otherwise the existing item is loaded and its
		/// name, command, targets and schedule are overwritten.
		/// </summary>
		public static Guid CreateWOLSchedulerItem(Guid guidWOLItem, string strTaskName, ItemReferenceCollection collMachines, string strClientScheduleXml, bool bTickleCommand)
		{
			PowerManagerScheduler wolItem = null;
			Guid wolItemGuid = Guid.Empty;
			try
			{
				if(guidWOLItem.Equals(Guid.Empty))
				{
					wolItem = (PowerManagerScheduler)Item.CreateItem(Constants.Guids.Product, typeof(PowerManagerScheduler).GUID);
				}
				else
				{
					// If the guid names an item of another type, the cast throws and the outer
					// catch returns Guid.Empty.
					wolItem = (PowerManagerScheduler)Item.GetItem(guidWOLItem);
				}

				wolItem.Name = String.Format(m_resMgr.GetString("WOLTaskName"), strTaskName); 

				Commands pmCommand;
				// The tickle flag selects the multicast wake command instead of the plain one.
				if (bTickleCommand)
				{
					pmCommand = Commands.WOLMulticast; 
				}
				else
				{
					pmCommand = Commands.WOL; 
				}
				wolItem.PMCommands = pmCommand;

				GuidCollection guidColMachines = new GuidCollection();
				foreach (ItemReference ir in collMachines)
				{
					// Only references whose hint equals the collection hint, ignoring case, become
					// targets; all others are dropped, so the target list can end up empty.
					if (ir.Hint.ToLower() == AdvertisementItem.CollectionReferenceHint.ToLower())
					{
						guidColMachines.Add(ir.ChildItemGuid);
					}
				}

				wolItem.TargetGuidCollection = guidColMachines;

				XmlDocument scheduleDoc = new XmlDocument();
				XmlNode scheduleNode = null;

				// Malformed schedule XML fails here, outside the inner try, so the whole call is
				// logged and returns Guid.Empty.
				scheduleDoc.LoadXml(strClientScheduleXml);

				// A failure while rewriting the schedule is swallowed; the item is still saved,
				// but without a new schedule and without ScheduleEnabled being set.
				try
				{
					// Remove the 'At Software Delivery Time' trigger
					scheduleNode = (XmlNode) scheduleDoc.SelectSingleNode("//Trigger[ @Type = \"-1\" ]");

					if (scheduleNode != null)
					{
						scheduleNode.ParentNode.RemoveChild(scheduleNode);
						XmlNode scheduleRootNode = scheduleDoc.DocumentElement;
						string strScheduleInnerXml = scheduleRootNode.InnerXml.ToString();
						string strClientScheduleTrigger = GenerateClientScheduleXml();
						// The generated trigger is placed before the remaining triggers, so it
						// becomes the first child of the schedule root.
						scheduleRootNode.InnerXml = strClientScheduleTrigger + strScheduleInnerXml;

						// The stored schedule is shifted ten minutes earlier in this branch as
						// well.
						wolItem.ScheduleXml = ItemUtilities.EditItemSchedule(scheduleRootNode.OuterXml, 0, 0, 0, 0, 10, 0, ItemUtilities.DateActionToBePerformed.Subtract);
					}
					else
					{
						string wolScheduleXml = ItemUtilities.EditItemSchedule(strClientScheduleXml, 0, 0, 0, 0, 10, 0, ItemUtilities.DateActionToBePerformed.Subtract); //10 mins earlier than client schedule
						wolItem.ScheduleXml = wolScheduleXml;
					}
					wolItem.ScheduleEnabled = true;
				}
				catch
				{
				}

				// Saving persists the item whether it was newly created or loaded.
				wolItem.Save();

				wolItemGuid = wolItem.Guid;
			}	
			catch (Exception e)
			{
				EventLog.ReportError("Failed in creating Wake On LAN scheduler item: " + e.Message, "Software Delivery | Wake on LAN");
				wolItemGuid = Guid.Empty;
			}

			return wolItemGuid;
		}

		/// <summary>
		/// Same flow as the overload above, but the machine guids are used as targets directly,
		/// with no hint filtering.
		/// </summary>
		public static Guid CreateWOLSchedulerItem(Guid guidWOLItem, string strTaskName, GuidCollection collMachines, string strClientScheduleXml, bool bTickleCommand)
		{
		
			PowerManagerScheduler wolItem = null;
			try
			{
				if(guidWOLItem.Equals(Guid.Empty))
				{
					wolItem = (PowerManagerScheduler)Item.CreateItem(Constants.Guids.Product, typeof(PowerManagerScheduler).GUID);
				}
				else
				{
					wolItem = (PowerManagerScheduler)Item.GetItem(guidWOLItem);
				}

				wolItem.Name = String.Format(m_resMgr.GetString("WOLTaskName"), strTaskName); 

				Commands pmCommand;
				if (bTickleCommand)
				{
					pmCommand = Commands.WOLMulticast; 
				}
				else
				{
					pmCommand = Commands.WOL; 
				}
				wolItem.PMCommands = pmCommand;

				// The caller's collection is assigned unchanged; nothing filters it.
				wolItem.TargetGuidCollection = collMachines;

				XmlDocument scheduleDoc = new XmlDocument();
				XmlNode scheduleNode = null;

				scheduleDoc.LoadXml(strClientScheduleXml);

				try
				{
					// Remove the 'At Software Delivery Time' trigger
					scheduleNode = (XmlNode) scheduleDoc.SelectSingleNode("//Trigger[ @Type = \"-1\" ]");

					if (scheduleNode != null)
					{
						scheduleNode.ParentNode.RemoveChild(scheduleNode);
						XmlNode scheduleRootNode = scheduleDoc.DocumentElement;
						string strScheduleInnerXml = scheduleRootNode.InnerXml.ToString();
						string strClientScheduleTrigger = GenerateClientScheduleXml();
						scheduleRootNode.InnerXml = strClientScheduleTrigger + strScheduleInnerXml;

						wolItem.ScheduleXml = ItemUtilities.EditItemSchedule(scheduleRootNode.OuterXml, 0, 0, 0, 0, 10, 0, ItemUtilities.DateActionToBePerformed.Subtract);
					}
					else
					{
						string wolScheduleXml = ItemUtilities.EditItemSchedule(strClientScheduleXml, 0, 0, 0, 0, 10, 0, ItemUtilities.DateActionToBePerformed.Subtract); //10 mins earlier than client schedule
						wolItem.ScheduleXml = wolScheduleXml;
					}
					wolItem.ScheduleEnabled = true;
				}
				catch
				{
					// if will not change the schedule best effort
				}

				wolItem.Save();

				return wolItem.Guid;
			}	
			catch (Exception e)
			{
				EventLog.ReportError("Failed in creating Wake On LAN scheduler item: " + e.Message, "Software Delivery | Wake on LAN");
				return Guid.Empty;
			}
		}

		/// <summary>
		/// Builds a single Trigger element with Type, Duration, Interval, KillAtEnd and Disabled
		/// all "0" and a BeginDate one minute from now. The writer never starts a document, so the
		/// text is a fragment that can be concatenated into another element's InnerXml.
		/// </summary>
		private static string GenerateClientScheduleXml()
		{
		
			// Create a new XML lement
			StringWriter	writer  = null;
			XmlTextWriter   xmltext = null;

			writer = new StringWriter();
			xmltext = new XmlTextWriter(writer);
			xmltext.Formatting = Formatting.Indented;

			// Create a simple schedule for the WOLClientTrigger
                       xmltext.WriteStartElement("Trigger");
                       xmltext.WriteAttributeString("Type", "0");
                       xmltext.WriteAttributeString("Duration", "0");
                       xmltext.WriteAttributeString("Interval", "0");
                       xmltext.WriteAttributeString("KillAtEnd", "0");
                       xmltext.WriteAttributeString("Disabled", "0");
                       
                       StringBuilder sbDesc = new StringBuilder();
                       sbDesc.Append("At ");
                       
                       // Local server time plus one minute is used both for the human-readable
                       // description and for BeginDate.
                       DateTime dtNow = DateTime.Now.AddMinutes(1);
                       
                       // Converts to a 12-hour clock: hours 13 to 23 lose 12, hour 0 prints as
                       // "12", and hours 1 to 12 print as is. For example, 14:05:09 becomes "At
                       // 02:05:09 PM" and 00:30:00 becomes "At 12:30:00 AM".
                       if( dtNow.Hour > 12 )
                           sbDesc.Append( DoubleDigits(dtNow.Hour - 12) );
                       else if( dtNow.Hour == 0 )
                           sbDesc.Append("12");
                       else
                           sbDesc.Append( DoubleDigits(dtNow.Hour) );
                       sbDesc.Append(":");
                       sbDesc.Append( DoubleDigits(dtNow.Minute) );
                       sbDesc.Append(":" );
                       sbDesc.Append( DoubleDigits(dtNow.Second) );
                       
                       // Hour 12 and later count as PM, so 12:10 reads "12:10:00 PM".
                       if( dtNow.Hour >= 12 )
                        sbDesc.Append(" PM");
                       else
                            sbDesc.Append(" AM");
                       
                       sbDesc.Append( " on ");
                       // ToLongDateString follows the current culture, so the date wording in the
                       // description depends on the server's culture.
                       sbDesc.Append( dtNow.ToLongDateString() );
                       
                       // BeginDate keeps the 24-hour hour and pads month, day, hour, minute and
                       // second to two digits, so 14:05:09 appears as "14:05:09".
                       string strCustomTime = dtNow.Year + "-" + 
                            DoubleDigits(dtNow.Month) + "-" + 
                            DoubleDigits(dtNow.Day) + " " + 
                            DoubleDigits(dtNow.Hour) + ":" + 
                            DoubleDigits(dtNow.Minute) + ":" + 
                            DoubleDigits(dtNow.Second); //this is the formatted time in case we cannot get it from the clientside
                       
                       xmltext.WriteAttributeString("Description", sbDesc.ToString());
                       xmltext.WriteElementString("BeginDate", strCustomTime); //let it run right away
                       xmltext.WriteEndElement();


			return writer.ToString(); //do not include the XML tag in the result
		}
                /// <summary>
                /// Pads a one-character number with a leading zero: 7 gives "07", and 12 stays
                /// "12".
                /// </summary>
                private static string DoubleDigits(int parmNumber)
                {
                    string resultNumber = "" + parmNumber;
                    if( (resultNumber).Length == 1 )
                        return "0" + resultNumber;
                    else
                        return resultNumber;
                }
	}
}
