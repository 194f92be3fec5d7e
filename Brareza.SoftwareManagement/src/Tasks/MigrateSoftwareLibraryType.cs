/*
 * Task type that creates new MigrateSoftwareLibrary tasks with default settings, an empty path,
 * zero flags and an empty guid list, which selects whole-library migration, and supplies one icon
 * for both the tree node and the large icon.
 */
using System.Runtime.InteropServices;
using Brareza.NS.Security;
using Brareza.NS.ItemManagement;
using Brareza.TaskManagement.ClientTask;
using Brareza.TaskManagement;

namespace Brareza.SoftwareManagement.Tasks
{
    [Guid("cb704948-e7cf-4244-aace-fe9b7d64a4aa")]
    public class MigrateSoftwareLibraryType : BaseClientTaskType
    {
        public override BaseTask OnCreateNew()
        {
            return new MigrateSoftwareLibrary();
        }

        protected override string OnGetTreeNodeImage(TreeNodeImage treeNodeImage)
        {
            return "/Brareza/Console/Images/icnFavorite.gif";
        }

        public override string LargeIconUrl
        {
            get
            {
                return "/Brareza/Console/Images/icnFavorite.gif";
            }
        }
    }
}
