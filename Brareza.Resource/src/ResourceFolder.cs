using System;
using System.Collections.Generic;
using System.Collections;
using System.Runtime.InteropServices;
using Brareza.Common.Collections.Generic;
using Brareza.NS;
using Brareza.NS.ContextManagement;
using Brareza.NS.Exceptions;
using Brareza.NS.Logging;
using Brareza.NS.Presentation;
using Brareza.NS.Security;
using Brareza.NS.ItemManagement;
using Brareza.NS.Utilities;
using Brareza.Resource;
using Brareza.Resource.Constants;
using Brareza.Resource.Utilities;
using Brareza.Resource.DataAccessLayer;
using System.Xml;

namespace Brareza.Resource {
	/// <summary>
	/// ResourceFolder that lives under the Resource product tree.
	/// </summary>

	[Guid("1A162940-DB52-4635-91EA-EAE044DA405F")]
	[Serializable]
	public class ResourceFolder : PresentationFolder {
		//--------------- private variables

		private ItemPresentationData m_presentationData		= new ItemPresentationData();
		/// <summary>
		/// Set and list are kept in step: the set rejects duplicate GUIDs, the list keeps the
		/// configured menu order.
		/// </summary>
		private Set<Guid> m_creatableResourceTypesKnown		= new Set<Guid>();
		private List<Guid> m_creatableResourceTypes			= new List<Guid>();

		[NonSerialized]private BrarezaResourceManager m_resMgr = null;
		
		//--------------- constructors
        /// <summary>
        /// Constructor for the ResourceFolder class.
        /// </summary>
        public ResourceFolder()
        {
        }

		#region Overrides of Item

		/// <summary>
		/// Called only once when initializing a new instance of the object.
		/// </summary>
		protected override void OnCreate()
		{
			base.OnCreate();
			// Both collections are cleared together so a new folder starts with no creatable types
			// and the two stay consistent.
			m_creatableResourceTypes.Clear();
			m_creatableResourceTypesKnown.Clear();
		}


		/// <summary>
		/// Parses the XML configuration for this item and returns a corresponding
		/// instance of this item.
		/// </summary>
		/// <param name="itemNode">A configuration item in XML form that was produced by ToXml() method.</param>
		protected override void OnFromXml(XmlNode itemNode)
		{
			base.OnFromXml(itemNode);

			// Load presentation information from the Xml Node
			m_presentationData.OnFromXml(itemNode);
			Guid guid;
			// A GUID already seen is skipped, so repeated entries in the XML give one menu item
			// each.
			foreach(XmlNode creatableResourceType in itemNode.SelectNodes("creatableResourceTypes/creatableResourceType"))
			{
				try
				{
					// A missing guid attribute or malformed GUID throws here; the empty finally
					// does not catch it, so loading stops.
					guid = new Guid(creatableResourceType.Attributes["guid"].InnerText);
					if (!m_creatableResourceTypesKnown.Contains(guid))
					{
						m_creatableResourceTypesKnown.Add(guid);
						m_creatableResourceTypes.Add(guid);
					}
				}
				finally
				{}
			}
		}

		/// <summary>
		/// Adds the configuration for this item in XML to the supplied xmlBuilder.
		/// </summary>
		/// <param name="xmlBuilder">The xml writer which you can append your item's xml configuration to.</param>
		protected override void OnToXml(XmlTextWriter xmlBuilder)
		{
			base.OnToXml(xmlBuilder);
			// Get presentation information as an XML node fragment
			m_presentationData.OnToXml(xmlBuilder);

			xmlBuilder.WriteStartElement("creatableResourceTypes");
				// Written in list order, so reading the XML back restores the same menu order.
				foreach (Guid guid in m_creatableResourceTypes)
				{
					xmlBuilder.WriteStartElement("creatableResourceType");
					xmlBuilder.WriteAttributeString("guid", guid.ToString());
					xmlBuilder.WriteEndElement();
				}
			xmlBuilder.WriteEndElement();
		}

		/// <summary>
		/// Gets the base URL for the item's presentation folder.
		/// </summary>
		/// <param name="args">A hashtable with arguments used to build the URL.</param>
		/// <returns>A UI presentation URL for the folder item.</returns>
		protected override string OnGetBaseUrl( Hashtable args )
		{
			string sBaseUrl = "/Brareza/Resource/";

			// Folders can have an optional ItemPresentationData record to configure
			// a custom presentation url. The GetPresentationUrl() method in
			// the ItemPresentationData class will return the custom url if configured.
			// Otherwise, the default url supplied in the call to the GetPresentationUrl
			// method will be returned.
			return m_presentationData.GetPresentationUrl(sBaseUrl + "ResourceFolder.aspx");
		}

		/// <summary>
		/// This will allow the configuration of a specific folder tree node image.
		/// </summary>
		protected override string OnGetTreeNodeImage(TreeNodeImage treeNodeImage)
		{
			return m_presentationData.GetTreeNodeImage(treeNodeImage, "/Brareza/Images/icn20FolderClosedResource.gif");
		}

		protected override void OnGetCurrentContextMenu(Hashtable args, ContextMenu contextMenu)
		{
			base.OnGetCurrentContextMenu (args, contextMenu);

			// New-resource entries are added to the standard folder submenu that the base class
			// builds.
			ContextMenu resourceFolder = contextMenu.FindMenu( PresentationFolderContextMenuGuid);
			BrarezaResourceManager mgr = this.ResourceMgr;
			// The string is used as a format pattern; {0} receives the resource type name.
			string title = mgr.GetString("NewResource");

			if (m_creatableResourceTypes.Count > 0)
			{
				ResourceTypeItem item;
				ResourceItem newResource;
				Hashtable values;
				string url;
				
				foreach (Guid resourceGuid in m_creatableResourceTypes)
				{
					// Each type is built on its own, so a missing or unloadable type is logged and
					// skipped without losing the other menu entries.
					try 
					{
						item = Item.GetItem(resourceGuid) as ResourceTypeItem;
						// If the GUID does not resolve to a ResourceTypeItem, item is null and the
						// next line throws into the catch below.
						newResource = Item.CreateInstance(item.ResourceTypeClassGuid) as ResourceItem;
						
						values = new Hashtable();
						values.Add(ResourceViews.ViewType, ResourceViews.ViewType_Create);
						values.Add("resourceTypeGuid", resourceGuid.ToString());
						values.Add("folderGuid", this.Guid.ToString());
						values.Add("productGuid", this.ProductGuid.ToString());

						url = newResource.GetUrl(values);
						resourceFolder.Items.Add(new ContextMenuItem(resourceGuid, string.Format(title, item.Name), url, ContextMenuItemTarget.ContentArea, true));
					}
					catch (Exception ex)
					{
						EventLog.ReportError(
							string.Format("An unexpected exception building Creatable Resource Context menu (Resource Folder GUID: {0}, ResourceType Guid : {1}). Exception: {2} ", 
											this.Guid.ToString("B"),
											resourceGuid.ToString("b"), 
											ex.ToString()), 
							"ResourceFolder::OnGetCurrentContextMenu");
					}
				}
			}
		}

		public override Guid OnMenuCallback(string arg)
		{
			Guid refreshRequest = base.OnMenuCallback (arg);
			// The argument is expected as "guid:..."; the first part must parse as a GUID or this
			// throws.
			string[] parsedArg = arg.Split(new char[] {':'});

			// The folder's own menu callback asks for a refresh of the current tree node; other
			// callbacks keep the base result.
			if (PresentationFolderItemMenuCallbackGuid == new Guid(parsedArg[0]))
			{
				return RefreshCurrentTreeNode;
			}
			else
			{
				return refreshRequest;
			}
		}
		#endregion

		/// <summary>
		/// Gets the resouce manager for Resource.
		/// </summary>
		BrarezaResourceManager ResourceMgr 
		{
			get 
			{
				// Lazily created under a lock because the field is not serialized and is null
				// again after deserialization.
				lock( this ) 
				{
					if( m_resMgr == null ) 
					{
						m_resMgr = new BrarezaResourceManager(typeof(ResourceItem));
					}
				}
				return m_resMgr;
			}
		}
	}

}
