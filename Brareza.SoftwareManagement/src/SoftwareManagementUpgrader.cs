/*
 * Runs version-specific upgrade steps driven by the installation XML node passed to the
 * constructor. Do60Upgrade and Do61Upgrade each pick sections of that node by XPath, and each
 * child element of a section names an item through its guid and name attributes. The 6.0 order
 * converts the listed data classes to the generic resource data class, then handles child items
 * without deleting them, then deletes data classes and finally their foreign-key items.
 */
using System;
using System.Xml;
using System.Data;
using Brareza.Common;
using Brareza.Diagnostics.Utility;
using Brareza.NS;
using Brareza.NS.DataAccessLayer;
using Brareza.NS.ItemManagement;
using Brareza.NS.Security;
using Brareza.NS.Logging;
using Brareza.SoftwareManagement.Constants;

namespace Brareza.SoftwareManagement
{
	public class SoftwareManagementUpgrader
	{
		private readonly XmlNode InstallationNode;

		public SoftwareManagementUpgrader(XmlNode installatioNode)
		{
			this.InstallationNode = installatioNode;
		}

		public void Do60Upgrade()
		{
			ConvertDataClassTypeToGenericDataClass( @"upgrade/items/dataClassesToConvert" );
            // With false, the matched items only pass through SetItemToDeleteable and are not
            // deleted.
            DeleteItems(@"upgrade/items/childrenToDelete",false);
            DeleteItems(@"upgrade/items/dataClassesToDrop",true);
			DeleteItems(@"upgrade/items/dataClassForeignKeysToDrop", true);
            EventLog.ReportInfo("Finished Software Management Upgrade");
		}

		public void Do61Upgrade()
		{
            DeleteItems(@"upgrade/items/childrenToDelete61", false);
            DeleteItems(@"upgrade/items/dataClassesToDrop61", true);
		}


		#region Helper operations
		/// <summary>
		/// Converts the class type for items to a type of GenericDataClass.
		/// </summary>
		protected void ConvertDataClassTypeToGenericDataClass(string xpathExpression)
		{
			// A missing section leaves nothing to convert.
			XmlNode itemsNode = InstallationNode.SelectSingleNode( xpathExpression );
			if ( itemsNode != null )
			{
				foreach ( XmlNode itemNode in itemsNode.ChildNodes )
				{
					string name = XmlHelper.GetAttr( itemNode, "name" );
					Guid guid = XmlHelper.GetAttrGuid( itemNode, "guid" );

					// Rewrites the Class row's type and assembly for the item's GUID. Zero
					// affected rows means no Class row matched, and this is logged as an exception
					// with no exception object.
					int rowsAffected = DatabaseAbilities.ExecuteNonQuery( System.Data.CommandType.Text,
						"UPDATE Class SET Type = @GenericType, Assembly = @GenericAssembly WHERE Guid = @Guid",
						"@GenericType", "Brareza.Resource.ResourceDataClass",
						"@GenericAssembly", "Brareza.Resource, Version=8.6.0.0, Culture=neutral, PublicKeyToken=d516cb311cfb6e4f",
						"@guid", guid );

					if ( rowsAffected > 0 )
					{
						EventLog.ReportInfo( "Converted to ResourceDataClass: " + Item.ToString( guid, name ) );
					}
					else
					{
						EventLog.ReportException( "Failed to convert to ResourceDataClass: " + Item.ToString( guid, name ), null );
					}
				}
			}
		}



		protected void DeleteItems(string xpathExpression, bool deleteItem)
		{
			XmlNode itemNode = InstallationNode.SelectSingleNode( xpathExpression );
			foreach ( XmlNode node in itemNode.ChildNodes )
			{
				// Non-element children such as comments or whitespace text are skipped, so only
				// elements need guid and name attributes.
				if ( !(node is XmlElement) )
				{
					continue;
				}

				// When no item is returned for the GUID, the node is skipped without logging.
				IItem item = Item.GetItem( new Guid( node.Attributes[ "guid" ].Value ) );
				if ( item != null )
				{
					SetItemToDeleteable( item );
					if ( deleteItem )
					{
						// A failed delete is logged with its exception, and the loop moves on to
						// the next node.
						try
						{
							item.Delete();
							EventLog.ReportInfo( string.Format( "Deleted Item: {0}", node.Attributes[ "name" ].Value ) );
						}
						catch ( Exception e )
						{
							EventLog.ReportException( string.Format( "Failed to delete Item: {0}", node.Attributes[ "name" ].Value ), e );
						}
					}
				}
			}
		}

        protected void DeleteResourceCollectionFolders(string xpathExpression)
        {
            XmlNode itemNode = InstallationNode.SelectSingleNode(xpathExpression);
            foreach (XmlNode node in itemNode.ChildNodes)
            {
                Guid guid = new Guid(node.Attributes["guid"].Value);
                // The as cast yields null for items that are not presentation folders, so those
                // items are skipped.
                PresentationFolder folder = Item.GetItem(guid) as PresentationFolder;
                if (folder != null)
                {
                    SetItemToDeleteable(folder);
                    // Removes the ItemReference rows that point at the folder with the hint
                    // collectionfolder, before the folder itself is deleted.
                    RemoveFolderItemReference(folder);
                    try
                    {
                        folder.Delete();
                        EventLog.ReportInfo(string.Format("Deleted Item: {0}", node.Attributes["name"].Value));
                    }
                    catch (Exception e)
                    {
                        EventLog.ReportException(string.Format("Failed to delete Item: {0}", node.Attributes["name"].Value), e);
                    }
                }
            }
        }

	    private static void RemoveFolderItemReference(PresentationFolder folder)
	    {
	        DatabaseAbilities.ExecuteNonQuery(CommandType.Text,
	                                          "DELETE FROM ItemReference WHERE [ChildItemGuid] = @guid AND [Hint] = @hint",
	                                          "@guid", folder.Guid, "@hint", "collectionfolder");
	    }

	    protected static void SetItemToDeleteable(IItem item)
		{
			if ( item == null )
			{
				return;
			}

			if ( ( item.ItemAttributes & ItemAttributes.Deleteable ) != ItemAttributes.Deleteable )
			{
				return;
			}

			item.ItemAttributes &= ~ItemAttributes.Deleteable;
			item.Save();
			EventLog.ReportVerbose( "Set Item To Deleteable: " + item.Name );
		}
		#endregion
	}
}
