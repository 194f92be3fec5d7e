/*
 * Exports the users and groups of a WinNT directory domain as a background task, handing the
 * results to a caller in pages. StartExport asks TaskManager to run ExportDirectoryData, which
 * walks the domain's children, filters them by the search string and queues pages of
 * "name[name[sid" records. A consumer polls GetNextEntriesSet with the same task id, and each call
 * hands back one queued page joined by commas. After enumeration the export keeps waiting on
 * ShutdownProvidersEvent until Finish or Stop sets it, or until the timeout runs out. The page
 * queue is guarded by locking on itself, and the done and error state by locking on the instance.
 */
using System;
using System.Collections.Generic;
using System.DirectoryServices;
using System.Threading;

using Brareza.Common.Threading;
using Brareza.NS.Logging;
using Brareza.NS.Security;
using Brareza.NS.TaskManagement;
using Brareza.NS.Utilities;
using Brareza.Diagnostics.Utility;
using Brareza.Profiling.CodeProfiling;
using Brareza.TaskManagement.Common.Execution.Exceptions;

namespace Brareza.NS.Security
{
	/// <summary>
	/// Implement the WinNT Provider.
	/// </summary>
	//<access level="external" product="4023.C#.1"/>
	[CLSCompliant(false)]
	public class SecurityDirectoryWinNTProvider : MarshalByRefObject, ITask
	{
		public void ExportDirectoryData(RecordData recordData, string domain, string searchString, bool wildCardSearching, int pageSize, TimeSpan timeOut)
		{
			using (CodeProfiler cp = CodeProfiler.StartProfiling("WinNTProvider", "ExportDirectoryData"))
			{

				// A page is flushed once its count reaches pageSize, so a zero or negative size
				// would enqueue a page, even an empty one, for every child.
				if (pageSize < 1)	pageSize = 1;

				try
				{
					// A zero or negative timeout means no limit: enumeration runs to the end and
					// the final wait lasts until Finish or Stop.
					bool bNeedTimeOut = timeOut > TimeSpan.Zero;

					searchString = searchString.Trim();
					string origSearchString = searchString;
					bool searchMeaning = (searchString.Length > 0);

					// An empty search or a lone "*" exports everything, because searchMeaning is
					// false and the per-entry name filter is skipped.
					if( (string.IsNullOrEmpty(searchString)) || (searchString == "*") )
					{
						origSearchString = string.Empty;
						searchString = string.Empty;
						wildCardSearching = false;
						searchMeaning = false;
					}

					// Trace: "*adm" sets needInverseComparer and matches names containing "adm".
					// "adm" becomes "adm*" and matches names starting with "adm". In both cases
					// origSearchString is "adm".
					var needInverseComparer = false;
					if (wildCardSearching)
					{
						if( searchString.StartsWith("*") )
						{    
							needInverseComparer = true;
						}						
						if( searchString.EndsWith("*") == false )
						{
							searchString += '*';
						}
						origSearchString = searchString.Trim('*');
					}

					var start = DateTime.UtcNow;

					// get windows credentials
					string sPassword;
					string sUserName = FetchServiceCerdentials(out sPassword);

					// ignore computers and printers
					bool bNeedUsers = (RecordData.Users == (recordData & RecordData.Users));
					bool bNeedGroups = (RecordData.Groups == (recordData & RecordData.Groups));

					var path = "WinNT://" + domain;

					if (cp != null)
					{
						CodeProfiler.AttachFunctionParameter(cp, "path", path);
						CodeProfiler.AttachFunctionParameter(cp, "user", sUserName);
						CodeProfiler.AttachFunctionParameter(cp, "data", recordData);
					}

					if (EventLog.IsProfile)
						EventLog.ReportProfile("[START] Export data: path=" + path + ", user=" + sUserName + ", search=" + searchString + ", id=" + _taskId, "WinNTProvider");

					using (var myFetchCounter = new FetchCounter { NoNames = true, ShowELA = true })
					{
						// Five seconds' worth of ticks gates the profile report inside the loop,
						// so progress is logged only when the check reports ready, not for every
						// entry.
						var handle = new TimeoutCheck(TimeSpan.TicksPerSecond * 5, false);

						using (var computerComponent = new DirectoryEntry(path, sUserName, sPassword, AuthenticationTypes.Secure))
						{
							// If neither flag is set, no schema filter is added, but the class
							// check further down still skips anything that is not a user or group.
							if (bNeedUsers)
								computerComponent.Children.SchemaFilter.Add("user");
							if (bNeedGroups)
								computerComponent.Children.SchemaFilter.Add("group");
							
							var workingNameList = new List<string>(4);

							foreach (DirectoryEntry childEntry in computerComponent.Children)
							{
								// The stop flag is checked once per child. The thrown exception is
								// rethrown below without marking the fetch done.
								if (_stop || Server.IsShuttingDown) throw new TaskStoppedException();

								var curTime = DateTime.UtcNow;



								var sName = childEntry.Name;

								var sSid = string.Empty;

								var childProperteis = childEntry.Properties;
								// The raw SID bytes are converted to their string form. Entries
								// without objectSid keep an empty SID.
								if (childProperteis["objectSid"].Value != null)
								{
									var objectSid = childProperteis["objectSid"].Value;
									var sid = (Byte[])objectSid;
									var securityIdentifier = new System.Security.Principal.SecurityIdentifier(sid, 0);
									sSid = securityIdentifier.ToString();
								}

								myFetchCounter.NextTotal(curTime);

								if (EventLog.IsProfile)
								{
									if (handle.IsReady(true, curTime.Ticks))
										EventLog.ReportProfile("Exporting directory data: " + myFetchCounter + ", current=" + sName, "WinNTProvider");
								}

								if (bNeedTimeOut)
								{
									var passed = curTime - start;
									// Breaking out still flushes the partial page and marks the
									// fetch done, so the consumer gets the records gathered before
									// the timeout.
									if (passed > timeOut) break;
								}

								if ((string.Compare(childEntry.SchemaClassName, "Group", StringComparison.OrdinalIgnoreCase) == 0) ||
									(string.Compare(childEntry.SchemaClassName, "User", StringComparison.OrdinalIgnoreCase) == 0))
								{
									var goodRecord = true;

									if (searchMeaning)
									{
										if (wildCardSearching)
										{
											goodRecord =
												needInverseComparer ?
													(sName.IndexOf(origSearchString, StringComparison.CurrentCultureIgnoreCase) >= 0) :
													sName.StartsWith(origSearchString, StringComparison.CurrentCultureIgnoreCase);
										}
										else
										{
											goodRecord = (string.Compare(sName, searchString, StringComparison.OrdinalIgnoreCase) == 0);
										}
									}


									if (goodRecord)
									{
										myFetchCounter.NextApplicable(curTime);
										//addition of a sid to lookup list for aggregation
										var sRecord = string.Format("{0}[{0}[{1}", sName, sSid);
										workingNameList.Add(sRecord);
									}
								}

								if (workingNameList.Count >= pageSize)
								{
									// Locking the queue keeps GetNextSet from dequeuing on another
									// thread while the queue changes. A fresh list is started so
									// the queued page is never modified again.
									lock (_pageRecords) _pageRecords.Enqueue(workingNameList);
									workingNameList = new List<string>(workingNameList.Count);
								}
							}

							if (workingNameList.Count > 0)
							{
								lock (_pageRecords) _pageRecords.Enqueue(workingNameList);
							}
						}

						if (EventLog.IsProfile)
							EventLog.ReportProfile("[END] Export data: " + myFetchCounter + ", id=" + _taskId, "WinNTProvider");
					}

					// The done flag is set only after the last page has been queued, so a consumer
					// that sees done and an empty queue has received every page.
					lock (this)
					{
						_bDoneFetch = true;
						_percentComplete = 100;
					}

					if (bNeedTimeOut)
					{
						// any time left?
						var end = DateTime.UtcNow - start;
						// Example: with a 60 s timeout and 20 s spent enumerating, the task waits
						// up to about 40 s for Finish or Stop.
						if (end < timeOut)
						{
							SetProgress();

							// wait any time we have left for the consumer to finish its work
							var wait = timeOut - (DateTime.UtcNow - start);
							// standard: wait for consumer to retrieve all entries
							ShutdownProvidersEvent.WaitOne(wait, true);
						}
					}
					else
					{
						SetProgress();
						ShutdownProvidersEvent.WaitOne();
					}
				}
				catch (ThreadAbortException)
				{
					throw;
				}
				catch (TaskStoppedException)
				{
					throw;
				}
				catch (Exception ee)
				{
					// The message is stored so that GetNextSet throws it once the queue has been
					// drained, instead of reporting a normal finish.
					EventLog.ReportException("Unable to export security data from WinNT provider.", ee);

					lock (this)
					{
						_percentComplete = 100;
						_bDoneFetch = true;
						_sErrorMessage = ee.Message;
					}

					throw;
				}
			}
		}

		private static string FetchServiceCerdentials(out string password)
		{
			var sDomain = string.Empty;
			var sUserName = string.Empty;
			password = string.Empty;
			AppIdentity.GetApplicationId(ref sUserName, ref password, ref sDomain);

			sUserName = string.IsNullOrEmpty(sDomain) ? sUserName : sDomain + '\\' + sUserName;
			return sUserName;
		}

		/// <summary>
		/// Tell the WinNT provider, that we are done.
		/// </summary>
		public static void Finish(string taskId)
		{
			// The event belongs to this task only, so other exports in this process keep waiting.
			var sdp = TaskManager.GetTaskObject(taskId) as SecurityDirectoryWinNTProvider;
			// Setting the event releases the final wait in ExportDirectoryData before the task is
			// stopped.
			if (sdp != null) sdp.ShutdownProvidersEvent.Set();
			TaskManager.Stop(taskId);
		}

		/// <summary>
		/// Get the next set of entries.
		/// </summary>
		/// <returns>A set of entries or null when there are no further entries.</returns>
		public static string GetNextEntriesSet(string taskId)
		{
			// An empty string means the task is unknown or of another type, which differs from
			// null (no page ready yet) and "[EXPORTDONE]".
			var sDirData = string.Empty;
			var taskObject = TaskManager.GetTaskObject(taskId);
			if (taskObject != null)
			{
				try
				{
					var sdp = (SecurityDirectoryWinNTProvider)taskObject;
					sDirData = sdp.GetNextSet();
				}
				catch (InvalidCastException)
				{ }
			}

			return sDirData;
		}

		public string GetNextSet()
		{
			var bDoneFetch = false;
			var workingNameList = (List<string>)null;
			try
			{
				// The done flag is read before the dequeue. If done was already true and the queue
				// is then empty, no further pages can arrive.
				bDoneFetch = _bDoneFetch;
				lock (_pageRecords)
				{
					workingNameList = (_pageRecords.Count > 0) ? _pageRecords.Dequeue() : null;
				}
			}
			catch (InvalidOperationException)
			{ }

			if (bDoneFetch && (workingNameList == null))
			{
				var sError = _sErrorMessage;
				if (string.IsNullOrWhiteSpace(sError))
					return "[EXPORTDONE]";
				throw new Exception(sError);
			}

			// Records are joined with commas. Fields inside each record are separated by '['.
			return (workingNameList == null)
			       ? null
			       : StringOps.Glue(workingNameList, ',');
		}

		/// <summary>
		/// Get the domains visible to the WinNT provider
		/// </summary>
		/// <param name="strUserName">User name to authentiace against the directory</param>
		/// <param name="strPassword">Password to authentiace against the directory</param>
		/// <param name="sort">Should we sort the domains</param>
		/// <returns>A sorted list of domains.</returns>
		public static string[] GetDomains(string strUserName, string strPassword, bool sort)
		{
			try
			{
				// Enumerating the "WinNT:" root lists the visible domains. Any failure is logged
				// and turns into a null result.
				using (var ldapServerDE = new DirectoryEntry("WinNT:", strUserName, strPassword, AuthenticationTypes.Secure))
				{
					var domains = new List<string>(4);

					foreach (DirectoryEntry de in ldapServerDE.Children)
						domains.Add(de.Name);

					if (sort)
						domains.Sort();

					return domains.ToArray();
				}
			}
			catch (Exception ee)
			{
				EventLog.ReportException("Unable to get domains.", ee);
			}

			return null;
		}

		public static void StartExport(string taskId, RecordData recordData, string domain, string searchString, bool wildCardSearching, int pageSize, TimeSpan timeOut)
		{
			try
			{
				// The order must match the ExportDirectoryData signature, because TaskManager
				// invokes that method by name with these arguments.
				var parms = new object[] { recordData, domain, searchString, wildCardSearching, pageSize, timeOut };
				TaskManager.Start(taskId, "WinNTExport", typeof(SecurityDirectoryWinNTProvider).Assembly.FullName, typeof(SecurityDirectoryWinNTProvider).FullName, "ExportDirectoryData", parms);
			}
			catch (Exception ee)
			{
				EventLog.ReportException("Unable to export security data from WinNT provider.", ee);
				throw;
			}
		}

		#region Pimpl

		/// <summary>
		/// Empty or whitespace means no error. GetNextSet checks this once the export is done and
		/// the queue is empty.
		/// </summary>
		private volatile string _sErrorMessage = "";
		private volatile byte _percentComplete;
		private volatile bool _stop;
		private volatile bool _bDoneFetch;
		/// <summary>
		/// Each element is one page of records. The queue is locked on itself by both producer and
		/// consumer.
		/// </summary>
		private readonly Queue<List<string>> _pageRecords = new Queue<List<string>>();
		private string _taskId = string.Empty;

		/// <summary>
		/// Provides the Guid identifier for this task object.
		/// </summary>
		public string ID
		{
			get { return _taskId; }
			set { _taskId = value; }
		}

		public bool IsRestartable
		{
			get { return (false); }
		}

		public event TaskProgressEventHandler OnProgress;

		private void SetProgress()
		{
			// Reports the current percentage, which is 100 by the time this is called from the
			// export.
			if (OnProgress != null)
				OnProgress(_percentComplete, 0, "");
		}

		public bool IsStoppable
		{
			get { return true; }
		}

		/// <summary>
		/// The flag ends enumeration at the next child, and the event releases the export if it is
		/// already in its final wait.
		/// </summary>
		public void Stop()
		{
			lock (this)
			{
				ShutdownProvidersEvent.Set();
				this._stop = true;
			}
		}

		#endregion

		/// <summary>
		/// A ManualResetEvent stays set once signalled, so a Finish or Stop that arrives before the
		/// wait still releases it.
		/// </summary>
		private readonly ManualResetEvent ShutdownProvidersEvent = new ManualResetEvent(false);
	}
}
