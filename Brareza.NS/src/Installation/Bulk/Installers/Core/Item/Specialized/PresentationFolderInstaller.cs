/*
 * Gives folder items a default folder icon. When an ItemPresentation row is built, column 4 is
 * forced to true, and columns 2 and 3 get the folder image path only when blank, so icons given in
 * the XML are kept.
 */
using System.Data;
using System.Xml;

namespace Brareza.NS.Installation.Bulk.Installers.Core.Item.Specialized
{
    public class PresentationFolderInstaller : ItemMappedTableBulkInstaller
    {
        private const string ImageUrl = "/Brareza/images/icn20Folder.gif";

        public PresentationFolderInstaller(XmlNode mapping) : base(mapping)
        {
        }

        public PresentationFolderInstaller(XmlNode mapping, Tree<ItemMappedTableBulkInstaller>.TreeNode parentNode) : base(mapping, parentNode)
        {
        }

        protected override void OnInsertNode(RowInsertEventArgs e)
        {
            if (e.DataTable.TableName == "ItemPresentation")
            {
                e.Row[4] = true;
                // A DBNull cell prints as an empty string, so a missing value also counts as
                // blank.
                if (string.IsNullOrEmpty(e.Row[2].ToString()))
                    e.Row[2] = ImageUrl;
                if (string.IsNullOrEmpty(e.Row[3].ToString()))
                    e.Row[3] = ImageUrl;
            }

            base.OnInsertNode(e);
        }
    }
}
