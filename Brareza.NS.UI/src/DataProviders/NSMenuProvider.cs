using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Collections;
using System.Runtime.InteropServices;
using System.Web;
using System.Web.UI;
using System.Web.Security;
using System.Resources;

using Brareza.WebControls;

using Brareza.Common;
using Brareza.NS;
using Brareza.NS.Exceptions;
using Brareza.NS.Logging;
using Brareza.NS.ItemManagement;
using Brareza.NS.Tree;
using Brareza.NS.Security;
using Brareza.NS.Configuration;
using Brareza.NS.UI;
using Brareza.NS.Utilities;
using ResourceManager = System.Resources.ResourceManager;

namespace Brareza.NS.UI.DataProviders
{
	/// <summary>
	/// Provides a menu collection from menu GUIDs contained in the tree.
	/// </summary>
	[Guid("8e05d937-cc8a-4d37-91d8-ba31bfb34e8b")]
	public class NSMenuProvider:IMenuProvider, IProvider, IScriptProvider
	{

		private BrarezaResourceManager m_resMgr;
		#region intialization constructors

		/// <summary>
		/// The default empty constructor, this is necessary for enumerable plug-ins, 
		/// but will result in a plug-in that dosen't really do mutch 
		/// unless the guid is set during configure.
		/// </summary>
		public NSMenuProvider()
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="NSMenuProvider"/> class.
		/// </summary>
		/// <param name="guid">The GUID of the item for which the menu should be created.</param>
		public NSMenuProvider(Guid guid)
		{
			itemGuid = guid;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="NSMenuProvider"/> class.
		/// </summary>
		/// <param name="guid">The GUID of the item for which the menu should be created.</param>
		/// <param name="args">The context data.</param>
		public NSMenuProvider(Guid guid, Hashtable args)
		{
			itemGuid = guid;
			this.args = args;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="NSMenuProvider"/> class.
		/// </summary>
		/// <param name="args">The context data.</param>
		public NSMenuProvider(Hashtable args)
		{
			this.args = args;
		}

		#endregion

		#region IMenuProvider Members

		/// <summary>
		/// This is the main entry point into most data providers. 
		/// This is used when calling the data provider from the plug-in architecture.
		/// </summary>
		/// <returns>MenuItemControlCollection</returns>
		public virtual MenuItemControlCollection GetMenu()
		{
			if (itemGuid != Guid.Empty)
				return GetMenu(itemGuid.ToString());
			else
				return null;
		}

		#endregion

		#region MenuProvider-specific

		/// <summary>
		/// Gets the menu from the selection of the objects.
		/// </summary>
		/// <param name="ids">The ids.</param>
		/// <returns></returns>
		public virtual MenuItemControlCollection GetMenu(List<string> ids)
		{
			MenuItemControlCollection outMenuItems = new MenuItemControlCollection();

			GuidCollection areaGuid = new GuidCollection();

			if (m_resMgr == null)
				m_resMgr = (BrarezaResourceManager)BrarezaResourceManager.GetResourceManager();

			ContextMenu contextMenu = new Brareza.NS.ItemManagement.ContextMenu(Item.ItemActionsContextMenuGuid, ((ResourceManager)m_resMgr).GetString("ResourceContextMenuGuid"), true);
			if (ids.Count > 1)
			{
				try
				{
					foreach (string _id in ids)
						areaGuid.Add(new Guid(_id));

					Item.BuildContextMenuForItemActions(areaGuid, contextMenu);
				}
				catch (Exception ex)
				{
					EventLog.ReportException("Error reading item guid for context menu", ex);
				}
			}
			else
			{
				MenuItemControlCollection _tempCollection = GetMenu(ids[0]);

				if (_tempCollection != null)
				{
					foreach (MenuItemControl _menuItem in _tempCollection)
					{
						outMenuItems.Add(_menuItem);
					}
				}

				return outMenuItems;
			}

			return ConvertMenu(contextMenu);
		}

		/// <summary>
		/// Gets the context menu.
		/// </summary>
		/// <param name="item">Item for which the menu is a component.</param>
		/// <param name="args">Context information for the item.</param>
		/// <returns>Context Menu for the Item</returns>
		public virtual ContextMenu GetContextMenuForItem(IItemPresentation item, Hashtable args)
		{
			return item.GetCurrentContextMenu(args);
		}

		/// <summary>
		/// This method returns a viable menu for passing off to the UI control for rendering.
		/// </summary>
		/// <param name="id">A GUID string with which the menu should be created.</param>
		/// <returns></returns>
		public virtual MenuItemControlCollection GetMenu(string id)
		{
			try
			{
				// We need a GUID
				Guid treeMenuGuid;
				if (!ProviderHelpers.TryParseGuid(id, out treeMenuGuid))
					throw new ArgumentException("The ID is not in the correct format for this data provider. A GUID was expected.", "id");

				// Construct the Tree and Item GUID
				Guid treeGuid = ItemTreeBuilder.GetTreeGuidForItem(treeMenuGuid);
				Guid itemGuid = treeMenuGuid;

				// Add tree and item GUIDs to the args
				Hashtable builderArgs = new Hashtable();
				builderArgs.Add("ItemGuid", itemGuid);
				builderArgs.Add("TreeGuid", treeGuid);

				// Add other args
				if (args != null)
				{
					foreach (object key in args.Keys)
					{
						string keyString = key.ToString();
						if (keyString != "ItemGuid" && keyString != "TreeGuid")
							builderArgs.Add(key, args[key]);
					}
				}

				ContextMenu contextMenu = null;

				// First, try to do this as an item
				IItemPresentation item = Item.GetItem<IItemPresentation>(itemGuid);
				if (item != null)
				{
					contextMenu = GetContextMenuForItem(item, builderArgs);
				}
				else // Do this as a node
				{
					// Get Tree Name
					TreeBuilder tree = TreeBuilder.GetBuilder(treeGuid, builderArgs);
					if (tree == null)
					{
						return GetEmptyMenu();
					}

					contextMenu = tree.GetNodeContextMenu(itemGuid);
				}

				//Remove ShortCutContextMenuItem from the Actions menu 
				ContextMenu parentMenu = FindParentMenuForItem(contextMenu, Item.ItemNewMenuContextMenuGuid);

				if (parentMenu != null)
				{
					parentMenu.Items.Remove(Item.ItemShortCutContextMenuGuid);
				}
				else
				{
					parentMenu = FindParentMenuForItem(contextMenu, PresentationFolder.PresentationFolderShortCutContextMenuGuid);
					if (parentMenu != null)
						parentMenu.Items.Remove(PresentationFolder.PresentationFolderShortCutContextMenuGuid);
				}

				return ConvertMenu(contextMenu);
			}
			catch (Exception ex)
			{
				EventLog.ReportException(String.Format(@"Error in getting the menu for the item with id '{0}'.", id), ex);
				throw;
			}
		}

		/// <summary>
		/// Converts between an Brareza.NS.ItemManagement.ContextMenu item
		/// and a Brareza.WebControls.MenuItemControlCollection item, which
		/// can be easily bound to a DataGrid.
		/// </summary>
		public static MenuItemControlCollection ConvertMenu(ContextMenu menu)
		{
			MenuItemControlCollection outMenu = new MenuItemControlCollection();

			if (menu == null)
				return outMenu;

			menu.PurgeUnwantedMenuItems();

			for (int i = 0; i < menu.Items.Count; i++)
			{
				MenuItemControl menuItem = null;

				if (menu.Items[i] is ContextMenuItem)
				{
					ContextMenuItem cmenuItem = (ContextMenuItem)menu.Items[i];
					menuItem = new MenuItemControl();

					if (cmenuItem.Guid.ToString() == "4e08d61d-cf62-4081-99fa-8f54ca28e8bd" ||
						cmenuItem.Guid.ToString() == "91038094-97f0-43e7-a817-7eb906311945") // Do not show Info.
					{
						menu.Items.RemoveAt(i);
						i--;
						continue;
					}

					//this was done because as this code is being converted to call to setFolder when node is Ext.Nav, we don't want it to be called. 
					else if (cmenuItem.Target == ContextMenuItemTarget.NavigationPane)
					{
						menuItem.LookID = "BreakItemLook";
						outMenu.Add(menuItem);
						continue;
					}

					menuItem.LookID = "DefaultItemLook";

					menuItem.Value = cmenuItem.Guid.ToString();
					menuItem.Text = cmenuItem.LocalisedName;
					menuItem.LeftIconUrl = getIconUrl(cmenuItem.Guid.ToString(), menu.Items[i].Data, false);
					menuItem.LeftIconHoverUrl = getIconUrl(cmenuItem.Guid.ToString(), menu.Items[i].Data, true);
					menuItem.ClientSideOnClick =
						string.Format(@"ContextMenuCtrl_MenuClickWithArgs('{0}', '{1}', '{2}', '{3}', '{4}', '{5}')",
							cmenuItem.Guid.ToString(),
							Escaping.Escape(cmenuItem.Data, EscapeFor.JavaScriptStringWithIndividualCharacters),
							((int)cmenuItem.Target).ToString(),
							Escaping.Escape(cmenuItem.TargetName == string.Empty ? "rightPane" : cmenuItem.TargetName, EscapeFor.JavaScriptStringWithIndividualCharacters),
							"managementTree",
							Escaping.Escape(cmenuItem.PostData ?? string.Empty, EscapeFor.JavaScriptStringWithIndividualCharacters));
				}
				else if (menu.Items[i] is ContextMenu)
				{
					ContextMenu submenu = (ContextMenu)menu.Items[i];
					MenuItemControl submenuItem = new MenuItemControl();
					submenuItem.LookID = "SubMenuItemLook";
					submenuItem.Text = submenu.LocalisedName;
					submenuItem.RightIconUrl = "/Brareza/Console/images/arrow_right.gif";

					MenuItemControlCollection submenuItemCollection = new MenuItemControlCollection();
					submenuItemCollection = ConvertMenu(submenu);
					// map the container MenuItemControl Collection to the embedded MenuItemControl Collection (submenuItemCollection)
					foreach (MenuItemControl embeddedMenuItem in submenuItemCollection)
					{
						submenuItem.MenuItems.Add(embeddedMenuItem);
					}
					outMenu.Add(submenuItem);
				}
				if (menuItem != null)
					outMenu.Add(menuItem);
			}
			return outMenu;
		}

		private static string getIconUrl(string idString, string data, bool hover)
		{

			if (idString == String.Empty || idString == null || data == null)
				return String.Empty;

			Guid guidId = new Guid(idString);

			if (guidId.Equals(Item.ItemOpenContextMenuGuid) || guidId.Equals(Folder.FolderOpenContextMenuGuid))
			{
				if (!hover)
					return "awc.axd?Directory=MenuControl&Resource=icon_normal.gif";
				else
					return "awc.axd?Directory=MenuControl&Resource=icon_normal_over.gif";
			}
			else if (guidId.Equals(Item.ItemOpenInNewWindowContextMenuGuid) || guidId.Equals(Folder.FolderOpenInNewWindowContextMenuGuid))
			{
				if (!hover)
					return "awc.axd?Directory=MenuControl&Resource=icon_webLayout.gif";
				else
					return "awc.axd?Directory=MenuControl&Resource=icon_webLayout_over.gif";
			}
			else if (guidId.Equals(Item.ItemDeleteContextMenuGuid) || guidId.Equals(Folder.FolderDeleteContextMenuGuid))
			{
				if (!hover)
					return "awc.axd?Directory=MenuControl&Resource=icon_delete.gif";
				else
					return "awc.axd?Directory=MenuControl&Resource=icon_delete_over.gif";
			}
			else if (guidId.Equals(Item.ItemViewAsXMLContextMenuGuid))
			{
				if (!hover)
					return "awc.axd?Directory=MenuControl&Resource=icon_saveAsWebPage.gif";
				else
					return "awc.axd?Directory=MenuControl&Resource=icon_saveAsWebPage_over.gif";
			}
			else if (guidId.Equals(Item.ItemExportContextMenuGuid) || guidId.Equals(Folder.FolderExportContextMenuGuid))
			{
				if (!hover)
					return "awc.axd?Directory=MenuControl&Resource=icon_save.gif";
				else
					return "awc.axd?Directory=MenuControl&Resource=icon_save_over.gif";
			}
			else if (guidId.Equals(Item.ItemCloneContextMenuGuid))
			{
				if (!hover)
					return "awc.axd?Directory=MenuControl&Resource=icon_copy.gif";
				else
					return "awc.axd?Directory=MenuControl&Resource=icon_copy_over.gif";
			}
			else if (guidId.Equals(Folder.FolderImportContextMenuGuid))
				return "awc.axd?Directory=MenuControl&Resource=icn20Import.gif";

			else if (guidId.Equals(Item.ItemPropertiesContextMenuGuid) || guidId.Equals(Folder.FolderPropertiesContextMenuGuid)
				|| data.ToLower().IndexOf("view=properties") > -1)

				return "awc.axd?Directory=MenuControl&Resource=icn20Properties.gif";

			else if (guidId.Equals(Guids.SetRootFolderContextMenuGuid))
			{
				if (!hover)
					return "awc.axd?Directory=MenuControl&Resource=icon_documentMap.gif";
				else
					return "awc.axd?Directory=MenuControl&Resource=icon_documentMap_over.gif";
			}

			else if (guidId.Equals(typeof(Brareza.NS.StandardItems.Query.Report).GUID))
				return "awc.axd?Directory=MenuControl&Resource=icn20Report.gif";

			else if (data.ToLower().IndexOf("newfolder.aspx") > -1)
				return "awc.axd?Directory=MenuControl&Resource=icnFolder.gif";

			else if (guidId.Equals(Brareza.NS.StandardItems.Query.Report.ReportRunContextMenuGuid))
			{
				if (!hover)
					return "awc.axd?Directory=MenuControl&Resource=icon_autoFormat.gif";
				else
					return "awc.axd?Directory=MenuControl&Resource=icon_autoFormat_over.gif";
			}

			else if (guidId.Equals(Guids.AddFavoriteItemAction))
				return "awc.axd?Directory=MenuControl&Resource=icnFavorites.gif";

			else if (guidId.Equals(Guids.FolderViewItem))
				return "awc.axd?Directory=MenuControl&Resource=icnFolderView.gif";

			else if (guidId.Equals(Guids.CustomViewFolder))
				return "awc.axd?Directory=MenuControl&Resource=icnCustomView.gif";

			else if (guidId.Equals(Guids.UrlItem))
				return "awc.axd?Directory=MenuControl&Resource=icnLink.gif";

			else if (guidId.Equals(Guids.WebPart))
				return "awc.axd?Directory=MenuControl&Resource=icnWebPart.gif";

			else if (guidId.Equals(Guids.PortalItem))
				return "awc.axd?Directory=MenuControl&Resource=icnPortal.gif";

			else if (guidId.Equals(Guids.ItemLink))
			{
				if (!hover)
					return "awc.axd?Directory=MenuControl&Resource=icon_exchangeFolder.gif";
				else
					return "awc.axd?Directory=MenuControl&Resource=icon_exchangeFolder_over.gif";
			}

			IItem item = Item.GetItem(guidId);

			if (item is ItemAction)
			{
				ItemAction action = item as ItemAction;
				return action.ActionImageUrl;
			}
			else if (item is IItemPresentation)
			{
				IItemPresentation itemPresentation = item as IItemPresentation;
				return itemPresentation.GetTreeNodeImage(TreeNodeImage.Default);
			}

			return "awc.axd?Directory=MenuControl&Resource=empty.gif"; ;
		}

		private ContextMenu FindParentMenuForItem(ContextMenu menu, Guid guid)
		{
			foreach (IContextMenuBase item in menu.Items)
			{
				if (item.Guid.Equals(guid))
					return menu;
				else if (item is ContextMenu)
				{
					ContextMenu result = FindParentMenuForItem(item as ContextMenu, guid);
					if (result != null)
					{
						return result;
					}
				}
			}

			return null;
		}

		internal static MenuItemControlCollection GetEmptyMenu()
		{
			MenuItemControlCollection newMenu = new MenuItemControlCollection();
			MenuItemControl menu1 = new MenuItemControl();
			menu1.Text = "No menu";
			newMenu.Add(menu1);
			return newMenu;
		}

		/// <summary>
		/// Gets the script.
		/// </summary>
		/// <value>The script.</value>
		public virtual string Script
		{
			get
			{
				StringBuilder constructedString = new StringBuilder();
				m_rm = (BrarezaResourceManager)BrarezaResourceManager.GetResourceManager();

				string scriptVarsBlock = ((ResourceManager)m_rm).GetString("ScriptVarsBlock_nonlocalized");

				string scriptBlock = ((ResourceManager)m_rm).GetString("ScriptBlock_nonLocalized");


				if ((scriptVarsBlock == null) || (scriptVarsBlock.Length == 0))
					throw new InvalidOperationException("ScriptVarsBlock resource not found");

				constructedString.Append(scriptVarsBlock);

				if ((scriptBlock == null) || (scriptBlock.Length == 0))
					throw new InvalidOperationException("ContextMenuScriptBlock resource not found");

				constructedString.Append(FormatScriptBlock(scriptBlock));

				return constructedString.ToString();
			}
		}

		string serviceAddress = string.Empty;

		/// <summary>
		/// Formats the script block.
		/// </summary>
		/// <param name="scriptBlock">The script block.</param>
		/// <returns></returns>
		string FormatScriptBlock(string scriptBlock)
		{
			useBrarezaMenu = UseBrarezaMenu;
			serviceAddress = (UIUtilities.UseLocalWebServices() ? (System.Web.HttpContext.Current.Request.ApplicationPath.TrimEnd('/') + "/") : (@"/Brareza/NS/"));
			scriptBlock = string.Format(scriptBlock,
					"",
					"",
					"",
					"",
					"",
					"",
					("content".Equals(Target.ToLower()) ? Escaping.Escape(System.Web.HttpContext.Current.Request.QueryString["ContentFrame"] ?? string.Empty, EscapeFor.JavaScriptStringWithIndividualCharacters) : Target),
					((ResourceManager)m_rm).GetString("ErrorRefreshMsg"),
					CodeBasePath,
					"",
					"",
					"",
					"",
					"",
					"",
					Convert.ToInt32(ContextMenuItemTarget.SelectedWindow),
					Convert.ToInt32(ContextMenuItemTarget.NewWindow),
					Convert.ToInt32(ContextMenuItemTarget.SameFrame),
					Convert.ToInt32(ContextMenuItemTarget.CurrentWindow),
					Convert.ToInt32(ContextMenuItemTarget.Server),
					Convert.ToInt32(ContextMenuItemTarget.HelpFrame),
					(useBrarezaMenu ? this.brarezaMenuCtrl : this.mcsiMenuCtrl),
					(useBrarezaMenu ? this.brarezaMenuCab : this.msciMenuCab),
					"false",
					"false",
					((ResourceManager)m_rm).GetString("ErrorUrlMaxLengthExceeded"),
					Convert.ToInt32(ContextMenuItemTarget.PublicWebsite),
					serviceAddress,
					Convert.ToInt32(ContextMenuItemTarget.PostToServer),
					Convert.ToInt32(ContextMenuItemTarget.PostToSameFrame));

			return scriptBlock;
		}

		/// <summary>
		/// Sets or gets the codebase path used to build the folder path for MCSI Cab's.
		/// </summary>
		/// <value>The code base path.</value>
		public virtual string CodeBasePath
		{
			get
			{
				if ((m_strCodeBasePath != null) && (m_strCodeBasePath.Length > 0))
					return m_strCodeBasePath;
				else
					return "/Brareza/NS/NSCap/Bin/Win32/X86";
			}

			set
			{
				m_strCodeBasePath = value;
			}
		}

		/// <summary>
		/// Gets or sets the target.
		/// </summary>
		/// <value>The target.</value>
		public virtual string Target
		{
			get
			{
				return target;
			}
			set
			{
				target = value;
			}
		}

		/// <summary>
		/// Gets whether the brarezamenu is set to use from Configuration.Core.Settings.
		/// </summary>
		/// <value>bool</value>
		public virtual bool UseBrarezaMenu
		{
			get
			{
				object val = Core.Settings["UseBrarezaMenu"];
				if (val == null)
					return false;
				try
				{
					return Convert.ToInt32(val) != 0;
				}
				catch (FormatException e)
				{
					throw new BrireRenException("Setting 'UseBrarezaMenu' is not a valid integer", e);
				}
			}
		}
		
		#endregion

		#region Variables
		private Hashtable args;
		private string m_strCodeBasePath;
		private bool useBrarezaMenu;
		private BrarezaResourceManager m_rm;
		private Guid itemGuid = new Guid();

		private string target = "content";
		private Guid mcsiMenuCtrl = new Guid("275E2FE0-7486-11D0-89D6-00A0C90C9B67");
		private Guid brarezaMenuCtrl = new Guid("34624791-BF9F-40FD-858A-1AD31F5AA9C3");
		private string msciMenuCab = "mcsimenu.cab#version=1,0,0,47";
		private string brarezaMenuCab = "BrarezaNSConsole.cab#version=6,0,2,0";

		#endregion
	}
}
