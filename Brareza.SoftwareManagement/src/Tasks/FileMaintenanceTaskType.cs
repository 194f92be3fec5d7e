using System;
using System.Text;
using System.Runtime.InteropServices;
using Brareza.NS.ItemManagement;
using Brareza.TaskManagement.TaskTypes;
using Brareza.TaskManagement;
using Brareza.TaskManagement.Common;
using System.Resources;
using Brareza.NS.Utilities;

namespace Brareza.SoftwareManagement.Tasks
{
    /// <summary>
    /// /// Custom Task Type to add a File Maintenace Task....
    /// </summary>
    [Guid("f25d19c3-7fc7-4e56-9a36-15de7f9bcbce")]
    public class FileMaintenanceTaskType : BaseServerTaskType, IItemPresentation
    {
        #region Member Variables

        /// <summary>
        /// Resources are keyed by FileMaintenanceTaskType, the same key the edit control uses, so
        /// both read one resource set.
        /// </summary>
        private BrarezaResourceManager m_rm = new BrarezaResourceManager( typeof(FileMaintenanceTaskType));

        #endregion

        #region Constructors

        /// <summary>
        /// Creates a new task instance.
        /// </summary>
        public FileMaintenanceTaskType()
        { }

        #endregion

        #region IItemPresentation Members

        /// <summary>
        /// Text that appears when the mouse hovers over the New button for this item type.
        /// </summary>
        public override string CreateNewToolTip
        {
            get { return m_rm.GetString("FileTasktooltip"); }
        }

        /// <summary>
        /// Gets the icon URL for this item for the tree control.
        /// </summary>
        /// <param name="treeNodeImage">The effects to include with the image.</param>
        /// <returns>Main icon URL.</returns>
        protected override string OnGetTreeNodeImage( TreeNodeImage treeNodeImage )
        {
            // The tree node and the large icon share one image, whatever effects are requested.
            return "/Brareza/SoftwareManagement/images/cleanupfileresources20.gif";
        }

        /// <summary>
        /// Gets the URL for an icon to display with this item type in the large icon view.
        /// </summary>
        public override string LargeIconUrl
        {
            get { return "/Brareza/SoftwareManagement/images/cleanupfileresources20.gif"; }
        }

        #endregion

        #region IBaseTask Members
        /// <summary>
        /// Creates a new task for this task. Called by the NS Framework for "Create New"
        /// functionality.
        /// </summary>
        public override Brareza.TaskManagement.BaseTask OnCreateNew()
        {
            // Each "Create New" returns a fresh FileResourceMaintenanceTask with default values.
            return new FileResourceMaintenanceTask();
        }

        #endregion
    }
}
