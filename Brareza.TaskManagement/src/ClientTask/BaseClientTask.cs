using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Xml;
using Brareza.DotNetLib;
using Brareza.DotNetLib.Collections;
using Brareza.DotNetLib.Constructs;
using EThrottleSeverity = Brareza.DotNetLib.Constructs.EThrottleSeverity;
using Brareza.DotNetLib.Data;
using Brareza.DotNetLib.Helpers;
using Brareza.DotNetLib.Logging;
using Brareza.DotNetLib.Text;
using Brareza.DotNetLib.Threading;
using Brareza.DotNetLib.Web;
using Brareza.DotNetLib.Xml;
using Brareza.Diagnostics.Utility;
using Brareza.NS;
using Brareza.Common;
using Brareza.NS.AgentManagement;
using Brareza.NS.Configuration.Constructs;
using Brareza.NS.ContextManagement;
using Brareza.NS.DataAccessLayer;
using Brareza.NS.Logging;
using Brareza.NS.Serialization;
using Brareza.NS.ItemManagement;
using Brareza.NS.Replication.Hierarchy;
using Brareza.NS.ResourceManagement;
using Brareza.NS.Scoping;
using Brareza.NS.Security;
using Brareza.NS.StandardItems.Collection.Scoping;
using Brareza.NS.StandardItems.SiteServer;
using Brareza.NS.StandardItems.Targeting;
using Brareza.NS.Targeting;
using Brareza.NS.Utilities;
using Brareza.Profiling.CodeProfiling;
using Brareza.TaskManagement.Common;
using Brareza.TaskManagement.Common.ClientTask;
using Brareza.TaskManagement.Common.ClientTask.Interfaces.Tasks;
using Brareza.TaskManagement.Common.Data;
using Brareza.TaskManagement.Common.Execution;
using Brareza.TaskManagement.Common.Execution.Engine;
using Brareza.TaskManagement.Common.Execution.Exceptions;
using Brareza.TaskManagement.DAL;
using Brareza.TaskManagement.Data;
using Brareza.TaskManagement.ServerTasks;
using Brareza.TaskManagement.ClientTask.AgentWeb;
using Brareza.TaskManagement.ClientTask.SiteServer;
using Brareza.TaskManagement.ClientTask.Data;
using Brareza.TaskManagement.Messaging;
using Brareza.TaskManagement.Performance;
using Brareza.TaskManagement.ClientTask.Tickle;
using Brareza.TaskManagement.ClientTask.Jobs;
using Brareza.TaskManagement.ClientTask.Jobs.Conditions;
using Brareza.TaskManagement.ClientTask.TaskAttributes;
using Brareza.TaskManagement.DisplayTypes;
using Brareza.TaskManagement.ClientTask.DisplayTypes;
using Brareza.TaskManagement.TaskAttributes;
using Brareza.TaskManagement.UI.Attributes;
using Brareza.TaskManagement.UI.ParamControls;
using Brareza.TaskManagement.ClientTask.Exceptions;
using Brareza.TaskManagement.ClientTask.UI.ParamControls;

namespace Brareza.TaskManagement.ClientTask
{
	using Brareza.Common.Collections.Generic;

	/// <summary>
	/// Represents an abstract class for a client task.  This defines all the
	/// interface methods that are required for a task of this type.  It also
	/// contains all of the drivers code to process the entire task.  
	/// </summary>
	[System.Runtime.InteropServices.Guid("af67f26a-9603-4b9f-bb44-df21337035d0")]
	public abstract class BaseClientTask: BaseServerTask, IClientTask
	{
		[Obsolete("This is now a function of the ClientTaskExecutionInstance()")]
		protected bool m_bRefreshTaskServersOnCreateInstance = true;
		private const string LogCategory = "BaseClientTask";

		/// <summary>
		/// Default interval for checking the status of a currently executing task.
		/// (5 minutes)
		/// </summary>
		private static readonly TimeSpan DefaultStatusCheckInterval = new TimeSpan(0, 0, 0, BaseClientTask.MinStatusCheckInterval*60);  //task polling interval set to 5 minutes
		/// <summary>
		/// Defines the minimum value for the client task status check interval.
		/// </summary>
		private const int MinStatusCheckInterval = 5;
		/// <summary>
		/// Defines the maximum value for the client task status check interval.
		/// </summary>
		private const int MaxStatusCheckInterval = 90*60;

		private static readonly int CommonStatusCheckIntervalRegVal = RegistryHelper.GetValue<int>(@"SOFTWARE\Brareza\TaskManagement\Settings\" + "JobTaskExecution", "ChildTaskStatusCheckInterval");
		/// <summary>
		/// A registry value of 0, or a missing one, leaves this at zero, and callers then fall back
		/// to CheckChildTaskStatusInterval; any other value is clamped to 5..5400 seconds, so 2
		/// becomes 5 and 9000 becomes 5400.
		/// </summary>
		private static readonly TimeSpan CommonStatusCheckInterval = new TimeSpan(0, 0, 0,
		                                                                          (CommonStatusCheckIntervalRegVal == 0
		                                                                           	? 0
		                                                                           	: (CommonStatusCheckIntervalRegVal < BaseClientTask.MinStatusCheckInterval)
		                                                                           	  	? BaseClientTask.MinStatusCheckInterval
		                                                                           	  	: ((CommonStatusCheckIntervalRegVal <= BaseClientTask.MaxStatusCheckInterval)
		                                                                           	  	   	? CommonStatusCheckIntervalRegVal
		                                                                           	  	   	: BaseClientTask.MaxStatusCheckInterval)));  //task polling interval set

		internal static int DefaultTaskRuntimeMinutesMinimum
		{
			get
			{
				return Brareza.NS.Configuration.Core.Settings.GetInt(@"TaskRuntimeMinutesMinimum", 1, int.MaxValue, 15);
			}
		}

		private static readonly BrarezaResourceManager ResMgr = BrarezaResourceManager.GetResourceManager(typeof (Brareza.TaskManagement.ClientTask.BaseClientTask));

		private static readonly BoolConfigurationSetting CtsFullUpdateSiteAssignmentsForUnmanaged = new BoolConfigurationSetting("CtsFullUpdateSiteAssignmentsForUnmanaged", false);

		/// <summary>
		/// Replication parameter naming the root task instance whose tree should be replicated.
		/// </summary>
		public static readonly string RootTaskInstanceGuid = "ROOT_TASK_INSTANCE_GUID";

		/// <summary>
		/// Defines names of nodes contained inside export XML.
		/// </summary>
		private static class NodeName
		{
			public const string ParentNodeTaskInstances = "ParentNodeTaskInstances";
		}

		internal override bool IsServerTypeTask
		{
			// client tasks are client tasks
			get { return false; }
		}

		/// <summary>
		/// Instructs task execution framework about whenever this client task should be restarted on another task server if current one
		/// will be dropped.
		/// </summary>
		public virtual bool EnsureExecutionByTaskServer
		{
			get { return false; }
		}

		/// <summary>
		/// Gets the default value for checking the status of a currently executing 
		/// task.  This allows classes to override this value for their own use.
		/// </summary>
		protected virtual TimeSpan DefaultServerTaskSleepTime
		{
			get { return BaseClientTask.DefaultStatusCheckInterval; }
		}

		/// <summary>
		/// Gets the interval to use when checking the status of a client task execution.
		///  If not set, then DefaultCheckChildTaskStatusInterval is used to set this.
		/// </summary>
		public virtual TimeSpan CheckChildTaskStatusInterval
		{
			get
			{
				// TimeSpan.MinValue marks "not set", so a task that never assigns the interval
				// follows DefaultServerTaskSleepTime, including any override of it.
				return m_checkChildTaskStatusInterval == TimeSpan.MinValue
				       	? DefaultServerTaskSleepTime
				       	: m_checkChildTaskStatusInterval;
			}
			set
			{
				// The accepted range is 5 to 5400 seconds inclusive, the same bounds that
				// OnFromVersionXml enforces on import.
				if ((value.TotalSeconds > BaseClientTask.MaxStatusCheckInterval) ||
				    (value.TotalSeconds < BaseClientTask.MinStatusCheckInterval))
				{
					throw new ArgumentException("CheckChildTaskStatusInterval must be between 5 seconds and 90 minutes");
				}
				m_checkChildTaskStatusInterval = value;
			}
		}
		/// <summary>
		/// MinValue is the "not set" sentinel; OnToVersionXml writes the interval only when it
		/// differs from this value.
		/// </summary>
		protected TimeSpan m_checkChildTaskStatusInterval = TimeSpan.MinValue;

		/// <summary>
		/// Gets a value indicating if we should refresh the client task server list when a 
		/// new client task execution instance is created. 
		/// </summary>
		[Obsolete("This is now a function of the ClientTaskExecutionInstance.")]
		public virtual bool RefreshTaskServersOnCreateInstance
		{
			get { return m_bRefreshTaskServersOnCreateInstance; }
			set { m_bRefreshTaskServersOnCreateInstance = value; }
		}

		/// <summary>
		/// Will force a refresh of task servers list on the server.
		/// </summary>
		/// <param name="webPath"></param>
		/// <param name="credentials"></param>
		public static void RefreshTaskServers( string webPath, ICredentials credentials )
		{
			SellarixHttpOps.ExecuteXmlTextReader( delegate( XmlTextReader r )
			{
				XmlTextReaderHelper.MoveToExpectedNode( r, "response" );
				// Any response whose result attribute is not "success" (compared
				// case-insensitively) is turned into an exception that carries the whole response
				// element.
				if( string.Compare( r.GetAttribute( "result" ), "success", StringComparison.OrdinalIgnoreCase ) != 0 )
				{
					throw new Exception( "An error was returned from the server: " + r.ReadOuterXml() );
				}
				return true;
			},
			              Encoding.UTF8,
			              webPath,
			              credentials, false );
		}

		/// <summary>
		/// Will force a refresh of task servers list on the server immediately (no throttling).
		/// </summary>
		public static void RefreshTaskServers()
		{
			RefreshTaskServers(true);
		}

		/// <summary>
		/// Converts raw action guid to human readable name.
		/// </summary>
		/// <param name="guid"></param>
		/// <returns></returns>
		private static string RefreshActionName( Guid guid )
		{
			return guid == ThrottledRefreshTaskServersActionGuid ? "throttled" : "immediate";
		}

		private static readonly Guid ThrottledRefreshTaskServersActionGuid = new Guid( "{EFAFAF61-FEE0-4183-AD89-41465B37A75E}" );

		private static readonly ThrottledLogAction<string, Exception> RefreshTaskServersFailedMessage =
			new ThrottledLogAction<string, Exception>( ( ( c, m ) => EThrottleSeverity.Minute ),
				                                      TimeSpan.FromMinutes( 5 ), 
													  delegate(string message, Exception exception, int errorCode, int severity)
													  {
														  EventLog.ReportException(severity, message, exception);
													  } );

	    private static void OnRefreshTaskServers( Guid actionGuid )
		{
			using (CodeProfiler operation = CodeProfiler.StartProfiling(LogCategory, "RefreshTaskServers"))
            {
                if ( operation != null )
                    operation.Attach( "action", RefreshActionName( actionGuid ) );
				try
				{
                    var tickleHost = ClientTaskTickleHost.Instance;
                    // When the tickle host is ready, the refresh goes through it; only otherwise
                    // is the refresh page requested over HTTP with the process's default
                    // credentials.
                    if ((tickleHost != null) && tickleHost.IsReady)
                    {
                        tickleHost.RequestTickle();
                    }
                    else
                    {
					    string url = UrlBuilder.Combine(Server.BaseBrarezaUrl, "TaskManagement/ClientTask/RefreshTaskServers.aspx?resourceGuid=" + Brareza.NS.Configuration.Core.NSResourceGuid);
					    RefreshTaskServers( url, CredentialCache.DefaultCredentials );
                    }
				}
				catch(Exception ex)
				{
					// Failures are logged through a throttled action rather than rethrown, so a
					// failed refresh never aborts the caller, and repeated failures do not flood
					// the log.
					RefreshTaskServersFailedMessage.Execute("Unable to refresh task servers.", ex);
				}					
			}
		}

		/// <summary>
		/// Will force a refresh of task servers list on the server.
		/// </summary>
		public static void RefreshTaskServers( bool throttled )
		{
			try
			{
				// Throttled refreshes are coalesced under one fixed action guid, so several
				// requests close together produce a single refresh; the immediate path passes
				// Guid.Empty, which RefreshActionName reports as "immediate".
				if ( throttled )
					TaskServerNsMessageProcessor.Throttle( ThrottledRefreshTaskServersActionGuid, OnRefreshTaskServers, 900, 100, 10000 );
				else
					OnRefreshTaskServers( Guid.Empty );
			}
			catch( Exception ex )
			{
				RefreshTaskServersFailedMessage.Execute("Unable to schedule task servers refresh.", ex);
			}
		}

		/// <summary>
		/// Adds a resource or collection to the list of resources.
		/// </summary>
		/// <param name="allDevices"></param>
		/// <param name="coll"></param>
		/// <param name="next"></param>
		protected virtual void AddResourceOrCollection( IDictionary<Guid, TaskTargetDeviceEntry> allDevices, ISet<Guid> coll, Guid next )
		{
			// Merged items are resolved first, so the cache lookup and the item load both use the
			// surviving guid.
			next = TaskExecutionEngine.ResolveMerged( next );
			// A guid already present in the target-device cache is taken as a device and added
			// directly, with no item load; only unknown guids are loaded and expanded.
			if ( !allDevices.ContainsKey( next ) )
			{
				IItem item = Item.GetItem<IItem>( next, null, ItemLoadFlags.NoCache );
				if ( item == null )
				{
					if ( EventLog.IsVerbose )
					{
						EventLog.ReportVerbose( "Unable to retrieve item: " + next );
					}
					// Items that can't be loaded are skipped without error, so an assigned guid
					// that no longer exists simply contributes nothing.
					return;
				}

				if ( item is IResourceCollection )
				{
					IResourceCollection collection = item as IResourceCollection;
					coll.AddRange( collection.GetMembers() );
				}
				else if ( item is IResourceTarget )
				{
					// Target membership is invalidated before evaluation so the expansion reflects
					// current membership rather than a cached result.
					TargetHelper.InvalidateTargetMembership( (IResourceTarget) item, true );
					IResourceList resList = ( (IResourceTarget) item ).Evaluate();
					coll.AddRange( resList.Keys );
				}
				else if ( item is ScopeCollection )
				{
					coll.AddRange( ( (ScopeCollection) item ).Members.Keys );
				}
				else if ( item is Brareza.Resource.IResource )
				{
					coll.Add( item.Guid );
				}
				else
				{
					// Unknown item types are logged and dropped, not added, so they never reach
					// the resource list.
					EventLog.ReportError( "Unknown item type to be processed: " + item + ", type=" + item.GetType() + ( ServerTaskVerboseLevel.Medium ? "\n" + Environment.StackTrace : null ) );
				}
			}
			else
				coll.Add( next );
		}

		/// <summary>
		/// Add this task to a list of tasks to which resource data should be replicated
		/// to a resource if it is in this task target list.
		/// </summary>
		/// <param name="coll"></param>
		/// <param name="next"></param>
		[Obsolete( "Do not use this function - use the version with 3 parameters instead." )]
		protected void AddResourceOrCollection( ISet<Guid> coll, Guid next )
		{
			EventLog.ReportWarning( "This version of AddResourceOrCollection is obsolete - do not use it.\n" + Environment.StackTrace, "BaseClientTask.AddResourceOrCollection" );
			IItem item = Item.GetItem<IItem>( next, ( IEnumerable<Guid> ) null );
			if ( item is IResourceCollection )
			{
				IResourceCollection collection = item as IResourceCollection;
				coll.AddRange( collection.GetMembers() );

			}
			else if ( item is IResourceTarget )
			{
				IResourceList resList = ( (IResourceTarget) item ).Evaluate();
				coll.AddRange( resList.Keys );

			}
			else if ( item is ScopeCollection )
			{
				coll.AddRange( ( (ScopeCollection) item ).Members.Keys );
			}
			else if ( item is Brareza.Resource.IResource )
			{
				coll.Add( item.Guid );
			}
			else
				coll.Add( next );
		}


		/// <summary>
		/// Returns a list of resource guids for all resources that this task should
		/// replicate to.
		/// </summary>
		/// <returns></returns>
		protected virtual ISet<Guid> GetResourceGuids( GuidCollection assignedResources )
		{
			using ( CodeProfiler operation = CodeProfiler.StartProfiling( LogCategory, "GetResourceGuids" ))
			{
				// The set removes duplicates, so a device reached through several collections is
				// listed once.
				Set<Guid> exampleItems = new Set<Guid>( assignedResources.Count );
				IDictionary<Guid, TaskTargetDeviceEntry> allDevices = TaskTargetDeviceCache.GetTargetDevices();
				foreach ( Guid next in assignedResources )
				{
					AddResourceOrCollection(allDevices, exampleItems, next );
				}

				if ( operation != null )
					operation.AttachCount( "result", exampleItems );

				return exampleItems;
			}
		}

		/// <summary>
		/// Method that can be overridden in subclasses of BaseClientTask to add subclass specific
		/// information to the client task's handler XML.
		/// </summary>
		/// <param name="wr">The object to write XML to.</param>
		protected virtual void OnGetClientAgentHandlerXml( XmlTextWriter wr )
		{}

        /// <summary>
        /// Adds client agent handlers to the handler xml.
        /// </summary>
        /// <param name="handlerList"></param>
	    protected virtual void OnGetClientTaskHandlerList(ClientAgentHandlerCollection handlerList)
	    {
	    }

	    /// <summary>
        /// Gets the list of handlers for current client task type.
        /// <para>
        /// For every client task with the same task type guid that was defined in a database it is ensured that its list of handlers
        /// will not be built up manually by reading the db once again. In other words - handlers list will be always supplied
        /// from in-memory cache.
        /// </para>
        /// </summary>
        public virtual ClientAgentHandlerCollection ClientTaskHandlerList
        {
            get
            {
                return GetClientTaskHandlers( GetType(), TaskTypeItem.SafeGuid(), OnGetClientTaskHandlerList );
            }
        }

        /// <summary>
        /// For every Client Task type we need to read handlers only once from database as following requests
        /// should go to the cache.
        /// </summary>
        private static readonly Dictionary<Type, ClientAgentHandlerCollection> ClientTaskHandlersCache = new Dictionary< Type, ClientAgentHandlerCollection >( 16 );

        /// <summary>
        /// Each task type gets one handler list, cached for the life of the process; the lookup is
        /// checked again under the second lock, so when two threads load at the same time both
        /// return the first stored collection.
        /// </summary>
        private static ClientAgentHandlerCollection GetClientTaskHandlers( Type taskType, Guid taskTypeGuid, Action< ClientAgentHandlerCollection > loadCustomOnes )
	    {
            ClientAgentHandlerCollection collection;
            lock( ClientTaskHandlersCache )
            {
                if( ClientTaskHandlersCache.TryGetValue( taskType, out collection ) )
                {
                    return collection;
                }
            }

            // The database read and the custom loader run outside the lock, so a slow query
            // doesn't block other task types; the price is that the load may run more than once
            // for the same type.
            var dbCollection = DataAccessLayer< TaskInstance >.Instance.GetClientTaskPlatformHandlers( taskTypeGuid );
            // load custom stuff if someone want to get some additional imformation
            loadCustomOnes( dbCollection );

            lock( ClientTaskHandlersCache )
            {
                if( ClientTaskHandlersCache.TryGetValue( taskType, out collection ) )
                {
                    return collection;
                }
                // A null result from the database is cached as an empty collection, so it is not
                // retried on later calls.
                collection = dbCollection ?? new ClientAgentHandlerCollection();
                ClientTaskHandlersCache[ taskType ] = collection;
            }
            if( EventLog.IsVerbose )
            {
                EventLog.ReportVerbose( "Loaded handlers for the client task type " + taskType.FullName + " (" + taskTypeGuid + "):\r\n" + collection );
            }
	        return collection;
	    }

		/// <summary>
		/// Gets the Agent xml that is sent with this client task to tell the client
		/// what kind of action to perform.
		/// </summary>
		public virtual string ClientAgentHandlerXml
		{
			get { return StringBuilderCache.ToXml( "agentXml", OnGetClientAgentHandlerXml ); }
		}

		/// <summary>
		/// This property is for client operations only.  It will return a list
		/// of the client operations that this operation should be dependent on.
		/// </summary>
		[Obsolete( "This property is not used.  Use ItemReferences instead.  This will be removed after June 30, 2008" )]
		public virtual UniqueGuidCollection DependsOnTaskVersions
		{
			get { return new UniqueGuidCollection(); }
		}

		/// <summary>
		/// Gets the type of the client task based on the inpute task type.
		/// </summary>
		public virtual string ClientTaskName
		{
			get
			{
				Type type = GetType();
				return type.Name;
			}
		}

		/// <summary>
		/// Overwrite this method if you want to return a custom icon for your
		/// task.
		/// </summary>
		/// <param name="treeNodeImage">Tree node type.</param>
		/// <returns>The image url to be used for the treeNodeImage that is passed in.</returns>
		protected override string OnGetTreeNodeImage(TreeNodeImage treeNodeImage)
		{
			return "/Brareza/TaskManagement/ClientTask/images/icn20clienttask.gif";
		}

		/// <summary>
		/// Ovveride this if you derive from BaseClientTask and need to export additional data 
		/// as a part of n-tier job. Please make sure that +BaseClientTask.OnToXml+ is called first.
		/// </summary>
		/// <param name="xmlBuilder">XML wrighter instance to be used for exporting XML elements.</param>
		protected override void OnToXml(XmlTextWriter xmlBuilder)
		{
			using (CodeProfiler operation = CodeProfiler.StartProfiling(LogCategory, "OnToXml"))
			{
				base.OnToXml(xmlBuilder);

				if (this.CanExportInstances())
				{
					using (EventLog.IMeasureOperation op = EventLog.MeasureOperation(EventLog.SEVERITY_VERBOSE, "Exporting instances of the task " + Item.ToString(this), LogCategory, "ExportingTaskInstances"))
					{
						DataTable dt = null;

						SerializationContext context = SerializationContext.GetContext();
						if (context != null)
						{
							//Replicated destination NSGuid
							var destinationNsGuid = GuidOps.Obj2Guid(context.Parameters[WellKnownParameter.ReplicationDestinationNsGuid]);

							//In case of urgent replication we want to take all the instances of the same task instance tree 
							//Parameter indicating that there should be taken all task instances only from the one tree 
							object obj = context.Parameters[RootTaskInstanceGuid];
							// With no root-instance parameter, every replicable instance of this
							// task is exported; with one (set by urgent replication), only that
							// instance tree is exported.
							if (obj == null)
							{
								dt = DataAccessLayer<TaskInstance>.Instance.GetTaskInstancesForReplication(Guid, destinationNsGuid);
							}
							else
							{
								var rootTaskInstanceGuid = GuidOps.Obj2Guid(obj);
								if (op != null)
								{
									op.AttachProfilerParameter("rootTaskInstanceGuid", rootTaskInstanceGuid);
								}
								dt = DataAccessLayer<TaskInstance>.Instance.GetStrictTaskInstancesForReplication(Guid, rootTaskInstanceGuid, destinationNsGuid);
							}
						}
						else
						{
							// With no serialization context, dt stays null and the export below
							// writes no instance node.
							EventLog.ReportWarning("Can't get serrialization context for: " + this.NameGuidVersion());
						}

						if (op != null)
						{
							op.AttachResult("count", (dt != null ? dt.Rows.Count : 0));
						}

						ExportTaskInstanceData(dt, xmlBuilder);
					}
				}
			}
		}

		/// <summary>
		/// Exports given instances of a task
		/// </summary>
		protected virtual void ExportTaskInstanceData(DataTable dt, XmlTextWriter writer)
		{
			if (writer == null) throw new ArgumentNullException("writer");

			int rows = dt != null ? dt.Rows.Count : 0;

			ClientTaskInstanceReplicationDataCollection coll = new ClientTaskInstanceReplicationDataCollection(rows);

			if (dt != null && rows > 0)
			{
				//Lets build cache of TaskVersionItems to be used inside of loop
				NullableDictionary<TaskVersionGuid, IClientTask> versions = new NullableDictionary<TaskVersionGuid, IClientTask>(2);

				int touch = 0;

				foreach (DataRow row in dt.Rows)
				{
					//Build data for a single row
					var tig = new TaskInstanceGuid(GuidOps.Obj2Guid(row["TaskInstanceGuid"]));
					var taskVersionGuid = new TaskVersionGuid(GuidOps.Obj2Guid(row["TaskVersionGuid"]));

					IClientTask version;

					// The version lookup is cached for each version guid, including null results,
					// so a cleaned-up version is fetched only once per export.
					if (!versions.TryGetValue(taskVersionGuid, out version))
					{
					    version = (IClientTask)VersionItem.GetVersion(taskVersionGuid, true);
						versions[taskVersionGuid] = version;
					}

					// Rows whose task version no longer exists are counted and skipped, not
					// exported.
					if (version == null)
					{
						touch++;
						continue;
					}

					ClientTaskInstanceReplicationData data = new ClientTaskInstanceReplicationData(
						tig,
						new TaskInstanceGuid(GuidOps.Obj2Guid(row["ParentTaskInstanceGuid"])),
						taskVersionGuid,
						new BrarezaResourceGuid( GuidOps.Obj2Guid( row["_ResourceGuid"] ) ),
						StringOps.ToString(row["InstanceType"]),
						StringOps.ToString(row["ExecutedBy"]),
						StringOps.ToString(row["TaskName"]),
						new SerializedParameterCollection(),
						version.IsServerTypeTask()
						);

					coll.Add(tig, data);
				}

				if (touch > 0 && EventLog.IsVerbose)
				{
					EventLog.ReportVerbose("Unable to export instances [" + touch + "] of the task " + Item.ToString(this) + " because the versions of it have been cleaned up");
				}

				//Load Input params
				LoadInputParamsForReplicatingTaskInstances(coll);
			}

			//Save instances
			if (coll.Count > 0)
			{
				coll.ToXml(writer, NodeName.ParentNodeTaskInstances);
			}
		}

		private static void LoadInputParamsForReplicatingTaskInstances(ClientTaskInstanceReplicationDataCollection entries)
		{
			if (entries == null || entries.Count <= 0) return;

			ClientTaskInstanceReplicationData lastProcessedEntry = null;

			// Rows arrive with all the parameters of one instance grouped together, so the entry
			// found last time is reused and the dictionary lookup happens only when the instance
			// guid changes.
			DatabaseAbilities.ExecuteContainer( @"exec tmGetInputParametersForTaskInstanceList @TaskInstanceGuidList, @TaskInstanceGuidCount",
				entries,
				( reader, entryCollection ) =>
				{
					TaskInstanceGuid tig = new TaskInstanceGuid(reader.GetGuid(0));
					if (lastProcessedEntry != null && lastProcessedEntry.TaskInstanceGuid == tig)
					{
						lastProcessedEntry.InputParameters.Add(reader.GetString(1), new ParamInfo(reader.GetString(2), reader.GetString(3)));
						return;
					}

					ClientTaskInstanceReplicationData current;
					// Parameters for instances that are not in the collection are ignored.
					if (!entryCollection.TryGetValue(tig, out current)) return;

					current.InputParameters.Add(reader.GetString(1), new ParamInfo(reader.GetString(2), reader.GetString(3)));
					lastProcessedEntry = current;
				},
				new object[] { "@TaskInstanceGuidList", entries.Keys.Glue(','), "@TaskInstanceGuidCount", entries.Keys.Count }
				);
		}

		/// <summary>
		/// Ovveride this if you derive from BaseClientTask and need to import complex
		/// n-tier hierarchy of objects. Please make sure that +BaseClientTask.OnImport()+ is called first.
		/// </summary>
		/// <param name="itemNode">The entry point to XML document which contains all task's data that should be imported.</param>
		protected override void OnImport(XmlNode itemNode)
		{
			using (CodeProfiler operation = CodeProfiler.StartProfiling( LogCategory, "OnImport" ))
			{
				base.OnImport(itemNode);

				XmlNode node = itemNode.SelectSingleNode(NodeName.ParentNodeTaskInstances);
				if (node == null) return;

				XmlNodeList nodes = node.SelectNodes("taskInstance");
				if (nodes == null || nodes.Count <= 0) return;

				using(EventLog.IMeasureOperation op = EventLog.MeasureOperation(EventLog.SEVERITY_VERBOSE, "Importing task instances " + Item.ToString(this), LogCategory, "ImportTaskInstances"))
				{
					if (op != null)
					{
						op.AttachResult("nodes", nodes.Count);
					}

					ClientTaskInstanceReplicationDataCollection coll = new ClientTaskInstanceReplicationDataCollection(nodes.Count);
					coll.FromXml(nodes);

					ImportTaskInstanceData(coll);
				}
			}
		}

		/// <summary>
		/// To be overwriten if NTier job needs to customize instance importing procedure.
		/// </summary>
		/// <param name="instanceMap"></param>
		protected virtual void ImportTaskInstanceData(ClientTaskInstanceReplicationDataCollection instanceMap)
		{
			Set<Guid> resourcesFound = GetExistingResources(instanceMap.Values);

			// Server-type instances are split off by their InstanceType string; client instances
			// are kept only if their resource exists locally.
			Dictionary<TaskInstanceGuid, ClientTaskInstanceReplicationData> internalInstances = instanceMap.Where(record => 0 == string.Compare(record.Value.InstanceType, "Server", StringComparison.OrdinalIgnoreCase))
				.ToDictionary(k => k.Key, v => v.Value);

			Dictionary<TaskInstanceGuid, ClientTaskInstanceReplicationData> clientInstances = instanceMap.Except(internalInstances)
				.Where(record => resourcesFound.Contains(record.Value.ResourceGuid.SafeGuid()))
				.ToDictionary(k => k.Key, v => v.Value); 

			// Server instances and the task-server refresh are applied only when at least one
			// client instance survives filtering, so a batch of server instances alone is not
			// imported.
			if (clientInstances.Values.Count > 0)
			{
				ImportClientInstances(clientInstances.Values);
				ImportServerInstances(internalInstances.Values);

				RefreshTaskServers();
			}
		}

		/// <summary>
		/// Get existing resources from the DB.
		/// </summary>
		/// <param name="instances"></param>
		/// <returns></returns>
		private static Set<Guid> GetExistingResources(ICollection<ClientTaskInstanceReplicationData> instances)
		{
			// The initial capacity is capped at 100; the set still grows past that and removes
			// duplicate resource guids before the query.
			Set<Guid> foundResources = new Set<Guid>(Math.Min(100, instances.Count));
			foundResources.AddRange(instances.Select(data => data.ResourceGuid.SafeGuid()));

			return DatabaseAbilities.ExecuteGuidSet(@"exec spGetCurrentItems @guids", 15, "@guids", foundResources.Glue(','));
		}

		/// <summary>
		/// This method is to import server task instances.
		/// </summary>
		/// <param name="instances"></param>
		private static void ImportServerInstances(ICollection<ClientTaskInstanceReplicationData> instances)
		{
			if (instances == null || instances.Count <= 0) return;
			using (EventLog.IMeasureOperationTime op = EventLog.MeasureOperationTime(EventLog.SEVERITY_VERBOSE, "Importing server instances", LogCategory, 0))
			{
				if (op != null) op.AttachCompletionParameters("count=" + instances.Count.ToString("N00"));

				foreach (ClientTaskInstanceReplicationData data in instances)
				{
					if (ServerTaskVerboseLevel.High)
					{
						EventLog.ReportVerbose("Importing Server " + data, LogCategory);
					}

					var importedInstance = new ServerTaskExecutionInstance();
					importedInstance.Initialize(data.TaskInstanceGuid, "Server", data.TaskName, data.TaskVersionGuid, data.ExecutedBy, data.ParentTaskInstanceGuid.SafeGuid(), JobNodeGuid.EmptyNode, data.InputParameters.ToParameterValueCollection());
					importedInstance.Create();
				}
			}
		}

		/// <summary>
		/// This method is to import client tasks instances.
		/// </summary>
		/// <param name="instances"></param>
		private static void ImportClientInstances(ICollection<ClientTaskInstanceReplicationData> instances)
		{
			if (instances == null || instances.Count<= 0) return;

			using (EventLog.IMeasureOperationTime op = EventLog.MeasureOperationTime(EventLog.SEVERITY_VERBOSE, "Importing client instances", LogCategory, 0))
			{
				if(op != null) op.AttachCompletionParameters("count=" + instances.Count.ToString("N00"));

				Dictionary<Guid, AgentDataProtection.AgentTrustState> currentTrustStates = AgentDataProtection.GetAgentTrustStates(new Set<Guid>(instances.Select(i => i.ResourceGuid.SafeGuid())));

				DataTable dt = new DataTable("#TempClientInstances");

				dt.Columns.Add("ParentTaskInstanceGuid", typeof(Guid));
				dt.Columns.Add("ResourceGuid", typeof(Guid));
				dt.Columns.Add("TaskInstanceGuid", typeof(Guid));
				dt.Columns.Add("TaskVersionGuid", typeof(Guid));
				dt.Columns.Add("FailTask", typeof(bool));
				dt.Columns.Add("ExcParamType", typeof(string));
				dt.Columns.Add("ExcParamValue", typeof(string));
				dt.Columns.Add("IsServerTypeTask", typeof(bool));

				dt.BeginLoadData();

				bool legacyAgentsWith4XAreAllowed = Brareza.NS.Configuration.Core.LegacyAgentCommunicationMode;

				foreach (ClientTaskInstanceReplicationData data in instances)
				{
					if (ServerTaskVerboseLevel.Ultra)
					{
						EventLog.ReportProfile("Importing Client " + data, LogCategory);
					}

				    // A resource with no recorded trust state is treated as Legacy.
				    if (!currentTrustStates.TryGetValue(data.ResourceGuid.SafeGuid(), out var trustState))
					{
						trustState = AgentDataProtection.AgentTrustState.Legacy;
					}

					DataRow row = dt.NewRow();
					row["ParentTaskInstanceGuid"] = data.ParentTaskInstanceGuid.SafeGuid();
					row["ResourceGuid"] = data.ResourceGuid.SafeGuid();
					row["TaskInstanceGuid"] = data.TaskInstanceGuid.SafeGuid();
					row["TaskVersionGuid"] = data.TaskVersionGuid.SafeGuid();

					// Untrusted agents, and Legacy agents when legacy communication mode is off,
					// are still inserted, but flagged to fail with the legacy-resource exception
					// parameter.
					if ((trustState == AgentDataProtection.AgentTrustState.Legacy && !legacyAgentsWith4XAreAllowed) || (trustState == AgentDataProtection.AgentTrustState.Untrusted))
					{
						row["FailTask"] = true;
						row["ExcParamType"] = ClientTaskExecutionInstance.ParamLegacyResourceException.ParamType;
						row["ExcParamValue"] = ClientTaskExecutionInstance.ParamLegacyResourceException.ParamValue;
					}
					else
					{
						row["FailTask"] = false;
					}

					row["IsServerTypeTask"] = data.IsServerTypeTask;

					dt.Rows.Add(row);
				}

				dt.EndLoadData();

                // The bulk insert is retried on deadlock: two attempts, 1000 apart, per the
                // arguments passed.
                BrarezaSqlHelper.RepeatForDeadlocks(2, 1000, dt, InsertBulkClientInstancesTry, "CtsInsertBulkClientInstances", LogCategory);
			}
		}

		private static object InsertBulkClientInstancesTry(Brareza.Database.IDatabaseContext ctx, object state)
		{
			DataTable dt = (DataTable) state;

		    // The temp table's columns must match the DataTable built in ImportClientInstances,
		    // because the stored procedure reads #TempClientInstances by these names.
		    BrarezaSqlHelper.Perform(ctx, dt, "#TempClientInstances", 
				"create table #TempClientInstances([ParentTaskInstanceGuid] uniqueidentifier, [ResourceGuid] uniqueidentifier, [TaskInstanceGuid] uniqueidentifier, [TaskVersionGuid] uniqueidentifier, [FailTask] bit, [ExcParamType] nvarchar(255), [ExcParamValue] ntext, [IsServerTypeTask] bit)",
				"drop table #TempClientInstances",
                (Brareza.Database.IDatabaseContext t) =>
					{
						AdminDatabaseContext.PerformTransactedDeadlockRetry( k =>
						{
							DatabaseAbilities.ExecuteNonQuery( CommandType.StoredProcedure, "CtsInsertBulkClientInstances", "@CurrentTime", DateTime.Now );
						}, 
                        "Creating client instances", LogCategory
                        );
					}
				);

			return null;
		}

		/// <summary>
		/// Gets a list of all task instances of this task
		/// </summary>
		protected virtual Set<TaskInstanceGuid> GetAllTaskInstances()
		{
			Set<TaskInstanceGuid> taskInstances = 
				DatabaseAbilities.ExecuteContainer(
					"exec CtsGetAllInstancesForTask @ItemGuid",
					new Set<TaskInstanceGuid>(16),
					( SqlDataReader reader, Set<TaskInstanceGuid> set ) => set.Add( new TaskInstanceGuid( reader.GetGuid( 0 ) ) ), "@ItemGuid", this.Guid
				);
			return taskInstances;
		}

		/// <summary>
		/// Gets the list of computers that are capable of running this task.
		/// </summary>
		/// <returns></returns>
		public virtual ISet<Guid> GetComputersCapableOfRunningThisTask()
		{
			ISet<Guid> collectionGuids = FilterCollectionGuids;

			if (collectionGuids != null && collectionGuids.Count > 0)
			{
				// A null return means there are no filter collections and no restriction applies;
				// callers must tell that apart from an empty set.
				return CollectionMembershipCache.GetMembers( collectionGuids );
			}

			return null;
		}

		/// <summary>
		/// Filters a set of resource guids against the allowed
		/// computers list.
		/// </summary>
		/// <param name="expandedSet"></param>
		/// <param name="userRoles"></param>
		protected virtual void FilterAssignedComputerList( ISet<Guid> expandedSet, IList<string> userRoles )
		{
			using ( CodeProfiler operation = CodeProfiler.StartProfiling( LogCategory, "FilterResources" ) )
			{
				ISet<Guid> capableOfRunningTask = GetComputersCapableOfRunningThisTask();
				if ( operation != null )
					operation.AttachCountOf(  "capable", capableOfRunningTask );

				if ( capableOfRunningTask != null )
				{
					int originalCount = expandedSet.Count;
					// The set is narrowed in place, so the caller's set becomes the filtered list.
					expandedSet.Intersect( capableOfRunningTask );
					int diff = originalCount - expandedSet.Count;
					if ( diff != 0 )
					{
						EventLog.ReportWarning( "Removed " + diff + " computers based on filter collections" );
					}

					if ( expandedSet.Count == 0 )
					{
						throw new NoComputersAssignedToTaskException( ResMgr.GetString( "noComputersAssignedFiltered" ), true );
					}
				}

				var uniqueUserRole = userRoles.Glue(',');
				IResourceList list = ScopeHelper.FilterResources( expandedSet, uniqueUserRole );

				int resourceDiff = expandedSet.Count - list.Keys.Count;
				if ( resourceDiff != 0 )
				{
					EventLog.ReportWarning( string.Format( "PreExecute: Removed {0} computers because of scoping", resourceDiff ) );
				}

				// The set is replaced with the scoped list, which can hold only members the scope
				// filter returned.
				expandedSet.Clear();
				expandedSet.AddRange( list.Keys );

				if ( operation != null )
					operation.AttachCountOf( "result", expandedSet );

				// Emptiness is checked both after the capability filter and after scoping, and
				// both raise the same "filtered" exception.
				if ( expandedSet.Count == 0 )
				{
					throw new NoComputersAssignedToTaskException( ResMgr.GetString( "noComputersAssignedFiltered" ), true );
				}

            }
		}

		/// <summary>
		/// Checks to see that the computers that were chosen to run this task have the
		/// necessary permissions to run the task.
		/// </summary>
		/// <param name="computerList">List of computer guids to check.</param>
		/// <param name="userRoles">List of roles to check.</param>
		protected virtual void CheckSecurityForAssignedComputers( ISet<Guid> computerList, IList<string> userRoles )
		{
			using ( CodeProfiler operation = CodeProfiler.StartProfilingNamedSubOperation( LogCategory, "CheckSecurityForAssignedComputers", true ) )
			{
				ISet<Guid> requiredPermissions = RequiredPermissions;
				ISet<string> trusteeMemberships = new Set<string>( userRoles );
				ISet<Guid> permittedComputerList = SecurityCache.Demand( computerList, requiredPermissions, trusteeMemberships );
				ValidateSecurityLists( permittedComputerList, computerList, trusteeMemberships, requiredPermissions );
			}
		}

		/// <summary>
		/// Call this method if you are overriding this class.  This method resolves the collection guids into
		/// resouce guids and checks security for all the resources that are specified
		/// with this task.
		/// </summary>
		/// <param name="inputParameters"></param>
		/// <param name="userRoles">The user roles to use to check permissions.</param>
		public override void ProcessPreExecuteInputParameters( ParameterValueCollection inputParameters, IList<string> userRoles )
		{
			using ( CodeProfiler operation = CodeProfiler.StartProfiling( LogCategory, "ProcessPreExecuteInputParameters" ) )
			{
				// The ExpandedResources flag makes expansion run once: later calls with the flag
				// set skip straight to the base method and keep the stored list.
				if ( !inputParameters.ContainsKey( InputParamConstants.ExpandedResourcesParameterName ) )
				{
					if ( !inputParameters.ContainsKey( InputParamConstants.ResourcesParameterName ) )
					{
						throw new NoComputersAssignedToTaskException( ResMgr.GetString( "noComputersAssigned" ), false );
					}

					var assignedResources = inputParameters.GetResourcesParameter();
					if ( operation != null )
						operation.AttachCountOf( "assignedResources", assignedResources );

					var expandedSet = GetResourceGuids( assignedResources );
					if ( operation != null )
						operation.AttachCountOf( "expandedSet", expandedSet );

					if ( expandedSet == null || expandedSet.Count <= 0 )
					{
						throw new NoComputersAssignedToTaskException( ResMgr.GetString( "noComputersAssigned" ), false );
					}

					// Filtering must run before the security check; otherwise computers the user
					// can't see would be reported as permission failures.
					FilterAssignedComputerList( expandedSet, userRoles );

					CheckSecurityForAssignedComputers( expandedSet, userRoles );

					List<Guid> newResources = new List<Guid>( expandedSet );
					// The resources parameter is overwritten with the expanded, filtered device
					// guids, and only then is the flag added.
					inputParameters[InputParamConstants.ResourcesParameterName] = newResources;
					inputParameters.Add( InputParamConstants.ExpandedResourcesParameterName, true );
				}

				base.ProcessPreExecuteInputParameters( inputParameters, userRoles );
			}
		}

		/// <summary>
		/// Call this method if you are overriding this class.  This method resolves the collection guids into
		/// resouce guids and checks security for all the resources that are specified
		/// with this task.
		/// </summary>
		/// <param name="inputParameters"></param>
		/// <param name="userRoles">The user roles to use to check permissions.</param>
		public override void ProcessPreExecuteInputParametersWithoutExpansion( ParameterValueCollection inputParameters, IList<string> userRoles )
		{
			using ( CodeProfiler operation = CodeProfiler.StartProfiling( LogCategory, "ProcessPreExecuteInputParametersWithoutExpansion" ) )
			{
				// resolve resources as a set to prevent duplicated resources from having an impact.
				Set<Guid> resourcesSet = inputParameters.ResolveResourcesParameterAsSet( true );
				if ( operation != null )
					operation.AttachCountOf( "resourceSet", resourcesSet );

				if ( resourcesSet == null || resourcesSet.Count <= 0 )
				{
					throw new NoComputersAssignedToTaskException( ResMgr.GetString( "noComputersAssigned" ), false );
				}

				// check security (to be certain that this isn't silently banned for this job).
				CheckSecurityForAssignedComputers( resourcesSet, userRoles );

				base.ProcessPreExecuteInputParametersWithoutExpansion( inputParameters, userRoles );
			}
		}

		/// <summary>
		/// Compares the computers the user is permitted to use against the requested ones,
		/// logs the denied computers and throws a security exception if any are missing.
		/// </summary>
		/// <param name="computersWithPermissions">Computers for which the permissions were granted.</param>
		/// <param name="computerList">Requested computers.</param>
		/// <param name="trusteeMemberships">Trustees used for the check.</param>
		/// <param name="requiredPermissions">Permissions that were demanded.</param>
		protected virtual void ValidateSecurityLists( ISet<Guid> computersWithPermissions, ISet<Guid> computerList, ISet<string> trusteeMemberships, ISet<Guid> requiredPermissions )
		{
			using ( CodeProfiler.StartProfiling( LogCategory, "ValidateSecurityLists" ) )
			{
				// Every requested computer not among the permitted ones is denied; an empty
				// difference means the check passes.
				Set<Guid> deniedComputers = Set<Guid>.Difference( computerList, computersWithPermissions );
				if ( deniedComputers.Count == 0 )
					return;

				List<string> permissionNames = new List<string>( requiredPermissions.Count );
				foreach ( Guid permission in requiredPermissions )
				{
					try
					{
						permissionNames.Add( StringManager2.GetString( permission, SecurityPermissionManager.GetPermission( permission ).Name ) );
					}
					catch ( Exception ex )
					{
						EventLog.ReportException( "Error getting permission name", ex );
						permissionNames.Add( string.Format( "(unknown) {0}", permission ) );
					}
				}

				string permissionsText = TextParsing.CombineIEnum( permissionNames, ", " );
				string trusteesText = TextParsing.CombineIEnum( trusteeMemberships, ", " );
				EventLog.ReportError( string.Format( "{0} has attempted to run task {1} ({2}) with permissions from trustee(s) {3} on {4} computers for which they don't have one or more of the following permissions: {5}",
					SecurityContextManager.GetAuthenticationNameFromContext(), Name, Guid, trusteesText, deniedComputers.Count, permissionsText ) );

				List<string> computerNames = new List<string>( deniedComputers.Count );
				foreach ( Guid computer in deniedComputers )
				{
					try
					{
						computerNames.Add( Item.GetName( computer ) );
					}
					catch ( Exception ex )
					{
						EventLog.ReportException( "Error getting item name", ex );
						computerNames.Add( string.Format( "(unknown) {0}", computer ) );
					}
				}
				EventLog.ReportError( "Computers for which the user doesn't have permissions: ", TextParsing.Combine( computerNames, ", " ) );

				ThrowComputerSecurityException( deniedComputers, trusteeMemberships, requiredPermissions, permissionsText );
			}
		}

		/// <summary>
		/// Throws a security exception listing (up to ten of) the computers the user has no permissions for.
		/// </summary>
		/// <param name="diff">Computers without the required permissions.</param>
		/// <param name="trusteeMemberships">Trustees used for the check.</param>
		/// <param name="requiredPermissions">Permissions that were demanded.</param>
		/// <param name="requiredPermissionsText">Readable list of the demanded permissions.</param>
		protected void ThrowComputerSecurityException( ISet<Guid> diff, ISet<string> trusteeMemberships, ISet<Guid> requiredPermissions, string requiredPermissionsText )
		{
			using ( ICachedStringBuilder computerNames = StringBuilderCache.Get( 512 ) )
			{
				bool first = true;
				int count = 0;
				foreach ( Guid computer in diff )
				{
					if ( !first )
						computerNames.Append( ", " );
					else
						first = false;

					computerNames.Append( Item.GetName( computer ) );

					// At most ten names are listed; with 13 denied computers, ten names are shown
					// followed by the "more" text for 3.
					if ( ++count >= 10 && diff.Count > 10 )
					{
						computerNames.Append( ", " );
						computerNames.Append( string.Format( ResMgr.GetString( "moreComputers" ), diff.Count - 10 ) );
						break;
					}
				}

				string message = string.Format( ResMgr.GetString( "computerSecurityException" ), requiredPermissionsText, computerNames.ToString() );
				throw new RunTaskSecurityException( message, requiredPermissions, diff, trusteeMemberships );
			}
		}

		/// <summary>
		/// Adds the target computers and the completion requirements input parameters.
		/// </summary>
		/// <param name="inputParams"></param>
		protected override void OnGetInputParameters( TaskPropertyInfoCollection inputParams )
		{
			InputParamPresentationAttribute resourcesPresentation = new InputParamPresentationAttribute( new Guid( "86f33651-714a-4825-8f7c-e76e6a1cc3c1" ), typeof( ComputerPickerControl ).GUID, 100 );
			inputParams.Add( new TaskPropertyInfo( InputParamConstants.ResourcesParameterName, ComputerListDisplayType.DisplayTypeItemGuid,
				new Attribute[] { resourcesPresentation, new ClientTaskInternalAttribute() } ) );

			InputParamPresentationAttribute completionPresentation = new InputParamPresentationAttribute( new Guid( "d4d95434-1ffc-418b-9cf5-361570414328" ), typeof( ClientTaskCompletionControl ).GUID, 1500 );
			inputParams.Add( new TaskPropertyInfo( InputParamConstants.CompletionRequirements, ClientTaskCompletionRequirementsDisplayType.DisplayTypeItemGuid,
				new Attribute[] { completionPresentation, new IrrelevantStandaloneAttribute(), new ClientTaskInternalAttribute(), new DontAllowParamMappingAttribute() } ) );
		}

		/// <summary>
		/// Creates the execution instance object used by client tasks.
		/// </summary>
		/// <returns></returns>
		protected override ITaskExecutionInstance CreateNewExecutionInstanceObject()
		{
			return new ClientTaskExecutionInstance();
		}

		/// <summary>
		/// This is called when a client task instance is created.
		/// It will perform a few tasks before the instance is run.
		/// Includes:
		/// - Expand the collections.
		/// - Remove users that don't have permissions to view a computer.
		/// - Set status (to initializing)
		/// - create the child task instances (tmRunTask)
		/// - refresh instances
		/// - refresh client task servers list
		/// </summary>
		/// <param name="name">Name of the task.</param>
		/// <param name="executedBy">The user guid.</param>
		/// <param name="jobNodeGuid">The job node guid that this instance belongs to.</param>
		/// <param name="inputPropertyValues">The input parameters for this task instance.</param>
		/// <param name="userRoles">The user roles that are allowed to run this task instance.</param>
		public override ITaskExecutionInstance CreateTaskInstance(string name, string executedBy, Guid parentTaskInstanceGuid, JobNodeGuid jobNodeGuid, ParameterValueCollection inputPropertyValues, IList<string> userRoles)
		{
			if ( ShouldBeNonInterruptable(GetType( )) )
			{
				if ( inputPropertyValues.ContainsKey( InputParamConstants.ForceNonInterruptableParameterName ) )
				{
					inputPropertyValues.Remove( InputParamConstants.ForceNonInterruptableParameterName );
				}
				
				// Non-interruptible task types always run with the flag forced to true, whatever
				// the caller passed; the value is removed and then set again.
				inputPropertyValues[ InputParamConstants.ForceNonInterruptableParameterName ] = true;
				EventLog.ReportInfo(string.Format("Interruptability option is forced to off for client task instances of type [{0}]", GetType()));
			}

			ITaskExecutionInstance instance = base.CreateTaskInstance(name, executedBy, parentTaskInstanceGuid, jobNodeGuid, inputPropertyValues, userRoles);

			return instance;
		}

		/// <summary>
		/// This function is here to help minimize task status deadlocks, we check to see if there are any replicable instances, and if
		/// there are, we replicate those instances up on a seperate thread with high priority.
		/// 
		/// Not to be confused with the ClientJob method of the same name, which is specific to Jobs.
		/// </summary>
		/// <param name="inst">The task instance about to execute</param>
		protected virtual void ReplicateIfInstanceHasReplicableInstances(ITaskExecutionInstance inst)
		{
			try
			{
				//Check to see if the instance had any replicable results, if so, replicate them.  These
				//results get updated on the server in a bunch of places, but the very latest status update
				//before anything executes is the place where we can be sure that the database is all up to date.
				IClientTaskExecutionInstance instance = inst as IClientTaskExecutionInstance;
				if (instance != null)
				{
					int replicableInstances = instance.GetReplicatedChildInstanceCount();

					if (replicableInstances > 0)
					{
						if (EventLog.IsProfile)
						{
							EventLog.ReportProfile(string.Format("{0} replicable instances, invalidating hash and forcing replication: {1}", replicableInstances, instance.NameGuid()), LogCategory);
						}

						//Invalidate task hash.
						Item.InvalidateCachedHashStrings(Guid);

						// force replication on the new instance
						using (SerializationContext context = SerializationContext.SetContextDefault(Brareza.NS.Serialization.SerializationScope.NonCoreDataOnly))
						{
							//Initiate 'urgent' hierarchy Rule
							context.SetReplicationParameter(RootTaskInstanceGuid, inst.TaskInstanceGuid.SafeGuid());
							// The urgent rule is created, saved and executed right away; it
							// replicates this task downstream with unlimited hops (-1) and deletes
							// itself when it completes.
							UrgentHierarchyRule urgentRule = (UrgentHierarchyRule)Item.CreateItem(Constants.Guids.Product, typeof(UrgentHierarchyRule).GUID);
							urgentRule.Name = "Urgent replication for '" + Name + "'";
							urgentRule.Type = Brareza.NS.Replication.Hierarchy.HierarchyRuleType.UrgentTask;
							urgentRule.Mode = Brareza.NS.Replication.ReplicationMode.EnhancedReplication;
							urgentRule.Direction = Brareza.NS.Replication.Hierarchy.HierarchyReplicationDirection.NsAndDownstreams;
							urgentRule.ExecuteOnImport = true;
							urgentRule.Guids.Add(Guid);
							urgentRule.MaximumHops = -1;
							urgentRule.DeleteOnCompletion = true;
							urgentRule.Save();

							urgentRule.Execute();
						}
					}
					else
					{
						if (ServerTaskVerboseLevel.Medium)
						{
							EventLog.ReportProfile("There are no replicable instances for this task run: " + instance.NameGuid(), LogCategory);
						}
					}
				}
			}
			catch (ThreadAbortException)
			{
				// Thread aborts are rethrown; all other failures are only logged, so replication
				// problems never stop execution.
				throw;
			}
			catch (Exception exception)
			{
				EventLog.ReportException("Unable to check to see if we need to replicate this task: " + inst.NameGuid(), exception);
			}
		}

		/// <summary>
		/// Gets a URL for an event.  This will call the ancestor to get the default URLs.
		/// This will override the status and child status urls and return page specific
		/// to client tasks.
		/// </summary>
		/// <param name="args"></param>
		/// <returns></returns>
		public override string GetUrl(System.Collections.Hashtable args)
		{
			if (args.Contains("StatusDrilldown")) return "/Brareza/TaskManagement/ChildTaskInstanceView.aspx";
			if (args.Contains("ChildStatusDrilldown")) return "/Brareza/TaskManagement/ClientTask/RemoteTaskInstanceView.aspx";
			if (args.Contains("TaskViewReadOnly")) return "/Brareza/TaskManagement/TaskVersionView.aspx";
			return base.GetUrl(args);
		}

		/// <summary>
		/// Gets the Task Status Control CLSID to use when viewing the
		/// task.  If this value is null, the default task status control
		/// will be used.
		/// </summary>
		public override TaskStatusControlClassGuid TaskInstancesStatusGridControl
		{
			get { return new TaskStatusControlClassGuid("acc5ee1a-bd1a-440d-a12c-2af133c4705e"); }
		}

		/// <summary>
		/// Returns the expiration date, or DateTime.MaxValue if the task no longer
		/// needs to run.
		/// </summary>
		internal override DateTime TaskExpirationDate(IBaseTaskExecutionInstance instance)
		{
            IServerTaskExecutionInstance clientInstance = (IServerTaskExecutionInstance)instance;

			DateTime instanceBeginning = clientInstance.StartTime;
			ClientTaskCompletionRequirements completionRequirements = GetCompletionRequirements(clientInstance);
			// The expiry is the start time plus MaximumTimeSeconds from the completion
			// requirements.
			return instanceBeginning.AddSeconds(Convert.ToDouble(completionRequirements.MaximumTimeSeconds));
		}

		/// <summary>
		/// Gets the completion requirements from the task instance.  If none are
		/// specified, defaults will be used.
		/// </summary>
		/// <param name="instance"></param>
		/// <returns></returns>
		protected virtual ClientTaskCompletionRequirements GetCompletionRequirements(IServerTaskExecutionInstance instance)
		{
			ClientTaskCompletionRequirements req;
			if (instance.TryGetInputParameterValue(InputParamConstants.CompletionRequirements, out req))
			{
				if (req.MinimumTimeSeconds > req.MaximumTimeSeconds)
				{
					// Explicit requirements whose minimum exceeds their maximum are rejected and
					// never used.
					throw new Exception(ResMgr.GetString("MinMaxException"));
				}
				return req;
			}

			req = new ClientTaskCompletionRequirements();

			int estimatedRuntime = this.EstimatedMaximumRunTimeInMinutes;
			bool fromDefaults = estimatedRuntime <= 0;
			if (fromDefaults) estimatedRuntime = BaseServerTask.DefaultTaskRuntimeMinutesMaximum;

			// A worked default: with no estimate, the runtime is
			// max(DefaultTaskRuntimeMinutesMaximum, minimum) + 30 minutes; an estimate of 60 gives
			// 90 min, so Minimum = 5400 s and Maximum = 5400 + 2700 = 8100 s.
			estimatedRuntime = Math.Max(estimatedRuntime, DefaultTaskRuntimeMinutesMinimum);

			// Hard coded "to account for my delays" time.
			estimatedRuntime += 30;

			if (fromDefaults && EventLog.IsVerbose)
			{
				EventLog.ReportVerbose(
					"There was no timeout for this task, using " + TimeSpan.FromMinutes(estimatedRuntime) + ", " +
					"\n Task Instance: " + instance.NameInstanceVersionGuid() +
					"\n of Task: " + this.NameGuidVersion(),
					"BaseClientTask.GetCompletionRequirements"
					);
			}

			req.MinimumTimeSeconds = estimatedRuntime * 60;
			req.MaximumTimeSeconds = req.MinimumTimeSeconds + (req.MinimumTimeSeconds / 2);//add some wiggle room

			return req;
		}

		/// <summary>
		/// Called by CheckIsTaskComplete to determine if the minimum number of child task instances
		/// have completed and therefore this task instance can complete.
		/// 
		/// This method checks both the MinimumRequired time, and the completed percentage.
		/// </summary>
		/// <param name="instance"></param>
		/// <param name="currentTime"></param>
		/// <param name="requirments"></param>
		/// <returns></returns>
		protected bool CheckIsTaskCompleteByNumber(IServerTaskExecutionInstance instance, DateTime currentTime , ClientTaskCompletionRequirements requirments)
		{
			int numChildInstances = instance.ChildInstancesTotal;
			// A run with no child instances counts as complete at once.
			if (numChildInstances <= 0) return true;

			int childExecuted = instance.ChildInstancesSucceded + instance.ChildInstancesReplicated + instance.ChildInstancesFailed;

			if (childExecuted >= numChildInstances)
			{
				if (LogHelper.TaskExecution > 0)
				{
					EventLog.ReportInfo("Completion check: " + instance.NameHandlerTypeAbstract(false) + " instance " + instance.NameInstanceVersionGuid() + " (" + instance.StartTime + "), " + numChildInstances + " child instances, all complete.", LogCategory);
				}

				return true;
			}

			//Remainder of this function is based on completion percentage, quit now if it isn't correct.
			if (requirments.CompleteRequiredType != CompletionNumberType.Percent) return false;
								
			// Integer division rounds down: 7 of 9 done gives 77%, so an 80% requirement is not
			// met. CompleteRequiredType Number is only satisfied here when every child has
			// finished.
			int completedPrecentage = childExecuted * 100 / instance.ChildInstancesTotal;
			if (completedPrecentage >= requirments.CompleteRequired)
			{
				if (currentTime >= instance.StartTime.AddSeconds(Convert.ToDouble(requirments.MinimumTimeSeconds)))
				{
					if (LogHelper.TaskExecution > 0)
					{
						EventLog.ReportInfo(
							"Completion check: " + instance.NameHandlerTypeAbstract(false) + " instance " + instance.NameInstanceVersionGuid() + " (" + instance.StartTime + "), " +
							numChildInstances + " child instances, " + (instance.ChildInstancesSucceded + instance.ChildInstancesReplicated) + " succeded, " + instance.ChildInstancesFailed + " failed. "
							+ "Min time and completion percentage met."
							, LogCategory);
					}
					return true;
				}
			}

			return false;
		}
		

		/// <summary>
		/// Called by CheckIsTaskComplete to determine if a task should be marked as 'Completed' due to a timeout.
		/// </summary>
		/// <param name="instance"></param>
		/// <param name="currentTime"></param>
		/// <param name="requirments"></param>
		/// <returns></returns>
		protected bool CheckIsTaskCompleteByTimeout(IServerTaskExecutionInstance instance, DateTime currentTime, ClientTaskCompletionRequirements requirments)
		{
			int numChildInstances = instance.ChildInstancesTotal;
			int childExecuted = instance.ChildInstancesSucceded + instance.ChildInstancesReplicated + instance.ChildInstancesFailed;
			
			int timeoutInMinutes = (EstimatedMaximumRunTimeInMinutes > 0 ? EstimatedMaximumRunTimeInMinutes : BaseServerTask.DefaultTaskRuntimeMinutesMaximum);
			int maxTimeInMinutes = requirments.MaximumTimeSeconds / 60;

			// An early timeout applies only when the task's own timeout is shorter than the
			// maximum and every unfinished child has never started.
			if (timeoutInMinutes < maxTimeInMinutes && instance.ChildInstancesNotStarted > 0 && childExecuted + instance.ChildInstancesNotStarted == numChildInstances)
			{
				if (currentTime >= instance.StartTime.AddMinutes(Convert.ToDouble(timeoutInMinutes)))
				{
					if (LogHelper.TaskExecution > 0)
					{
						EventLog.ReportInfo("Completion check: " + instance.NameHandlerTypeAbstract(false) + " instance " + instance.NameInstanceVersionGuid() + " (" + instance.StartTime + "), " +
							instance.ChildInstancesNotStarted + " / " + numChildInstances + " child instances not started. " +
							"Raw timeout and the remained only not started instances met."
							, LogCategory);
					}

					return true;
				}
			}

			DateTime endTime = instance.StartTime.AddSeconds(Convert.ToDouble(requirments.MaximumTimeSeconds));
			// Past the maximum time, the run always counts as complete, and the caller treats it
			// as a timeout.
			if (currentTime > endTime)
			{
				return true;
			}

			if (LogHelper.TaskExecution > 1)
			{
				string requiredString = requirments.CompleteRequiredType == CompletionNumberType.Number ? requirments.CompleteRequired + " child instances" : requirments.CompleteRequired + "% of child instances";
				DateTime minimumTime = instance.StartTime.AddSeconds(Convert.ToDouble(requirments.MinimumTimeSeconds));
				EventLog.ReportProfile("Completion check: " + instance.NameHandlerTypeAbstract(false) + " instance " + instance.NameInstanceVersionGuid() + " (" + instance.StartTime + "),\n " +
					childExecuted + " / " + numChildInstances + " child instances done,\n" +
					" timeout at " + endTime + ",\n" +
					" will complete at " + minimumTime + " if " + requiredString +
					" are complete"
					, LogCategory);
			}

			return false;
		}

		/// <summary>
		/// Checks to see if the task is completed.  A task is possibly complete if either of the following is met (with instance specific information):
		/// 1) All child instances are marked as complete.
		/// 2) Set amount of client instances are complete AND the minimum amount of time has elapsed
		/// 3) The timeout amount of time has elapsed
		/// </summary>
		/// <param name="instance"></param>
		/// <param name="timeExceeded"></param>
		/// <returns></returns>
		protected bool CheckIsTaskComplete(IServerTaskExecutionInstance instance, out bool timeExceeded)
		{
			timeExceeded = false;
			//If the task instance can 'RunSummarize', then update its run summary.
			IServerTaskExecutionInstanceRunSummary instanceWithRunSummary = instance as IServerTaskExecutionInstanceRunSummary;
			try
			{
				if (instanceWithRunSummary != null)
				{
					instanceWithRunSummary.UpdateTaskInstanceSummary();
				}
			}
			catch (Exception e)
			{
				EventLog.ReportException(EventLog.SEVERITY_WARNING, "Failed to update summary for " + instance.NameInstanceVersionGuid(), e);
			}


			//Get task completion requirements.
			ClientTaskCompletionRequirements requirments = GetCompletionRequirements(instance);

			DateTime now = DateTime.Now;

			//Check to see if we can be complete by things finishing earlier than expected, then again as a tmeout.
			if (CheckIsTaskCompleteByNumber(instance, now, requirments)) return true;
			if (CheckIsTaskCompleteByTimeout(instance, now, requirments))
			{
				timeExceeded = true;
				return true;
			}
			return false;
		}

		/// <summary>
		/// Called when the task should do something
		/// </summary>
		/// <param name="instance">The task instance</param>
		/// <returns>N/A</returns>
		protected override ExecutionResult OnExecute(IServerTaskExecutionInstance instance)
		{
			try
			{
				// The one-time setup runs until it completes once; a deadlock inside it throws
				// before the flag is set, so the whole setup is repeated on the next poll.
				if (!instance.CurrentState.State.ContainsKey("UpdatedInstances"))
				{
					// This code will attempt to address SQL deadlock condition
					// in case of 10000 top events.Hopefully will forestall deadlocks.
					PrepareDatabaseForAdditionalTaskExecution();

					TryUpdateSiteAssignmentsForUnmanagedDevices( instance );

					//If we are replicable, do common replication hierarchy setup
					if (this.IsReplicable())
					{
						ReplicateIfInstanceHasReplicableInstances(instance);
					}

					//No deadlock occured, stop retiring this operation.
					instance.CurrentState.State["UpdatedInstances"] = true;
				}

				//Check if the task is complete.
				ExecutionResult retVal = CheckExecutionStatus(instance);
				if (retVal.Status == ExecutionStatus.Completed )
				{
					OnChildExecutionComplete(instance);
				}

				return retVal;
			}
			catch (ThreadAbortException)
			{
				throw;
			}
			catch (TaskStoppedException)
			{
				EventLog.ReportInfo( "Interrupt task " + instance.NameGuid( ) + " execution because has been received Stop event (TaskStoppedException).");
				OnChildExecutionComplete( instance );
				throw;
			}
			catch (Exception exc)
			{
				// If it's a deadlock update then let's try to the update again.
				if ( DbHelper.IsDeadlockException( exc ) )
				{
					DeadlockPerformanceCounter.OnDeadlock();
					// After a deadlock the instance sleeps and retries instead of failing; the
					// registry interval wins when it is nonzero.
					TimeSpan pollingInterval = CommonStatusCheckInterval.TotalSeconds == 0 ?
						CheckChildTaskStatusInterval : CommonStatusCheckInterval;

					EventLog.ReportException( "SQL Deadlock exception - will retry in " + pollingInterval, exc );
					return ExecutionResult.Sleep( pollingInterval );
				}

				if ( exc.IsTaskInstanceNotFound() )
				{
					EventLog.ReportWarning( "Task instance " + instance.NameGuid() + " execution failed, because task instance was deleted." );
					// A deleted instance ends with return code -1 and no failure rethrown.
					return ExecutionResult.Completed( -1, false, new ParameterValueCollection() );
				}

				// We just want to log the exception -- this task will be incomplete and fail
				EventLog.ReportException( "Execution failed for: " + instance.NameGuid(), exc );
				OnChildExecutionComplete( instance );
				throw;
			}
		}

		/// <summary>
		/// Function is being called when executing task for the first time,  enabling
		/// derived classess to do any database related work prior to executing a task when
		/// database is least busy by doing work now.
		/// SQL deadlock mitigating code.
		/// </summary>
		protected virtual void PrepareDatabaseForAdditionalTaskExecution()
		{/* Intentionally left empty*/}

		/// <summary>
		/// This function should no longer be used.
		/// </summary>
		[Obsolete("This function should no longer be used.")]
		protected virtual void UpdateSiteAssignmentsForUnmanagedDevices()
		{}

		private static void TryUpdateSiteAssignmentsForUnmanagedDevices( IServerTaskExecutionInstance instance )
		{
			using ( var operation = CodeProfiler.StartProfiling( LogCategory, "TryUpdateSiteAssignmentsForUnmanagedDevices" ) )
			{
				using ( var ctx = AdminDatabaseContext.GetTopContext() )
				{
					// pull and ensure the cache is fresh
					TaskTargetDeviceCache.EnsureDatabaseCacheIsUpToDate();

					// Only the targeted resources are checked, unless the full-update setting is
					// on or there is no instance; in those cases every unmanaged device is
					// checked.
					Set< Guid > resources = !CtsFullUpdateSiteAssignmentsForUnmanaged.Value && ( instance != null )
						? instance.InputParameterValues.ResolveResourcesParameterAsSet( true )
						: null;
					if ( operation != null )
						operation.AttachCountOf( "resources", resources );

					// get a list of devices that are currently unmanaged (no task server currently assigned specifically)
					// set of device guids will be empty if target list is empty or null
					List<UnmanagedComputerRow> currentUnManagedList = ( resources == null || resources.Count <= 0 )
						                                                  ? DataAccessLayer< TaskInstance >.Instance.GetUnmanagedComputersNoTS()
						                                                  : DataAccessLayer< TaskInstance >.Instance.GetUnmanagedComputersNoTS( resources );

					if ( operation != null )
						operation.AttachCountOf( "unmanaged", currentUnManagedList );

					if ( currentUnManagedList == null || currentUnManagedList.Count <= 0 )
						return;

					using ( var profileOp = EventLog.MeasureOperation( EventLog.SEVERITY_PROFILE, "Processing unassigned devices", LogCategory, "UpdateSiteAssignmentsForUnmanagedDevices", currentUnManagedList.Count ) )
					{
						var controller = Item.GetItem<TaskServiceController>( TaskServiceController.TaskServiceGuid, null, ItemLoadFlags.NoCache );
						Dictionary<Guid,Guid> updates = null;
						foreach ( UnmanagedComputerRow row in currentUnManagedList )
						{
							try
							{
								IPAddress ip;
								// A parse failure leaves ip null, and the site is then resolved
								// without an address.
								IPAddress.TryParse( row.IpAddress, out ip );

								// resolve service for device
								Guid sites = GetSiteServiceForComputer( controller, row.Guid, ip );
								// Devices without a site are skipped; failures for a single device
								// are logged, and the other devices carry on.
								if ( sites == Guid.Empty )
								{
									if ( EventLog.IsProfile )
									{
										EventLog.ReportProfile( "Unable to resolve site server assignment for device: " + row, LogCategory );
									}
									continue;
								}

								if ( updates == null )
									updates = new Dictionary<Guid, Guid>( Math.Min( 100, currentUnManagedList.Count ) );
								updates[ row.Guid ] = sites;
							}
							catch ( ThreadAbortException )
							{
								throw;
							}
							catch ( Exception ex )
							{
								EventLog.ReportException( "Error updating record for device " + row, ex );
							}
						}

						// apply updates, refresh task servers
						if ( updates != null )
						{
							ClientTaskServersHelper.InsertTaskServerAssignment( updates );
							RefreshTaskServers();
						}
					}
				}
			}
		}

		/// <summary>
		/// Retrieves site service assignment for a given resource by first checking database and then by using its IP address 
		/// and resolving IP to site services.
		/// </summary>
		/// <param name="controller">Controller to be used for accessing database</param>
		/// <param name="resourceGuid">Resource guid to check against explicit assignment</param>
		/// <param name="ip">Optional IP of a resource to be checked against site annotations.</param>
		/// <returns>Explicit or implicit assignment</returns>
		private static Guid GetSiteServiceForComputer( TaskServiceController controller, Guid resourceGuid, IPAddress ip = null )
		{
			// check explicit assignment first
			ISet<Guid> uniqueSites = SiteServiceLocator.GetSiteServiceIdsByManualAssignment( resourceGuid, controller );

			// or if not found, resolve site association by ip (depends on the "TR IP" for site association)
			if ( ( uniqueSites == null ) || ( uniqueSites.Count <= 0 ) )
			{
				uniqueSites = ip != null ? SiteServiceLocator.GetSiteServiceIdsForAddressesBySite( new[] { ip }, controller ) : null;
			}

			if ( uniqueSites != null )
			{
				foreach ( Guid site in uniqueSites )
				{
					// The first non-empty site found wins; if none is found, the site service of
					// this server is used.
					if ( site != Guid.Empty )
						return site;
				}
			}

			// if all else fails, pick the site service by type and throw the entire thing into the default site (this site).
			return SiteServiceRelationCache.GetSiteServiceByComputerByType( Brareza.NS.Configuration.Core.NSResourceGuid, TaskServiceResource.TaskServiceResourceTypeGuid );
		}

		/// <summary>
		/// Obsoleted in 8.0.0
		/// </summary>
		[Obsolete("Obsoleted in 8.0. Will be removed in a future release as no more in use.")]
		protected virtual void UpdateHierarchyInstances(TaskInstanceGuid taskInstanceGuid)
		{
		}

		/// <summary>
		/// Called when execution to the client task instances has simply completed, and this task
		/// should do anything it needs finish off whatever it was waiting on (if anything).
		/// </summary>
		/// <param name="instance"></param>
		protected virtual void OnChildExecutionComplete(IServerTaskExecutionInstance instance)
		{
		}

		/// <summary>
		/// Determines if this task needes to continue execution
		/// If the execution has timed out, then finish the task with failed and timeout
		/// If the execution is done, return net complete
		/// Otherwise wait until next status check.
		/// </summary>
		/// <param name="instance">The task instance being checked.</param>
		protected virtual ExecutionResult CheckExecutionStatus(IServerTaskExecutionInstance instance)
		{
			ExecutionResult result = ExecutionResult.Sleep(CommonStatusCheckInterval.TotalSeconds == 0 ? CheckChildTaskStatusInterval : CommonStatusCheckInterval);

			instance.Refresh();

			bool timedOut;
			if (!CheckIsTaskComplete(instance, out timedOut)) return result;

			if (timedOut)
			{
				EventLog.ReportWarning("Task " + NameGuidVersion() + " (" + instance.StartTime + ") - has timed out.");
			}
			else
			{
				EventLog.ReportInfo("Task " + NameGuidVersion() + " (" + instance.StartTime + ") - has met the minimum number of child instances complete.");
			}

			//do 'extra' logic base on completion reason.
			ProcessChildInstancesComplete(instance, timedOut);

			//Check to see if we were stopped.
			if (instance.IsStopped())
			{
				// The stop check comes after any remaining children have been killed, so a stopped
				// run still cleans up its children.
				throw new TaskStoppedException();
			}

			// A run succeeds only when it did not time out and failures don't outnumber successes;
			// a 5/5 tie counts as success.
			bool success = !timedOut && ((instance.ChildInstancesFailed <= (instance.ChildInstancesSucceded + instance.ChildInstancesReplicated)));
			ParameterValueCollection outParams = new ParameterValueCollection();
			outParams.Add("@TotalSucceeded", instance.ChildInstancesSucceded + instance.ChildInstancesReplicated);
			outParams.Add("@TotalFailed", instance.ChildInstancesFailed);
			outParams.Add("@TotalInProcess", instance.ChildInstancesRunning + instance.ChildInstancesStopRequested);
			outParams.Add("@TotalNotStarted", instance.ChildInstancesNotStarted);

			//Propogate the return code if we are not a job and don't have many child instances, otherwise default handling.
			int returnCode;
			if(!(this is ClientJob) && !(this is ClientPreviousReturnValueTask))
			{
				// Ordinary tasks with exactly one child pass on that child's return code;
				// everything else returns 0 for success and 1 for failure.
				returnCode = instance.ChildInstances != null && instance.ChildInstances.Count == 1 ? instance.ChildInstances.First().Value.ReturnCode : (success ? 0 : 1);
			}
			else
			{
				returnCode = success ? 0 : 1;
			}

			return ExecutionResult.Completed(returnCode, success ,outParams);
		}

		/// <summary>
		/// This function is called by the default OnExecute() implementation when a task has been signaled to stop.
		/// Returning 'null' continues in the default implementation by setting the task status to 'Stopping' and requesting
		/// its child instances to stop.  Implementers can return a valid execution result to do custom implementation specific stopping.
		/// </summary>
		/// <param name="instance"></param>
		/// <returns></returns>
		protected override ExecutionResult OnStopRequested(IServerTaskExecutionInstance instance)
		{
			return null;
		}

		/// <summary>
		/// Called when a task finished due to a timeout or after the minimumm amount of client instances are done.
		/// Performs the following actions:
		/// 1) If anything hasn't finished, finish this instance off.
		/// </summary>
		/// <param name="instance"></param>
		/// <param name="timeExceeded"></param>
		protected virtual void ProcessChildInstancesComplete(IServerTaskExecutionInstance instance, bool timeExceeded)
		{
			int childRanToCompletion = instance.ChildInstancesFailed + instance.ChildInstancesSucceded + instance.ChildInstancesReplicated;
			int childInstancesTotal = instance.ChildInstancesTotal;
			if (childRanToCompletion < childInstancesTotal)
			{
				EventLog.ReportWarning( "Task " + NameGuidVersion() + " (" + instance.StartTime + ") - killing " + ( childInstancesTotal - childRanToCompletion ) + " remaining child instances." );
				// Children that are unfinished at completion are killed, then reloaded in full so
				// the progress counts stay correct.
				instance.KillChildInstances();

				// Reload child data (needed for progress reporting).
				instance.LoadMinimalData = false;
				instance.Refresh();
			}
		}


		/// <summary>
		/// Call this method if you are deriving from BaseClientTask.  This will handle setting
		/// checkChildTaskStatusIntervalSec element as well as setting
		/// the baseClientTask.  Please call this method first.
		/// </summary>
		/// <param name="xmlBuilder"></param>
		protected override void OnToVersionXml(XmlTextWriter xmlBuilder)
		{
			using (CodeProfiler operation = CodeProfiler.StartProfiling( LogCategory, "OnToVersionXml" ))
			{
				base.OnToVersionXml(xmlBuilder);

				using (new ElementWriter((XmlWriter)xmlBuilder, "baseClientTask"))
				{
					if (System.TimeSpan.MinValue != m_checkChildTaskStatusInterval)
					{
						// Note that the interval is saved in seconds
						xmlBuilder.WriteElementString("checkChildTaskStatusIntervalSec", m_checkChildTaskStatusInterval.TotalSeconds.ToString());
					}
				}

			}
		}

		/// <summary>
		/// In order for this method to be called, BaseClientTask().GetXmlRevField() MUST be overwritten, and include the Id to be improted from
		/// in OnToXml.
		/// </summary>
		/// <param name="itemNode"></param>
		protected override void OnFromVersionXml(XmlNode itemNode)
		{
			using (CodeProfiler operation = CodeProfiler.StartProfiling( LogCategory, "OnFromVersionXml" ))
			{
				base.OnFromVersionXml(itemNode);
				//Set to MinValue so that DefaultCheckChildTaskStatusInterval is used, unless there is a
				//setting below.
				m_checkChildTaskStatusInterval = TimeSpan.MinValue;
				XmlNode baseClientTask = itemNode.SelectSingleNode("baseClientTask");
				if (baseClientTask == null) return;

				XmlNode xmlNode = baseClientTask.SelectSingleNode("checkChildTaskStatusIntervalSec");
				if (xmlNode != null)
				{
					//Note that this value is in seconds in the xml
					TimeSpan localTimeSpan = TimeSpan.FromSeconds(Convert.ToDouble(xmlNode.InnerText));
					if ((localTimeSpan.TotalSeconds > BaseClientTask.MaxStatusCheckInterval) ||
					    (localTimeSpan.TotalSeconds < BaseClientTask.MinStatusCheckInterval))
					{
						throw new ArgumentException("checkChildTaskStatusIntervalSec must be between 5 and " + BaseClientTask.MaxStatusCheckInterval + " seconds");
					}
					m_checkChildTaskStatusInterval = localTimeSpan;
				}
			}
		}
	}
}
