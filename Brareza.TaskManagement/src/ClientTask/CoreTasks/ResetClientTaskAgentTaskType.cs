using Brareza.NS.ItemManagement;
using Brareza.NS.Utilities;
using Brareza.TaskManagement.Common;
using System.Runtime.InteropServices;

namespace Brareza.TaskManagement.ClientTask.CoreTasks
{
    /// <summary>
    /// This class is the acutal task type class.
    /// </summary>
    [Guid("b18ffc95-f35a-47c2-a016-8d9dce0d9e08")]
    public class ResetClientTaskAgentTaskType : BaseClientTaskType
    {
        #region Constructor(s)
        public ResetClientTaskAgentTaskType ()
            : base ()
        {}
        #endregion

        #region IBaseTaskType implementation
        /// <summary>
        /// This returns the task this task type is associated 
        /// </summary>
        /// <returns>A task of the type specific to this type.</returns>
        public override BaseTask OnCreateNew ()
        {
            // Called by CreateNew in the base class after the create permission check.
            return new ResetClientTaskAgentTask();
        }

        /// <summary>
        /// This returns a URL to a large icon to appear on the how do I page
        /// </summary>
        public override string LargeIconUrl
        {
            get
            {
                // Same image as the tree node image, so the type shows one icon everywhere.
                return "/Brareza/TaskManagement/Images/resetagent.gif";
            }
        }

		#endregion

        protected override string OnGetTreeNodeImage(TreeNodeImage treeNodeImage)
        {
            return "/Brareza/TaskManagement/Images/resetagent.gif";
        }
    }
}
