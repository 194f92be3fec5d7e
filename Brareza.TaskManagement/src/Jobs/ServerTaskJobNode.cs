/*
 * A job tree node that stands for one stored task version. It loads that task for display text,
 * icons and edit links, and runs it through ServerTaskJobNodeExecutionBase. Task reads go through
 * a TimedValue built with a ten-second span around LoadTaskPresentation, and each read also copies
 * the result into m_task. AddDisplayNodes shows a placeholder when the task version cannot be
 * found.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Resources;
using System.Runtime.InteropServices;
using System.Web;
using System.Xml;
using Brareza.DotNetLib;
using Brareza.NS.ItemManagement;
using Brareza.NS.Serialization;
using Brareza.NS.Utilities;
using Brareza.Profiling.Support;
using Brareza.TaskManagement.Common;
using Brareza.TaskManagement.Common.Jobs;
using Brareza.NS.Logging;
using Brareza.TaskManagement.Data;
using Brareza.TaskManagement.Exceptions;

namespace Brareza.TaskManagement.Jobs
{
    [Guid("68aca638-65b9-4bb4-a7cd-185153f15a83")]
    public class ServerTaskJobNode : BaseTaskJobNode, IServerJobExecution
    {
        private static readonly BrarezaResourceManager _rm = BrarezaResourceManager.GetResourceManager(typeof(ServerTaskJobNode));

        /// <summary>
        /// Saved task (instance) for <see cref="Task"/>
        /// </summary>
        protected IItemPresentation m_task;

        /// <summary>
        /// Created per node in the constructor, with LoadTaskPresentation as its loader. That
        /// method resolves m_taskVersionGuid whenever it is called.
        /// </summary>
        readonly Brareza.NS.Licensing.LicenseUtil.TimedValue<IItemPresentation> _taskInstanceCache;

        /// <summary>
        /// The creation time of cached task instance.
        /// </summary>
        protected DateTime m_taskCacheTime = DateTime.MinValue;

        /// <summary>
        /// Initial creation
        /// </summary>
        public ServerTaskJobNode()
        {
            _taskInstanceCache = new Brareza.NS.Licensing.LicenseUtil.TimedValue<IItemPresentation>(TimeSpan.FromSeconds(10), LoadTaskPresentation);
        }

        private IItemPresentation LoadTaskPresentation()
        {
            // Anything GetVersion throws propagates out through Task. AddDisplayNodes catches
            // ItemVersionNotFoundException from this path.
            return (IItemPresentation)m_taskVersionGuid.GetVersion();
        }

        /// <summary>
        /// Gets a task associated with given <see cref="BaseTaskJobNode.TaskVersionGuid"/>.
        /// </summary>
        public IItemPresentation Task
        {
            // The assignment keeps m_task equal to the last value read, for derived code that
            // reads the field rather than the property.
            get { return m_task = _taskInstanceCache.Value; }
        }

        /// <summary>
        /// Url for editing the server task in a job
        /// </summary>
        public override string EditUrl
        {
            get
            {
                // The base URL comes from the task item, and the version Guid is appended as the
                // query. For example, if GetUrl returns "/x.aspx", the result is
                // "/x.aspx?ItemGuid=<version Guid>&Mode=edit".
                var url = Task.GetUrl(new Hashtable { { "ItemGuid", Task.Guid.ToString() }, { "Mode", "edit" }, { "EditDialog", null } });
                return (string)url + "?ItemGuid=" + TaskVersionGuid + "&Mode=edit";
            }
        }

        /// <see cref="Brareza.TaskManagement.Common.Jobs.BaseJobRoot.ExecuteUI"/>
        public override string ExecHandlerNodeType
        {
            get
            {
                return typeof(ServerTaskJobNode).AssemblyQualifiedName;
            }
        }

        /// <summary>
        /// String to display for the <see cref="ServerTaskJobNode"/>
        /// </summary>
        public virtual string TaskNodeText
        {
            get
            {
                // The resource string tasknodedesc is a format string whose first placeholder
                // receives the task's name.
                return string.Format(_rm.GetString("tasknodedesc"), Task.Name);
            }
        }

        public override void AddDisplayNodes(JobDisplayNode node)
        {
            IItemPresentation taskItem = null;
            // Only ItemVersionNotFoundException is swallowed, so the tree can still show a
            // placeholder for a missing version. Other exceptions propagate.
            try
            {
                taskItem = Task;
            }
            catch (ItemVersionNotFoundException)
            {
            }

            // The placeholder keeps this node's Guid, drag-and-drop role and TaskVersionGuid, but
            // has a delete icon, no tooltip and no edit link or edit window.
            JobDisplayNode task = taskItem != null
                ? new JobDisplayNode(
                    Task.GetTreeNodeImage(TreeNodeImage.Small),
                    TaskNodeText,
                    Task.Description,
                    JobNodeGuid,
                    JobNodeGuid.EmptyNode,
                    DisplayNodeDragDrop.SourceAndDestination,
                    EditUrl,
                    EditWindowXml,
                    TaskVersionGuid)
                : new JobDisplayNode(
                    "/Brareza/TaskManagement/images/16x16/delete.gif",
                    _rm.GetString("deletedTaskVersion"),
                    string.Empty,
                    JobNodeGuid,
                    JobNodeGuid.EmptyNode,
                    DisplayNodeDragDrop.SourceAndDestination,
                    string.Empty,
                    string.Empty,
                    TaskVersionGuid);

            node.SubNodes.Add(task);
        }

        /// <summary>
        /// Gets the guid of the object being serialized for the given context.
        /// </summary>
        protected internal override Guid GetVersionGuid4Serialization()
        {
            // Same substitution as in ClientTaskConditionNode: for interprocess, same-state or
            // unknown scopes, the loaded task's item Guid replaces the version Guid. An empty
            // version Guid skips the lookup.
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
                        // A load failure is only logged as a warning, and the base Guid is
                        // returned instead.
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

        /// <summary>
        /// Executes the node.
        /// </summary>
        /// <param name="jobState">State for the current job execution</param>
        /// <param name="instance">The job instance that is being executed</param>
        /// <returns><see cref="ServerJobExecStatus"/></returns>
        public ServerJobExecStatus Execute(Hashtable jobState, ITaskExecutionInstance instance)
        {
            // A new helper is built on each call from the version and node Guids. This node passes
            // jobState and instance straight through and returns the helper's status.
            var common = new ServerTaskJobNodeExecutionBase(TaskVersionGuid, JobNodeGuid);
            return common.Execute(jobState, instance);
        }
    }
}
