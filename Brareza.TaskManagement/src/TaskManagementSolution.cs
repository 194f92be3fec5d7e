using System;
using System.Collections;
using System.Linq;
using Brareza.NS;
using Brareza.NS.ContextManagement;
using Brareza.NS.DataAccessLayer;
using Brareza.NS.ItemManagement;
using Constants = Brareza.TaskManagement.Constants;
using Brareza.NS.Logging;
using Brareza.NS.StandardItems.Collection;
using Brareza.TaskManagement.UI.ParamControls;
using System.Runtime.InteropServices;
using Brareza.NS.StandardItems.Product;
using Solution=Brareza.NS.StandardItems.Product.Solution;

namespace Brareza.TaskManagement {
    //! Class for TaskManagement solution.
    [Serializable]
    [Guid( "2df1e4f5-13fa-4997-af9d-744b4f68439d" )]
    public class TaskManagementSolution : Solution {

        public TaskManagementSolution() {
        /*!< Constructor*/
        }

        /*" \fn string OnGetTreeNodeImage(TreeNodeImage treeNodeImage)
*\param treeNodeImage tree node image kind
*\brief  image to show for the tree node
*\return image path 
"*/

        protected override string OnGetTreeNodeImage( TreeNodeImage treeNodeImage )
        {
            // The same icon is used for every tree node image kind.
            return "/Brareza/TaskManagement/images/16x16/tasks.gif";
        }


        /*" \fn string OnGetBaseUrl(Hashtable args)
* \param args hashtable of arguments
* \brief item that user browse from tree node.
*\return url of TaskManagement
*  "*/
        protected override string OnGetBaseUrl(Hashtable args)
        {
            // The arguments are ignored, so every tree node opens the same page.
            return "/Brareza/TaskManagement/Default.aspx";
        }

        /*! \var public TaskManagementSolution Solution.
    \brief Returns the TaskManagementSolution item.
  */
        public static TaskManagementSolution Solution {
            // This does not cache: every access loads the product item again. The cast throws if
            // the item under Constants.Guids.Product is not a TaskManagementSolution.
            get { return (TaskManagementSolution)Item.GetItem( Constants.Guids.Product ); }
        }
    }
}
