/*
 * Forces the resource folder icon onto every ItemPresentation row before the base insert. It
 * overwrites columns 2 and 3 even when the XML supplied values, unlike the presentation folder
 * installer, which only fills blanks.
 */
using System.Data;
using System.Xml;

namespace Brareza.NS.Installation.Bulk.Installers.Core.Item.Specialized
{
	public class ResourceFolderInstaller : ItemMappedTableBulkInstaller
	{
		private const string ImageUrl = "/Brareza/Images/icn20FolderClosedResource.gif";

		public ResourceFolderInstaller(XmlNode mapping) : base(mapping)
		{
		}

        public ResourceFolderInstaller(XmlNode mapping, Tree<ItemMappedTableBulkInstaller>.TreeNode parentNode) : base(mapping, parentNode)
        {
        }
		
		protected override void OnInsertNode(RowInsertEventArgs e)
		{
			if (e.DataTable.TableName == "ItemPresentation")
			{
				e.Row[2] = ImageUrl;
				e.Row[3] = ImageUrl;
			}
			base.OnInsertNode(e);
		}
	}
}
