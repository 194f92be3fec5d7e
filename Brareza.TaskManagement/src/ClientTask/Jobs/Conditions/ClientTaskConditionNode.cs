/*
 * A condition node for client jobs. It resolves its condition task to get a node helper, then
 * hands edit URLs and descriptions to that helper. GetNodeHelper first uses the condition class
 * recorded in the root's Conditions map for this node's task version Guid; if there is none, it
 * loads the task version itself. When serializing for interprocess, same-state or unknown scopes,
 * it substitutes the loaded task's item Guid for the version Guid.
 */
using System;
using System.Resources;
using System.Runtime.InteropServices;
using System.Xml;
using Brareza.NS;
using Brareza.TaskManagement.Common.ClientTask.Jobs;
using Brareza.TaskManagement.Common.Jobs;
using Brareza.DotNetLib;
using Brareza.NS.ItemManagement;
using Brareza.NS.Logging;
using Brareza.NS.Serialization;
using Brareza.NS.Utilities;
using Brareza.TaskManagement.Jobs.Conditions;

namespace Brareza.TaskManagement.ClientTask.Jobs.Conditions
{
    [Guid("4b280231-6474-46b8-94a6-f79fba42ce70")]
    public class ClientTaskConditionNode : BaseClientJobConditionNode
    {
        private static readonly BrarezaResourceManager _rm = BrarezaResourceManager.GetResourceManager(typeof(ClientTaskConditionNode));

        /// <summary>
        /// NodeHelper for this condition item
        /// </summary>
        [Obsolete("Instead of property NodeHelper is used method GetNodeHelper")]
        public TaskConditionNodeHelper NodeHelper
        {
            // Loads the task version directly and skips the root's Conditions lookup that
            // GetNodeHelper performs.
            get { return ((IConditionTask)TaskVersionGuid.GetVersion()).NodeHelper; }
        }

        public override string EditUrl
        {
            // Root must be set, because GetNodeHelper reads root.Conditions.
            get { return GetNodeHelper(Root).GetEditUrl(TaskVersionGuid); }
        }

        /// <see cref="Brareza.TaskManagement.Common.Jobs.BaseJobRoot.ExecuteUI"/>
        public override string ExecHandlerNodeType
        {
            get
            {
                return "Brareza.ClientTask.Server.Jobs.ClientJobExecConditionTaskNode, Brareza.ClientTask.Server, Version=8.0.0.0, Culture=neutral, PublicKeyToken=99b1e4cc0d03f223";
            }
        }


        #region Item Methods

        public ClientTaskConditionNode()
        {
        }

        /// <summary>
        /// Gets the guid of the object being serialized for the given context.
        /// </summary>
        protected internal override Guid GetVersionGuid4Serialization()
        {
            // An empty task version Guid skips the lookup and returns the base value.
            if (!TaskVersionGuid.IsEmpty())
            {
                if (SerializationContext.IsScope(SerializationScope.Interprocess, SerializationScope.SameState, SerializationScope.Unknown))
                {
                    try
                    {
                        IItem task = (IItem)TaskVersionGuid.GetVersion();
                        return task.Guid;
                    }
                    catch (Exception ex)
                    {
                        // A failed load is only logged as a warning, and the code falls through to
                        // the base Guid, so serialization continues.
                        EventLog.ReportException(EventLog.SEVERITY_WARNING, "Failed to get task " + TaskVersionGuid + " for it's Guid for serialization.", ex);
                    }
                }
            }
            return base.GetVersionGuid4Serialization();
        }

        protected override void OnToXml(XmlTextWriter wr)
        {
            base.OnToXml(wr);
        }
        #endregion Item Methods


        /// <see cref="Brareza.TaskManagement.Common.Jobs.BaseJobConditionNode.GetDescription"/>
        public override string GetDescription(JobConditionDescriptionType type, BaseJobRoot root)
        {
            return GetNodeHelper(root).GetDescription(type, root, TaskVersionGuid, JobNodeGuid);
        }

        private TaskConditionNodeHelper GetNodeHelper(BaseJobRoot root)
        {
            IConditionTask condTask;
            // When the root already records a condition class for this task version, an instance
            // of that class supplies the helper and the stored version is not loaded.
            if (root.Conditions.ContainsKey(TaskVersionGuid.Guid))
            {
                condTask = (IConditionTask)ClassActivator.CreateInstance(root.Conditions[TaskVersionGuid.Guid].ConditionTaskClassGuid);
            }
            else
            {
                condTask = (IConditionTask)TaskVersionGuid.GetVersion();
            }
            return condTask.NodeHelper;
        }
    }
}
