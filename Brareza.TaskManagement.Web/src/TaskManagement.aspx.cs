/*
 * Loads the main task management page. On load it fills three labels from resource strings and
 * hides the create-task row unless the current user's effective privileges include one fixed
 * privilege guid. The page also turns on automatic reload when the session times out.
 */
using System;

namespace Brareza.TaskManagement.Web
{
	[System.Runtime.InteropServices.Guid("b9e813a0-6d2a-48e9-a98b-4e175ba2d8fd")]
	public class TaskManagement : Brareza.TaskManagement.UI.BrarezaPageInstanceCachePage
	{
		static protected NS.Utilities.BrarezaResourceManager m_rm = new NS.Utilities.BrarezaResourceManager(typeof(TaskManagement));
		protected System.Web.UI.WebControls.Label m_usingdescription;
		protected System.Web.UI.WebControls.Label m_usinginstall;
		protected System.Web.UI.WebControls.Label m_using;
		protected System.Web.UI.HtmlControls.HtmlTableRow m_trCreateTask;

		protected override bool AutoReloadOnSessionTimeout
		{
			get{return true;}
		}

		/// <summary>
		/// Walks the effective privileges and stops at the first match. An empty collection gives
		/// false, which hides the create-task row.
		/// </summary>
		private bool HasCreatePermission
		{
			get
			{
				bool retValue = false;
				System.Guid permissionGuid = new System.Guid("48953b96-1022-4839-8c82-0634357750fd");

				NS.Security.PrivilegeCollection effPrivileges = NS.Security.SecurityContextManager.GetEffectivePrivileges();
				foreach (NS.Security.Privilege privilege in effPrivileges)
					if (privilege.Identifier == permissionGuid)
					{
						retValue = true;
						break;
					}

				return retValue;
			}
		}

		public TaskManagement()
		{
		}

		/// <summary>
		/// base.OnLoad runs first, and then the labels are filled and the row is shown or hidden.
		/// </summary>
		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad (e);
			this.m_using.Text = m_rm.GetString("m_pageStrings.ls.using");
			this.m_usingdescription.Text = m_rm.GetString("m_pageStrings.ls.usingdescription");
			this.m_usinginstall.Text = m_rm.GetString("m_pageStrings.ls.usinginstall");

			if (this.HasCreatePermission == false)
				this.m_trCreateTask.Visible = false;
		}
	}
}
