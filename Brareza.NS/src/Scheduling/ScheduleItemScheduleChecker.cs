/*
 * Runs a background thread, started by the constructor, that every 24 hours checks whether each
 * installed item of the queried interface with an enabled schedule still has its task in the
 * scheduler. The thread sets the security context once, then waits and exits if either termination
 * event is set. It skips a pass while the server is paused. Otherwise it resolves the items and
 * calls Save on any item whose task cannot be found. Errors in a pass are logged and the loop
 * waits again, and the context is freed only when the loop ends.
 */
using System;
using System.Data.SqlClient;
using System.Xml;
using System.Security;
using System.Security.Principal;
using System.Security.Cryptography.X509Certificates;
using System.Reflection;
using System.Threading;
using System.Xml.Serialization;
using Brareza.NS.Exceptions;
using Brareza.NS.Hosting;
using Brareza.NS.ItemManagement;
using Brareza.NS.ResourceManagement;
using Brareza.NS.ResourceManagement.Agent;
using Brareza.NS.Logging;
using Brareza.NS.Messaging;
using Brareza.NS.Security;
using Brareza.NS.Scheduling;
using Brareza.Database.DataAccessLayer;
using Brareza.NS.Scheduling.DataAccessLayer;
using Brareza.Communications.AgentSettings;

namespace Brareza.NS.Scheduling
{
	/// <summary>
	/// Summary description for ScheduleItemScheduleChecker.
	/// </summary>
	public class ScheduleItemScheduleChecker : System.MarshalByRefObject
	{
		private Thread m_BackgroundThread;
		ManualResetEvent m_TerminateEvent = new ManualResetEvent(false);

		public ScheduleItemScheduleChecker()
		{
			m_TerminateEvent = new ManualResetEvent(false);
			m_BackgroundThread = new Thread(new ThreadStart(CheckSchedules));
			// A background thread does not keep the process alive, so shutdown need not wait out
			// the 24-hour sleep.
			m_BackgroundThread.IsBackground = true;
			m_BackgroundThread.Start();
		}

		private void CheckSchedules()
		{
			TimeSpan waitTimeSpan = TimeSpan.FromHours(24);

			SecurityContextManager.SetContextData();

			while(true)
			{
				// The wait comes first, so the first check runs 24 hours after construction rather
				// than at once.
				WaitHandle.WaitAny(new WaitHandle[]{m_TerminateEvent, BrireRenHoster.TerminatedEvent}, waitTimeSpan, true);
				// WaitAny's result is ignored. Polling both events with a zero timeout tells a
				// timeout apart from a termination request.
				if(m_TerminateEvent.WaitOne(0, false) || BrireRenHoster.TerminatedEvent.WaitOne(0, false))
					break;

				try
				{
					if(Server.IsPaused)
						continue;

					Brareza.NS.Logging.EventLog.ReportInfo("Checking scheduled items schedules.", "ScheduleItemScheduleChecker");

					ItemCollection collection;

					try
					{
						string queryString = @"
                            SELECT     dbo.vInstalledItem.Guid
                            FROM       dbo.vInstalledItem INNER JOIN
                                       dbo.ItemClass ON dbo.vInstalledItem.Guid = dbo.ItemClass.Guid INNER JOIN
                                       dbo.ClassInterface ON dbo.ItemClass.ClassGuid = dbo.ClassInterface.ClassGuid
                            WHERE     (dbo.ClassInterface.InterfaceGuid = '0E88E0BC-4D27-4421-A302-5336AB3D62BB')";
						collection = ItemQuery.ResolveItems(ItemQueryTransform.Encode(queryString), true);
					}
					catch(Exception e)
					{
						// A failed query is logged only at verbose level, and the pass is
						// abandoned until the next wait.
						string message = string.Format("{0} caught in {1}. Reason: {2}", e.GetType().ToString(), MethodInfo.GetCurrentMethod().Name, e.Message);
						Brareza.NS.Logging.EventLog.ReportVerbose(message, MethodInfo.GetCurrentMethod().ReflectedType.ToString());
						continue;
					}

					// One XmlDocument is reused, and each LoadXml replaces the previous item's
					// schedule.
					XmlDocument doc = new XmlDocument();
					ScheduleManagerInterop schedManager = new ScheduleManagerInterop();

					foreach(Brareza.NS.ItemManagement.IItem itemTask in collection)
					{
						// find a schedule with the enabled item
						IItemScheduling item = (IItemScheduling)itemTask;

						// The cast above throws InvalidCastException for an item lacking
						// IItemScheduling. The outer catch logs it, and the rest of the pass is
						// skipped. Items without a Trigger node are left alone.
						if(item.ScheduleEnabled && item.ScheduleXml.Length > 0)
						{
							doc.LoadXml(item.ScheduleXml);
							XmlNode node = doc.SelectSingleNode("//schedule/Trigger");
							if(node != null)
							{
								bool taskFound = true;
								string taskName = ItemScheduleMonitor.GetScheduleTaskName(itemTask);
								try
								{
									string taskMessage = schedManager.GetTask(taskName);
									// An empty or null reply counts as a missing task, just like
									// an exception from GetTask.
									if(taskMessage == null || taskMessage.Length == 0)
									{
										taskFound = false;
									}
								}
								catch //job not found
								{
									taskFound = false;
								}
								
								if (!taskFound)
								{
									string message = string.Format("Item {0} has a missing schedule. Schedule {1} will now be recreated.", 
										itemTask.Guid.ToString("B"), taskName);
									
									Brareza.NS.Logging.EventLog.ReportInfo(message, "ScheduleItemScheduleChecker");
									// Saving the item is the step the log message announces as
									// recreating the schedule.
									itemTask.Save();
								}
							}
						}
					}
				}
				catch(DatabaseNotReadyException e)
				{
					EventLog.ReportVerbose(string.Format("Failed to check schedules because the database is not yet ready. [{0}]", e.Message));
				}
				catch(SqlException e)
				{
					// Only these three error numbers are logged; any other SqlException is dropped
					// without a log entry.
					if(e.Number == 4060 || e.Number == 17 || e.Number == -2)
					{
						EventLog.ReportVerbose(string.Format("CheckSchedules: failed. Reason: {0}", e.Message));
					}
				}
				catch(Exception e)
				{
					// A wrapped SqlException with one of the same numbers is logged at verbose
					// level, and every other exception is reported as an error.
					if(e.InnerException is SqlException)
					{
						SqlException sqle = (SqlException)e.InnerException;
						if(sqle.Number == 4060 || sqle.Number == 17 || sqle.Number == -2)
						{
							EventLog.ReportVerbose(string.Format("CheckSchedules: failed. Reason: {0}", sqle.Message));
							continue;
						}
					}
					
					string message = string.Format("{0} caught in {1}. Reason: {2}", e.GetType().ToString(), MethodInfo.GetCurrentMethod().Name, e.Message);
					EventLog.ReportError(message, MethodInfo.GetCurrentMethod().ReflectedType.ToString());
				}
			}	// while(true)

			// This is reached only after a termination event breaks the loop.
			SecurityContextManager.FreeContextData();
		}

	}
}
