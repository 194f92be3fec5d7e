/*
 * Adds item reference rows during bulk install. Before a node is inserted into the ItemReference
 * table, each itemReferences/itemReference child of the item's XML becomes a row of that table. A
 * reference that lacks a non-empty guid, hint or type attribute is skipped without error. Each
 * written row holds the owning item's guid and the current local time in two columns.
 */
using System;
using System.Xml;
using Brareza.NS.ItemManagement;
using Brareza.NS.ResourceManagement;

namespace Brareza.NS.Installation.Bulk.Installers.Core.Item.Specialized
{
    public class ManagementItemInstaller : ItemMappedTableBulkInstaller
    {
        public ManagementItemInstaller(XmlNode mapping) : base(mapping)
        {
        }

        public ManagementItemInstaller(XmlNode mapping, Tree<ItemMappedTableBulkInstaller>.TreeNode parentNode) : base(mapping, parentNode)
        {
        }
		/// <summary>
		/// Runs before the node's own insert and treats the event arguments as ItemInsertEventArgs,
		/// whose ItemGuid supplies the owning side of each reference.
		/// </summary>
		protected override void OnPreInsertNode(InsertEventArgs e)
		{
			ItemInsertEventArgs args = e as ItemInsertEventArgs;
			ProcessItemReferences(args);
		}

		static private void ProcessItemReferences(ItemInsertEventArgs args)
		{
			if (args.DataTable.TableName == "ItemReference")
			{
				XmlNodeList itemReferences = args.Node.SelectNodes("itemReferences/itemReference");

				if (itemReferences != null && itemReferences.Count > 0)
				{			
					foreach (System.Xml.XmlNode itemReferenceNode in itemReferences)
					{
						string guidValue = string.Empty;
						string hintValue = string.Empty;
						string typeValue = string.Empty;

						XmlAttribute attr = itemReferenceNode.Attributes["guid"];
						if (attr != null)
							guidValue = attr.Value;

						if (!string.IsNullOrEmpty(guidValue))
						{
							attr = itemReferenceNode.Attributes["hint"];
							if (attr != null)
								hintValue = attr.Value;

							if (!string.IsNullOrEmpty(hintValue))
							{
								attr = itemReferenceNode.Attributes["type"];
								if (attr != null)
									typeValue = attr.Value;

								if (!string.IsNullOrEmpty(typeValue))
								{
									// Both parses throw on malformed text. Enum.Parse ignores case
									// here, so a type attribute whose case differs from a member
									// name still matches that member.
									Guid referencedItemGuid = new Guid(guidValue);
									ItemReferenceType itemReferenceType = (ItemReferenceType)Enum.Parse(typeof(ItemReferenceType), typeValue, true);
									args.DataTable.Insert(new object[] { args.ItemGuid, referencedItemGuid, hintValue, itemReferenceType, DateTime.Now, DateTime.Now });
								}
							}
						}
					}
				}
			}
    	}

    }
}
