using System;
using System.Runtime.InteropServices;
using Brareza.TaskManagement.Common;
using Brareza.TaskManagement.TaskTypes;
using Brareza.TaskManagement.UI.Attributes;

namespace Brareza.TaskManagement.Maintenance
{
    /// <summary>
    /// Task type of the version data cleanup task.
    /// </summary>
    [Guid("96456F4C-B59E-445C-BE20-34C89287EF63")]
    public class CleanupVersionDataTaskType : BaseServerTaskType
    {
        /// <summary>
        /// Implement abstract method - create a new task of this type.
        /// </summary>
        /// <returns></returns>
        public override BaseTask OnCreateNew()
        {
            return new CleanupVersionDataTask();
        }

        /// <summary>
        /// Uses the same icon as the other maintenance task types.
        /// </summary>
        public override string LargeIconUrl
        {
            get
            {
                return "/Brareza/TaskManagement/images/16x16/uninstall.gif";
            }
        }

    }



}
