/*
 * Task type that serves as the factory for UpdateSiteAssignmentTask. It takes the server job node
 * type from BaseServerTaskType and uses the same hierarchy icon as the task for both its large
 * icon and its tree node.
 */
using System;
using Brareza.TaskManagement.Data;
using Brareza.TaskManagement.UI.ParamControls;
using Brareza.TaskManagement.UI.Attributes;
using Brareza.TaskManagement.Common;
using Brareza.TaskManagement.DAL;
using Brareza.NS.Security;
using System.Runtime.InteropServices;

namespace Brareza.TaskManagement.ClientTask.SiteServer.Maintenance
{
	[Guid("ecc37c4a-054f-4ad1-9f0b-6a7c9f3a28ef")]
	public class UpdateSiteAssignmentTaskType : TaskManagement.TaskTypes.BaseServerTaskType 
	{
		public UpdateSiteAssignmentTaskType() : base()
		{
		}

		/// <summary>
		/// Each call returns a new task object, so nothing is shared between calls.
		/// </summary>
		public override BaseTask OnCreateNew()
		{
			return new UpdateSiteAssignmentTask();
		}

		public override string LargeIconUrl
		{
			get { return "/Brareza/TaskManagement/images/16x16/hierarchy.gif"; }
		}

		protected override string OnGetTreeNodeImage( Brareza.NS.ItemManagement.TreeNodeImage treeNodeImage)
		{
			return "/Brareza/TaskManagement/images/16x16/hierarchy.gif";
		}
	}
}
