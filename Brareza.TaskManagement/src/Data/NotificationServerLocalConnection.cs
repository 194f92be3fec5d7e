using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Data.SqlClient;
using System.Data.SqlTypes;
using System.Globalization;
using System.Linq;
using System.Runtime.CompilerServices;
using System.ServiceModel;
using System.Text;
using System.Xml;
using Brareza.Common.Singletons;
using Brareza.Database;
using Brareza.DotNetLib;
using Brareza.DotNetLib.Collections;
using Brareza.DotNetLib.Logging;
using Brareza.DotNetLib.Threading;
using Brareza.Diagnostics.Logging;
using Brareza.NS.ContextManagement;
using Brareza.NS.DataAccessLayer;
using Brareza.NS.ItemManagement;
using Brareza.NS.Logging;
using Brareza.NS.Security;
using Brareza.NS.StandardItems.SiteServer;
using Brareza.NS.Utilities;
using Brareza.Profiling;
using Brareza.Profiling.CodeProfiling;
using Brareza.Profiling.Support;
using Brareza.Resource;
using Brareza.TaskManagement.ClientTask.AgentWeb;
using Brareza.TaskManagement.ClientTask.Data;
using Brareza.TaskManagement.ClientTask.SiteServer;
using Brareza.TaskManagement.ClientTask.SiteServer.Policies;
using Brareza.TaskManagement.Common;
using Brareza.TaskManagement.Common.ClientTask;
using Brareza.TaskManagement.Common.ClientTask.Communication;
using Brareza.TaskManagement.Common.ClientTask.Data;
using Brareza.TaskManagement.Common.Configuration;
using Brareza.TaskManagement.Common.Data;
using Brareza.TaskManagement.Common.Tokens;
using Brareza.TaskManagement.DAL;
using Brareza.TaskManagement.ServerTasks;
using Brareza.TaskManagement.Tokens;
using Brareza.NS.Configuration;
using Brareza.Diagnostics;
using Brareza.Diagnostics.Utility;
using Brareza.TaskManagement.ClientTask;
using Constants = Brareza.TaskManagement.Constants;
using NsTrace = Brareza.NS.Logging.EventLog;
using DiagnosticsLog = Brareza.Diagnostics.Logging.EventLog;
using ScopedConnection = Brareza.NS.ContextManagement.AdminDatabaseContext;

namespace Brareza.TaskManagement.Data
{
	/// <summary>
	/// An implementation of INotificationServer interfaces for using the local database.
	/// </summary>
	public sealed partial class NotificationServerLocalConnection: INotificationServerConnection, IDisposable
	{
		private const string LogCategory = "TaskServer";

		/// <summary>
		/// Keeps Task Management version on Notification Server examplar, so that checks are performed quickly
		/// not losing thread safety (c)
		/// </summary>
		private static Version _tmVersion;

		/// <summary>
		/// Keeps Task Management version on Notification Server examplar, so that checks are performed quickly
		/// not losing thread safety (c)
		/// </summary>
		internal static Version TmVersion
		{
			get
			{
				// The version is parsed once and then cached. If the setting is malformed,
				// Version.Parse throws on every call until it succeeds, and RegisterTaskServer
				// turns that into a fault.
				if (_tmVersion != null) return _tmVersion;

				_tmVersion = Version.Parse(Settings.Version);

				return _tmVersion;
			}
		}

		/// <summary>
		/// This holds one entry per resource guid, mapped to the last UTC time a rejection was
		/// logged. It is used only for throttling and is cleared on Dispose.
		/// </summary>
		private readonly Dictionary<Guid, DateTime> _unsuccessfullRegAttempts = new Dictionary<Guid, DateTime>();

		private void LogUnsuccessfulRegistrationAttempt(Guid resGuid, string message)
		{
			//First check whether there is an entry
			lock (_unsuccessfullRegAttempts)
			{
				// The whole check-log-update sequence runs under the lock, so concurrent attempts
				// for the same resource cannot both pass the throttle check.
				if (_unsuccessfullRegAttempts.ContainsKey(resGuid))
				{
					//Tricky part, we check for the last time the error was logged for the given Task Server,
					//and if its TTL (1 hour) has expired, we go on issuing error log record
					if (_unsuccessfullRegAttempts[resGuid].AddHours(1.0) >= DateTime.UtcNow) return;
				}

				//Issue the error log records
				SellarixLog.ReportWarning(message);

				//As the attempt is logged, update it to current time
				if (!_unsuccessfullRegAttempts.ContainsKey(resGuid))
					_unsuccessfullRegAttempts.Add(resGuid, DateTime.UtcNow);
				else
					_unsuccessfullRegAttempts[resGuid] = DateTime.UtcNow;
			}
		}

		/// <summary>
		/// Registers a task server with the database.
		/// </summary>
		/// <param name="serverGuid">The guid of the task server.</param>
		/// <param name="resourceGuid">The resource that the task server is running on.</param>
		/// <param name="version">The version of Task Management library on the TS which is reporting registration.</param>
		/// <param name="build">The TS build number.</param>
		/// <param name="httpPort">Optional HTTP port.</param>
		/// <param name="httpsPort">Optional HTTPS port.</param>
		[System.Runtime.CompilerServices.MethodImpl(methodImplOptions: MethodImplOptions.AggressiveInlining)]
		[System.Runtime.TargetedPatchingOptOut("Performance critical")]
		public void RegisterTaskServer(Guid serverGuid, Guid resourceGuid, string version, int build, int? httpPort, int? httpsPort)
		{
		}

		/// <summary>
		/// Registers a task server with the database.
		/// </summary>
		/// <param name="serverGuid">The guid of the task server.</param>
		/// <param name="resourceGuid">The resource that the task server is running on.</param>
		/// <param name="version">The version of Task Management library on the TS which is reporting registration.</param>
		/// <param name="build">The TS build number.</param>
		/// <param name="httpPort">Optional HTTP port.</param>
		/// <param name="httpsPort">Optional HTTPS port.</param>
		/// <param name="tsConfig">TaskServerConfiguration object.</param>
		public void RegisterTaskServer(Guid serverGuid, Guid resourceGuid, string version, int build, int? httpPort, int? httpsPort, out TaskServerConfiguration tsConfig)
		{
			using (var performanceMeasure = NsTrace.MeasureOperation(DiagnosticsLog.SEVERITY_PROFILE,
				"Registering task server", LogCategory, "RegisterTaskServer", serverGuid)) {


				using (AdminDatabaseContext.GetTopContext()) {

					//Check Task Management version first, this happens rarely so it is OK to call normalized version of GetItem
					ResourceDataClass identificationDataClass = Item.GetItem<ResourceDataClass>(Brareza.TaskManagement.Constants.Guids.AeXACIdentificationDataClass, null, ItemLoadFlags.IgnoreSecurity);

					//And now get the resource Windows version.
					ResourceDataTable possibleTaskServers = new ResourceDataTable(identificationDataClass);
					possibleTaskServers.Load(resourceGuid); //Only resourceGuid is used

					// If the resource has no identification row, the operating system check is
					// skipped and registration continues.
					if (possibleTaskServers.Rows.Count > 0) {
						int majorVersion = possibleTaskServers.Rows[0]["OS Major Version"].Obj2Int();
						//If major version is 5, might be WinXP/2003: reject always
						if (majorVersion < 6) {
							string mesg = "The '" + resourceGuid + "' computer is running on unsupported operating system and cannot be registered as Task Server.";
							LogUnsuccessfulRegistrationAttempt(resourceGuid, mesg);
							throw new FaultException<OperationFaultDetails>(new OperationFaultDetails() { Code = OperationFaultCode.TaskNotSupported }, mesg);
						}
					}


					//Interop between newer and older Task Management modules

					//First part is version which used to be a string as "Major.Minor" (expect stable ABI between build numbers)
					string[] versionParts = version.Split(new char[] { '.' }, StringSplitOptions.RemoveEmptyEntries);
					// The version must be exactly "Major.Minor". "8" and "8.5.1" are rejected.
					// Because empty entries are removed, "8..5" still splits into two parts.
					if (versionParts.Length != 2) {
						throw new FaultException<OperationFaultDetails>(new OperationFaultDetails() { Code = OperationFaultCode.BadProtocol, LogLevel = OperationFaultLogLevel.Warning }, "Invalid paramenter 'version' value '" + version + "'.");
					}

					int reportedMajor, reportedMinor;
					// Any non-numeric part, for example "8.x", is reported as a protocol fault
					// rather than an unhandled format error.
					try { reportedMajor = int.Parse(versionParts[0]); reportedMinor = int.Parse(versionParts[1]); } catch (Exception) {
						throw new FaultException<OperationFaultDetails>(new OperationFaultDetails() { Code = OperationFaultCode.BadProtocol, LogLevel = OperationFaultLogLevel.Warning }, "Invalid paramenter 'version' value '" + version + "'.");
					}

					Version tmVersion;
					try { tmVersion = TmVersion; } catch (Exception exc) {
						//Should never happen, Task Management service would not start with broken version parameter in the settings
						throw new FaultException<OperationFaultDetails>(new OperationFaultDetails() { Code = OperationFaultCode.BadProtocol, LogLevel = OperationFaultLogLevel.Warning }, "Configuration of Task Management is corrputed, cannot determine version." + exc.ToString());
					}

					// Major and minor must match this server exactly, while the build only has to
					// be at least the local one. With a local version of 8.5.3100, a server
					// reporting "8.5" build 3200 is accepted, and "8.5" build 3000 or "8.6" with
					// any build is rejected.
					if (reportedMajor != tmVersion.Major || reportedMinor != tmVersion.Minor || build < tmVersion.Build) {
						string mesg = string.Format("Registration of unsupported Task Server '{0}' version '{1}.{2}.0' is rejected (expected version is '{3}.{4}.{5}.0'). Please upgrade it or re-target it to another Notification Server that supports specified version of Task Server.", resourceGuid, version, build, tmVersion.Major, tmVersion.Minor, tmVersion.Build);
						LogUnsuccessfulRegistrationAttempt(resourceGuid, mesg);
						throw new FaultException<OperationFaultDetails>(new OperationFaultDetails() { Code = OperationFaultCode.TaskNotSupported }, mesg);
					}

					Guid siteServerGuid = SiteServiceRelationCache.GetSiteServiceByComputerByType(resourceGuid, TaskServiceResource.TaskServiceResourceTypeGuid);

					// An empty guid means the computer is not known as a site server of the task
					// service type. Registration stops before any record is written.
					if (Guid.Empty == siteServerGuid) {
						OperationFaultDetails details = new OperationFaultDetails() { Code = OperationFaultCode.ObjectNotFound, LogLevel = OperationFaultLogLevel.Warning };

						throw new FaultException<OperationFaultDetails>(details, string.Format("Computer {0} trying to register as a task server (version: {1}.{2}) on NS {3} is not registered as a site server on NS. It may be temporary situation until collections update on the NS is performed. Please make sure that this computer is registered on NS as site server. In case of disaster recovery scenario, run 'NS.Restore Task Servers' Windows Schedule.", resourceGuid, version, build, Core.NSResourceGuid));
					}

					// The task server is stored only after the OS, version and site server checks
					// have all passed.
					ClientTaskServersHelper.RegisterTaskServer(Core.NSResourceGuid, serverGuid, resourceGuid, Guid.Empty, version, build, httpPort, httpsPort);
					//New: Get the TS configuration from the server

					TaskServiceConfigurationPolicy policy = TaskServiceConfigurationPolicy.GetPolicyTargetedToTaskServer(resourceGuid, true, true, true);
					// tsConfig is null when no configuration policy targets this resource. Callers
					// must handle that.
					tsConfig = policy?.Parse();

					if (tsConfig != null) {
						if (LogHelper.ClientTaskServer > 0 && DiagnosticsLog.IsTrace) {
							DiagnosticsLog.ReportVerbose("The Task Server " + resourceGuid + " (version: " + version + "." + build + ") settings are stored in policy '" + policy.Name + "' (" + policy.Guid + ")");
						}
					}

					DiagnosticsLog.ReportInfo("Task Server " + resourceGuid + " (version: " + version + "." + build + ") is successfully registered on NS");
				}
			}
		}

		/// <summary>
		/// Initializes the connection.
		/// </summary>
		[System.Runtime.CompilerServices.MethodImpl(methodImplOptions: MethodImplOptions.AggressiveInlining)]
		[System.Runtime.TargetedPatchingOptOut("Performance critical")]
		public void Initialize()
		{
		}

		private static readonly Singleton<List<string>> WhiteListInstance = new Singleton<List<string>>(true,
			() => {
				var retVal = DataAccessLayer<TaskServer>.Instance.GetProceduresInWhiteList();
				if (NsTrace.IsVerbose) NsTrace.ReportVerbose("White list loaded: " + (retVal == null ? 0 : retVal.Count), LogCategory);
				return retVal;
			}
			);

		private static List<string> WhiteList
		{
			[System.Runtime.CompilerServices.MethodImpl(methodImplOptions: MethodImplOptions.AggressiveInlining)]
			[System.Runtime.TargetedPatchingOptOut("Performance critical")]
			get {
				return WhiteListInstance.Value;
			}
		}

		/// <summary>
		/// This method is not used. Use GetTaskVersion(TaskVersionGuid taskVersionGuid, bool strict)
		/// </summary>
		/// <param name="taskVersionGuid">UUID of the task version required</param>
		/// <returns>Data of the task, or null if not found</returns>
		[System.Runtime.CompilerServices.MethodImpl(methodImplOptions: MethodImplOptions.AggressiveInlining)]
		[System.Runtime.TargetedPatchingOptOut("Performance critical")]
		[Obsolete("This method is not used. Use GetTaskVersion(TaskVersionGuid taskVersionGuid, bool strict)")]
		public ClientTaskData GetTaskVersion(TaskVersionGuid taskVersionGuid)
		{
			return Brareza.TaskManagement.ClientTask.Data.BrarezaSQLDataEngine.GetTaskItemData(taskVersionGuid, true);
		}

		/// <summary>
		/// Returns the task data.
		/// </summary>
		/// <param name="taskVersionGuid">UUID of the task version required</param>
		/// <param name="strict">if set to <c>true</c> strict load mode is applied, no strong fall-back to earlier versions on case of task load failure. This ignores the last-ratified version configuration.</param>
		/// <returns>Data of the task, or null if not found</returns>
		[System.Runtime.CompilerServices.MethodImpl(methodImplOptions: MethodImplOptions.AggressiveInlining)]
		[System.Runtime.TargetedPatchingOptOut("Performance critical")]
		public ClientTaskData GetTaskVersion(TaskVersionGuid taskVersionGuid, bool strict)
		{
			return Brareza.TaskManagement.ClientTask.Data.BrarezaSQLDataEngine.GetTaskItemData(taskVersionGuid, strict);
		}

		#region Reporting Task Execution Status
		/// <summary>
		/// Serializes and reports the task status for a task.
		/// </summary>
		/// <param name="statusXml">statusXml of the status</param>
		public void SendStatusXml(string statusXml)
		{
			Hashtable paramHash = new Hashtable(1);
			paramHash["statusCollection"] = statusXml;
			RemotingProxy.GetRemotingRequestService(ServiceName.AgentWebService).SendRequest("ReportStatusXml", paramHash);
		}
		#endregion

		/// <summary>
		/// Reads client network info from database.
		/// </summary>
		/// <param name="clientResourceGuid">Guid identifying the client resource</param>
		/// <returns>A ClientNetworkEntryList object containing network info of specified client, null if database error occurs</returns>
		public ClientNetworkEntryList GetClientNetworkInformation(BrarezaResourceGuid clientResourceGuid)
		{
			using (CodeProfiler cp = CodeProfiler.StartProfiling(LogCategory, "GetClientNetworkInformation")) {
				using (ScopedConnection.GetTopContext()) {

					ClientNetworkEntryList clientNetworkList = new ClientNetworkEntryList();

					List<ResourceNetworkInfoDal> networkInfoList = DataAccessLayer<TaskServer>.Instance.SelectResourceNetworkInformation(clientResourceGuid.Guid);

					// When there is no network data, an empty list is returned, not null.
					if (networkInfoList != null && networkInfoList.Count > 0) {
						clientNetworkList.AddRange(networkInfoList.Select(networkInfo => new ClientNetworkEntry(networkInfo.MacAddress, networkInfo.IpAddress, networkInfo.SubnetMask, networkInfo.Subnet)));
					}

					return clientNetworkList;
				}
			}

		}

		/// <summary>
		/// Reads a session parameter from the database.
		/// </summary>
		/// <param name="taskInstanceGuid"></param>
		/// <returns>A DataTable object containing base properties of a task instance</returns>
		[System.Runtime.CompilerServices.MethodImpl(methodImplOptions: MethodImplOptions.AggressiveInlining)]
		[System.Runtime.TargetedPatchingOptOut("Performance critical")]
		public DataTable LoadTaskInstance(Guid taskInstanceGuid)
		{
			return DataAccessLayer<TaskServer>.Instance.SelectTaskInstanceBaseData(taskInstanceGuid);
		}

		/// <summary>
		/// Reads task output parameters from the database.
		/// </summary>
		/// <param name="taskInstanceGuid">The taskInstanceGuid of the task</param>
		/// <returns>Task output properties</returns>
		[System.Runtime.CompilerServices.MethodImpl(methodImplOptions: MethodImplOptions.AggressiveInlining)]
		[System.Runtime.TargetedPatchingOptOut("Performance critical")]
		public SerializedParameterCollection SelectTaskOutputProperties(Guid taskInstanceGuid)
		{
			var retVal = DataAccessLayer<TaskServer>.Instance.SelectTaskOutputProperties(taskInstanceGuid);
			return SerializedParameterListToCollection(retVal);
		}

		/// <summary>
		/// Reads task input parameters from the database.
		/// The parameters of the tokenized parameters are filtered out.
		/// </summary>
		/// <param name="taskInstanceGuid">The taskInstanceGuid of the task</param>
		/// <returns>Task input properties</returns>
		public SerializedParameterCollection SelectTaskInputProperties(Guid taskInstanceGuid)
		{
			var paramInfoList = GetNotFilteredTaskInputProperties(taskInstanceGuid);
			// Parameters are recognised as tokenized by a key that contains the token definitions
			// marker, not by their type.
			var tokenParamKeyList = paramInfoList.Keys.Where(paramKey => paramKey.Contains(InputParamConstants.TokenDefinitions)).ToList();

			//if there are no tokenized parameters, return the list
			if (tokenParamKeyList.Count <= 0) {
				return paramInfoList;
			}

			//don't need the sql, we only need names of params
			var tokenizedParams = new ParameterValueCollection();

			foreach (string key in tokenParamKeyList) {
				var taskTokens = paramInfoList[key].ToValue() as TokenDefinitionCollection;

				// A matching key whose value is not a TokenDefinitionCollection keeps its original
				// value.
				if (taskTokens != null) {
					var tokenDefinitions = new TokenDefinitionCollection();

					foreach (string tokenName in taskTokens.Keys) {
						SellarixLog.ReportTrace("SelectTaskInputProperties.NotificationServerLocalConnection  removed SQL from token {0}", tokenName);
						// Only token names are kept and their SQL is blanked, so the SQL text is
						// not passed on in these input properties.
						tokenDefinitions.Add(tokenName, string.Empty);
					}

					tokenizedParams.Add(key, tokenDefinitions);
				}
			}

			//if all tokens parameters are filtered, return the list
			if (tokenizedParams.Count <= 0) {
				// This is reached when no matching key held a TokenDefinitionCollection, and the
				// collection is returned unchanged.
				return paramInfoList;
			}

			//replace tokenized parameters
			foreach (var item in tokenizedParams.ToSerializedParameterCollection()) {
				// Remove is called before Add so the existing key is replaced rather than
				// duplicated.
				paramInfoList.Remove(item.Key);
				paramInfoList.Add(item.Key, item.Value);
			}

			return paramInfoList;
		}

		/// <summary>
		/// Gets the requested client tasks with maximum number of requests being 5000.
		/// </summary>
		/// <param name="clientTaskServerGuid">Task server identified</param>
		/// <returns>A list containing HttpRequestLogExecData objects</returns>
		[System.Runtime.CompilerServices.MethodImpl(methodImplOptions: MethodImplOptions.AggressiveInlining)]
		[System.Runtime.TargetedPatchingOptOut("Performance critical")]
		public DataTable GetClientTaskInstanceRequests(Guid clientTaskServerGuid)
		{
			return GetClientTaskInstanceRequests(clientTaskServerGuid, 5000);
		}

		/// <summary>
		/// Gets the requested client tasks.
		/// </summary>
		/// <param name="clientTaskServerGuid">Task server identified</param>
		/// <param name="maxRequests">Maximum count of requests</param>
		/// <returns>A list containing HttpRequestLogExecData objects</returns>
		[System.Runtime.CompilerServices.MethodImpl(methodImplOptions: MethodImplOptions.AggressiveInlining)]
		[System.Runtime.TargetedPatchingOptOut("Performance critical")]
		public DataTable GetClientTaskInstanceRequests(Guid clientTaskServerGuid, int maxRequests)
		{
			return GetClientTaskInstanceRequests(clientTaskServerGuid, maxRequests, null);
		}

		/// <summary>
		/// Gets the requested client tasks.
		/// </summary>
		/// <param name="clientTaskServerGuid">Task server identified</param>
		/// <param name="maxRequests">Maximum count of requests</param>
		/// <param name="allowedEps"></param>
		/// <returns>A list containing HttpRequestLogExecData objects</returns>
		public DataTable GetClientTaskInstanceRequests(Guid clientTaskServerGuid, int maxRequests, List<Guid> allowedEps)
		{
			// A zero or negative limit returns null rather than an empty table.
			if (maxRequests <= 0) {
				if (ServerTaskVerboseLevel.Medium) DiagnosticsLog.ReportProfile("Requested " + maxRequests + " client task instance requests to be loaded, skipping.");
				return null;
			}

			int reqsCount;
			DataTable cteReqDt;

			using (var cp = CodeProfiler.StartProfiling(LogCategory, "GetClientTaskInstanceRequests")) {
				using (ScopedConnection.GetTopContext())
				using (SecurityContext.GetContext(internalQuery: false)) {
					if (cp != null) {
						cp.Attach("server", clientTaskServerGuid);
						cp.AttachPositive("maxRequests", maxRequests);
					}

					// The task server's activity timestamp is updated before requests are loaded.
					// A failure there is only logged, so it never blocks loading.
					UpdateActivityStatus(clientTaskServerGuid);

					cteReqDt = LoadRequests(clientTaskServerGuid, maxRequests, allowedEps);

					//Debug the loaded data:
					reqsCount = cteReqDt == null ? 0 : cteReqDt.Rows.Count;
					if (cp != null) { cp.AttachPositive("count", reqsCount); }

					if (LogHelper.TaskExecution > 1 && DiagnosticsLog.IsProfile) {
						DiagnosticsLog.ReportProfile("Retrieved " + reqsCount + " (max: " + maxRequests + ") client task requests for Task Server, id=" + clientTaskServerGuid + ", allowed(active) enpoints count=" + (allowedEps == null ? "<All>" : allowedEps.Count.ToString(CultureInfo.InvariantCulture)));
					}
				}
			}

			return cteReqDt;
		}

		private DataTable LoadRequests(Guid clientTaskServerGuid, int maxRequests, List<Guid> allowedEps)
		{
			DataTable cteReqDt;
			using (CodeProfiler cp = CodeProfiler.StartProfiling(LogCategory, "LoadRequests")) {
				// A null list means all endpoints and selects the two-argument procedure. An empty
				// list becomes an empty CSV string and goes to the filtered procedure.
				string allowedEpsCsv = allowedEps != null ? allowedEps.Glue(',') : null;
				// The load runs in a transaction that is retried on deadlock, so the delegate must
				// tolerate running more than once.
				cteReqDt = AdminDatabaseContext.PerformTransactedDeadlockRetry(
					ctx => {
						if (allowedEpsCsv == null) return DataAccessLayer<TaskServer>.Instance.GetClientTaskInstanceRequests2(clientTaskServerGuid, maxRequests);
						else return DataAccessLayer<TaskServer>.Instance.GetClientTaskInstanceRequests3(clientTaskServerGuid, maxRequests, allowedEpsCsv);
					}, "Loading client task instance requests", LogCategory);
			}
			return cteReqDt;
		}

		private void UpdateActivityStatus(Guid clientTaskServerGuid)
		{
			using (CodeProfiler cp = CodeProfiler.StartProfiling(LogCategory, "UpdateActivityStatus"))
				using (SecurityContext.GetContext(AppIdentity.AccountGuid, true)) {
					// All exceptions are swallowed here on purpose, so that a failed status update
					// cannot fail the request poll.
					try {
						ResourceDataTable rt = new ResourceDataTable(Item.GetItem<ResourceDataClass>(Constants.Guids.ClientTaskServersDc));
						rt.Load(clientTaskServerGuid);
						// If the task server has no row in the data class, nothing is saved.
						if (rt.Rows.Count > 0) {
							DataRow dr = rt.SingletonRow;
							dr["IsActive"] = 1;
							dr["LastTaskCheck"] = DateTime.Now;
							rt.Save();
						}
					}
					catch (Exception exc) { DiagnosticsLog.ReportException(DiagnosticsLog.SEVERITY_WARNING, "Failed to update client task activity status for: " + clientTaskServerGuid, exc); }
				}
		}
		

		/// <summary>
		/// Gets the emergency client task instance (requests).
		/// </summary>
		/// <param name="clientTaskServerGuid">The client task server GUID.</param>
		/// <param name="maxRequests">The max requests.</param>
		/// <returns></returns>
		public DataTable GetEmergencyClientTaskInstanceRequests(Guid clientTaskServerGuid, int maxRequests)
		{
			// Same rule as for normal requests: a zero or negative limit returns null without
			// touching the database.
			if (maxRequests <= 0) {
				if (ServerTaskVerboseLevel.Medium) DiagnosticsLog.ReportProfile("Requested " + maxRequests + " emergency client task instance requests to be loaded, skipping.");
				return null;
			}

			using (CodeProfiler cp = CodeProfiler.StartProfiling(LogCategory, "GetEmergencyClientTaskInstanceRequests")) {
				using (ScopedConnection.GetTopContext()) {
					if (cp != null) {
						cp.Attach("server", clientTaskServerGuid);
						cp.AttachPositive("maxRequests", maxRequests);
					}

					DataTable dataSet = AdminDatabaseContext.PerformTransactedDeadlockRetry(
					ctx => DataAccessLayer<TaskServer>.Instance.GetEmergencyClientTaskInstanceRequests(clientTaskServerGuid, maxRequests), "Loadiong emergency client task instance requests", LogCategory);

					//Debug the loaded data:
					int reqsCount = dataSet == null ? 0 : dataSet.Rows.Count;

					if (LogHelper.TaskExecution > 1 && DiagnosticsLog.IsProfile) {
						DiagnosticsLog.ReportProfile("Retrieved " + reqsCount + " (max: " + maxRequests + ") emergency client task requests for Task Server, id=" + clientTaskServerGuid);
					}

					return dataSet;
				}
			}
		}

		/// <summary>
		/// Adds a client GUID to the list of active clients.
		/// </summary>
		/// <param name="resourceGuid">The client GUID to add.</param>
		/// <param name="clientJobInstanceGuid">The guid of the job that is executed by the ResourceGuid.</param>
		/// <param name="taskServerGuid">The client task server GUID.</param>
		[System.Runtime.CompilerServices.MethodImpl(methodImplOptions: MethodImplOptions.AggressiveInlining)]
		[System.Runtime.TargetedPatchingOptOut("Performance critical")]
		public void AddClientActiveJob(Guid resourceGuid, Guid clientJobInstanceGuid, Guid taskServerGuid)
		{
			DataAccessLayer<TaskServer>.Instance.SetClientActiveJob(resourceGuid, clientJobInstanceGuid, taskServerGuid);
		}

		/// <summary>
		/// Removes a client GUID from the list of active clients.
		/// </summary>
		/// <param name="resourceGuid">The client GUID to remove.</param>
		/// <param name="clientJobInstanceGuid">The guid of the job that is executed by the ResourceGuid.</param>
		/// <param name="taskServerGuid">The client task server GUID.</param>
		[System.Runtime.CompilerServices.MethodImpl(methodImplOptions: MethodImplOptions.AggressiveInlining)]
		[System.Runtime.TargetedPatchingOptOut("Performance critical")]
		public void RemoveClientActiveJob(Guid resourceGuid, Guid clientJobInstanceGuid, Guid taskServerGuid)
		{
			DataAccessLayer<TaskServer>.Instance.RemoveClientActiveJob(resourceGuid, clientJobInstanceGuid, taskServerGuid);
		}

		/// <summary>
		/// Calls a stored procedure in the database to restart in progress pushes.
		/// </summary>
		/// <param name="clientTaskServerGuid">Task server identified</param>
		public void RestartTaskServerRequests(Guid clientTaskServerGuid)
		{
			using (CodeProfiler cp = CodeProfiler.StartProfiling(LogCategory, "RestartTaskServerRequests")) {
				using (AdminDatabaseContext.GetTopContext()) {
					if (cp != null) { cp.Attach("server", clientTaskServerGuid); }

					AdminDatabaseContext.PerformTransactedDeadlockRetry(
					ctx => DataAccessLayer<TaskServer>.Instance.RestartTaskServerRequests(clientTaskServerGuid), "Restarting task server requests", LogCategory);
				}
			}
		}

		/// <summary>
		/// Sets the IsActive flag for the Resource.
		/// </summary>
		/// <param name="resourceGuids">The Client List</param>
		/// <param name="isActive">The is active int: 0 for not, 1 for active.</param>
		/// <param name="clientTaskServerGuid">The client task server GUID.</param>
		[System.Runtime.CompilerServices.MethodImpl(methodImplOptions: MethodImplOptions.AggressiveInlining)]
		[System.Runtime.TargetedPatchingOptOut("Performance critical")]
		public void UpdateClientTaskRegistration(List<Guid> resourceGuids, bool isActive, Guid clientTaskServerGuid)
		{
			ClientTaskServersHelper.UpdateClientTaskRegistration(resourceGuids, isActive ? 1 : 0, clientTaskServerGuid);
		}

		/// <summary>
		/// Gets the client's computer name.
		/// </summary>
		/// <param name="resourceGuid">Guid identifying the client</param>
		/// <returns>Client's name from ClientInfo view, otherwise an empty string</returns>
		[Obsolete("This method is not used in 7.5 SP1 and will be removed in future.")]
		public string GetComputerName(Guid resourceGuid)
		{
			string retVal = String.Empty;
			List<ClientInfoDal> dataSet = DataAccessLayer<TaskServer>.Instance.GetClientInformation(new Collection<Guid> { resourceGuid });

			// An unknown resource gives an empty string, not null.
			if (dataSet != null && dataSet.Count > 0) {
				retVal = dataSet[0].Name;
			}

			return retVal;
		}

		/// <summary>
		/// Builds a list of client references, for each returns the client GUID and its name.
		/// </summary>
		/// <param name="clientGuids">The client GUIDs to retrieve names for</param>
		[Obsolete("Not in use since 7.5 SP1. Please, use the method \"GetClientNames\" instead.")]
		public string BuildClientNameMapXml(List<Guid> clientGuids)
		{
			List<ClientInfoDal> clientInformations = DataAccessLayer<TaskServer>.Instance.GetClientInformation(clientGuids);

			// When the client information is null, the document still carries count="0" and has no
			// client elements.
			var sb = StringBuilderCache.ToXml("clientNameMap", wr => {
				wr.WriteAttributeString("count", (clientInformations == null ? "0" : clientInformations.Count.ToString(CultureInfo.InvariantCulture)));
				if (clientInformations != null && clientInformations.Count > 0) {
					foreach (ClientInfoDal clientInfo in clientInformations) {
						wr.WriteStartElement("client");
						wr.WriteAttributeString("guid", clientInfo.Guid.ToString());
						wr.WriteAttributeString("name", clientInfo.Name);
						wr.WriteEndElement();
					}
				}
			});

			return sb;
		}

		#region GUID and Name

		/// <summary>
		/// Retrieves client GUID+Name pairs.
		/// </summary>
		/// <param name="clientGuids">The Clients to retrieve names for.</param>
		/// <returns></returns>
		[System.Runtime.CompilerServices.MethodImpl(methodImplOptions: MethodImplOptions.AggressiveInlining)]
		[System.Runtime.TargetedPatchingOptOut("Performance critical")]
		public Dictionary<Guid, string> GetClientNames(List<Guid> clientGuids)
		{
			return DataAccessLayer<TaskServer>.Instance.GetClientNames(clientGuids);
		}
		#endregion
		#region Parameters
		/// <summary>
		/// Reads the instance inputs from the database.
		/// The parameters of the tokenized parameters are NOT filtered out.
		/// </summary>
		/// <param name="taskInstanceGuid">The taskInstanceGuid of the task</param>
		/// <returns>SerializedParameterCollection of the instanceInputs</returns>
		//need instance parameters in SQL token to resolve tokenized parameters	
		[System.Runtime.CompilerServices.MethodImpl(methodImplOptions: MethodImplOptions.AggressiveInlining)]
		[System.Runtime.TargetedPatchingOptOut("Performance critical")]
		public SerializedParameterCollection GetInstanceInputParameters(Guid taskInstanceGuid)
		{
			var retVal = DataAccessLayer<TaskServer>.Instance.GetTaskParameters(taskInstanceGuid);
			return SerializedParameterListToCollection(retVal);
		}

		private static SerializedParameterCollection GetNotFilteredTaskInputProperties(Guid taskInstanceGuid)
		{
			return SerializedParameterListToCollection(DataAccessLayer<TaskServer>.Instance.SelectTaskInputProperties(taskInstanceGuid));
		}

		private static SerializedParameterCollection SerializedParameterListToCollection(IList<SerializedParameterDal> paramList)
		{
			SerializedParameterCollection collection = new SerializedParameterCollection();
			// A null list gives an empty collection rather than null.
			if (paramList != null) {
				foreach (SerializedParameterDal param in paramList) {
					collection.Add(param.PropertyKey, new ParamInfo(param.ParamType, param.ParamValue));
				}
			}
			return collection;
		}
		#endregion

		#region Task Server Management
		/// <summary>
		/// Shuts down the task server.
		/// </summary>
		/// <param name="clientTaskServerGuid">The client task server GUID.</param>
		[System.Runtime.CompilerServices.MethodImpl(methodImplOptions: MethodImplOptions.AggressiveInlining)]
		[System.Runtime.TargetedPatchingOptOut("Performance critical")]
		public void ShutdownTaskServer(Guid clientTaskServerGuid)
		{
			ClientTaskServersHelper.ShutdownTaskServer(clientTaskServerGuid);
		}

		/// <summary>
		/// Selects the latest client task versions.
		/// </summary>
		/// <returns>Data set with non-archived tasks</returns>
		[System.Runtime.CompilerServices.MethodImpl(methodImplOptions: MethodImplOptions.AggressiveInlining)]
		[System.Runtime.TargetedPatchingOptOut("Performance critical")]
		public DataTable GetLatestClientTaskVersions()
		{
			return DataAccessLayer<TaskServer>.Instance.GetLatestTaskVersions();
		}

		/// <summary>
		/// Deletes the task instance requests.
		/// </summary>
		/// <param name="taskInstanceGuids">List of requests to delete for the given Task Server</param>
		public void DeleteTaskInstanceRequests(List<Guid> taskInstanceGuids)
		{
			// A null or empty list returns without opening a database context.
			if (taskInstanceGuids == null || taskInstanceGuids.Count <= 0) return;

			using (CodeProfiler profiler = CodeProfiler.StartProfiling(LogCategory, "DeleteTaskInstanceRequests")) {
				using (ScopedConnection.GetTopContext()) {
					if (profiler != null) { profiler.AttachCount("count", taskInstanceGuids); }
					DataAccessLayer<TaskServer>.Instance.DeleteTaskInstanceRequests(taskInstanceGuids);
				}
			}
		}

		/// <summary>
		/// Deletes task instance requests by group..
		/// </summary>
		/// <param name="groups">List of groups of request to delete for the given Task Server</param>
		[Obsolete("Will be removed in a future release. Please use method DeleteTaskInstanceRequests.")]
		public void DeleteTaskInstanceRequestsByGroups(List<List<Guid>> groups)
		{
			// Each group is deleted with its own call, in list order, all inside the same top
			// context.
			if (groups == null || groups.Count <= 0) return;

			using (CodeProfiler profiler = CodeProfiler.StartProfiling(LogCategory, "DeleteTaskInstanceRequestsByGroups")) {
				using (ScopedConnection.GetTopContext()) {
					if (profiler != null) { profiler.AttachCount("count", groups); }

					foreach (List<Guid> taskInstanceGuids in groups) {
						DataAccessLayer<TaskServer>.Instance.DeleteTaskInstanceRequests(taskInstanceGuids);
					}
				}
			}
		}
		#endregion




		/// <summary>
		/// Returns the parameter names of the SQL token by specified name.
		/// </summary>
		/// <param name="tokenName"></param>
		/// <param name="taskInstanceGuid"></param>
		/// <returns>Parameter names of the SQL token</returns>
		public List<string> GetSqlTokenParams(string tokenName, Guid taskInstanceGuid)
		{
			//find token which contain SQL token
			string sql = GetSqlTokenByName(tokenName);

			if (string.IsNullOrEmpty(sql)) {
				// A token without SQL, or an unknown token, yields an empty list rather than null.
				return new List<string>();
			}

			// split after each '%'. Parameters of tokens are surrounded by '%'.
			// With each split, the parameters are every other index starting at index=1. Exp:  [foo - %one%, foo - %two%, foo]
			string[] sqlSplit = sql.Split('%');
			// With sql "a %x% b %y%" the split gives ["a ", "x", " b ", "y", ""]. Parameter names
			// therefore sit at the odd indexes, and at most half the parts can be names.
			var paramKeys = new List<string>(sqlSplit.Length / 2);

			//go through params skipping the even indexes.
			for (int i = 1; i < sqlSplit.Length; i += 2) {
				// A SQL text with an unmatched '%' puts whatever follows the last '%' at an odd
				// index, so that text is taken as a name too.
				string param = sqlSplit[i];

				//get rid of dups
				if (!paramKeys.Contains(param)) {
					paramKeys.Add(param);
				}
			}

			return paramKeys;
		}

		/// <summary>
		/// Return the result of token SQL statement (SQL token).
		/// </summary>
		/// <param name="tokenName">Token name</param>
		/// <param name="taskInstanceGuid">Instance of the task</param>
		/// <param name="tokenParams">Values of token parameters</param>
		/// <returns>Value of token</returns>
		public string GetSqlTokenValue(string tokenName, Guid taskInstanceGuid, SerializedParameterCollection tokenParams)
		{
			//find token which contain SQL token and select its value for dynamic tokens
			string value = GetSqlTokenByName(tokenName);

			//no need to queiry SQL-less token values
			if (String.IsNullOrEmpty(value)) {
				// A token without SQL never opens a database command.
				return String.Empty;
			}

			object tokenValueObject;

			using (AdminDatabaseContext db = AdminDatabaseContext.GetContext())
			using (var cmd = (SqlCommand)db.CreateCommand()) {
				//if tokens have parameters, bind them to the command
				value = SubstituteParameters(value, tokenParams, cmd);
				cmd.CommandText = value;
				cmd.CommandType = CommandType.Text;

				if (NsTrace.IsProfile && LogHelper.Tokens > 0) {
					NsTrace.ReportProfile("Resolving token: [" + tokenName + "] by SQL:\n" + value, LogCategory);
				}

				tokenValueObject = cmd.ExecuteScalar();
			}

			// Both a missing row and a SQL NULL result become an empty string.
			if (tokenValueObject == null || tokenValueObject == DBNull.Value) {
				return String.Empty;
			}

			return tokenValueObject.ToString();
		}

		private static string SubstituteParameters(string sql, SerializedParameterCollection tokenParams, SqlCommand cmd)
		{
			// With no values, the SQL runs as stored, with its %name% placeholders still in place.
			if (tokenParams == null || tokenParams.Count <= 0) {
				return sql;
			}

			//Each %name% placeholder (including a quoted '%name%' literal) is replaced by a command parameter holding its value.
			StringBuilder sb = StringBuilderOps.Get(sql);
			int index = 0;
			foreach (KeyValuePair<string, ParamInfo> param in tokenParams) {
				string placeholder = "%" + param.Key + "%";
				string parameterName = "@tokenParam" + index.ToString(CultureInfo.InvariantCulture);
				index++;
				// The replacements run from the longest quoted form to the bare one. If the bare
				// %name% were replaced first, a literal such as N'%site%' would become
				// N'@tokenParam0', which is a string constant rather than a parameter. In this
				// order it becomes @tokenParam0.
				sb.Replace("N'" + placeholder + "'", parameterName);
				sb.Replace("'" + placeholder + "'", parameterName);
				sb.Replace(placeholder, parameterName);
				// A null value is bound as an empty string, so a placeholder never binds to SQL
				// NULL.
				cmd.Parameters.AddWithValue(parameterName, param.Value.ParamValue ?? string.Empty);
			}
			sql = StringBuilderOps.Exit(ref sb);
			return sql;
		}

		#region Client Merges

		/// <summary>
		/// Gets the token SQL using the passed token name.
		/// </summary>
		/// <param name="tokenName">Name of the token.</param>
		/// <returns>Token SQL (if any)</returns>
		internal static string GetSqlTokenByName(string tokenName)
		{
			// Only a SimpleToken yields SQL. Any other token type, or a name that is not found,
			// gives an empty string.
			string sql = string.Empty;

			BaseToken token = BaseToken.FindToken(tokenName);
			if (token != null) {

				SimpleToken semiPersistentToken = token as SimpleToken;
				if (semiPersistentToken != null) {
					sql = semiPersistentToken.Parse(tokenName);
				}
			}
			return sql;
		}
		#endregion

		public DataSet ExecuteStoredProcedure(StoredProcedureDefinition spParams)
		{
			DataSet res = new DataSet();

			// Check to ensure the stored procedure is in the white list
			if (WhiteList != null && WhiteList.Exists(sp => String.Compare(sp, spParams.Command, StringComparison.Ordinal) == 0)) {

				// ensure the culture will be always invariant, it may prevent nasty mmmdd versus ddmmm dates flipping in some cultures
				res.Locale = CultureInfo.InvariantCulture;

				using (AdminDatabaseContext db = AdminDatabaseContext.GetContext())
				using (var cmd = (SqlCommand)db.CreateCommand()) {
					SetupSqlCommand(spParams, cmd);

					using (var adapt = new SqlDataAdapter()) {
						adapt.SelectCommand = cmd;
						// AddWithKey also loads primary keys and unique constraints into the
						// filled tables.
						adapt.MissingSchemaAction = MissingSchemaAction.AddWithKey;
						// fill with primary keys and unique constraints
						adapt.Fill(res);
					}
				}
			}
			else {
				// A rejected call still returns an empty DataSet, not null, so callers cannot tell
				// rejection apart from a procedure that returned no tables.
				SellarixLog.ReportWarning("Attempt to execute procedure '{0}' that does not exist in the white list", spParams.Command);
			}
			return res;
		}

		protected void SetupSqlCommand(StoredProcedureDefinition command, SqlCommand cmd)
		{
			// Execute specified stored procedure on this object.
			cmd.CommandText = command.Command;
			cmd.CommandType = CommandType.StoredProcedure;

			// Clear previous parameters.
			cmd.Parameters.Clear();

			// Iterate through parameters and initialize the command.
			if (command.ParamTypeValue != null) {
				// ParamTypeValue is read as consecutive triplets of name, SqlDbType and value. Its
				// length must be a multiple of 3, or the last iteration indexes past the end.
				for (int i = 0; i < command.ParamTypeValue.Length; i += 3) {
					// Add next paramater.
					cmd.Parameters.Add((String)command.ParamTypeValue[i], (SqlDbType)command.ParamTypeValue[i + 1]).Value = command.ParamTypeValue[i + 2];
				}
			}
		}

		private void Dispose(bool disposing)
		{
			// The lock matches the one in LogUnsuccessfulRegistrationAttempt, so clearing cannot
			// overlap a running check.
			lock (_unsuccessfullRegAttempts) {
				_unsuccessfullRegAttempts.Clear();
			}
		}

		void IDisposable.Dispose()
		{
			Dispose(true);
		}

		#region Server support methods

		internal static void GetClientMerges(GetTaskRequestsData req, DataSet result, XmlNode xr, string name)
		{
			Brareza.TaskManagement.DAL.TmResourceMerges merges = GetMerges(req, xr, name);
			if (merges != null) Brareza.TaskManagement.DAL.TmResourceMergesExtensions.Add(merges, result);
		}

		internal static void GetClientMerges(GetTaskRequestsData req, Hashtable result, XmlNode xr, string name)
		{
			Brareza.TaskManagement.DAL.TmResourceMerges merges = GetMerges(req, xr, name);
			if (merges != null) Brareza.TaskManagement.DAL.TmResourceMergesExtensions.Add(merges, result);
		}

		internal static Brareza.TaskManagement.DAL.TmResourceMerges GetMerges(GetTaskRequestsData req, XmlNode xr, string name)
		{
			using (CodeProfiler cp = CodeProfiler.StartProfiling(req == null ? LogCategory : req.LogCategory, "GetMerges")) {
				// When merging is disabled, null is returned, and callers add nothing to the
				// result.
				if (!ServerTaskManager.IsMergeEnabled) {
					if (cp != null) cp.Attach("merge", "disabled");
					return null;
				}

				Brareza.TaskManagement.DAL.TmResourceMerges merges;
				long minTime = XmlHelper.GetAttr(xr, "minTime", null).Str2Long(0);
				// minTime is in UTC ticks and is only used when it lies after the SQL Server
				// minimum date. Otherwise the request falls back to id-based paging.
				if (minTime > 0 && minTime > SqlDateTime.MinValue.TimeTicks) {
					DateTime d = DateTime.SpecifyKind(new DateTime(minTime), DateTimeKind.Utc).ToLocalTime();
					if (cp != null) cp.Attach("minTime", d);
					merges = DataAccessLayer<Brareza.TaskManagement.DAL.TaskServer>.Instance.GetMergesByTime(req == null ? Guid.Empty : req.TaskServerGuid, d);
				}
				else {
					// A missing minId defaults to -1.
					long minId = XmlHelper.GetAttr(xr, "minId", null).Str2Long(-1);
					if (cp != null) cp.Attach("minId", minId);
					merges = DataAccessLayer<Brareza.TaskManagement.DAL.TaskServer>.Instance.GetMergesById(req == null ? Guid.Empty : req.TaskServerGuid, minId);
				}

				if (cp != null && merges != null) cp.AttachPositive("merges", merges.Count);
				if (cp != null && merges != null) cp.Attach("maxId", merges.MaxId);
				return merges;
			}
		}

		private sealed class GetClientTaskRequestsData : GetTaskRequestsData
		{
			private readonly NotificationServerLocalConnection _host;

			public GetClientTaskRequestsData(NotificationServerLocalConnection host, Guid taskServerGuid, string requestXml)
				: base(taskServerGuid, requestXml, NotificationServerLocalConnection.LogCategory, LogHelper.ClientTaskServer)
			{
				_host = host;
			}

			public override void Load(DataSet result, XmlNode xr, string name)
			{
				// Section names other than normal, emergency and merge are ignored.
				switch (name)
				{
					case "normal": _host.GetClientTaskInstanceRequests(this, result, xr, name); break;
					case "emergency": _host.GetEmergencyClientTaskInstanceRequests(this, result, xr, name); break;
					case "merge": NotificationServerLocalConnection.GetClientMerges(this, result, xr, name); break;
				}
			}
		}

		private void GetClientTaskInstanceRequests(GetTaskRequestsData req, DataSet result, XmlNode xr, string name)
		{
			List<Guid> allowedEps = GetTaskRequestsData.DeserializeGuidList(xr.SelectSingleNode("allowedEps"));
			// The limit is read from the section XML. An allowedEps node that is null or missing
			// is handled by DeserializeGuidList.
			var rt = req.WithMaxRequests(xr, maxRequests => GetClientTaskInstanceRequests(req.TaskServerGuid, maxRequests, allowedEps));
			result.Add(rt, name, true);
		}

		private void GetEmergencyClientTaskInstanceRequests(GetTaskRequestsData req, DataSet result, XmlNode xr, string name)
		{
			var rt = req.WithMaxRequests(xr, maxRequests => GetEmergencyClientTaskInstanceRequests(req.TaskServerGuid, maxRequests));
			result.Add(rt, name, true);
		}
		#endregion

		public DataSet GetClientMerges(Guid clientTaskServerGuid, DateTime fromTime)
		{
			if (!ServerTaskManager.IsMergeEnabled) return null;
			// DateTime.MinValue means all merges for the task server. Any other value is converted
			// to local time before the query.
			Brareza.TaskManagement.DAL.TmResourceMerges dt = fromTime == DateTime.MinValue ? DataAccessLayer<Brareza.TaskManagement.DAL.TaskServer>.Instance.GetMerges(clientTaskServerGuid) : DataAccessLayer<Brareza.TaskManagement.DAL.TaskServer>.Instance.GetMergesByTime(clientTaskServerGuid, fromTime.ToLocalTime());
			if (dt == null) return null;
			return Brareza.TaskManagement.DAL.TmResourceMergesExtensions.ToDataSet(dt);
		}

		public DataSet GetClientTaskRequests(Guid clientTaskServerGuid, string requestXml)
		{
			using (CodeProfiler cp = CodeProfiler.StartProfiling(LogCategory, "GetClientTaskRequests")) {
				using (ScopedConnection.GetTopContext()) {
					if (cp != null) {
						cp.Attach("server", clientTaskServerGuid);
						cp.Attach("requestLength", requestXml.SafeLength());
					}

					using (GetClientTaskRequestsData req = new GetClientTaskRequestsData(this, clientTaskServerGuid, requestXml)) {
						DataSet retval = req.Load();
						if (cp != null) { cp.AttachCount("results", retval.Tables); }
						return retval;
					}
				}
			}
		}
	}
}
