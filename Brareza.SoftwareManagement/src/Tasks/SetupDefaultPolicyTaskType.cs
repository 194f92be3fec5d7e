/*
 * Task type that creates SetupDefaultPolicy tasks and supplies their tree-node image and tooltip
 * text, while naming no large icon.
 */
using System.Runtime.InteropServices;
using Brareza.NS.ItemManagement;
using Brareza.TaskManagement;
using Brareza.TaskManagement.ClientTask;

namespace Brareza.SoftwareManagement.Tasks
{
    [Guid("963828e6-86d7-49bc-bad3-db126d7e12eb")]
    public class SetupDefaultPolicyTaskType : BaseClientTaskType, IItemPresentation
    {
        #region Virtual Constructor / Destructor
        public SetupDefaultPolicyTaskType()
        {
        }
        #endregion

        /// <summary>
        /// Each call returns a new task with its constructor defaults, including empty policy
        /// options.
        /// </summary>
        public override BaseTask OnCreateNew()
        {
            return new SetupDefaultPolicy();
        }

        public override string CreateNewToolTip
        {
            get
            {
                return "The SetupDefaultPolicyTaskType task will (do the following)";
            }
        }

        protected override string OnGetTreeNodeImage(TreeNodeImage treeNodeImage)
        {
            return "/Brareza/SoftwareManagement/Images/scProperties.gif";
        }

        public override string LargeIconUrl
        {
            get
            {
                // An empty URL means no large icon is given for this type.
                return string.Empty;
            }
        }
    }
}
