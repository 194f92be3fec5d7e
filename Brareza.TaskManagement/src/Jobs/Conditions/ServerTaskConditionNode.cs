/*
 * Represents a condition step in a server-side job. Its description and edit URL come from a
 * TaskConditionNodeHelper obtained through the condition task, with the job root's recorded
 * condition class taking precedence over the stored task version. Execution is handed to
 * ServerTaskJobNodeExecutionBase with this node's task version and node GUIDs, and the node
 * reports the ServerTaskJobNode handler type, so at run time it executes like an ordinary task
 * node. When serializing with associated items, it substitutes the task's own GUID for the version
 * GUID.
 */
using System;
using System.Collections;
using System.Runtime.InteropServices;
using Brareza.NS.ItemManagement;
using Brareza.TaskManagement.Common;
using Brareza.TaskManagement.Common.Jobs;
using Brareza.TaskManagement.Data;
using Brareza.NS;
using Brareza.NS.Logging;
using Brareza.Common.Collections;
using Brareza.DotNetLib;
using Brareza.NS.Utilities;
using Brareza.NS.Serialization;
using Serialization = Brareza.NS.Serialization;

namespace Brareza.TaskManagement.Jobs.Conditions
{
    /// <summary>
    /// Core job node class for running tasks in a job.
    /// </summary>
    [Guid("8c5c745c-3e86-4fdb-9941-2b1860ba788a")]
    public class ServerTaskConditionNode : BaseJobConditionNode, IServerJobExecution
    {
        #region Constr
        public ServerTaskConditionNode()
            : base()
        {
            
        }
        #endregion

        #region Properties
        private static readonly BrarezaResourceManager _rm = BrarezaResourceManager.GetResourceManager(typeof(ServerTaskConditionNode));

        /// <summary>
        /// Unlike GetNodeHelper, this always loads the stored task version and ignores any
        /// condition recorded in the job root.
        /// </summary>
        [Obsolete("Instead of property NodeHelper is used method GetNodeHelper")]
        public TaskConditionNodeHelper NodeHelper
        {
            get
            {
                return ((IConditionTask)VersionItem.GetVersion(TaskVersionGuid)).NodeHelper;
            }
        }

        public override string EditUrl
        {
            // Uses the node's own Root, whereas GetDescription works from the root passed in.
            get { return GetNodeHelper(Root).GetEditUrl(TaskVersionGuid); }
            
        }

        public override string ExecHandlerNodeType
        {
            get { return typeof(ServerTaskJobNode).AssemblyQualifiedName; }
        }

        #endregion

        public override string GetDescription(JobConditionDescriptionType type, BaseJobRoot root)
        {
            // The helper and the description are both taken from the given root.
            return GetNodeHelper(root).GetDescription(type, root, this.TaskVersionGuid, this.JobNodeGuid);
        }

        /// <summary>
        /// Only a non-empty TaskVersionGuid in one of the three associated-item scopes returns the
        /// task's Guid. A failed lookup is logged as a warning and, like every other case, falls
        /// back to the base result.
        /// </summary>
        protected internal override Guid GetVersionGuid4Serialization()
        {
            // don't do anything with the default task
            if (!TaskVersionGuid.IsEmpty())
            {
                // check to see if this we're serializing for moving OR
                // for export and that, in both cases, that "Include dependent files" is checked
                if (SerializationContext.IsScope(
                    Serialization.SerializationScope.WithAssociatedInResolutionForClassGuid,
                    Serialization.SerializationScope.WithAssociatedImplicit,
                    Serialization.SerializationScope.WithAssociatedForResolutionOnMove))
                {
                    try
                    {
                        IBaseTask task = (IBaseTask)VersionItem.GetVersion(TaskVersionGuid);
                        return task.Guid;
                    }
                    catch (Exception e)
                    {
                        EventLog.ReportException(EventLog.SEVERITY_WARNING, "Failed to get task " + this.TaskVersionGuid + " for it's Guid for serialization.", e);

                    }
                }
            }
            return base.GetVersionGuid4Serialization();
        }
        protected override void OnToXml(System.Xml.XmlTextWriter wr)
        {
            base.OnToXml(wr);
        }
        
        /// <summary>
        /// When the root lists this task version, a fresh instance of the recorded
        /// ConditionTaskClassGuid supplies the helper, so the description follows the job
        /// definition that will run. Otherwise the stored version is loaded.
        /// </summary>
        private TaskConditionNodeHelper GetNodeHelper(BaseJobRoot root)
        {
            //Use special attribute in jobDefinition as this is the job definition that will be used when executing job
            IConditionTask task;
            if (root.Conditions.ContainsKey(this.TaskVersionGuid.Guid))
                task = (IConditionTask)ClassActivator.CreateInstance(root.Conditions[this.TaskVersionGuid.Guid].ConditionTaskClassGuid);
            else
                task = (IConditionTask)VersionItem.GetVersion(TaskVersionGuid);
            return task.NodeHelper;
        }
        
        #region IServerJobExecution Members

        /// <summary>
        /// A new executor is built on each call, so any progress between calls lives in jobState
        /// and instance, not in this node.
        /// </summary>
        public ServerJobExecStatus Execute(System.Collections.Hashtable jobState, Brareza.TaskManagement.Data.ITaskExecutionInstance instance)
        {
            ServerTaskJobNodeExecutionBase execBase = new ServerTaskJobNodeExecutionBase(TaskVersionGuid, JobNodeGuid);
            return execBase.Execute(jobState, instance);
        }

        #endregion
    }
}
