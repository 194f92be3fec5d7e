using System;
using System.Runtime.InteropServices;
using Brareza.NS.ItemManagement;
using Brareza.TaskManagement.ServerTasks;
using Brareza.TaskManagement.TaskTypes;

namespace Brareza.TaskManagement.Maintenance
{
    /// <summary>
    /// The Update Summary Task Type.
    /// </summary>
    [Guid("5694FEB2-0163-40ef-837E-DD9F6E54B915")]
    public class UpdateSummaryTaskType : BaseServerTaskType
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        public UpdateSummaryTaskType()
            : base()
        {
        }

        /// <summary>
        /// Returns an instance of the server task executor that will run this task.
        /// </summary>
        public override BaseTask OnCreateNew()
        {
            // Each call returns a new executor, so no state carries over between runs of this task
            // type.
            return new UpdateSummaryTask();
        }

        /// <summary>
        /// Gets the large icon URL.
        /// </summary>
        /// <value>A string value - an icon URL.</value>
        public override string LargeIconUrl
        {
            get { return "/Brareza/TaskManagement/images/16x16/uninstall.gif"; }
        }

        /// <summary>
        /// Every tree node image variant gets the same icon path as LargeIconUrl, whatever
        /// treeNodeImage asks for.
        /// </summary>
        protected override string OnGetTreeNodeImage(TreeNodeImage treeNodeImage)
        {
            return "/Brareza/TaskManagement/images/16x16/uninstall.gif";
        }
    }
}
