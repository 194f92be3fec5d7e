/*
 * Exposes item-store operations by Guid on a MarshalByRefObject, so callers in another application
 * domain can manage category membership, clone, export, import, move, rename and create folders
 * and categories. Each method loads items through Item and persists changes through Save, Create,
 * Clone or MoveToFolder. ImportItem chains the import with MoveToFolder and AddItemToCategory.
 */
using System;
using Brareza.NS;
using Brareza.NS.ItemManagement;
using Brareza.NS.StandardItems;
using Brareza.NS.Serialization;


namespace Brareza.NS.UI
{
    [Obsolete( "This class will be made internal to the platform." )]
    [System.Runtime.InteropServices.Guid("fd90cf21-ec04-43aa-a889-59ab180f58d7")]
    public class ConsoleMenuItems: MarshalByRefObject
    {
        public ConsoleMenuItems()
        {
        }

        /// <summary>
        /// Adds the item only when the category loads and does not already list it, so calling
        /// twice leaves one entry and saves once; a category id that yields null is ignored.
        /// </summary>
        public void AddItemToCategory( Guid itemGuid, Guid categoryGuid  )
        {
            Category category = Item.GetItem<Category>(categoryGuid, ItemLoadFlags.Writeable);
            if ( category != null && category.Members.IndexOf( itemGuid ) == -1 )
            {
                category.Add( itemGuid );
                category.Save();
            }
        }

        /// <summary>
        /// Name is assigned to the loaded item before Clone is called, and the Guid returned is the
        /// one the item reports after Clone.
        /// </summary>
        public Guid CloneItem( Guid itemGuid, string name )
        {
            using (Serialization.SerializationContext.SetContextDefault(Serialization.SerializationScope.LocalMachine))
            {
                IItem item = Item.GetItem(itemGuid, ItemLoadFlags.WriteableIgnoreAll);
                item.Name = name;
                item.Clone();
                return item.Guid;
            }
        }

        public string ExportItem( Guid itemGuid, bool exportDendencies )
        {
            string xml = string.Empty;
            // Export runs while the context from SetContextDefault for LocalMachine scope is held;
            // that context is disposed before the xml is returned.
            using (Serialization.SerializationContext.SetContextDefault(Serialization.SerializationScope.LocalMachine))
            {
                xml = Item.GetItem(itemGuid).Export();
            }
            return xml;
        }


        public bool ItemIsMoveable( Guid itemGuid, Guid destFolderGuid )
        {
            bool moveable = Folder.IsFolderMoveable( itemGuid, destFolderGuid );

            return moveable;
        }

        /// <summary>
        /// Returns false for an id that loads no item; otherwise true whenever its parent folder
        /// differs from destFolderGuid.
        /// </summary>
        public bool ItemExistsOutsideFolder( Guid itemGuid, Guid destFolderGuid )
        {
            IItem item = Item.GetItem(itemGuid);
            if ( item == null )
                return false;

            return item.ParentFolderGuid != destFolderGuid;
        }

        public Guid ImportItem( Guid parentGuid, string xml)
        {
            IItem item;
            using (Serialization.SerializationContext.SetContextDefault(Serialization.SerializationScope.LocalMachine))
            {
                item = Item.ImportItem(Brareza.Diagnostics.Utility.XmlHelper.LoadXml(xml, true).DocumentElement);
                // The same parentGuid serves as target folder and as category; AddItemToCategory
                // changes nothing unless that id loads as a category not already holding the item.
                Folder.MoveToFolder(item.Guid, parentGuid);
                AddItemToCategory(item.Guid, parentGuid);
            }
            return item.Guid;
        }

        public Guid NewCategory( Guid parentGuid, string name, Guid treeGuid, Guid categoryClassGuid)
        {
            // This fixed class id is used for the new category unless categoryClassGuid is
            // non-empty.
            Guid clsGuid = new Guid( "{6D91CAF5-45A4-4738-BF31-698E733BB70C}" );
            if ( categoryClassGuid != Guid.Empty )
                clsGuid = categoryClassGuid;
            Category category = Item.GetItem(parentGuid) as Category;
            Category newCat = (Category) Item.CreateItem( category.ProductGuid, clsGuid );
            newCat.Parent = parentGuid;
            newCat.Name = name;
            newCat.Save();

            return newCat.Guid;
        }

        public Guid NewFolder( Guid parentGuid, string name, Guid treeGuid, Guid folderClassGuid )
        {
            Item item;
            Folder folder;
            Guid newFolderClsGuid;

            if ( folderClassGuid == Guid.Empty )
                newFolderClsGuid = ( typeof( PresentationFolder ) as Type).GUID;
            else
                newFolderClsGuid = folderClassGuid;

			// The parent is loaded only to read its ProductGuid, so Create places the folder in
			// the same product before it is moved under the parent.
			item = new Item();
            item.Load(parentGuid);
            folder = (Folder) Item.CreateInstance(newFolderClsGuid);	

            folder.Name = name;
            folder.Create( item.ProductGuid );
            folder.MoveToFolder( parentGuid );

            return folder.Guid;
        }

        public void MoveItemToFolder( Guid itemGuid, Guid destFolderGuid )
        {
            Item item = Item.GetItem(itemGuid) as Item;
            if ( item != null )
                item.MoveToFolder( destFolderGuid );
        }

        public void RemoveItemFromCategory( Guid itemGuid, Guid categoryGuid )
        {
            Category category = Item.GetItem<Category>(categoryGuid, ItemLoadFlags.Writeable);
            // Saves only when the item was listed, so removing an absent item writes nothing.
            if ( category != null && category.Members.IndexOf( itemGuid ) != -1 )
            {
                category.Members.Remove( itemGuid );
                category.Save();
            }
        }

        public void RenameItem( Guid guid, string newName )
        {
			IItem item = Item.GetItem(guid, ItemLoadFlags.Writeable);
            item.Name = newName;
            item.Save();
        }
    }
}
