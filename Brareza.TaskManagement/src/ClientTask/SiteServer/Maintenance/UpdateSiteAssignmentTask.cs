/*
 * Builds a server task that asks TaskServiceApi to update all task server assignments in one call
 * and reports how many it updated. The task has one option, whether to log each change. That
 * option is saved to and restored from the task's version XML and edited through
 * UpdateSiteAssignmentTaskEditControl. OnExecute passes the option to the service call and returns
 * the count as the TotalUpdated output. The paired instance type formats that count once the run
 * has completed.
 */
using System;
using System.Runtime.InteropServices;
using System.Xml;

using Brareza.TaskManagement.Data;
using Brareza.TaskManagement.Common;
using Brareza.TaskManagement.Common.Execution;
using Brareza.TaskManagement.DisplayTypes;
using Brareza.TaskManagement.ServerTasks;
using Brareza.TaskManagement.UI.ParamControls;
using Brareza.TaskManagement.UI.Attributes;
using Brareza.NS;
using Brareza.NS.Security;
using Brareza.DotNetLib.Collections;

namespace Brareza.TaskManagement.ClientTask.SiteServer.Maintenance
{
	[Guid("7f27ab97-8e72-416a-9713-2aca67402ae5")]
	public class UpdateSiteAssignmentTask : BaseServerTask
	{
		#region public properties

		/// <summary>
		/// Backing field for LogSiteAssignmentChanges. OnExecute reads it directly, and the version
		/// XML overrides below write and restore it.
		/// </summary>
		protected bool m_bLogSiteAssignmentChanges;
		/// <summary>
		/// Get/Set whether to log all the site assignment changes
		/// </summary>
		public bool LogSiteAssignmentChanges
		{
			get { return m_bLogSiteAssignmentChanges; }
			set { m_bLogSiteAssignmentChanges = value; }
		}

		#endregion

		#region public member functions

		public UpdateSiteAssignmentTask()
			: base()
		{
		}

		/// <summary>
		/// Returning the subclass here is what lets a finished run show the overridden Progress
		/// text of UpdateSiteAssignmentTaskInstance.
		/// </summary>
		protected override ITaskExecutionInstance CreateNewExecutionInstanceObject()
		{
			return new UpdateSiteAssignmentTaskInstance();
		}
		
		protected override void OnGetOutputProperties(TaskPropertyInfoCollection outputProps)
		{
			base.OnGetOutputProperties(outputProps);
																					   
			// The name "TotalUpdated" must match the key OnExecute writes into retVals, so that
			// the declared output and the returned value line up.
			TaskPropertyInfo totalUpdates = new TaskPropertyInfo("TotalUpdated", NumberDisplayType.DisplayTypeItemGuid,
				new Attribute[] { new PresentationAttribute(new Guid("14590c8f-2a52-4fe4-bb8a-b2c74c6b5888"), typeof(TextPresentationWebCtrl).GUID ) } );

			outputProps.Add(totalUpdates);
		}

		protected override ExecutionResult OnExecute( Brareza.TaskManagement.ServerTasks.IServerTaskExecutionInstance instance)
		{
			int numUpdates = 0;
			// This flag is always true here and is passed as is to the completed result.
			bool bTaskManagementModuleInstalled = true;

			ParameterValueCollection retVals = new ParameterValueCollection();
			numUpdates = TaskServiceApi.UpdateAllTaskServerAssignments(m_bLogSiteAssignmentChanges);
			retVals["TotalUpdated"] = numUpdates;

			// The update count goes in twice: as the first argument of the completed result and
			// under TotalUpdated in retVals.
			return ExecutionResult.Completed( numUpdates, bTaskManagementModuleInstalled, retVals);
		}

		protected override string OnGetTreeNodeImage( Brareza.NS.ItemManagement.TreeNodeImage treeNodeImage)
		{
			return "/Brareza/TaskManagement/images/16x16/hierarchy.gif";
		}

		protected override void OnToVersionXml(System.Xml.XmlTextWriter xmlBuilder)
		{
			base.OnToVersionXml (xmlBuilder);

			// bool.ToString writes "True" or "False", which bool.Parse in OnFromVersionXml reads
			// back.
			xmlBuilder.WriteElementString("logSiteAssignmentChanges", LogSiteAssignmentChanges.ToString());
		}

		protected override void OnFromVersionXml(System.Xml.XmlNode itemNode)
		{
			base.OnFromVersionXml (itemNode);

			// A missing element leaves the current value unchanged. Text other than true or false
			// (case-insensitive) makes bool.Parse throw a FormatException.
			XmlNode node = itemNode.SelectSingleNode("logSiteAssignmentChanges");
			if (node != null)
			{
				LogSiteAssignmentChanges = bool.Parse( node.InnerText );
			}
		}
		#endregion

		#region properties

		public override TaskTypeItemGuid TaskTypeItem
		{
			get
			{
				return new TaskTypeItemGuid("1a94860d-8593-4c70-a5f0-c756a2167b6a");
			}
		}

		public override TaskEditControlClassGuid TaskEditControl
		{
			get
			{
				return new TaskEditControlClassGuid(typeof(UpdateSiteAssignmentTaskEditControl).GUID);
			}
		}

		#endregion
	}
}

namespace Brareza.TaskManagement.ClientTask.SiteServer.Maintenance
{
	/// <summary>
	/// This is the execution instance created by CreateNewExecutionInstanceObject. It only changes
	/// the progress text once the run has completed.
	/// </summary>
	public class UpdateSiteAssignmentTaskInstance : Brareza.TaskManagement.ServerTasks.ServerTaskExecutionInstance
	{
		#region public member functions
		/// <summary>
		/// Override the progress
		/// </summary>
		public override string Progress
		{
			get
			{
				if( InstanceStatus == TaskInstanceStatus.Completed )
				{
					// A completed run formats the updateAssignmentText resource with ReturnCode.
					// Every other status keeps the base progress text.
					return string.Format( Resources.GetString("updateAssignmentText") , ReturnCode );
				}
				else
				{
					return base.Progress;
				}
			}

		}

		#endregion
	}
}
