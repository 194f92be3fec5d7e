/*
 * Task type that creates SoftwareExecution tasks and uses the same image for the tree node and the
 * large icon, along with tooltip text.
 */
using System.Runtime.InteropServices;
using Brareza.NS.ItemManagement;
using Brareza.TaskManagement;
using Brareza.TaskManagement.ClientTask;

namespace Brareza.SoftwareManagement.Tasks
{
    [Guid("1dcf9fa3-012e-43f1-b30c-9f874c4693c6")]
	public class SoftwareExecutionTaskType: BaseClientTaskType, IItemPresentation
	{
		#region Virtual Constructor / Destructor
		public SoftwareExecutionTaskType()
		{
		}
		#endregion

		public override BaseTask OnCreateNew()
		{
			// Each call returns a new task whose GUIDs are empty and whose component key is an
			// empty string.
			return new SoftwareExecution();
		}

		public override string CreateNewToolTip
		{
			get
			{
				return "The SoftwareExecutionTaskType task will (do the following)";
			}
		}

		protected override string OnGetTreeNodeImage(TreeNodeImage treeNodeImage)
		{
			return "/Brareza/SoftwareManagement/Images/quickdelivery20.gif";
		}

		public override string LargeIconUrl
		{
			get
			{
                return "/Brareza/SoftwareManagement/Images/quickdelivery20.gif";
			}
		}
	}
}
