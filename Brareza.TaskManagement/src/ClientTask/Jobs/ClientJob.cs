/*
 * Defines a client-side job: a task whose tree of child task nodes, rooted at m_root, runs on a
 * client agent as one unit. Most member overrides walk that tree by loading each child task's
 * version and combining per-child results into the job's own answer: permissions, filter
 * collections, capable computers and input parameters. Save, import, export, clone and folder
 * moves delegate reference and dependency bookkeeping to ServerJob, and import sets flags that
 * change what the later OnSave and MoveToFolder calls do. The tree and the failIfAnyTaskFails flag
 * travel in both the version XML and the client agent handler XML.
 */
using System;
using System.Linq;
using System.Xml;
using Brareza.NS.ItemManagement;
using Brareza.TaskManagement.Common;
using Brareza.TaskManagement.Common.ClientTask;
using Brareza.TaskManagement.Common.Jobs;
using Brareza.TaskManagement.Jobs;
using Brareza.TaskManagement.Common.Data;
using Brareza.Common;
using System.Collections.Generic;
using Brareza.TaskManagement.Data;
using Brareza.TaskManagement.UI;
using Brareza.TaskManagement.ClientTask.Data;
using Brareza.TaskManagement.UI.Controls;
using Brareza.TaskManagement.ClientTask.UI.Controls;
using Brareza.Resource;
using Brareza.TaskManagement.ClientTask.UI.TaskControls;
using System.Runtime.InteropServices;
using Brareza.Common.Collections.Generic;

namespace Brareza.TaskManagement.ClientTask.Jobs
{
	/// <summary>
	/// Summary description for ClientJob.
	/// </summary>
	[Guid("12EE457F-F97C-4864-B9F8-FCDB4E6447DB")]
	public class ClientJob : RemoteExecClientTask, IBaseJob, TaskManagement.UI.ITaskAdvancedProperties
	{
		protected ClientJobNode m_root = new ClientJobNode();
		protected bool m_failIfAnyTaskFails = true;

		public ClientJob()
		{
			// New jobs start with a 90-minute maximum run time in the remote kill properties.
			RemoteAdvancedProperties.TaskKillProperties.MaxRunTimeInMinutes = 90;
		}

		public override bool ShowAdvancedProperties
		{
			get { return true; }
		}

		/// <summary>
		/// Builds the union of the RequiredPermissions of every child task found by GetTaskNodes,
		/// then lets the base add its own.
		/// </summary>
		protected override void OnGetRequiredPermissions(Brareza.Common.Collections.Generic.ISet<Guid> permissions)
		{
			// Get all task nodes and add all tasks required permissions
			System.Collections.Generic.Dictionary<JobNodeGuid, IBaseTaskJobNode> taskNodes = this.Root.GetTaskNodes();

			foreach (IBaseTaskJobNode node in taskNodes.Values)
			{
				// Each node's TaskVersionGuid is loaded as a version item and cast to IBaseTask,
				// so a node pointing at anything else throws InvalidCastException.
				permissions.AddRange(((IBaseTask)VersionItem.GetVersion((ItemVersionGuid)node.TaskVersionGuid)).RequiredPermissions);
			}

			base.OnGetRequiredPermissions(permissions);
		}
		/// <summary>
		/// Same walk as OnGetRequiredPermissions, but collects each child task's
		/// FilterCollectionGuids.
		/// </summary>
		protected override void OnGetFilterCollectionGuids(Brareza.Common.Collections.Generic.ISet<Guid> filterCollectionGuids)
		{
			// Get all task nodes and add all tasks filter guids
			System.Collections.Generic.Dictionary<JobNodeGuid, IBaseTaskJobNode> taskNodes = this.Root.GetTaskNodes();

			foreach (IBaseTaskJobNode node in taskNodes.Values)
			{
				filterCollectionGuids.AddRange(((IBaseTask)VersionItem.GetVersion((ItemVersionGuid)node.TaskVersionGuid)).FilterCollectionGuids);
			}

			base.OnGetFilterCollectionGuids(filterCollectionGuids);
		}
		/// <summary>
		/// Recurses through the node tree. A task node returns its task's own capable set. An
		/// if/then/else node adds the else set into the then set and returns it, or returns null
		/// when either branch gives null. A container skips null child results: the first non-null
		/// one becomes the set and each later non-null one is passed to Intersect on it. Example:
		/// children giving {1,2}, null, {2,3} start from {1,2}, skip the null and call Intersect
		/// with {2,3}. An empty container or any other node type returns null.
		/// </summary>
		protected virtual Brareza.Common.Collections.Generic.ISet<Guid> GetCapableComputersFromNode(IBaseJobNode node)
		{
			Brareza.Common.Collections.Generic.ISet<Guid> capableGuids = null;
			if (node is IBaseTaskJobNode)
			{
				IBaseTaskJobNode taksNode = (IBaseTaskJobNode)node;
				IClientTask task = (IClientTask)VersionItem.GetVersion((ItemVersionGuid)taksNode.TaskVersionGuid);
				capableGuids = task.GetComputersCapableOfRunningThisTask();
			}
			else if (node is IBaseIfThenElseJobNode)
			{
				IBaseIfThenElseJobNode nodeIfThenElse = (IBaseIfThenElseJobNode)node;
				Brareza.Common.Collections.Generic.ISet<System.Guid> t = this.GetCapableComputersFromNode(nodeIfThenElse.ThenGroup);
				Brareza.Common.Collections.Generic.ISet<System.Guid> e = this.GetCapableComputersFromNode(nodeIfThenElse.ElseGroup);
				if (t != null && e != null)
				{
					capableGuids = t;
					// AddRange writes into the set object the then branch returned rather than
					// into a new set.
					capableGuids.AddRange(e);
				}
			}
			else if (node is IBaseJobNodeContainer)
			{
				IBaseJobNodeContainer container = (IBaseJobNodeContainer)node;
				for (int i = 0; i < container.NodeCount; ++i)
				{
					IBaseJobNode child = container[i];
					Brareza.Common.Collections.Generic.ISet<Guid> childResult = this.GetCapableComputersFromNode(child);
					if (capableGuids == null)
					{
						capableGuids = childResult;
					}
					else if (childResult != null)
					{
						capableGuids.Intersect(childResult);
					}
				}
			}

			return capableGuids;
		}

		/// <summary>
		/// Gets the computers capable of running this task.
		/// </summary>
		public override Brareza.Common.Collections.Generic.ISet<Guid> GetComputersCapableOfRunningThisTask()
		{
			Brareza.Common.Collections.Generic.ISet<Guid> capableGuids = this.GetCapableComputersFromNode(Root);
			
			return capableGuids;
		}
		#region Overload IClientTask
		protected override ITaskExecutionInstance CreateNewExecutionInstanceObject()
		{
			return new ClientJobExecutionInstance();
		}
        #endregion

        #region Recursive Implementations

        /// <summary>
        /// Determines whether a job (combination of IBaseJob task and IBaseJob job) is caught in a loop (i.e.: directly or indirectly includes itself as a child evaluated to itself).
        /// </summary>
        /// <returns> False if no recursion found; true if recursion found. </returns>
        public bool IsRecursive()
        {
            // The stack holds the chain of jobs from this one down to the job being examined, so a
            // cycle shows up as a child job whose Guid is already on the stack.
            Stack<IBaseJob> parents = new Stack<IBaseJob>();
            parents.Push(this);
            return IsRecursive(parents, Root.GetTaskNodes(false).Values);
        }

        /// <summary>
        /// Internal parameter-based implementation of the recursive check.
        /// </summary>
        /// <param name="parents">
        /// A stack of jobs and tasks that (indirectly) include this job.
        /// The idea is that the "base parent" will always be a job, and tasks must eventually have a job as a parent.
        /// </param>
        /// <param name="children">
        /// The children of the current job (used to factor in if/then/else nodes).
        /// </param>
        private static bool IsRecursive(Stack<IBaseJob> parents, IEnumerable<IBaseTaskJobNode> children)
        {
            // Only child tasks that are themselves jobs can form a cycle, so OfType drops all
            // other tasks. Depth-first: example, job A holds job B, and B holds A. The stack
            // starts as [A], B is not on it and is pushed, and B's child A is found on the stack,
            // so the result is true.
            foreach (IBaseJob job in children.Select(child => (IBaseTask)VersionItem.GetVersion((ItemVersionGuid)child.TaskVersionGuid)).OfType<IBaseJob>())
            {
                if (parents.Select(p => p.Guid).Contains(job.Guid))
                {
                    return true;
                }

                parents.Push(job);

                if (IsRecursive(parents, job.Root.GetTaskNodes(false).Values)) return true;

                // Popping after a clean subtree means sibling jobs that share a child are not
                // mistaken for a cycle; only the current ancestor chain counts.
                parents.Pop();
            }

            return false;
        }
        #endregion

        #region Overloaded ISaveable
        protected override void OnSave(bool bExistingItem)
		{
            // A circular job is rejected with a localized validation error before anything is
            // saved.
            if (this.IsRecursive())
            {
                throw new Brareza.TaskManagement.UI.Exceptions.UIValidationException(NS.Utilities.StringManager2.GetString(new Guid("3CE7CD7C-4DF5-4188-8B6F-DAEE956CBE21"), "circularDependency"));
            }

            // Import already calls SaveJobTaskReferences itself, so an item that went through
            // OnImport skips it here.
            if (!this.isImported)
            {
                ServerJob.SaveJobTaskReferences(this);
            }
            
            base.OnSave(bExistingItem);
        }

        /// <summary>
        /// Set at the end of OnImport; read by OnSave.
        /// </summary>
        private bool isImported = false;

		public override void Import(XmlNode itemNode)
		{
			// Job-task references are written only after base.Import, then item references are
			// saved with true.
			base.Import(itemNode);
			ServerJob.SaveJobTaskReferences(this);
			SaveItemReferences(true);
		}
		#endregion


		#region Overloaded IItemReference
		public override GuidCollection GetDependentItems()
		{
			// GetJobDependentItemsProducts runs first, before the base list is built; ServerJob
			// then appends the job's own dependencies to that list.
			ServerJob.GetJobDependentItemsProducts(this);
			
			GuidCollection ret = base.GetDependentItems();
		
			ServerJob.GetJobDependentItems(this, ret);

			return ret;
		}

		#endregion

        public static string JobUsesTaskReferenceHint
        {
            get { return "JobUsesTask"; }
        }

        #region Overload IItem for export import

        /// <summary>
        /// Dependent tasks are added to the export only when not hashing and when IsScope(Extended,
        /// Primary) reports false.
        /// </summary>
        protected override void OnExport(XmlTextWriter xmlBuilder)
		{
			base.OnExport (xmlBuilder);
			if (!NS.Serialization.SerializationContext.IsHashing())
			{
			    if (!NS.Serialization.SerializationContext.IsScope(
                    NS.Serialization.SerializationScope.Extended, 
                    NS.Serialization.SerializationScope.Primary))
			    {
                    ServerJob.ExportDependentTasks(this, xmlBuilder);
			    }
            }
		}

        /// <summary>
        /// Set when OnImport replaced embedded existing-item nodes; while set, MoveToFolder does
        /// not move dependent items.
        /// </summary>
        bool _isFirstStepOfManualImport = false;

        protected override void OnImport(XmlNode itemNode)
		{
            if (ServerJob.IsPf2866656Enabled)
            {
                if (!NS.Serialization.SerializationContext.IsScope(
               NS.Serialization.SerializationScope.Extended,
               NS.Serialization.SerializationScope.Primary))
                {

                    // itemNode must carry a guid attribute. The replacement runs only when no item
                    // with that Guid exists yet, that is, on a first import.
                    if ((!NS.ItemManagement.Item.ItemExists(new System.Guid(itemNode.Attributes["guid"].Value))))
                    {
                        using (Brareza.Profiling.CodeProfiling.CodeProfiler profiler = 
                            Brareza.Profiling.CodeProfiling.CodeProfiler.StartProfiling("Client Job", "ReplaceNodesOfEmbededExistingItems"))
                        {
                            // StartProfiling may return null, so Attach is called only with a real
                            // profiler.
                            if (profiler != null)
                                Brareza.Profiling.CodeProfiling.CodeProfiler.Attach(profiler, "SourceItem", new System.Guid(itemNode.Attributes["guid"].Value));

                            ServerJob.ReplaceNodesOfEmbededExistingItems(itemNode);

                            this._isFirstStepOfManualImport = true;
                        }
                    }
                }

            }
            
            // Dependent tasks are imported before the base reads the job itself, and isImported is
            // set only after both succeed.
            ServerJob.ImportDependentTasks(itemNode);
			base.OnImport (itemNode);
            this.isImported = true;
		}
      
		#endregion

        #region Overload IItem 

        public override void MoveToFolder(Guid folderGuid)
        {
            base.MoveToFolder(folderGuid);

            // Dependent items follow the job into the new folder only with the ServerJob flag on,
            // outside the first import step, and when IsScope(Extended, Primary) is false.
            if (ServerJob.IsPf2866656Enabled && !this._isFirstStepOfManualImport)

            {       
                if (!NS.Serialization.SerializationContext.IsScope(
                    NS.Serialization.SerializationScope.Extended, 
                    NS.Serialization.SerializationScope.Primary))
                {
                    ServerJob.MoveDependantItemsToFolder(this, folderGuid);
                }
            }

        }
        #endregion

        #region Overload IClientTask
        /// <summary>
        /// Runs the base pre-execute step, then each child task's ProcessPreExecute with the same
        /// instance and roles, in dictionary order.
        /// </summary>
        protected override void OnProcessPreExecute(ITaskExecutionInstance instance, IList<System.String> userRoles)
		{
			base.OnProcessPreExecute(instance, userRoles);
			System.Collections.Generic.Dictionary<JobNodeGuid, IBaseTaskJobNode> taskNodes = this.m_root.GetTaskNodes();

			foreach (IBaseTaskJobNode node in taskNodes.Values)
			{
				IBaseTask child = (IBaseTask)VersionItem.GetVersion((ItemVersionGuid)node.TaskVersionGuid);
				child.ProcessPreExecute(instance, userRoles);
			}
		}

		/// <summary>
		/// Works in two passes. The first works out each child's parameters while inputParameters
		/// stays unchanged, so every child sees only the job-level values and
		/// GetAdditionalInputParametersForTask can enumerate inputParameters without it changing.
		/// The second writes the results back as "nodeGuid.key" entries.
		/// </summary>
		protected override void OnProcessPreExecuteInputParameters(Brareza.DotNetLib.Collections.ParameterValueCollection inputParameters, IList<System.String> userRoles)
		{
			base.OnProcessPreExecuteInputParameters(inputParameters, userRoles);
			System.Collections.Generic.Dictionary<JobNodeGuid, IBaseTaskJobNode> taskNodes = this.m_root.GetTaskNodes();

			System.Collections.Generic.Dictionary<JobNodeGuid, Brareza.DotNetLib.Collections.ParameterValueCollection> validatedTaskParams = new System.Collections.Generic.Dictionary<JobNodeGuid, Brareza.DotNetLib.Collections.ParameterValueCollection>();

			// first pass is to call all of the child nodes process params using the job params
			foreach (IBaseTaskJobNode child in taskNodes.Values)
			{
				Brareza.DotNetLib.Collections.ParameterValueCollection additionalParams = new Brareza.DotNetLib.Collections.ParameterValueCollection();
				// A child with no entry in InputParameterMap starts from an empty collection.
				if (this.m_root.InputParameterMap.ContainsKey(child.JobNodeGuid))
				{
					additionalParams = this.m_root.InputParameterMap[child.JobNodeGuid];
				}
				validatedTaskParams.Add(child.JobNodeGuid,
					this.GetAdditionalInputParametersForTask(inputParameters, child, additionalParams, userRoles));
			}

			// Second pass, add all the validated child task params
			foreach (JobNodeGuid nodeGuid in validatedTaskParams.Keys)
			{
				Brareza.DotNetLib.Collections.ParameterValueCollection taskParams = validatedTaskParams[nodeGuid];

				foreach (string key in taskParams.Keys)
				{
					// Example: node N returning Timeout=10 gives the key "N.Timeout", which is
					// added or overwrites an existing value.
					string prefix = String.Format("{0}.{1}", nodeGuid, key);
					if (!inputParameters.ContainsKey(prefix))
					{
						inputParameters.Add(prefix, taskParams[key]);
					}
					else
					{
						inputParameters[prefix] = taskParams[key];
					}
				}
			}
		}

		/// <summary>
		/// Starts from a copy of the node's mapped parameters, then overlays job inputs. Dotted
		/// keys count only when they start with this node's Guid, and the prefix is stripped.
		/// Undotted keys apply unless a "nodeGuid.key" version also exists. Example for node N with
		/// inputs Timeout=5 and N.Timeout=10: Timeout is skipped, and N.Timeout becomes Timeout=10.
		/// Keys prefixed for other nodes are ignored.
		/// </summary>
		protected virtual Brareza.DotNetLib.Collections.ParameterValueCollection GetAdditionalInputParametersForTask(Brareza.DotNetLib.Collections.ParameterValueCollection inputParameters, IBaseTaskJobNode taskNode, Brareza.DotNetLib.Collections.ParameterValueCollection inputMapParams, IList<string> userRoles)
		{
			Brareza.DotNetLib.Collections.ParameterValueCollection retVal = new Brareza.DotNetLib.Collections.ParameterValueCollection();
			// Cloning keeps the overlay from writing into the collection held in
			// InputParameterMap.
			Brareza.DotNetLib.Collections.ParameterValueCollection baseParams = inputMapParams.Clone();
			foreach (string parameterKey in inputParameters.Keys)
			{
				string[] keyParts = parameterKey.Split('.');
				if (keyParts.Length > 1)
				{
					if (parameterKey.StartsWith(taskNode.JobNodeGuid.ToString()))
					{
						string paramName = parameterKey.Replace(
							String.Format("{0}.", taskNode.JobNodeGuid), String.Empty);
						if (baseParams.ContainsKey(paramName))
						{
							baseParams[paramName] = inputParameters[parameterKey];
						}
						else
						{
							baseParams.Add(paramName, inputParameters[parameterKey]);
						}
					}
				}
				else if (!inputParameters.ContainsKey(String.Format("{0}.{1}", taskNode.JobNodeGuid, parameterKey)))
				{
					if (baseParams.ContainsKey(parameterKey))
					{
						baseParams[parameterKey] = inputParameters[parameterKey];
					}
					else
					{
						baseParams.Add(parameterKey, inputParameters[parameterKey]);
					}
				}
			}

			retVal = this.PreProcessInputParametersForChildTask(taskNode, baseParams, userRoles);
			return retVal;
		}


		/// <summary>
		/// Lets the child task process a copy of the parameters, then returns only the keys it
		/// added or whose value ParamChanged reports as different. Example: base {A}, task adds B
		/// and leaves A as the same object, so only B is returned.
		/// </summary>
		protected virtual Brareza.DotNetLib.Collections.ParameterValueCollection PreProcessInputParametersForChildTask(IBaseTaskJobNode taskNode, Brareza.DotNetLib.Collections.ParameterValueCollection baseParams, IList<string> userRoles)
		{
			Brareza.DotNetLib.Collections.ParameterValueCollection retVal = new Brareza.DotNetLib.Collections.ParameterValueCollection();
			Brareza.DotNetLib.Collections.ParameterValueCollection workingParams = baseParams.Clone();

			IBaseTask task = (IBaseTask)VersionItem.GetVersion((ItemVersionGuid)taskNode.TaskVersionGuid);
			task.ProcessPreExecuteInputParameters(workingParams, userRoles);

			foreach (string key in workingParams.Keys)
			{
				// The ContainsKey test is checked first, so baseParams is indexed only for keys it
				// already has.
				if (!baseParams.ContainsKey(key) || (this.ParamChanged(workingParams[key], baseParams[key])))
				{
					retVal.Add(key, workingParams[key]);
				}
			}

			return retVal;
		}

		/// <summary>
		/// Two nulls count as unchanged and one null as changed. Two non-null values differ when
		/// they are not the same reference, because != on object operands compares references.
		/// </summary>
		private bool ParamChanged(object param1, object param2)
		{
			if (param1 == null && param2 == null)
			{
				return false;
			}
			else if (param1 == null || param2 == null)
			{
				return true;
			}
			else
			{
				return (param1 != param2);
			}
		}

		#endregion

		#region Overlaods IClientTask
		public override Brareza.TaskManagement.Common.TaskEditControlClassGuid TaskEditControl
		{
			get
			{
				return new Brareza.TaskManagement.Common.TaskEditControlClassGuid(typeof(ClientJobEditCtrl).GUID);
			}
		}

		protected override string OnGetTreeNodeImage(Brareza.NS.ItemManagement.TreeNodeImage treeNodeImage)
		{
			string str;
			str = "/Brareza/TaskManagement/ClientTask/images/clientjob.gif";
			return str;
		}

		public override Brareza.TaskManagement.Common.ClientTask.ClientAgentHandlerCollection ClientTaskHandlerList
		{
			get
			{
                Brareza.TaskManagement.Common.ClientTask.ClientAgentHandlerCollection handlerCollection = new Brareza.TaskManagement.Common.ClientTask.ClientAgentHandlerCollection();
                // The agent is given a single handler entry, named by an assembly-qualified type
                // name.
                handlerCollection.Add(".NETCLR Client Task Server", "Brareza.ClientTask.Server.Jobs.ClientJobHandler, Brareza.ClientTask.Server, Version=7.0.1000.0, Culture=neutral, PublicKeyToken=99b1e4cc0d03f223");
				return handlerCollection;
			}
		}

		protected override void OnGetClientAgentHandlerXml(XmlTextWriter wr)
		{
			// The node tree is wrapped in a jobScript element, with failIfAnyTaskFails as a
			// sibling, matching what OnFromVersionXml reads back.
			using (new Brareza.DotNetLib.Xml.ElementWriter(wr, "jobScript"))
			{
				this.m_root.ToXml(wr);
			}

			wr.WriteElementString("failIfAnyTaskFails", this.m_failIfAnyTaskFails.ToString());
			base.OnGetClientAgentHandlerXml(wr);
		}

		protected override void UpdateLegacyVersionXml(XmlNode vItemXmlNode)
		{
			// correct legacy issues in the item definition
			if (-1 != vItemXmlNode.InnerXml.IndexOf("Version=6.0."))
			{
				NS.Logging.EventLog.ReportInfo("ClientJob.UpdateLegacyVersionXml(): Updating version...");
				JobImporter.UpdateXml(vItemXmlNode);
			}
			base.UpdateLegacyVersionXml(vItemXmlNode);
		}

		protected override void OnFromVersionXml(XmlNode itemNode)
		{
			// This check matches any "Version=6." text, which is broader than the check in
			// UpdateLegacyVersionXml, and logs an error before rewriting.
			if (itemNode.InnerXml.ToString().IndexOf("Version=6.") > -1)
			{
				NS.Logging.EventLog.ReportError(string.Format("ClientJob.OnFromVersionXml(): this item has not been updated.  Please re-save this job."));
				JobImporter.UpdateXml(itemNode);
			}
			base.OnFromVersionXml(itemNode);

			XmlNode jobScript = itemNode.SelectSingleNode("jobScript");
			// The tree is replaced only when a jobScript element exists; otherwise the current
			// root stays.
			if (jobScript != null)
			{
				XmlTextReader reader = new XmlTextReader(
					new System.IO.StringReader(jobScript.InnerXml));
				this.m_root = new ClientJobNode();
				this.m_root.FromXml(reader);
			}

			XmlNode failIfAnyTaskFailsNode = itemNode.SelectSingleNode("failIfAnyTaskFails");
			if (failIfAnyTaskFailsNode != null)
			{
				// Accepts "true" or "yes" in any case, or exactly "1"; anything else gives false.
				// bool.ToString writes "True"/"False", which the case-insensitive compare reads
				// back. A missing element keeps the current value, true by default.
				this.m_failIfAnyTaskFails = (0 == string.Compare(failIfAnyTaskFailsNode.InnerText, "true", true)
					|| 0 == string.Compare(failIfAnyTaskFailsNode.InnerText, "1")
					|| 0 == string.Compare(failIfAnyTaskFailsNode.InnerText, "yes", true));
			}
		}

		protected override void OnToVersionXml(XmlTextWriter xmlBuilder)
		{
			base.OnToVersionXml(xmlBuilder);
			using (new Brareza.DotNetLib.Xml.ElementWriter(xmlBuilder, "jobScript"))
			{
				this.m_root.ToXml(xmlBuilder);
			}
			xmlBuilder.WriteElementString("failIfAnyTaskFails", this.m_failIfAnyTaskFails.ToString());
		}


		public override Brareza.TaskManagement.Common.TaskTypeItemGuid TaskTypeItem
		{
			get
			{
				return new Brareza.TaskManagement.Common.TaskTypeItemGuid("b6cc8ba8-9a6d-489b-856d-3e90711cb476");
			}
		}



		public override TaskPropertyInfoCollection InputParameters
		{
			get
			{
                // The root builds the input list with ClientTaskInternalAttribute in the second
                // type array. The base task's inputs are added with false, and the combined list
                // is returned as processed by ServerJob.JoinLikeInputParameters.
                TaskPropertyInfoCollection inputParameters = this.m_root.BuildJobRequiredInput(
                    true,
                    new System.Type[] { },
                    new System.Type[] { typeof(Brareza.TaskManagement.ClientTask.TaskAttributes.ClientTaskInternalAttribute) });

				inputParameters.Add(base.InputParameters, false);

                TaskPropertyInfoCollection actualInputParameters = ServerJob.JoinLikeInputParameters(inputParameters);

                return actualInputParameters;
			}
		}
		#endregion

		#region Public properties

		public new BaseJobRoot Root
		{
			get
			{
				return this.m_root;
			}
			set
			{
				// The cast means assigning any BaseJobRoot that is not a ClientJobNode throws
				// InvalidCastException.
				this.m_root = (ClientJobNode)value;
			}
		}

		public bool FailIfAnyTaskFails
		{
			get
			{
				return this.m_failIfAnyTaskFails;
			}
			set
			{
				this.m_failIfAnyTaskFails = value;
			}
		}
		#endregion

		protected override void OnClone()
		{
			base.OnClone();
			// ServerJob adjusts the job item only after the base clone has finished.
			ServerJob.UpdateJobItemAfterCloning(this);
		}

		#region ITaskAdvancedProperties
		public string AdvancedDialogTitle
		{
			get
			{
				return Resources.GetString("clientJobAdvanced");
			}
		}

		protected override void OnGetAdvancedEditControls(TaskControlList controls)
		{
			// Any controls the caller or base put in the list are cleared, so the job shows only
			// its own advanced edit control.
			controls.Clear();
			controls.Add(typeof(RemoteExecClientJobAdvancedEditControl).GUID);
		}
		#endregion
	}
}
