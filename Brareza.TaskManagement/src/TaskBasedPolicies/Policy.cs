/*
 * Keeps a policy's registered tasks, keyed by trigger guid, and uses them for compliance tracking,
 * XML serialization, task runs and item bookkeeping. UpdateCompliance resolves the targeted
 * resources and compares them with the stored rows from GetCurrentResourceStates. It sends only
 * the changed states through UpdateComplianceInDatabase as an inventory message, then records
 * remediation task instances for those changed resources through AddRemediationEntriesToDatabase.
 * The shared m_registeredTasks dictionary is filled by OnFromXml and read by RunRegisteredTask,
 * the XML writers, OnSave and export. ClientTaskBasedPolicy also rebuilds its filter collections
 * and required permissions from the registered client tasks before each save.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Collections.Generic;
using System.Collections;
using System.Runtime.InteropServices;
using System.Xml;

using Brareza.DotNetLib;
using Brareza.DotNetLib.Collections;
using Brareza.Reporting;
using Brareza.NS;
using Brareza.NS.UI;
using Brareza.NS.ContextManagement;
using Brareza.NS.ItemManagement;
using Brareza.NS.Scoping;
using Brareza.NS.Serialization;
using Brareza.NS.Configuration;
using Brareza.NS.Targeting;
using Brareza.TaskManagement.Common;
using Brareza.NS.ResourceManagement;
using Brareza.DotNetLib.Xml;

using Brareza.NS.StandardItems.Messaging;
using Brareza.NS.StandardItems.Policies;
using Brareza.NS.AgentManagement;
using Brareza.Common;
using Brareza.NS.Replication;

using Brareza.NS.Logging;
using Brareza.Profiling.CodeProfiling;
using Brareza.DotNetLib.Threading;
using Brareza.TaskManagement.Jobs;
using Brareza.Common.Collections.Generic;

namespace Brareza.TaskManagement.TaskBasedPolicies
{
	using Brareza.Common.Collections.Generic;
	#region policies
	/// <summary>
	/// Abstract policy base that owns a set of trigger-to-task registrations and the per-resource
	/// compliance bookkeeping built on them.
	/// </summary>
	[Serializable]
	[Guid("9fb2eaab-db38-4da3-a470-fb82d296935a")]
	public abstract class ServerTaskBasedPolicy : ClientConfigPolicy
	{
		/// <summary>
		/// Reference hint that tags every reference from this policy to one of its tasks; OnSave
		/// clears and rebuilds all references with this hint, and GetDependentTaskItems passes it
		/// to ServerJob to find them again.
		/// </summary>
		public static string PolicyUsesTaskHint
		{
			get
			{
				return "policyusestask";
			}
		}

		protected internal const string		LogCategory = "ServerTaskBasedPolicy";


		/// <summary>
		/// Maps a trigger guid to the task version and stored input parameters run for that
		/// trigger; the setter replaces the whole dictionary, and OnFromXml clears and refills it.
		/// </summary>
		protected Dictionary<Guid, TaskAndInputParametersEntry>		m_registeredTasks = new Dictionary<Guid, TaskAndInputParametersEntry>();

		// public so it can be serialized
		public Dictionary<Guid, TaskAndInputParametersEntry> RegisteredTasks
		{
			get
			{
				return m_registeredTasks;
			}
			set
			{
				m_registeredTasks = value;
			}
		}


		/// <summary>
		/// Builds fresh TaskBasedPolicyData for this policy's guid and grades it: Ok needs no
		/// non-compliant resources and under 10 percent unknown or warning; otherwise 10 percent
		/// non-compliant or less is Warning and more is Critical. For example, 0 non-compliant with
		/// 15 percent unknown fails the first test, then 0 &lt;= 10 gives Warning; 11 percent
		/// non-compliant gives Critical.
		/// </summary>
		public virtual TaskBasedPolicyStatus GetStatus( out TaskBasedPolicyData statusData )
		{
			statusData = new TaskBasedPolicyData( this.Guid );
			
			if( (statusData.NonCompliantCount <= 0) && (statusData.PercentUnknownOrWarning < 10) ) return TaskBasedPolicyStatus.Ok;

			if( statusData.PercentNonCompliant <= 10 ) return TaskBasedPolicyStatus.Warning;
			else return TaskBasedPolicyStatus.Critical;
		}

		/// <summary>
		/// Reads every stored compliance row for this policy into a dictionary keyed by resource
		/// guid, with column 1 as the problem string guid and column 2 cast to PolicyCompliance;
		/// Dictionary.Add throws if the query returns the same resource twice.
		/// </summary>
		protected Dictionary<Guid, PolicyComplianceStatusEntry> GetCurrentResourceStates()
		{
			Dictionary<Guid, PolicyComplianceStatusEntry> results = new Dictionary<Guid, PolicyComplianceStatusEntry>();
			using (DatabaseContext dbContext = DatabaseContext.GetContext())
			{
				using( SqlCommand dbCommand = (SqlCommand)dbContext.CreateCommand() )
				{
					dbCommand.CommandText = @"select pcs.[_ResourceGuid], pcs.[StringGuid], pcs.[Compliance]
					from [dbo].[Inv_Policy_Compliance_Status] pcs
						where pcs.[PolicyGuid] = @PolicyGuid";
					dbCommand.Parameters.Add( "@PolicyGuid", SqlDbType.UniqueIdentifier ).Value = this.Guid;

					using( SqlDataReader reader = dbCommand.ExecuteReader() )
					{
						while( reader.Read() )
						{
							results.Add( reader.GetGuid(0), new PolicyComplianceStatusEntry( reader.GetGuid(1), (PolicyCompliance)reader.GetInt32(2) ) );
						}
					}
				}
			}
			return results;
		}

		/// <summary>
		/// Returns the set of resources for this policy whose stored Compliance column is anything
		/// other than 3.
		/// </summary>
		protected Set<Guid> GetPreviousNonCompliantResources()
		{
			Set<Guid> results = new Set<Guid>();
			using (DatabaseContext dbContext = DatabaseContext.GetContext())
			{
				using( SqlCommand dbCommand = (SqlCommand)dbContext.CreateCommand() )
				{
					dbCommand.CommandText = @"select pcs.[_ResourceGuid]
					from [dbo].[Inv_Policy_Compliance_Status] pcs
					where pcs.[PolicyGuid] = @PolicyGuid and pcs.[Compliance] <> 3";
					dbCommand.Parameters.Add( "@PolicyGuid", SqlDbType.UniqueIdentifier ).Value = this.Guid;

					using( SqlDataReader reader = dbCommand.ExecuteReader() )
					{
						while( reader.Read() )
						{
							results.Add( reader.GetGuid(0) );
						}
					}
				}
			}
			return results;
		}

		/// <summary>
		/// Writes compliance by building an inventory XML message and handing it to
		/// InventoryCaptureItem.ProcessMessage, not by running SQL. The resources section lists
		/// each key with a numeric ref, and the data section then gives one row per resource that
		/// points back by that ref.
		/// </summary>
		protected void UpdateComplianceInDatabase( PolicyComplianceStatusDictionary compliance )
		{
			using( CodeProfiler cp = CodeProfiler.StartProfiling( ServerTaskBasedPolicy.LogCategory, "UpdateComplianceInDatabase" ) )
			{
				// StartProfiling can return null, so details are attached only when a profiler is
				// active.
				if( cp != null )
				{
					CodeProfiler.AttachGuid( cp, "policyGuid", this.Guid );
					CodeProfiler.AttachCountOf( cp, "compliances", compliance );
				}

				// serialize the compliance values as an inventory message
				string serializedMessage = StringBuilderCache.ToXml( (wr) =>
				{
					// build the new resource keys
					Dictionary<Guid, int> resourceToIndex = new Dictionary<Guid, int>( compliance.Count );
					// Pre-incremented below, so refs run 1, 2, 3 for three resources and never
					// start at 0.
					int index = 0;

					using( new ElementWriter( wr, "message" ) )
					{
						wr.WriteElementString( "to", "1592B913-72F3-4c36-91D2-D4EDA21D2F96" );
						wr.WriteElementString( "subject", "" );
						using( new ElementWriter( wr, "body" ) )
						using( new ElementWriter( wr, "inventory" ) )
						{
							// write the resources
							using( new ElementWriter( wr, "resources" ) )
							{
								foreach( Guid resourceGuid in compliance.Keys )
								{

									using( new ElementWriter( wr, "resource" ) )
									{
										wr.WriteAttributeString( "typeGuid", "493435f7-3b17-4c4c-b07f-c23e7ab7781f" );
										wr.WriteAttributeString( "guid", resourceGuid.ToString() );
										wr.WriteAttributeString( "ref", (++index).ToString( System.Globalization.CultureInfo.InvariantCulture ) );
										// Kept so the data section can look up the ref written for
										// each resource instead of relying on both loops
										// enumerating in the same order.
										resourceToIndex.Add( resourceGuid, index );
									}
								}
							}

							using( new ElementWriter( wr, "dataClass" ) )
							{
								wr.WriteAttributeString( "guid", "246cd556-2330-465c-8dc3-5914d10f7d76" );
								using( new ElementWriter( wr, "data" ) )
								{
									foreach( Guid resourceGuid in compliance.Keys )
									{
										PolicyComplianceStatusEntry entry = compliance[ resourceGuid ];
										using( new ElementWriter( wr, "resource" ) )
										{
											wr.WriteAttributeString( "partialUpdate", "true" );
											wr.WriteAttributeString( "resourceRef", resourceToIndex[ resourceGuid ].ToString( System.Globalization.CultureInfo.InvariantCulture ) );

											using( new ElementWriter( wr, "row" ) )
											{
												// The enum is cast to int so the attribute carries
												// its numeric value rather than the enum name.
												int complianceValue = (int)entry.Compliance; // needed for CultureInvariance
												wr.WriteAttributeString( "PolicyGuid", this.Guid.ToString() );
												wr.WriteAttributeString( "StringGuid", entry.ProblemStringGuid.ToString() );
												wr.WriteAttributeString( "Compliance", complianceValue.ToString( System.Globalization.CultureInfo.InvariantCulture ) );
											}
										}
									}
								}
							}
						}
					}
				});

				// send the message
				InventoryCaptureItem.ProcessMessage( serializedMessage );
			}
		}

		/// <summary>
		/// Turns each resource-to-task-instance pair into one DataClassRow with PolicyGuid and
		/// TaskInstanceGuid columns and loads them all in a single LoadEvents call; an empty
		/// dictionary still makes the call with no rows.
		/// </summary>
		protected void AddRemediationEntriesToDatabase( Dictionary<Guid, TaskInstanceGuid> entries )
		{
			using( CodeProfiler cp = CodeProfiler.StartProfiling( ServerTaskBasedPolicy.LogCategory, "AddRemediationEntriesToDatabase" ) )
			{
				if( cp != null )
				{
					CodeProfiler.AttachGuid( cp, "policyGuid", this.Guid );
					CodeProfiler.AttachCountOf( cp, "entries", entries );
				}

				Brareza.NS.ResourceManagement.DataClassRows rows = new Brareza.NS.ResourceManagement.DataClassRows(false);
				foreach( Guid resourceGuid in entries.Keys )
				{
					Brareza.NS.ResourceManagement.DataClassRow row = new Brareza.NS.ResourceManagement.DataClassRow();
					row.ResourceGuid = resourceGuid;
					row.AddColumn( new Brareza.NS.ResourceManagement.DataClassColumn( "PolicyGuid", this.Guid.ToString() ) );
					row.AddColumn( new Brareza.NS.ResourceManagement.DataClassColumn( "TaskInstanceGuid", entries[resourceGuid].ToString() ) );
					rows.Add( row );
				}
				DataClassRowCollection.LoadEvents( new Guid( "ca029e6b-f124-4399-9b91-10c41b73165b" ), rows );
			}
		}

		/// <summary>
		/// Resources the policy reported on keep their reported state, and in-scope resources it
		/// did not report on are treated as compliant with the no-problem string. Only values that
		/// differ from the stored rows, or have no stored row yet, are written. Reported resources
		/// outside the resolved scope are ignored. For example, with scope {A, B}, a report for A
		/// only and a stored non-compliant row for B, A is written if it changed and B is rewritten
		/// as compliant.
		/// </summary>
		public void UpdateCompliance( PolicyComplianceAndRemediationDictionary compliance )
		{
			using( CodeProfiler cp = CodeProfiler.StartProfiling( ServerTaskBasedPolicy.LogCategory, "UpdateCompliance" ) )
			{
				if( cp != null )
				{
					CodeProfiler.AttachGuid( cp, "policyGuid", this.Guid );
				}

				// we now need to add a PolicyComplianceStatus datarow for every resource that's in scope
				PolicyComplianceStatusDictionary newComplianceValues = new PolicyComplianceStatusDictionary();

				// Problem string stored with every defaulted compliant entry; it is also compared
				// with the stored string, so a compliant row carrying a different string is still
				// rewritten.
				Guid noProblemStringGuid = new Guid( "1eabecaa-f48f-4ab6-a8fa-3205aeab1d31" );

				// find the targeted resources for this policy
				IResourceList resourceList = this.ResolveResources();

				// load the existing compliance statuses
				Dictionary<Guid, PolicyComplianceStatusEntry> previousCompliance = GetCurrentResourceStates();
				foreach( Guid resourceGuid in resourceList.Keys )
				{
					if( compliance.ContainsKey( resourceGuid ) )
					{
						// there's compliance from the policy for these resources, did it actually change?
						PolicyComplianceAndRemediation currentCompliance = compliance[resourceGuid];
						if( previousCompliance.ContainsKey( resourceGuid ) )
						{
							PolicyComplianceStatusEntry lastEntry = previousCompliance[resourceGuid];
							// An equal stored entry means nothing changed, so the resource is left
							// out of the update and gets no new remediation entry below.
							if( !(lastEntry.Equals(currentCompliance)) )
							{
								// the compliance has actually changed, add it!
								newComplianceValues.Add( resourceGuid, currentCompliance );
							}
						}
						else
						{
							// this resource has never been accounted for, add it!
							newComplianceValues.Add( resourceGuid, currentCompliance );
						}
					}
					else
					{
						// there's no compliance from the policy for this one, we need to make sure that it's recorded as compliant
						if( previousCompliance.ContainsKey( resourceGuid ) )
						{
							PolicyComplianceStatusEntry lastEntry = previousCompliance[resourceGuid];
							// Either a non-compliant stored state or a different problem string
							// forces the compliant default to be written again.
							if( (PolicyCompliance.Compliant != lastEntry.Compliance) || !(noProblemStringGuid.Equals( lastEntry.ProblemStringGuid ) ) )
							{
								// the last state wasn't compliant, or the compliance string changed - this needs to be updated
								newComplianceValues.Add( resourceGuid, new PolicyComplianceStatusEntry( noProblemStringGuid, PolicyCompliance.Compliant ) );
							}
						}
						else
						{
							// this resource has never been accounted for, add it!
							newComplianceValues.Add( resourceGuid, new PolicyComplianceStatusEntry( noProblemStringGuid, PolicyCompliance.Compliant ) );
						}
					}
				}

				// update the db for all the new values
				UpdateComplianceInDatabase( newComplianceValues );

				// create the remediation dictionary
				Dictionary<Guid, TaskInstanceGuid> remediationActions = new Dictionary<Guid, TaskInstanceGuid>();
				// Holds the reported entry for each resource checked in the loop below.
				PolicyComplianceAndRemediation lookup;
				// Only resources written in this pass are checked, so a resource that stays
				// non-compliant without change does not record its remediation task again.
				// Defaulted resources have no reported entry, so TryGetValue skips them.
				foreach( Guid resourceGuid in newComplianceValues.Keys )
				{
					// do we have remediation for the compliance value?
					if( compliance.TryGetValue( resourceGuid, out lookup ) && (PolicyCompliance.Compliant != lookup.Compliance) )
					{
						// Resources with non-compliant state but no remediation task guid get no
						// remediation row.
						if( lookup.RemediationTaskGuid.IsNotEmpty() ) remediationActions.Add( resourceGuid, lookup.RemediationTaskGuid );
					}
				}

				// attach custom states
				AddRemediationEntriesToDatabase( remediationActions );
			}
		}


		/// <summary>
		/// Looks up the registration (the indexer throws for an unknown key), merges the extra
		/// parameters into a clone of its stored input parameters, and runs the task version under
		/// this policy's name and guid, returning the new instance guid.
		/// </summary>
		protected TaskInstanceGuid RunRegisteredTask( Guid registeredTaskKey, ParameterValueCollection additionaInputParameters )
		{
			using( CodeProfiler cp = CodeProfiler.StartProfiling( ServerTaskBasedPolicy.LogCategory, "RunRegisteredTask" ) )
			{
				if( cp != null )
				{
					CodeProfiler.AttachGuid( cp, "registeredTaskKey", registeredTaskKey );
				}
				TaskAndInputParametersEntry entry = m_registeredTasks[ registeredTaskKey ];
				ParameterValueCollection inputParams = entry.InputParameters.Clone();
				// Extra values override same-named stored ones and add new ones: stored {A=1, B=2}
				// merged with {B=5, C=7} gives {A=1, B=5, C=7}.
				foreach( string key in additionaInputParameters.Keys )
				{
					if( inputParams.ContainsKey( key ) )
					{
						inputParams[ key ] = additionaInputParameters[ key ];
					}
					else
					{
						inputParams.Add( key, additionaInputParameters[key] );
					}
				}

				return BaseTask.ExecuteTask( entry.TaskVersionGuid, this.Name, this.Guid, inputParams ).TaskInstanceGuid;
			}
		}

		/// <summary>
		/// Same as the overload below with the encryption marking turned on.
		/// </summary>
		protected void WriteRegisteredTaskDefinitions( XmlTextWriter wr )
		{
			WriteRegisteredTaskDefinitions( wr, true );
		}

		/// <summary>
		/// One taskList is shared by every trigger, so a task version registered under several
		/// triggers is written only once inside taskDefinitions.
		/// </summary>
		protected void WriteRegisteredTaskDefinitions( XmlTextWriter wr, bool bNodeEncrypted )
		{
			Dictionary<TaskVersionGuid, IBaseTask> taskList = new Dictionary<TaskVersionGuid, IBaseTask>();
			using (new ElementWriter(wr, "taskDefinitions"))
			{
				foreach (Guid guid in this.m_registeredTasks.Keys)
				{
					WriteRegisteredTaskDefinition(wr, guid, taskList, bNodeEncrypted);
				}
			}
		}

		protected void WriteRegisteredTaskDefinition( XmlTextWriter wr, Guid triggerGuid, Dictionary<TaskVersionGuid, IBaseTask> taskList )
		{
			WriteRegisteredTaskDefinition( wr, triggerGuid, taskList, true );
		}

		/// <summary>
		/// Skips unknown triggers and versions already in taskList, then writes the stored task XML
		/// for the version as raw markup. When bNodeEncrypted is set, the first task element has
		/// its guid attribute marked unsecured and the node marked to demand encryption before it
		/// is written.
		/// </summary>
		protected void WriteRegisteredTaskDefinition( XmlTextWriter wr, Guid triggerGuid, Dictionary<TaskVersionGuid, IBaseTask> taskList, bool bNodeEncrypted )
		{
			if (!m_registeredTasks.ContainsKey(triggerGuid)) return;
			TaskAndInputParametersEntry entry = m_registeredTasks[triggerGuid];
			IBaseTask task = (IBaseTask)VersionItem.GetVersion(entry.TaskVersionGuid);
			// Deduplication and the XML fetch use the version guid read back from the loaded task,
			// not the guid held in the entry.
			TaskVersionGuid taskVersionGuid = new TaskVersionGuid(task.VersionGuid.Guid);
			if (taskList.ContainsKey(taskVersionGuid)) return;
			
			taskList.Add(taskVersionGuid, task);

			Brareza.TaskManagement.Common.ClientTask.ClientTaskData data = Brareza.TaskManagement.ClientTask.Data.BrarezaSQLDataEngine.GetTaskItemData( taskVersionGuid );
			string rawXml = data.TaskXml;
			if (bNodeEncrypted)
			{
				XmlDocument doc = new XmlDocument();
				doc.LoadXml(rawXml);
				XmlNode node = doc.SelectSingleNode("//task");
				XmlNode unsecureNode = SecureXmlTextWriter.MarkAttributeAsUnsecured(node, "guid");
				XmlNode demandEncryptionNode = SecureXmlTextWriter.MarkNodeDemandEncryption(unsecureNode);
				rawXml = demandEncryptionNode.OuterXml;
			}

			// WriteRaw emits the markup as given, so rawXml must already be well formed for the
			// output to stay valid.
			wr.WriteRaw( rawXml );
		}

		protected void WriteRegisteredTasksToXml( XmlTextWriter wr, string rootNodeName, bool includeTaskDefinitions )
		{
			WriteRegisteredTasksToXml( wr, rootNodeName, includeTaskDefinitions, true );
		}

		/// <summary>
		/// Writes one trigger element per registration under rootNodeName, each in its own profiler
		/// scope, then adds taskDefinitions inside the same root element when requested.
		/// </summary>
		protected void WriteRegisteredTasksToXml(XmlTextWriter wr, string rootNodeName, bool includeTaskDefinitions, bool bNodeEncrypted)
		{
			using( CodeProfiler cp = CodeProfiler.StartProfiling( ServerTaskBasedPolicy.LogCategory, "WriteRegisteredTasksToXml" ) )
			{
				if( cp != null )
				{
					CodeProfiler.AttachCount( cp, "registeredTasks", m_registeredTasks );
					CodeProfiler.Attach( cp, "includeTaskDefinitions", includeTaskDefinitions );
				}

				using (new ElementWriter(wr, rootNodeName))
				{
					foreach (Guid guid in this.m_registeredTasks.Keys)
					{
						using( CodeProfiler ccp = CodeProfiler.StartProfiling( ServerTaskBasedPolicy.LogCategory, "WriteRegisteredTaskToXml" ) )
						{
							// Schedule XML is always included for triggers written through this
							// path.
							WriteRegisteredTaskToXml( ccp, wr, guid, includeTaskDefinitions, true);
						}
					}
					
					if( includeTaskDefinitions ) WriteRegisteredTaskDefinitions( wr, bNodeEncrypted );
				}
			}
		}

		/// <summary>
		/// Opens a profiler for a single trigger and hands it to the private writer.
		/// </summary>
		protected void WriteRegisteredTaskToXml( XmlTextWriter wr, Guid triggerGuid, bool includeTaskDefinitions, bool includeScheduleXml )
		{
			using( CodeProfiler cp = CodeProfiler.StartProfiling( ServerTaskBasedPolicy.LogCategory, "WriteRegisteredTaskToXml" ) )
			{
				WriteRegisteredTaskToXml( cp, wr, triggerGuid, includeTaskDefinitions, includeScheduleXml );
			}
		}

		/// <summary>
		/// Writes a trigger element with its guid and the entry's XML under a task element; both
		/// the task XML and parameter XML follow includeTaskDefinitions, and cp may be null.
		/// </summary>
		private void WriteRegisteredTaskToXml( CodeProfiler cp, XmlTextWriter wr, Guid triggerGuid, bool includeTaskDefinitions, bool includeScheduleXml )
		{
			bool includeTaskXmlData = includeTaskDefinitions;
			bool includeTaskParameterXmlData = includeTaskDefinitions;

			using( new ElementWriter( wr, "trigger" ) )
			{
				wr.WriteAttributeString( "guid", triggerGuid.ToString() );
				TaskAndInputParametersEntry entry = m_registeredTasks[ triggerGuid ];
				if( cp != null )
				{
					CodeProfiler.Attach( cp, "taskVersionGuid", entry.TaskVersionGuid );
					CodeProfiler.Attach( cp, "includeTaskDefinitions", includeTaskDefinitions );
				}
				entry.ToXml( wr, "task", includeTaskXmlData, includeTaskParameterXmlData, includeScheduleXml );
			}
		}

		/// <summary>
		/// Hooks that run the base class serialization, so subclasses can change what the base part
		/// writes or reads without overriding OnToXml or OnFromXml.
		/// </summary>
		protected virtual void ClientConfigPolicyOnToXml( XmlTextWriter wr )
		{
			base.OnToXml( wr );
		}

		protected virtual void ClientConfigPolicyOnFromXml( XmlNode itemElem )
		{
			base.OnFromXml( itemElem );
		}

		/// <summary>
		/// The registeredTasks element written here is the one OnFromXml reads back, with triggers
		/// only and no task definitions.
		/// </summary>
		protected override void OnToXml(XmlTextWriter wr)
		{
			// serialize base first
			this.ClientConfigPolicyOnToXml( wr );

			// don't include the task xml data or the parameter value data here
			WriteRegisteredTasksToXml( wr, "registeredTasks", false );
		}

		/// <summary>
		/// Clears the registrations and rebuilds them from each trigger under registeredTasks; a
		/// missing element leaves the dictionary empty, and a repeated trigger guid makes Add
		/// throw.
		/// </summary>
		protected override void OnFromXml(XmlNode itemElem)
		{
			base.OnFromXml(itemElem);

			m_registeredTasks.Clear();
			XmlNode registeredTasksNode = itemElem.SelectSingleNode( "registeredTasks" );
			if( registeredTasksNode != null )
			{
				XmlNodeList triggerNodes = registeredTasksNode.SelectNodes( "trigger" );
				foreach( XmlNode triggerNode in triggerNodes )
				{
					Guid triggerGuid = XmlNodeHelper.GetAttrGuid( triggerNode, "guid" );
					using( XmlNodeReader reader = new XmlNodeReader(triggerNode) )
					{
						// have to prime it
						reader.Read();

						// Parses the trigger's task child into an entry under that trigger's guid.
						m_registeredTasks.Add( triggerGuid, TaskAndInputParametersEntry.Parse( reader, "task" ) );
					}
				}
			}
		}

		protected override string OnGetBaseUrl(Hashtable args)
		{
			return "/Brareza/TaskManagement/ManagePolicy.aspx";
		}

		/// <summary>
		/// Rebuilds the task references before the base save stores the item. If a task version
		/// cannot be loaded, a warning is logged and the reference uses the version guid itself
		/// with RelatedChild in place of the entry's own reference type.
		/// </summary>
		protected override void OnSave(bool existingItem)
		{
			// remove the old references to tasks
			References.ClearReferences( ServerTaskBasedPolicy.PolicyUsesTaskHint );
			foreach( Guid key in this.RegisteredTasks.Keys )
			{
				TaskAndInputParametersEntry entry = this.RegisteredTasks[key];
				try
				{
					IBaseTask task = (IBaseTask)VersionItem.GetVersion(entry.TaskVersionGuid);
					this.References.Add( task.Guid, ServerTaskBasedPolicy.PolicyUsesTaskHint, entry.ReferenceType );
				}
				catch( Exception ex )
				{
					string msg = "Failed to get the task: guid=" + entry.TaskVersionGuid;
					EventLog.ReportException( EventLog.SEVERITY_WARNING, msg, ex );

					// the task is no longer here, add it in using its version guid - we have to resort to using GUIDs because the version item base no longer exists
					this.References.Add( entry.TaskVersionGuid.Guid, ServerTaskBasedPolicy.PolicyUsesTaskHint, ItemReferenceType.RelatedChild );
				}
			}

			base.OnSave(existingItem);
		}

		/// <summary>
		/// Adds the tasks found through this policy's task references to the base dependents.
		/// </summary>
		public override Brareza.Common.GuidCollection GetDependentItems()
		{
			Brareza.Common.GuidCollection dependents = base.GetDependentItems();
			GetDependentTaskItems( dependents );
			return dependents;
		}

		protected virtual void GetDependentTaskItems( Brareza.Common.GuidCollection dependents )
		{
			ServerJob.GetJobDependentItems( this, dependents, ServerTaskBasedPolicy.PolicyUsesTaskHint );
		}

		/// <summary>
		/// Exports the dependent tasks except when hashing within the ReplicateVersions
		/// serialization scope.
		/// </summary>
		protected override void OnExport(XmlTextWriter xmlBuilder)
		{
			base.OnExport(xmlBuilder);

			if( !(Brareza.NS.Serialization.SerializationContext.IsHashing() && Brareza.NS.Serialization.SerializationContext.IsScope(Brareza.NS.Serialization.SerializationScope.ReplicateVersions)) )
			{
				// support for version replication... via only the version reference
				ExportDependentTasks( xmlBuilder );
			}
		}

		/// <summary>
		/// Collects the same dependents used by GetDependentItems; when there are none, nothing is
		/// written.
		/// </summary>
		protected virtual void ExportDependentTasks( XmlWriter wr )
		{
			Brareza.Common.GuidCollection dependents = new Brareza.Common.GuidCollection();
			GetDependentTaskItems( dependents );

			if( dependents.Count > 0 )
			{
				ServerJob.ExportDependentTasks( dependents, wr );
			}
		}

		/// <summary>
		/// Dependent tasks from the item XML are imported before the base import runs.
		/// </summary>
		protected override void OnImport(XmlNode itemNode)
		{
			ServerJob.ImportDependentTasks( itemNode );
			base.OnImport(itemNode);
		}

		/// <summary>
		/// Writes nothing, so OnBuildClientConfigXml2 also adds no client config unless a subclass
		/// overrides this method.
		/// </summary>
		public override void OnBuildClientConfigXml(Guid resourceGuid, XmlTextWriter xmlBuilder)
		{
			// do nothing...
		}

		public override void OnBuildClientConfigXml2(Guid resourceGuid, XmlNode requestDocumentElement, XmlTextWriter xmlBuilder)
		{
			using( CodeProfiler cp = CodeProfiler.StartProfiling( LogCategory, "OnBuildClientConfigXml2" ) )
			{
				if( cp != null )
				{
					CodeProfiler.AttachGuid( cp, "resourceGuid", resourceGuid );
				}

				// call the OLD method for now...
				OnBuildClientConfigXml( resourceGuid, xmlBuilder );
			}
		}
	}

	/// <summary>
	/// Task-based policy whose filter collections and required permissions come from its registered
	/// client tasks.
	/// </summary>
	[Serializable]
	[Guid("246e559f-e3d5-441a-9867-2d7368035541")]
	public abstract class ClientTaskBasedPolicy : ServerTaskBasedPolicy
	{
		public ClientTaskBasedPolicy()
		{
		}

		#region required permissions update

		/// <summary>
		/// Builds the union of filter collection guids and required permissions over the registered
		/// tasks. Entries with an empty version guid, or whose version is not an IClientTask, add
		/// nothing, and the sets drop duplicates. The policy's own lists are then cleared and
		/// refilled, so anything left over from tasks no longer registered is gone.
		/// </summary>
		protected virtual void UpdateRequiredPermissionsAndFilterCollections()
		{
			ISet<Guid> requiredFilterCollectionGuids = new Set<Guid>();
			ISet<Guid> requiredPermissionGuids = new Set<Guid>();
			
			foreach( TaskAndInputParametersEntry entry in base.m_registeredTasks.Values )
			{
				if( entry.TaskVersionGuid != Guid.Empty )
				{
					// if it's a client task, we've got an easier time...
					ClientTask.IClientTask version = VersionItem.GetVersion( entry.TaskVersionGuid ) as ClientTask.IClientTask;
					if( version != null )
					{
						if( version.FilterCollectionGuids != null )
						{
							requiredFilterCollectionGuids.AddRange( version.FilterCollectionGuids );
						}
						if( version.RequiredPermissions != null )
						{
							requiredPermissionGuids.AddRange( version.RequiredPermissions );
						}
					}
				}
			}

			// now insert them in...
			this.FilterCollectionGuids.Clear();
			foreach( Guid guid in requiredFilterCollectionGuids )
			{
				this.FilterCollectionGuids.Add( guid );
			}

			this.RequiredPermissions.Clear();
			this.RequiredPermissions.AddRange( requiredPermissionGuids );
		}

		/// <summary>
		/// Recomputes before the base save so the stored permissions and filter collections match
		/// the current registrations.
		/// </summary>
		protected override void OnSave(bool existingItem)
		{
			// update our required permissions and our filter collection guids
			this.UpdateRequiredPermissionsAndFilterCollections();
			
			// the base method will SQL SAVE us
			base.OnSave(existingItem);
		}

		#endregion
	}
	#endregion
}
