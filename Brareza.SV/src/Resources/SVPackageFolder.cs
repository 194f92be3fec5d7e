/*
 * Represents a package folder whose new-item submenu offers the resource types the folder may
 * create. The creatable type list is filled from creatableResourceType nodes in the item XML and,
 * on load, extended with the parent folder's list when the parent is also an SVPackageFolder. When
 * the context menu is built, each listed type that is not already in the presentation folder
 * submenu gets a create entry, and the package type is withheld from users lacking the
 * create-package privilege.
 */
using System;
using System.Collections;

using System.Runtime.InteropServices;
using System.Web.UI;
using System.Xml;
using Brareza.NS.StandardItems;
using Brareza.NS.StandardItems.SoftwareDelivery;
using Brareza.NS.ItemManagement;
using Brareza.NS.ResourceManagement;
using Brareza.NS.Security;
using Brareza.NS.UI;
using Brareza.NS.ContextManagement;
using Brareza.NS.Utilities;


using Brareza.Resource;


using Brareza.SV.Constants;
using Brareza.SV.Tasks;
using Brareza.SV.Utilities;
using Brareza.Common;
using Brareza.NS.Logging;

namespace Brareza.SV.Resources
{
	/// <summary>
	/// Represents a package folder.
	/// This item will show up in the tree.
	/// </summary>
	[GuidAttribute("28F5A881-AA13-4890-889D-40E623D1E657")]
	[Serializable()]
	public class SVPackageFolder : ResourceFolder , IItemPresentation, IItem
	{
		#region Fields
		protected GuidCollectionUnique m_collCreatableResourceTypes = new GuidCollectionUnique();
		#endregion
		#region Constructor
		public SVPackageFolder() 
		{

		}
		#endregion

		protected override void OnGetCurrentContextMenu(Hashtable args, Brareza.NS.ItemManagement.ContextMenu contextMenu) 
		{
			string consoleGuid = (string)args["ConsoleGuid"];
			// As in SVPackage, only a console Guid equal to Guid.Empty's string form clears the
			// menu.
			if (consoleGuid != Guid.Empty.ToString())
			{
				base.OnGetCurrentContextMenu(args, (ContextMenu)contextMenu);

				ContextMenu parentMenu = contextMenu.FindMenu(PresentationFolder.PresentationFolderContextMenuGuid);
				if (parentMenu != null) 
				{
					try 
					{
						PrivilegeCollection userPrivileges = PrivilegePermission.GetEffectivePrivileges();
						// The package entry is removed even if the base menu added it, and the
						// loop below skips the package type for the same users, so it is not
						// re-added.
						if (!userPrivileges.Contains(Guids.guidCreatePackagePrivilege)) parentMenu.Items.Remove(Guids.resouceTypeItemSVPackage);
						foreach (Guid resourceTypeGuid in m_collCreatableResourceTypes) 
						{
							if (resourceTypeGuid == Guids.resouceTypeItemSVPackage && !userPrivileges.Contains(Guids.guidCreatePackagePrivilege)) continue;
							if (parentMenu != null) 
							{
								ContextMenu tempParentMenu = parentMenu;
								// Types that Find already locates are left alone, so entries are
								// not duplicated.
								if (parentMenu.Find(resourceTypeGuid, ref tempParentMenu) == null) 
								{
									ResourceTypeItem resourceTypeItem = Item.GetItem(resourceTypeGuid) as ResourceTypeItem;
									// The create URL comes from a fresh instance of the type's
									// resource class, asked for its create view with the type and
									// this folder's Guid; for SVPackage this yields a create-view
									// address carrying folderGuid.
									ResourceItem resourceItem = Item.CreateInstance(resourceTypeItem.ResourceTypeClassGuid) as ResourceItem;

									Hashtable itemUrlArgs = new Hashtable();
									itemUrlArgs.Add(ResourceViews.ViewType, ResourceViews.ViewType_Create );
									itemUrlArgs.Add("resourceType", resourceTypeGuid.ToString());
									itemUrlArgs.Add("folderGuid", Guid.ToString()); 
									string itemUrl = resourceItem.GetUrl(itemUrlArgs);
						
									ResourceManagerEx resourceMangerEx = new ResourceManagerEx( typeof(ResourceItem) );
									// NewResource is a format string that takes the resource
									// type's name; ResourceManagerEx falls back to GlobalResources
									// when ResourceItem's own set lacks it.
									String nameTemplateString = resourceMangerEx.GetString("NewResource");   
									parentMenu.Items.Add(new ContextMenuItem(resourceTypeGuid, string.Format(nameTemplateString, resourceTypeItem.Name), itemUrl, ContextMenuItemTarget.ContentArea, true));
								}
							}
						}
					}
					catch (Exception ex) 
					{
						// Any exception stops the loop and is discarded, leaving the menu as built
						// so far.
						ex.Message.ToString();
					}
				}
			}
			else
			{
				contextMenu.Items.Clear();
			}
		}

		protected override void OnLoad()
		{
			base.OnLoad ();

			IItem parentItem = Item.GetItem (ParentFolderGuid);

			if (parentItem is SVPackageFolder)
			{
				SVPackageFolder parentSVFolder = parentItem as SVPackageFolder;
				// Creatable types are copied from the parent folder, so a subfolder offers the
				// parent's types in addition to its own.
				foreach (Guid g in parentSVFolder.m_collCreatableResourceTypes)
				{
					m_collCreatableResourceTypes.Add (g);
				}
			}
		}

		protected override void OnFromXml(XmlNode itemNode)
		{
			base.OnFromXml (itemNode);
			XmlNodeList creatablesResourceTypesNodeList = itemNode.SelectNodes ("creatableResourceTypes/creatableResourceType");

			foreach (XmlNode creatableTypeNode in creatablesResourceTypesNodeList)
			{
				// Each node is read on its own; a missing or malformed guid attribute is logged
				// and that node is skipped, while the rest still load.
				try
				{
					m_collCreatableResourceTypes.Add (new Guid (creatableTypeNode.Attributes ["guid"].InnerText));
				}
				catch (Exception ex)
				{
					EventLog.ReportException ("Exception in OnFromXml of SVPackageFolder Class", ex);
				}
			}
		}
	}
}
