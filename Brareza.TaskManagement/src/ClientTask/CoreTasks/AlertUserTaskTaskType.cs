/*
 * Task type factory for the alert user task: OnCreateNew returns a fresh AlertUserTask on each
 * call, and the tree node image and the large icon both point at the same image URL.
 */
using System;
using System.Runtime.InteropServices;
using Brareza.TaskManagement.Data;
using Brareza.TaskManagement.ClientTask.Data;
using Brareza.NS.ItemManagement;

namespace Brareza.TaskManagement.ClientTask.CoreTasks
{
	/// <summary>
	/// Summary description for AlertUserTaskTaskType.
	/// </summary>
	[Guid("d32630f0-d638-40ec-8194-b094de21bb1f")]
	public class AlertUserTaskTaskType : BaseClientTaskType
	{
		public AlertUserTaskTaskType() {}

		public override BaseTask OnCreateNew()
		{
			return new AlertUserTask();
		}

		protected override string OnGetTreeNodeImage(TreeNodeImage treeNodeImage)
		{
			return "/Brareza/CustomConsole/Images/icnFavorite.gif";
		}

		public override string LargeIconUrl
		{
			get
			{
				return "/Brareza/CustomConsole/Images/icnFavorite.gif";
			}
		}
	}
}
