/*
 * Defines a resource folder that is hidden in the UI and skipped on restore. It leaves the
 * inherited XML form unchanged. It also adds a Folder entry to the inherited New submenu, which
 * opens the new-folder page for a software product folder under this folder.
 */
using System;
using System.Collections;
using System.Xml;
using Brareza.NS.ItemManagement;
using Brareza.NS.Logging;

using Brareza.Resource;
using Brareza.SoftwareManagement.Constants;
using Brareza.NS.Exceptions;

namespace Brareza.SoftwareManagement.Folders
{
	///<summary>
	///</summary>
	[System.Runtime.InteropServices.Guid("46c60fb1-9aab-41c7-83aa-f46a0ddc64df")]
	public class SoftwareManagementFolder : Brareza.Resource.ResourceFolder, IItemPresentation {
		
		#region Constructors

		public SoftwareManagementFolder()
		{

		}	//End Constructor - SoftwareManagementFolder()
		#endregion Constructors  

		#region Events

		protected override void OnLoad() {
			base.OnLoad();
			// This is an assignment, not an addition, so any attribute flags set earlier are
			// replaced by exactly these two.
			ItemAttributes = ItemAttributes.HideFromUI | ItemAttributes.SkipRestore;
		}//End Event - OnLoad()
		#endregion //Events

		#region Overidden Methods

		protected override void OnFromXml(XmlNode itemNode)
		{
			base.OnFromXml(itemNode);
		}//End Method - OnFromXml(XmlNode itemNode)


		protected override void OnToXml(XmlTextWriter xmlBuilder)
		{
			base.OnToXml(xmlBuilder);
		}//End Method - OnToXml(XmlTextWriter xmlBuilder)


		protected override void OnGetCurrentContextMenu(Hashtable args, ContextMenu contextMenu)
		{
			base.OnGetCurrentContextMenu (args,contextMenu);

			ContextMenu newMenu = contextMenu.FindMenu(Item.ItemNewMenuContextMenuGuid);

			// If the base menu has no New submenu, nothing is added. The URL passes this folder's
			// Guid as the parent, the TreeGuid taken from args, and the software product folder
			// class GUID.
			if (newMenu != null)
				newMenu.Items.Add(new ContextMenuItem(
					this.GetType().GUID,
					"Folder",
					string.Format("/Brareza/NS/Admin/Menu Items/NewFolder.aspx?ParentGuid={0}&TreeGuid={1}&FolderClassGuid={2}",
					this.Guid,
					args["TreeGuid"],
					Constants.Folders.SoftwareProductFolderClass),
					ContextMenuItemTarget.ContentArea,
					true));
		}//End Method - OnGetCurrentContextMenu(Hashtable args,ContextMenu contextMenu)

		#endregion //Overidden Methods
	}//End Class - SoftwareManagementFolder : ResourceFolder
}//End Namespace - Brareza.SoftwareManagement.Folders
