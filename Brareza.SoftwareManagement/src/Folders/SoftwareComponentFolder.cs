/*
 * Provides a resource folder that keeps a default search query and a default grid text, writes
 * both into its XML form and reads them back, and sends the console to a fixed summary page.
 * OnToXml stores the query as CDATA and OnFromXml strips that wrapper again, so the two methods
 * must stay in step. When the console GUID is not the empty GUID, the inherited context menu is
 * kept, but its snapshot import entry is dropped and its folder import entry is replaced by a
 * detailed import entry. Otherwise the menu is emptied.
 */
using System;
using System.Collections;
using System.Xml;
using Brareza.NS.Utilities;
using Brareza.NS.ItemManagement;
using Brareza.NS.StandardItems;
using Brareza.NS.Exceptions;

using Brareza.Resource;

using Brareza.SoftwareManagement.Constants;


namespace Brareza.SoftwareManagement.Folders {
	///<summary>
	///</summary>
	[System.Runtime.InteropServices.Guid("6641C29F-9099-424c-8B9A-8FFE2090E774")]
	[Serializable]
	public class SoftwareComponentFolder : ResourceFolder
	{
		#region Properties

		/// <summary>
		/// The default query markup holds one search entry on SoftwareComponentTypeName with the
		/// criterion Not Equal To and an empty value. It is replaced only through the setter or by
		/// a loaded defaultSearchQuery node longer than 12 characters.
		/// </summary>
		private string m_sDefaultSearchQuery = @"<SearchEntries>
                                                 <SearchEntry>
                                                   <SearchOn>SoftwareComponentTypeName</SearchOn>
                                                   <Criteria>Not Equal To</Criteria>
                                                   <Value></Value>
                                                </SearchEntry>
                                              </SearchEntries>";
		private string m_sDefaultGridText = String.Empty;

        /// <summary>
        /// Not serialized; it supplies the localized caption of the detailed import menu item.
        /// </summary>
        [NonSerialized]
        private readonly BrarezaResourceManager m_resMgr = new BrarezaResourceManager(typeof(SoftwareComponentFolder));

        #endregion
		
		#region Constructors
        public SoftwareComponentFolder() {
		}	
		#endregion Constructors
		
		#region Exposed Methods

		public string DefaultSearchQuery
		{
			get { return m_sDefaultSearchQuery; }
			set{m_sDefaultSearchQuery = value;}
		}//End Property -  DefaultSearchQuery	


		public string DefaultGridText
		{
			get { return m_sDefaultGridText; }
			set{m_sDefaultGridText = value;}
		}//End Property -  DefaultGridText	
	
		#endregion //Exposed Methods

		#region Overidden Methods

		protected override void OnGetCurrentContextMenu(Hashtable args, ContextMenu contextMenu) {
			Guid snapshotImportContextMenu   = new Guid("678437c1-1ab4-4d0c-a40a-9391680b5c2c");
			Guid importContextMenu   = Folder.FolderImportContextMenuGuid;

			string consoleGuid = (string)args["ConsoleGuid"];

			// A missing ConsoleGuid gives null, which also differs from the empty-GUID string, so
			// that case takes this branch too.
			if (consoleGuid != Guid.Empty.ToString())
			{
				base.OnGetCurrentContextMenu(args, contextMenu);

				//Remove the Snapshot Import Menu
				for (int i = 0; i < contextMenu.Items.Count; i++)
				{
					// Removing an item shifts the later items down, so the post-decrement makes
					// the next pass look at this same index again.
					if (contextMenu.Items[i] != null && contextMenu.Items[i].Guid == snapshotImportContextMenu)
						contextMenu.Items.Remove(contextMenu.Items[i--].Guid);
					else if (contextMenu.Items[i] != null && contextMenu.Items[i].Guid == importContextMenu)
					{
						contextMenu.Items.Remove(contextMenu.Items[i].Guid);
						// The detailed import item takes the slot the removed import item held, so
						// the menu order is kept.
						contextMenu.Items.Insert(i, new ContextMenuItem(
							Constants.Guids.DetailedImportActionGuid,
							m_resMgr.GetString("Detailed_Import"),
							Constants.StringConstants.DetailedImport,
							ContextMenuItemTarget.Blank,
							true));
					}
				}

			}
			else
				contextMenu.Items.Clear();
		}//End Method - OnGetCurrentContextMenu(Hashtable args,ContextMenu contextMenu)
		
		protected override string OnGetBaseUrl(Hashtable args)
		{
			return "/Brareza/SoftwareManagement/SoftwareManagementSummary.aspx";			
		}//End Method - protected override string OnGetBaseUrl(Hashtable args)
		
		protected override void OnToXml(XmlTextWriter xmlBuilder){
			base.OnToXml (xmlBuilder);

			//	Create Node to hold the SearchQuery
			xmlBuilder.WriteStartElement("defaultSearchQuery");
			xmlBuilder.WriteCData(m_sDefaultSearchQuery);
			xmlBuilder.WriteEndElement();

			//Create Node to hold the gridQuery
			xmlBuilder.WriteStartElement("defaultGridText");
			xmlBuilder.WriteString(m_sDefaultGridText);
			xmlBuilder.WriteEndElement();
		}//End Method - OnToXml(XmlTextWriter xmlBuilder)
		
		protected override void OnFromXml(XmlNode itemNode){
			base.OnFromXml (itemNode);

			//	Retrive the query used at the last
			XmlNode resourceNode = itemNode.SelectSingleNode("defaultSearchQuery");
			if (resourceNode != null)
			{
				// Strips the CDATA wrapper written by OnToXml: the 9 characters of the opening
				// marker and the 3 of the closing one. For example, an inner XML of length 15
				// holding the text abc gives Substring(9, 3) = abc. An empty section is exactly 12
				// characters long, so it leaves the current query unchanged.
				if (resourceNode.InnerXml.Length > 12)
					m_sDefaultSearchQuery = resourceNode.InnerXml.Substring(9,resourceNode.InnerXml.Length - 12);


			}

			resourceNode = itemNode.SelectSingleNode("defaultGridText");
			if (resourceNode != null)
			{
				// Removes line breaks and spaces around the text, such as the indentation of a
				// formatted document. Tabs and inner whitespace are kept.
				m_sDefaultGridText = resourceNode.InnerText.Trim('\r', '\n', ' ');
			}

		}//End Method - OnFromXml(XmlNode itemNode)
		#endregion //Overidden Methods
	}//End Class - SoftwareComponentFolder : ResourceFolder
}//End Namespace - Brareza.SoftwareManagement.Folders
