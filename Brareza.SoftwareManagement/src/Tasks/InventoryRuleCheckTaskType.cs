using System;
using Brareza.NS.ItemManagement;
using Brareza.SoftwareManagement.Resources;
using Brareza.TaskManagement;
using Brareza.TaskManagement.ClientTask;
using Brareza.Resource;
using System.Runtime.InteropServices;
using Brareza.SoftwareManagement.Utilities;

namespace Brareza.SoftwareManagement.Tasks
{
	/// <summary>
	/// Task type for the inventory rule check client task.
	/// </summary>
    [Guid("c64c55ca-8057-4c50-b7ac-4fc5c1199d8c")]
    public class InventoryRuleCheckTaskType : BaseClientTaskType, IItemPresentation
	{
		#region Constructors

		/// <summary>
		/// Creates a new task instance.
		/// </summary>
		public InventoryRuleCheckTaskType()
			: base()
		{
		}

		#endregion

		#region IBaseTask Members

		/// <summary>
		/// Creates a new task for this task. Called by the NS Framework for "Create New"
		/// functionality.
		/// </summary>
		public override Brareza.TaskManagement.BaseTask OnCreateNew()
		{
			return new InventoryRuleCheck();
		}

		public override string CreateNewToolTip
		{
			// A fixed, unlocalized string, unlike the file maintenance tooltip, which comes from
			// resources.
			get { return ("The InventoryRuleCheckTaskType task will (do the following)"); }
		}

		#endregion

		#region IItemPresentation Members

		/// <summary>
		/// Gets the icon URL for this item for the tree control.
		/// </summary>
		/// <param name="treeNodeImage">The effects to include with the image.</param>
		/// <returns>Main icon URL.</returns>
		protected override string OnGetTreeNodeImage( TreeNodeImage treeNodeImage )
		{
			return @"/Brareza/SoftwareManagement/Images/scProperties.gif";
		}

		/// <summary>
		/// Gets the URL for an icon to display with this item type in the large icon view.
		/// </summary>
		public override string LargeIconUrl
		{
			get { return @"/Brareza/SoftwareManagement/Images/scProperties.gif"; }
		}

		#endregion
	}
}
