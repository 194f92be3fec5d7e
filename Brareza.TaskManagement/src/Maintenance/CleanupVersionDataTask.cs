/*
 * Server task that deletes excess version data, keeping the number given by VersionsToKeep,
 * through the maintenance data layer. The count starts at 10, is persisted in the task's version
 * XML under cleanupTask/versionsToKeep, and is passed unchanged to DeleteExcessVersions when the
 * task runs.
 */
using System;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Xml;
using Brareza.NS.DataAccessLayer;
using Brareza.NS.Logging;
using Brareza.DotNetLib.Xml;

using Brareza.TaskManagement.Common;
using Brareza.TaskManagement.Common.Execution.Engine;
using Brareza.TaskManagement.Common.Execution;
using Brareza.TaskManagement.Maintenance;
using Brareza.TaskManagement.ServerTasks;
using Brareza.TaskManagement.UI.Attributes;

namespace Brareza.TaskManagement.Maintenance
{
    /// <summary>
    /// Task that cleans up excess version information.
    /// </summary>
    [Guid("C912DADA-BC0D-41BF-B159-2A22CCA599ED")]
    public class CleanupVersionDataTask : CleanupTaskBase
    {
        public int VersionsToKeep { get; set; }

        public CleanupVersionDataTask()
        {
            // Default for new tasks, also kept when loaded XML has no versionsToKeep element; it
            // matches the 10 entry offered by the edit control.
            VersionsToKeep = 10;
        }

        #region BaseTask methods

        /// <summary>
        /// Specify type of this Task by Guid.
        /// </summary>
        public override TaskTypeItemGuid TaskTypeItem
        {
            get
            {
                return new TaskTypeItemGuid("97583AF7-080D-49D4-94FB-29D73FCCF6C5");
            }
        }

        /// <summary>
        /// Specify Task edit control by Guid.
        /// </summary>
        public override TaskEditControlClassGuid TaskEditControl
        {
            get
            {
                // Taken from the edit control's Guid attribute, so changing that attribute changes
                // which control this task opens.
                return new TaskEditControlClassGuid(typeof(CleanupVersionDataTaskEditControl).GUID);
            }
        }

        protected override void OnToVersionXml(XmlTextWriter xmlBuilder)
        {
            // Base content is written first, then the cleanup element, for example cleanupTask
            // containing versionsToKeep with the text 10.
            base.OnToVersionXml(xmlBuilder);

            using (new ElementWriter(xmlBuilder, "cleanupTask"))
            {
                // Invariant culture writes the number without culture-specific formatting, so
                // OnFromVersionXml can parse it back with the same culture.
                xmlBuilder.WriteElementString("versionsToKeep", VersionsToKeep.ToString(CultureInfo.InvariantCulture));
            }
        }

        protected override void OnFromVersionXml(XmlNode itemNode)
        {
            base.OnFromVersionXml(itemNode);

            XmlNode taskNode = itemNode.SelectSingleNode("cleanupTask/versionsToKeep");
            // A missing node leaves the current value in place; non-numeric text makes Int32.Parse
            // throw.
            if (taskNode != null)
            {
                VersionsToKeep = Int32.Parse(taskNode.InnerText, CultureInfo.InvariantCulture);
            }
        }

        #endregion

        #region BaseServerTask methods

        /// <summary>
        /// Execute method is called when Task instance is run.
        /// </summary>
        /// <param name="engine">Task execution engine.</param>
        /// <param name="instance">Task instance passed in for execution/</param>
        /// <param name="request">Task instance execution request.</param>
        /// <returns>Completed</returns>
        protected override ExecutionResult OnExecute(ITaskExecutionEngine engine, IServerTaskExecutionInstance instance, TaskInstanceRequest request)
        {
            EventLog.ReportInfo(String.Format("Clean up version information: versions to keep {0}", VersionsToKeep), "CleanupVersionDataTask");
            // The data layer's return value goes straight into Completed as the instance result.
            int ret = DataAccessLayer<Brareza.TaskManagement.DAL.Maintenance>.Instance.DeleteExcessVersions(VersionsToKeep);
            return Completed(ret);
        }

        #endregion

    }
}
