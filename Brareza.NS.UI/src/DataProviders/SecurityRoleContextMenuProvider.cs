using Brareza.WebControls;
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Collections;
using Brareza.NS.UI.Security;
using Brareza.NS.ItemManagement;

namespace Brareza.NS.UI.DataProviders
{
	/// <summary>
	/// IMenuProvider for displaying a context menu for a security role
	/// </summary>
	[Guid("371C5165-5F5A-4534-A03C-A2CCDF3C1D33")]
	public class SecurityRoleContextMenuProvider : IMenuProvider, IProvider
	{
		#region Private Variables
		/// <summary>
		/// When set, the Open entry of the menu gets the role's URL as its value and click action.
		/// </summary>
		private bool m_updateOpen;
		private Guid m_roleGuid = Guid.Empty;
		private Guid m_treeGuid = Guid.Empty;
		private string m_open = string.Empty;
		#endregion

		#region Public Properties

		/// <summary>
		/// Provide the guid of the trustee (user or role) to display a context menu for
		/// </summary>
		/// <param name="roleGuid"></param>
		/// <param name="treeGuid">Security tree guid to use for this context menu</param>
		public SecurityRoleContextMenuProvider(Guid roleGuid, Guid treeGuid)
		{
			// The role Guid is only used by the parameterless GetMenu; the other overloads take
			// their own id.
			m_roleGuid = roleGuid;
			m_treeGuid = treeGuid;
		}
		/// <summary>
		/// Create and empty context menu provider
		/// </summary>
		/// <param name="treeGuid">Security tree guid to use for this context menu</param>
		public SecurityRoleContextMenuProvider(Guid treeGuid)
		{
			// With no role Guid, GetMenu() returns null, so callers must pass an id to the other
			// overloads.
			m_treeGuid = treeGuid;
		}


		/// <summary>
		/// Update the Open context menu item to have the correct parameters
		/// </summary>
		public bool UpdateMenuOpen
		{
			get
			{
				return m_updateOpen;
			}
			set
			{
				m_updateOpen = value;
			}
		}

		/// <summary>
		/// Text displayed for the Open context menu item
		/// </summary>
		public string OpenText
		{
			get
			{
				return m_open;
			}
			set
			{
				m_open = value;
			}
		}
		#endregion

		#region IMenuProvider Members
		/// <summary>
		/// Get a context menu for the guids passed in here.
		/// Note, only the first Guid will be processed
		/// </summary>
		/// <param name="ids">List of guids to provide context menu for, only the first entry is used</param>
		/// <returns>MenuItemController Collection of items to display in the context menu</returns>
		public virtual MenuItemControlCollection GetMenu(List<string> ids)
		{
			MenuItemControlCollection returnValue = new MenuItemControlCollection();
			if ((ids != null) && (ids.Count > 0))
			{
				// Only the first id is used; a null or empty list gives an empty collection.
				string id = ids[0];
				returnValue = GetMenu(id);
			}
			return returnValue;
		}

		/// <summary>
		/// Get a context menu for the guid passed in here.
		/// </summary>
		/// <param name="id">Guid to provide context menu for</param>
		/// <returns>MenuItemController Collection of items to display in the context menu</returns>
		public virtual MenuItemControlCollection GetMenu(string id)
		{
			MenuItemControlCollection returnValue = new MenuItemControlCollection();

			Guid trusteeGuid = Guid.Empty;

			// An id that is not a Guid is logged and gives an empty menu rather than an exception.
			try { trusteeGuid = new Guid(id); }
			catch { Logging.EventLog.ReportError(string.Format("SecurityRoleContextMenuProvider called to construct a context menu for an unknown role '{0}'", id)); return returnValue; }

			// The tree builder gets the tree and console Guids through this context table.
			Hashtable context = new Hashtable();
			context.Add("TreeGuid", m_treeGuid);
			context.Add("ConsoleGuid", Guids.ConsoleGuid);

			RoleTreeBuilder roleTreeBuilder = new RoleTreeBuilder(m_treeGuid, context);

			ContextMenu brarezaContextMenu = roleTreeBuilder.GetNodeContextMenu(trusteeGuid);

			returnValue = NSMenuProvider.ConvertMenu(brarezaContextMenu);

			// Nothing is rewritten unless UpdateMenuOpen is set and OpenText is non-empty.
			if ((m_updateOpen) && (!string.IsNullOrEmpty(m_open)))
			{
				//
				// Need to update the Open command and we know the text to find
				//
				foreach (MenuItemControl controller in returnValue)
				{
					// The Open entry is found by its text, compared without regard to case; only
					// the first match is changed.
					if (string.Compare(controller.Text, m_open, true) == 0)
					{
						controller.Value = roleTreeBuilder.GetNodeUrl(trusteeGuid);
						// The click goes straight to the node URL held in Value.
						controller.ClientSideOnClick = "window.navigate('" + controller.Value + "');";
						break;
					}
				}
			}
			return returnValue;
		}

		/// <summary>
		/// Get a context menu for the guid passed into the constructor, if that guid is Guid.Empty then this
		/// will return null
		/// </summary>
		/// <returns></returns>
		public virtual MenuItemControlCollection GetMenu()
		{
			if (m_roleGuid == Guid.Empty) return null;

			return GetMenu(m_roleGuid.ToString());
		}
		#endregion
	}
}
