/*
 * Bulk installer for report items that adds no behavior of its own; both constructors pass
 * straight to the mapped-table base.
 */
using System.Xml;

namespace Brareza.NS.Installation.Bulk.Installers.Core.Item.Specialized
{
	public class ReportInstaller : ItemMappedTableBulkInstaller
	{
		public ReportInstaller(XmlNode mapping) : base(mapping)
		{
		}

        public ReportInstaller(XmlNode mapping, Tree<ItemMappedTableBulkInstaller>.TreeNode parentNode) : base(mapping, parentNode)
        {
        }

	}
}
