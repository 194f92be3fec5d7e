/*
 * Moves one item into one folder when both Guids resolve to objects of the expected kinds.
 */
using System;
using Brareza.NS.ItemManagement;

    namespace Brareza.AssetContractCommon.Frameworks.Command
{
    public class MoveToFolderCommand : ICommand
    {
        protected Guid m_itemGuid;
        protected Guid m_folderGuid;

        #region Constructors
        public MoveToFolderCommand(Guid itemGuid, Guid folderGuid)
        {
            m_itemGuid = itemGuid;
            m_folderGuid = folderGuid;
        }
        #endregion

        #region ICommand Members
        public void Execute()
        {
            Item item = Item.GetItem(m_itemGuid) as Item;
            if (item != null)
            {
                // The move happens only if the item is an Item and the target resolves to a
                // Folder. Otherwise Execute returns without doing anything or raising an error.
                Folder folder = Item.GetItem(m_folderGuid) as Folder;
                if (folder != null)
                {
                    item.MoveToFolder(m_folderGuid);
                }
            }
        }
        #endregion
    }
}
