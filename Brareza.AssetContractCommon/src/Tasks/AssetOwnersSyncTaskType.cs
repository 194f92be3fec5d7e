/*
 * Server task type for asset owner synchronization. It hands out new AssetOwnersSyncTask instances
 * and supplies the icons shown for the type in the tree and in the large view.
 */
using System;
using System.Data.SqlClient;
using System.Runtime.InteropServices;
using System.Security.Principal;
using System.Web.UI;
using Brareza.NS;
using Brareza.NS.Logging;
using Brareza.Database;
using Brareza.Reporting;
using Brareza.Resource.StandardResources;
using Brareza.TaskManagement;
using Brareza.TaskManagement.Common;
using Brareza.TaskManagement.TaskTypes;
using Brareza.NS.ItemManagement;

namespace Brareza.AssetContractCommon.Tasks
{
	[Guid("be993087-bf30-42c1-979f-2534b2507a1f")]
	public class AssetOwnersSyncTaskType : BaseServerTaskType, IItemPresentation
	{
		public AssetOwnersSyncTaskType()
		{
		}

		/// <summary>
		/// Each call returns a fresh task, so tasks share no state through this type.
		/// </summary>
		public override BaseTask OnCreateNew()
		{
			return new AssetOwnersSyncTask();
		}

		protected override string OnGetTreeNodeImage(TreeNodeImage treeNodeImage)
		{
			return "/Brareza/TaskManagement/TaskServerTasks/Images/email.gif";
		}
		public override string LargeIconUrl
		{
			get
			{
				return "/Brareza/TaskManagement/TaskServerTasks/Images/email32.gif";
			}
		}
	}
}
