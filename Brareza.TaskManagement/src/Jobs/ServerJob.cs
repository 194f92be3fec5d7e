using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using Brareza.Common;
using Brareza.DotNetLib.Collections;
using Brareza.NS.Configuration;
using Brareza.NS.ItemManagement;
using Brareza.NS.Logging;
using Brareza.TaskManagement.Common;
using Brareza.TaskManagement.Common.Execution;
using Brareza.TaskManagement.Common.Jobs;
using Brareza.TaskManagement.Data;
using Brareza.TaskManagement.ServerTasks;
using Brareza.TaskManagement.UI.Controls;

namespace Brareza.TaskManagement.Jobs
{
	/// <summary>
	/// A server side job: runs the tasks, groups and if/then/else conditions of its node tree in order.
	/// </summary>
	public class ServerJob : BaseServerTask, IBaseJob
	{
		/// <summary>
		/// Input parameter that carries the roles of the user that ran the job, comma separated, to its child tasks.
		/// </summary>
		public const string UserRolesInputParameterName = "@UserRoles";

		public const string JobUsesTaskReferenceHint = "JobUsesTask";

		private const string DependentTasksElement = "dependentTasks";

		// The job sleeps while a child task runs and looks at it again after this time.
		private static readonly TimeSpan ChildPollInterval = TimeSpan.FromSeconds(10);

		protected ServerJobRoot m_root = new ServerJobRoot();
		protected bool m_failIfAnyTaskFails = true;

		/// <summary>
		/// Feature switch (core setting "Pf2866656") for keeping the existing items a new imported job embeds and moving a job's dependent items with it.
		/// </summary>
		public static bool IsPf2866656Enabled
		{
			get { return Core.Settings.GetBool("Pf2866656", false); }
		}

		public BaseJobRoot Root
		{
			get { return m_root; }
			set { m_root = (ServerJobRoot)value; }
		}

		public bool FailIfAnyTaskFails
		{
			get { return m_failIfAnyTaskFails; }
			set { m_failIfAnyTaskFails = value; }
		}

		#region BaseTask members
		protected override ITaskExecutionInstance CreateNewExecutionInstanceObject()
		{
			return new ServerJobExecutionInstance();
		}

		public override TaskEditControlClassGuid TaskEditControl
		{
			get { return new TaskEditControlClassGuid(typeof(ServerJobEditControl).GUID); }
		}

		public override TaskTypeItemGuid TaskTypeItem
		{
			get { return new TaskTypeItemGuid(ServerJobTaskType.TaskTypeItemGuid.Guid); }
		}

		protected override string OnGetTreeNodeImage(TreeNodeImage treeNodeImage)
		{
			return "/Brareza/TaskManagement/images/serverjob.gif";
		}

		public override TaskPropertyInfoCollection InputParameters
		{
			get
			{
				TaskPropertyInfoCollection inputParameters = m_root.BuildJobRequiredInput(true, new Type[] { }, new Type[] { });
				inputParameters.Add(base.InputParameters, false);
				return JoinLikeInputParameters(inputParameters);
			}
		}

		protected override void OnProcessPreExecuteInputParameters(ParameterValueCollection inputParameters, IList<string> userRoles)
		{
			base.OnProcessPreExecuteInputParameters(inputParameters, userRoles);
			// The child tasks are run with the roles of the user that ran the job.
			if (userRoles != null)
			{
				inputParameters[UserRolesInputParameterName] = string.Join(",", userRoles);
			}
		}

		protected override void OnToVersionXml(XmlTextWriter xmlBuilder)
		{
			base.OnToVersionXml(xmlBuilder);
			using (new Brareza.DotNetLib.Xml.ElementWriter(xmlBuilder, "jobScript"))
			{
				m_root.ToXml(xmlBuilder);
			}
			xmlBuilder.WriteElementString("failIfAnyTaskFails", m_failIfAnyTaskFails.ToString());
		}

		protected override void OnFromVersionXml(XmlNode itemNode)
		{
			if (itemNode.InnerXml.IndexOf("Version=6.") > -1)
			{
				JobImporter.UpdateXml(itemNode);
			}
			base.OnFromVersionXml(itemNode);

			XmlNode jobScript = itemNode.SelectSingleNode("jobScript");
			if (jobScript != null)
			{
				using (XmlTextReader reader = new XmlTextReader(new StringReader(jobScript.InnerXml)))
				{
					m_root = new ServerJobRoot();
					m_root.FromXml(reader);
				}
			}

			XmlNode failNode = itemNode.SelectSingleNode("failIfAnyTaskFails");
			if (failNode != null)
			{
				m_failIfAnyTaskFails = 0 == string.Compare(failNode.InnerText, "true", true)
					|| 0 == string.Compare(failNode.InnerText, "1")
					|| 0 == string.Compare(failNode.InnerText, "yes", true);
			}
		}

		/// <summary>
		/// One step of the job: runs the node tree until a child task is running (sleep) or all nodes are done.
		/// The tree's progress is kept in the instance state between steps.
		/// </summary>
		protected override ExecutionResult OnExecute(IServerTaskExecutionInstance instance)
		{
			Hashtable jobState = instance.CurrentState.State;
			if (!jobState.Contains("@ExecutedNodes"))
			{
				jobState["@ExecutedNodes"] = new Hashtable();
				jobState["@JobInputParameterMap"] = m_root.InputParameterMap;
				jobState["@FailIfAnyTasksFail"] = m_failIfAnyTaskFails;
			}

			try
			{
				if (m_root.Execute(jobState, instance) == ServerJobExecStatus.Sleep)
				{
					return ExecutionResult.Sleep(ChildPollInterval);
				}
				return ExecutionResult.Completed(0, true, new ParameterValueCollection());
			}
			catch (ServerJobFailedOnTaskException ex)
			{
				EventLog.ReportWarning("Server job " + Guid + " stopped: its task instance " + ex.FailedTaskInstanceGuid + " failed (" + ex.ReturnValue + ")");
				return ExecutionResult.Completed(ex.ReturnValue, false, new ParameterValueCollection());
			}
		}
		#endregion

		#region Item members
		protected override void OnSave(bool bExistingItem)
		{
			SaveJobTaskReferences(this);
			base.OnSave(bExistingItem);
		}

		public override GuidCollection GetDependentItems()
		{
			GuidCollection ret = base.GetDependentItems();
			GetJobDependentItems(this, ret);
			return ret;
		}

		protected override void OnExport(XmlTextWriter xmlBuilder)
		{
			base.OnExport(xmlBuilder);
			if (!NS.Serialization.SerializationContext.IsHashing()
				&& !NS.Serialization.SerializationContext.IsScope(NS.Serialization.SerializationScope.Extended, NS.Serialization.SerializationScope.Primary))
			{
				ExportDependentTasks(this, xmlBuilder);
			}
		}

		protected override void OnImport(XmlNode itemNode)
		{
			ImportDependentTasks(itemNode);
			base.OnImport(itemNode);
		}

		protected override void OnClone()
		{
			base.OnClone();
			UpdateJobItemAfterCloning(this);
		}
		#endregion

		#region Helpers shared by jobs and task based policies
		/// <summary>
		/// Replaces the job's references to tasks with one to each task its node tree runs.
		/// </summary>
		public static void SaveJobTaskReferences(IBaseJob job)
		{
			job.References.ClearReferences(JobUsesTaskReferenceHint);
			foreach (IBaseTaskJobNode node in job.Root.GetTaskNodes().Values)
			{
				Guid taskGuid;
				try
				{
					taskGuid = ((IBaseTask)VersionItem.GetVersion((ItemVersionGuid)node.TaskVersionGuid)).Guid;
				}
				catch (Exception ex)
				{
					// The version no longer exists: keep the reference by the version guid.
					EventLog.ReportException(EventLog.SEVERITY_WARNING, "Failed to get the task: guid=" + node.TaskVersionGuid, ex);
					taskGuid = node.TaskVersionGuid.Guid;
				}
				job.References.Add(taskGuid, JobUsesTaskReferenceHint, ItemReferenceType.RelatedChild);
			}
		}

		public static void GetJobDependentItems(IItemReference item, GuidCollection dependents)
		{
			GetJobDependentItems(item, dependents, JobUsesTaskReferenceHint);
		}

		/// <summary>
		/// Adds the items the item references under the hint, and the items they depend on, to dependents.
		/// </summary>
		public static void GetJobDependentItems(IItemReference item, GuidCollection dependents, string hint)
		{
			foreach (ItemReference reference in item.References[hint])
			{
				if (dependents.Contains(reference.ChildItemGuid) || !Item.ItemExists(reference.ChildItemGuid))
				{
					continue;
				}
				dependents.Add(reference.ChildItemGuid);
				Item dependentItem = Item.GetItem(reference.ChildItemGuid) as Item;
				if (dependentItem == null)
				{
					continue;
				}
				foreach (Guid dependent in dependentItem.GetDependentItems())
				{
					if (!dependents.Contains(dependent))
					{
						dependents.Add(dependent);
					}
				}
			}
		}

		/// <summary>
		/// The products the job's tasks belong to.
		/// </summary>
		public static GuidCollection GetJobDependentItemsProducts(IBaseJob job)
		{
			GuidCollection products = new GuidCollection();
			foreach (IBaseTaskJobNode node in job.Root.GetTaskNodes().Values)
			{
				Guid product = ((IBaseTask)VersionItem.GetVersion((ItemVersionGuid)node.TaskVersionGuid)).ProductGuid;
				if (product != Guid.Empty && !products.Contains(product))
				{
					products.Add(product);
				}
			}
			return products;
		}

		public static void ExportDependentTasks(IBaseJob job, XmlWriter wr)
		{
			GuidCollection dependents = new GuidCollection();
			GetJobDependentItems(job, dependents);
			ExportDependentTasks(dependents, wr);
		}

		/// <summary>
		/// Writes the export of each item under a "dependentTasks" element, which ImportDependentTasks reads.
		/// </summary>
		public static void ExportDependentTasks(GuidCollection dependents, XmlWriter wr)
		{
			using (new Brareza.DotNetLib.Xml.ElementWriter(wr, DependentTasksElement))
			{
				foreach (Guid dependent in dependents)
				{
					IItem item = Item.GetItem(dependent);
					if (item != null)
					{
						wr.WriteRaw(item.Export());
					}
				}
			}
		}

		public static void ImportDependentTasks(XmlNode itemNode)
		{
			XmlNodeList items = itemNode.SelectNodes(DependentTasksElement + "/item");
			if (items == null)
			{
				return;
			}
			foreach (XmlNode dependentNode in items)
			{
				Item.ImportItem(dependentNode);
			}
		}

		/// <summary>
		/// Drops the embedded dependent items that exist here already, so importing the job keeps them as they are.
		/// </summary>
		public static void ReplaceNodesOfEmbededExistingItems(XmlNode itemNode)
		{
			XmlNodeList items = itemNode.SelectNodes(DependentTasksElement + "/item");
			if (items == null)
			{
				return;
			}
			foreach (XmlNode dependentNode in items.Cast<XmlNode>().ToList())
			{
				XmlAttribute guid = dependentNode.Attributes["guid"];
				if (guid != null && Item.ItemExists(new Guid(guid.Value)))
				{
					dependentNode.ParentNode.RemoveChild(dependentNode);
				}
			}
		}

		public static void MoveDependantItemsToFolder(IBaseJob job, Guid folderGuid)
		{
			GuidCollection dependents = new GuidCollection();
			GetJobDependentItems(job, dependents);
			foreach (Guid dependent in dependents)
			{
				IItem item = Item.GetItem(dependent);
				if (item != null && item.ParentFolderGuid != folderGuid)
				{
					item.MoveToFolder(folderGuid);
				}
			}
		}

		/// <summary>
		/// Inputs of several tasks that share a name and display type ("{node}.Name") become one job input "Name".
		/// </summary>
		public static TaskPropertyInfoCollection JoinLikeInputParameters(TaskPropertyInfoCollection inputParameters)
		{
			TaskPropertyInfoCollection joined = new TaskPropertyInfoCollection();
			foreach (IGrouping<string, TaskPropertyInfo> like in inputParameters.Values.GroupBy(p => p.BaseName, StringComparer.OrdinalIgnoreCase))
			{
				List<TaskPropertyInfo> props = like.ToList();
				if (props.Count > 1 && props.All(p => p.DisplayTypeGuid == props[0].DisplayTypeGuid) && !joined.ContainsKey(like.Key))
				{
					props[0].Name = like.Key;
					joined.Add(props[0]);
				}
				else
				{
					foreach (TaskPropertyInfo prop in props)
					{
						if (!joined.ContainsKey(prop.Name))
						{
							joined.Add(prop);
						}
					}
				}
			}
			return joined;
		}

		/// <summary>
		/// A cloned job is a new item: it gets its own references to the tasks it runs.
		/// </summary>
		public static void UpdateJobItemAfterCloning(IBaseJob job)
		{
			SaveJobTaskReferences(job);
		}
		#endregion
	}
}
