using System;
using System.Collections;
using System.Runtime.InteropServices;
using System.Text;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Xml;
using Brareza.Common.Collections.Generic;
using Brareza.DotNetLib;
using Brareza.DotNetLib.Collections;
using Brareza.DotNetLib.Xml;
using Brareza.NS;
using Brareza.NS.ContextManagement;
using Brareza.NS.ItemManagement;
using Brareza.NS.ResourceManagement;
using Brareza.NS.Security;
using Brareza.NS.Serialization;
using Brareza.NS.Targeting;
using Brareza.NS.Logging;
using Brareza.Profiling.CodeProfiling;
using Brareza.TaskManagement.Common;
using Brareza.TaskManagement.Data;
using Brareza.TaskManagement.UI.Policies;
using Brareza.TaskManagement.UI.PolicyControls;
using Brareza.TaskManagement.TaskBasedPolicies.UI.Controls;

namespace Brareza.TaskManagement.TaskBasedPolicies
{

    #region Policy
    //
	// Policy guid = 7c01b23c-7963-4407-8135-555da9ced8e8
	//
	[ Guid( "7c01b23c-7963-4407-8135-555da9ced8e8" ) ]
	public class ClientSideTaskSchedule: ClientTaskBasedPolicy, ITaskManagementPolicy
	{
		#region Constructors
		
		//Empty constructor needed for when we initialize ourselves using FromXml().
		public ClientSideTaskSchedule()
		{}

		#endregion
		#region Overrides
		
		#region GetBaseUrl
		/// <summary>
		/// Returns the page that edits this policy; the args are ignored.
		/// </summary>
		protected override string OnGetBaseUrl( Hashtable args )
		{
			return "/Brareza/TaskManagement/ManagePolicy.aspx";
		}
		#endregion

		#endregion


        #region Specialization of ClientTaskBasedPolicy

        /// <summary>
        /// Determines whether the client side task schedule has task data.
        /// </summary>
        public bool HasTaskData
        {
            get
            {
                // True once at least one task is registered. Only the first key is looked at, so
                // an empty RegisteredTasks gives false.
                return RegisteredTasks.Keys.GetEnumerator().MoveNext();
            }
        }

        /// <summary>
        /// This should always return a valid guid.
        /// </summary>
        public Guid TriggerGuid
        {
            get
            {
                // Falls back to ClientSideTaskScheduleTrigger, which is Guid.Empty, when no task
                // is registered. Otherwise the result is the first key in dictionary enumeration
                // order.
                Guid result = ClientSideTaskScheduleTrigger;

                // The enumeration order of a Dictionary is not guaranteed. This only gives a
                // stable answer while a single task is registered.
                Dictionary<Guid, TaskAndInputParametersEntry>.KeyCollection.Enumerator enumerator = RegisteredTasks.Keys.GetEnumerator();

                if( enumerator.MoveNext() )
                {
                    result = enumerator.Current;
                }

                return result;
            }
        }

        /// <summary>
        /// This should always return a valid task subcription entry.
        /// </summary>
        public TaskAndInputParametersEntry TaskAndInputParameters
        {
            get
            {
                // With no task data, a fresh default entry is returned: empty schedule, empty task
                // version, no parameters. Writing to that entry changes nothing on the policy.
                if( !HasTaskData )
                {
                    return new TaskAndInputParametersEntry();
                }
                else
                {
                    Dictionary<Guid, TaskAndInputParametersEntry>.ValueCollection.Enumerator enumerator = RegisteredTasks.Values.GetEnumerator();

                    // MoveNext cannot fail here, because HasTaskData has just shown the dictionary
                    // is non-empty.
                    enumerator.MoveNext();

                    return enumerator.Current;
                }
            }
        }

        /// <summary>
        /// The schedule can be edited on child servers in the replication hierarchy. OnPreImport
        /// and OnFromXml keep such local edits when a replicated copy arrives.
        /// </summary>
        [HierarchyEditable( "Schedule" )]
        public string Schedule
        {
            get
            {
                // Returns the empty string when no task is registered, since the default entry
                // starts with string.Empty.
                return TaskAndInputParameters.ScheduleXml;
            }

            set
            {
                // Assignments are dropped without error when no task is registered. There is no
                // entry to hold them, and adding one would need a task version.
                if( HasTaskData )
                {
                    // TriggerGuid is the first key, so this writes to the same entry that the
                    // getter reads.
                    RegisteredTasks[ TriggerGuid ].ScheduleXml = value;
                }
            }
        }

        #endregion



        #region Specialization of ClientTaskBasedPolicy

        protected override void OnToXml( XmlTextWriter wr )
        {
            // The schedule is written by default. It is left out only when hashing for replication
            // with the hierarchy-editable schedule enabled.
            bool includeScheduleXml = true;

            ClientConfigPolicyOnToXml( wr );

            if( SerializationContext.IsHashing() )
            {
                // Leaving the schedule out of the replication hash means a locally edited schedule
                // on a child server does not make the item look changed. That keeps it from being
                // sent again or overwritten.
                if( SerializationContext.IsScope( SerializationScope.Replication ) &&
                    ItemHelper.IsHierarchyEditablePropertyEnabled( this, HEP_SCHEDULE ) )
                {
                    //We don't want to hash on the schedule xml if it currently has the HP property
                    //and we are saving with targets enabled (as being done through replication).
                    includeScheduleXml = false;
                }
            }





            using(
                new ElementWriter(
                    wr,
                    "registeredTasks" ) )
            {
                // An empty policy still writes an empty registeredTasks element, so the XML shape
                // stays the same.
                if( HasTaskData )
                {
                    // Only the first registered task is serialized, without the task version.
                    WriteRegisteredTaskToXml( wr, TriggerGuid, false, includeScheduleXml );
                }
            }
        }

        #region HEP

        public static readonly string HEP_SCHEDULE = "Schedule";

        /// <summary>
        /// This runs before the incoming XML replaces this item's state. The current local schedule
        /// is captured here so OnFromXml can restore it afterwards.
        /// </summary>
        protected override void OnPreImport( XmlNode itemNode )
        {
            base.OnPreImport( itemNode );

            if( SerializationContext.IsScope( SerializationScope.Replication ) )
            {
                bool resetHEPState = false;

                // The local schedule is kept only for an item that already exists. A new item has
                // nothing local to preserve.
                bool exists = Item.ItemExists( Guid );

                // The schedule is preserved only if the hierarchy-editable flag is on in both
                // places: in the incoming node (using this item's default when the node doesn't
                // say) and on the local item.
                if( ItemHelper.IsHierarchyEditablePropertyEnabled( itemNode, HEP_SCHEDULE, ItemHelper.GetHierarchyEditablePropertyDefaultValue( this, HEP_SCHEDULE ) ) )
                {
                    if( ItemHelper.IsHierarchyEditablePropertyEnabled( this, HEP_SCHEDULE ) )
                    {
                        if( exists )
                        {
                            resetHEPState = true;

                            SerializationContext.SaveState( HEP_SCHEDULE, Schedule );
                        }
                    }
                }

                if( !resetHEPState )
                {
                    // Saving null clears any earlier state under this key, so OnFromXml does not
                    // apply a stale schedule.
                    SerializationContext.SaveState( HEP_SCHEDULE, null );
                }
            }
        }

		protected override void OnFromXml( XmlNode itemElem )
		{
			base.OnFromXml( itemElem );

			if( SerializationContext.IsImporting() )
			{
				if( SerializationContext.IsScope( SerializationScope.Replication ) )
				{
					// The value is non-null only when OnPreImport kept the local schedule during
					// this replication import.
					object scheduleOverrideValue = SerializationContext.RestoreState( HEP_SCHEDULE );
					if( scheduleOverrideValue != null)
					{
						 // This must come after base.OnFromXml, because the base call loads the
						 // replicated schedule that this line replaces. The setter does nothing if
						 // the imported item has no registered task.
						 Schedule = (string)scheduleOverrideValue;
					}
				}
			}
		}

        #endregion


        #region BuildClientConfigXml
        /// <summary>
        /// Builds the client agent's policy element: it holds the registered tasks, and this
        /// element is written before the base content.
        /// </summary>
        public override void OnBuildClientConfigXml( Guid resourceGuid, XmlTextWriter xmlBuilder )
        {
			using( CodeProfiler profiler = CodeProfiler.StartProfiling( LogCategory, "OnBuildClientConfigXml" ) )
			{
				if( profiler != null )
				{
					profiler.AttachGuid( "resourceGuid", resourceGuid );
				}

				using( new ElementWriter( xmlBuilder, "ClientPolicy" ) )
				{
					xmlBuilder.WriteAttributeString( "agentClsid", "Brareza.CTSchedulingAgent" );
					// The true flag appears to select the client-side form of the task XML. Its
					// meaning is not shown here.
					WriteRegisteredTasksToXml( xmlBuilder, "registeredTasks", true );
				}

				base.OnBuildClientConfigXml( resourceGuid, xmlBuilder );
			}
        }
        #endregion

        #endregion



        #region Required Permissions

        public override Brareza.Common.Collections.Generic.ISet<Guid> RequiredPermissions
		{
			get
			{
				// The permission set is created lazily on first access and then reused.
				return m_requiredPermissions ?? ( m_requiredPermissions = new Set<Guid>( SecurityConstantSets.Read ) );
			}
		}

        #endregion

        /// <summary>
        /// Client side task schedule does not really have any parameters for
        /// the task that can be seen on an edit page.
		/// Return our specialized PolicyEditControl.
        /// </summary>
        /// <returns>The policy edit control of the client side task schedule.</returns>
        public ITaskManagementPolicyEditControl CreatePolicyEditControl()
        {
            return new ClientSideTaskScheduleEditControl();
        }
        public ITaskManagementPolicyEditControl CreatePolicyTargetControl()
        {
			return new ClientSideTaskScheduleTargetControl();
        }

        /// <summary>
        /// Guid.Empty is used as the trigger key when no task is registered.
        /// </summary>
        public readonly static Guid ClientSideTaskScheduleTrigger = Guid.Empty;
	}

    #endregion

    #region PolicyComplianceStatusEntry



    /// <summary>
    /// Contains the problem string guid and its associated status
    /// for a specific policy.
    /// </summary>
    public class
        PolicyComplianceStatusEntry
    {
        protected Guid m_problemStringGuid;
        protected PolicyCompliance m_compliant;

        public Guid ProblemStringGuid
        {
            get { return m_problemStringGuid; }
            set { m_problemStringGuid = value; }
        }

        public PolicyCompliance Compliance
        {
            get { return m_compliant; }
            set { m_compliant = value; }
        }

        public PolicyComplianceStatusEntry()
        {
        }

        public PolicyComplianceStatusEntry( Guid problemStringGuid,
            PolicyCompliance compliance )
        {
            m_problemStringGuid = problemStringGuid;
            m_compliant = compliance;
        }

        public override bool Equals( object obj )
        {
            if( obj is PolicyComplianceStatusEntry )
            {
                PolicyComplianceStatusEntry other = ( PolicyComplianceStatusEntry )obj;

                return other.ProblemStringGuid.Equals( this.ProblemStringGuid ) &&
                    other.Compliance == this.Compliance;
            }
            return false;
        }

        public override int GetHashCode()
        {
            // OR-ing the two hashes is consistent with Equals, because equal entries hash the
            // same. It does spread values poorly.
            return this.Compliance.GetHashCode() | this.ProblemStringGuid.GetHashCode();
        }
    }

    /// <summary>
    /// Contains the problem string guid, its associated status, and remediation task guid 
    /// for a specific policy.
    /// </summary>
    public class
        PolicyComplianceAndRemediation : PolicyComplianceStatusEntry
    {
        protected TaskInstanceGuid m_remediationTaskGuid;
        
        public TaskInstanceGuid RemediationTaskGuid
        {
            get { return m_remediationTaskGuid; }
            set { m_remediationTaskGuid = value; }
        }

        public PolicyComplianceAndRemediation()
        {
        }

        public PolicyComplianceAndRemediation( Guid problemStringGuid,
            PolicyCompliance compliance, TaskInstanceGuid remediationTaskGuid )
            : base( problemStringGuid, compliance )
        {
            m_remediationTaskGuid = remediationTaskGuid;
        }
    }

    public class PolicyComplianceStatusDictionary : Dictionary<Guid, PolicyComplianceStatusEntry>
    {
        public PolicyComplianceStatusDictionary()
        {
        }
    }

    public class PolicyComplianceAndRemediationDictionary : Dictionary<Guid, PolicyComplianceAndRemediation>
    {
        public PolicyComplianceAndRemediationDictionary()
        {
        }
    }

    #endregion

    #region ServerTaskBasedPolicyStatusData



    public class ServerTaskBasedPolicyStatusData
    {
        public ServerTaskBasedPolicyStatusData()
        {
        }

        /// <summary>
        /// Select the remediation statuses for all of the clients that have an instance of the policy specified by 
        /// the policy guid. This is the details of all the remediations that have happened by all the clients.
        /// This method is obsolete. The method LoadStatusForPolicy is used instead.
        /// </summary>
        /// <param name="policyGuid"></param>
        /// <returns></returns>
        [Obsolete( "This is no longer used" )]
        public static DataTable LoadRemediationStatusForPolicy( Guid policyGuid )
        {
            DataSet ds = new DataSet();

            using( DatabaseContext dc = DatabaseContext.GetContext() )
            {
                using( SqlCommand cmd = ( SqlCommand )dc.CreateCommand() )
                {
                    cmd.CommandText = @"
					select distinct( evtp.[TaskInstanceGuid] )
						into #RemediationTemp
						from [dbo].[Evt_Policy_Compliance_Remediation] evtp
						where evtp.[PolicyGuid] = @PolicyGuid
				
					select rt.[TaskInstanceGuid], ti.[TaskVersionGuid], ( select 
						top 1 evtp.[_eventTime]
							from [dbo].[Evt_Policy_Compliance_Remediation] evtp
							where evtp.[TaskInstanceguid] = rt.[TaskInstanceGuid]
							order by evtp.[_eventTime] asc ) as EventTime
						from #RemediationTemp rt
							left outer join [dbo].[TaskInstances] ti on ti.[TaskInstanceGuid] = rt.[TaskInstanceGuid]

					drop table #RemediationTemp";

                    // PolicyGuid is passed as a parameter, and the same value is used throughout
                    // the batch.
                    cmd.Parameters.Add( "@PolicyGuid", SqlDbType.UniqueIdentifier ).Value = policyGuid;

                    using( SqlDataAdapter sda = new SqlDataAdapter( cmd ) )
                    {
                        sda.Fill( ds );
                    }
                }
            }

            // The batch returns only one result set, from the second select, so Tables[0] is that
            // result.
            DataTable dt = ds.Tables[ 0 ];
            UpdateRemediationStatusData( dt );

            return dt;
        }

        /// <summary>
        /// Update the task name based on the task version guid in the given data table.
        /// </summary>
        /// <param name="dt"></param>
        protected static void UpdateRemediationStatusData( DataTable dt )
        {
            //Create columns that will be filled in during the update.
            dt.Columns.Add( new DataColumn( "TaskName", typeof( string ) ) );

            //Update each row in the datatable with extra information.
            TaskVersionGuid taskVersion;
            foreach( DataRow dr in dt.Rows )
            {
                // A null TaskVersionGuid from the outer join turns into an empty string here. The
                // Guid constructor may then throw outside the try block.
                taskVersion = new TaskVersionGuid( dr[ "TaskVersionGuid" ].ToString() );

                try
                {
                    // Any failure, such as a deleted task version, shows the row as "unknown"
                    // instead of failing the whole table.
                    dr[ "TaskName" ] = Item.GetName( VersionItem.GetVersion( taskVersion ).Guid );
                }
                catch
                {
                    dr[ "TaskName" ] = Resources.GetString( "unknown" );
                }
            }
        }

        /// <summary>
        /// Load data which shows the status of the policy on various clients. The data shows the 
        /// status of the policy(i.e. compliant, noncompliant) on each client and the number of 
        /// remediations that have been run on the specific client to enforce the policy.
        /// </summary>
        /// <param name="policyGuid"></param>
        /// <returns></returns>
        public static DataTable LoadStatusForPolicy( Guid policyGuid )
        {
            DataSet ds = new DataSet();

            using( DatabaseContext dc = DatabaseContext.GetContext() )
            {
                using( SqlCommand cmd = ( SqlCommand )dc.CreateCommand() )
                {
                    cmd.CommandText = @"select pcs.[_ResourceGuid], pcs.[Compliance], 
						coalesce( sc.[String], sc2.[String] ) as Status, ( select count( evt.[_id] ) 
							from [dbo].[Evt_Policy_Compliance_Remediation] evt
								where evt.[_ResourceGuid] = pcs.[_ResourceGuid] and evt.[PolicyGuid] = @PolicyGuid ) as RemediationAttempts
					from [dbo].[Inv_Policy_Compliance_Status] pcs 
						left outer join [dbo].[StringCache] sc on sc.[BaseGuid] = pcs.[StringGuid] and sc.[Culture] = @Culture
						left outer join [dbo].[StringCache] sc2 on sc2.[BaseGuid] = pcs.[StringGuid] and sc2.[Culture] = ''
					where pcs.[PolicyGuid] = @PolicyGuid";

                    cmd.Parameters.Add( "@PolicyGuid", SqlDbType.UniqueIdentifier ).Value = policyGuid;
                    // CultureInfo.CurrentCulture.Name follows the request thread's culture. It is
                    // the empty string for the invariant culture, in which case both joins match
                    // the same row.
                    cmd.Parameters.Add( "@Culture", SqlDbType.NVarChar ).Value = System.Globalization.CultureInfo.CurrentCulture.Name;

                    using( SqlDataAdapter sda = new SqlDataAdapter( cmd ) )
                    {
                        sda.Fill( ds );
                    }
                }
            }

            DataTable dt = ds.Tables[ 0 ];
            UpdatePolicyStatusData( dt );

            return dt;
        }

        protected static void UpdatePolicyStatusData( DataTable dt )
        {
        }

        /// <summary>
        /// Returns all the instances of the policy specified by the policy guid that were executed against the same resource
        /// specified by the given resource guid. This is the details for all the remediations that were run against the specified
        /// client to enforce the policy. One of the usages is to view a history of the policies against the clients.
        /// This history is only for the administrator to view - not the end users.
        /// </summary>
        /// <param name="resourceGuid"></param>
        /// <param name="policyGuid"></param>
        /// <returns></returns>
        public static DataTable LoadPolicyClientStatus( Guid resourceGuid, Guid policyGuid )
        {
            DataSet ds = new DataSet();

            using( DatabaseContext dc = DatabaseContext.GetContext() )
            {
                using( SqlCommand cmd = ( SqlCommand )dc.CreateCommand() )
                {
                    cmd.CommandText = @"select pcr.[_eventTime], pcr.[TaskInstanceGuid] 
					from [dbo].[Evt_Policy_Compliance_Remediation] pcr
					where pcr.[PolicyGuid] = @PolicyGuid and
						pcr.[_ResourceGuid] = @ResourceGuid";

                    cmd.Parameters.Add( "@PolicyGuid", SqlDbType.UniqueIdentifier ).Value = policyGuid;
                    cmd.Parameters.Add( "@ResourceGuid", SqlDbType.UniqueIdentifier ).Value = resourceGuid;

                    using( SqlDataAdapter sda = new SqlDataAdapter( cmd ) )
                    {
                        sda.Fill( ds );
                    }
                }
            }

            DataTable dt = ds.Tables[ 0 ];
            UpdatePolicyClientStatus( dt );

            return dt;
        }

        /// <summary>
        /// Update the task name with the status of the task.
        /// </summary>
        /// <param name="dt"></param>
        protected static void UpdatePolicyClientStatus( DataTable dt )
        {
            //Create columns that will be filled in during the update.
            dt.Columns.Add( new DataColumn( "TaskVersionGuid", typeof( Guid ) ) );
            dt.Columns.Add( new DataColumn( "TaskName", typeof( string ) ) );
            dt.Columns.Add( new DataColumn( "TaskStatus", typeof( string ) ) );
            dt.Columns.Add( new DataColumn( "DrilldownUrl", typeof( string ) ) );

            //Update each row in the datatable with extra information.
            ITaskExecutionInstance taskInstance;
            foreach( DataRow dr in dt.Rows )
            {
                // Each row is filled separately. If one task instance is missing, only that row
                // gets placeholder values, and the rest of the history still loads.
                try
                {
                    taskInstance = TaskExecutionInstance.GetTaskInstance( new TaskInstanceGuid( dr[ "TaskInstanceGuid" ].ToString() ) );

                    dr[ "TaskVersionGuid" ] = taskInstance.TaskVersionGuid.SafeGuid();
                    dr[ "TaskName" ] = Item.GetName( VersionItem.GetVersion( taskInstance.TaskVersionGuid ).Guid );
                    dr[ "TaskStatus" ] = taskInstance.Progress;
                    dr[ "DrilldownUrl" ] = taskInstance.StatusDrilldownUrl;
                }
                catch
                {
                    dr[ "TaskVersionGuid" ] = Guid.Empty;
                    dr[ "TaskName" ] = string.Empty;
                    dr[ "TaskStatus" ] = Resources.GetString( "taskInstanceDeleted" );
                    // "#" gives the grid a link that goes nowhere for deleted instances.
                    dr[ "DrilldownUrl" ] = "#";
                }
            }
        }
    }
    #endregion

    #region TaskAndInputParametersEntry



    public class
        TaskAndInputParametersEntry
    {
        private const string LoggingSource = "TaskAndInputParametersEntry";

        public string ScheduleXml
        {
            get
            {
                return m_scheduleXml;
            }

            set
            {
                m_scheduleXml = value;
            }
        }

        public TaskVersionGuid TaskVersionGuid
        {
            set
            {
                m_taskVersionGuid = value;
            }

            get
            {
                return m_taskVersionGuid;
            }
        }

        public ParameterValueCollection InputParameters
        {
            get
            {
                return m_inputParameters;
            }

            set
            {
                m_inputParameters = value;
            }
        }

        //Members
        protected string m_scheduleXml = string.Empty;
        protected TaskVersionGuid m_taskVersionGuid = TaskVersionGuid.EmptyTask;
        protected ParameterValueCollection m_inputParameters;
        protected ItemReferenceType m_referenceType = ItemReferenceType.RelatedChild;

        //Constructors
        public TaskAndInputParametersEntry()
        {
            m_inputParameters = new ParameterValueCollection();
        }

        public TaskAndInputParametersEntry( TaskVersionGuid taskVersionGuid, ParameterValueCollection inputParameters, string scheduleXml )
        {
            m_taskVersionGuid = taskVersionGuid;
            // A null parameters argument is replaced with an empty collection, so ToXml's null
            // check only catches values set later through InputParameters.
            m_inputParameters = inputParameters ?? new ParameterValueCollection();
            m_scheduleXml = scheduleXml;
        }

        public TaskAndInputParametersEntry( TaskVersionGuid taskVersionGuid, ParameterValueCollection inputParameters, string scheduleXml, ItemReferenceType referenceType )
            : this( taskVersionGuid, inputParameters, scheduleXml )
        {
            m_referenceType = referenceType;
        }

        /// <summary>
        /// How the policy references the task when it is saved.
        /// </summary>
        public ItemReferenceType ReferenceType
        {
            get
            {
                return m_referenceType;
            }
        }

        //Doers
        public void ToXml( XmlTextWriter wr, string nodeName, bool writeTaskVersion, bool writeClientSideXml, bool writeScheduleXml )
        {
            using( CodeProfiler profiler = CodeProfiler.StartProfiling( LoggingSource, "ToXml" ) )
            {
                using( new ElementWriter( wr, nodeName ) )
                {
                    // These checks run inside the ElementWriter. If one throws, the element may be
                    // left open in the writer.
                    if( m_taskVersionGuid.IsEmpty() )
                    {
                        throw new Exception( "The task version guid is empty" );
                    }

                    if( null == m_inputParameters )
                    {
                        throw new Exception( "The task input parameters is NULL: task guid=" + m_taskVersionGuid );
                    }

                    //Ensure that the Task Version Guid that is getting stored is exactly the same as the task that exists
                    //at the time that the information is being stored. It does this by querying the database for the latest
                    //task.
                    TaskVersionGuid taskGuid = m_taskVersionGuid;
                    // The stored guid is resolved against the task as it currently exists in the
                    // database. Depending on writeTaskVersion, that is the specific version or the
                    // task's own guid.
                    try
                    {
                        BaseTask task = ( BaseTask )VersionItem.GetVersion( m_taskVersionGuid );
                        taskGuid = TaskVersionGuid.CreateTaskVersionGuid( writeTaskVersion ? task.VersionGuid.SafeGuid() : task.Guid );
                    }
                    catch( Exception ex )
                    {
                        string errorMessage = "Failed to get the task data: guid=" + m_taskVersionGuid;
                        // If the lookup fails, the failure is logged as a warning and the stored
                        // guid is written unchanged, so serialization continues.
                        EventLog.ReportException( EventLog.SEVERITY_WARNING, errorMessage, LoggingSource, ex );
                    }


                    wr.WriteAttributeString( "taskVersionGuid", taskGuid.ToString() );

                    m_inputParameters.ToXml( wr, "params" );

                    if( null != profiler )
                    {
                        profiler.AttachCountOf( "inputParamsCount", m_inputParameters );
                    }

                    if( !writeScheduleXml )
                    {
                        // The early return still closes the node element, because it exits through
                        // the using block.
                        return;
                    }

                    using( new ElementWriter( wr, "scheduleXml" ) )
                    {
                        if( writeClientSideXml && !string.IsNullOrEmpty( m_scheduleXml ) )
                        {
                            // Both branches write the schedule XML raw and unescaped, so
                            // m_scheduleXml must be well-formed XML or empty.
                            wr.WriteRaw( m_scheduleXml );
                        }
                        else
                        {
                            wr.WriteRaw( m_scheduleXml );
                        }
                    }
                }
            }
        }

        protected void FromXml( XmlReader r, string nodeName )
        {
            XmlTextReaderHelper.MoveToExpectedNode( r, nodeName );

            // The attribute must be present; a missing attribute passes null to the
            // TaskVersionGuid constructor.
            m_taskVersionGuid = new TaskVersionGuid( r.GetAttribute( "taskVersionGuid" ) );
            m_inputParameters = ParameterValueCollection.FromXml( r, "params" );

            // The schedule element is optional. Without it, m_scheduleXml stays at its default,
            // string.Empty.
            if( XmlTextReaderHelper.MoveToExpectedNodeNE( r, "scheduleXml" ) )
            {
                string schedXml = r.ReadInnerXml();
                m_scheduleXml = schedXml;
            }

        }

        public static TaskAndInputParametersEntry Parse( XmlReader r, string nodeName )
        {
            TaskAndInputParametersEntry entry = new TaskAndInputParametersEntry();
            entry.FromXml( r, nodeName );
            return entry;
        }
    }
}

#endregion
