using System;
using System.Runtime.InteropServices;
using Brareza.TaskManagement.Common;
using Brareza.TaskManagement.TaskTypes;
using Brareza.TaskManagement.UI.Attributes;

namespace Brareza.TaskManagement.Maintenance
{
    /// <summary>
    /// Task type of the task data cleanup task.
    /// </summary>
    [Guid("0554ff6b-b130-429a-82d4-bddf6c042046")]
    public class CleanupTaskDataTaskType : BaseServerTaskType, Brareza.NS.ItemManagement.IItemPresentation
    {
        /// <summary>
        /// Shares its icon with the other maintenance task types in this folder.
        /// </summary>
        protected override string OnGetTreeNodeImage(Brareza.NS.ItemManagement.TreeNodeImage treeNodeImage)
        {
            return "/Brareza/TaskManagement/images/16x16/uninstall.gif";
        }
        /// <summary>
        /// Implement abstract method - create a new task of this type.
        /// </summary>
        /// <returns></returns>
        public override BaseTask OnCreateNew()
        {
            // Each new task of this type starts from the defaults set in the CleanupTaskDataTask
            // constructor.
            return new CleanupTaskDataTask();
        }

        public override string LargeIconUrl
        {
            get
            {
                return "/Brareza/TaskManagement/images/16x16/uninstall.gif";
            }
        }

    }



}
