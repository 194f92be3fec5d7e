/*
 * Holds a ComponentArt TreeViewNodeCollection passed to the constructor in a private field; no
 * member of this class reads or changes it afterwards.
 */
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;

namespace Brareza.WebControls
{
    public class TreeViewNodesCollection
    {
        private ComponentArt.Web.UI.TreeViewNodeCollection CANodes;

        public TreeViewNodesCollection(ComponentArt.Web.UI.TreeViewNodeCollection nodes)
        {
            CANodes = nodes;
        }
    }
}
