/*
 * Task type for server jobs. Creating a new item of this type yields a ServerJob, and the type
 * supplies fixed image paths for its large icon and its tree node.
 */
using System;
using System.Runtime.InteropServices;

using Brareza.NS.ItemManagement;
using Brareza.NS.Utilities;

namespace Brareza.TaskManagement.Jobs
{
	/// <summary>
	/// Task type for server side jobs.  This taskType has no properties.
	/// </summary>
	[ Guid( "9e8019d0-b65e-45d4-8659-ce9cf4d3953b" )]
	public class ServerJobTaskType : TaskManagement.TaskTypes.BaseServerTaskType, IServerJobTaskType, IBaseJobTaskType, TaskManagement.UI.IExcludeCreateNew, TaskManagement.TaskTypes.IBaseServerTaskType
    {
		#region public members

		/// <summary>
		/// Hides the base member through `new static`, so the result depends on the declared type
		/// used to read it. Each read builds a fresh NSItemGuid from the fixed string.
		/// </summary>
		public new static Common.NSItemGuid TaskTypeItemGuid { get { return new Common.NSItemGuid( "cede6a85-5625-460f-bb85-2c98db78804d" ); } }

        #endregion

        #region BaseTaskType members
        public override BaseTask OnCreateNew()
		{
			return new ServerJob();
		}
		
		public override string LargeIconUrl
		{
			get
			{
				return "/Brareza/TaskManagement/images/serverjob32.gif";
			}
		}

        #endregion

        #region BaseTreeItem overrides
        protected override string OnGetTreeNodeImage( TreeNodeImage treeNodeImage )
		{
			return "/Brareza/TaskManagement/images/serverjob.gif";
		}
		#endregion

		#region private members
		/// <summary>
		/// Resource manager bound to this type, created once by the static initializer.
		/// </summary>
		static readonly BrarezaResourceManager _rm = BrarezaResourceManager.GetResourceManager( typeof( ServerJobTaskType ) );

		#endregion
	}
}
