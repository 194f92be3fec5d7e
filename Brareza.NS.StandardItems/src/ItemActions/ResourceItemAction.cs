using System;
using System.Collections.Generic;
using System.Runtime.Remoting.Messaging;
using System.Reflection.Emit;
using System.Runtime.InteropServices;
using System.Xml;
using Brareza.NS;
using Brareza.NS.ContextManagement;
using Brareza.NS.ItemManagement;
using Brareza.NS.Logging;
using Brareza.Resource;
using Brareza.NS.Security;

namespace Brareza.NS.StandardItems.ItemActions
{
	/// <summary>
	/// This class is a base class for actions that perform a generic set of logic against a specific resource type
	/// </summary>
	[Serializable]
	[Guid("6E7D257E-43B3-4F09-9049-38A2169152B9")]
	public class ResourceItemAction : GenericItemAction, IItemReference
	{
		/// <summary>
		/// Hint and reference type stamped on every reference this action stores, marking it as a
		/// target resource type.
		/// </summary>
		public const string RESOURCE_ITEM_ACTION_HINT = "targetresourcetype";
		public const ItemReferenceType RESOURCE_ITEM_ACTION_TYPE = ItemReferenceType.RelatedChild;

		private ItemReferenceCollection m_References = null;

		/// <summary>
		/// Called when the item is being imported
		/// </summary>
		/// <param name="itemNode">The XML node represents the item that is going to be imported.</param>
		protected override void OnPreImport(XmlNode itemNode)
		{
			base.OnPreImport (itemNode);

			// Import fills a fresh collection rather than the References getter, so stored
			// references are not loaded first.
			if (m_References == null)
				m_References = new ItemReferenceCollection();
			XmlNodeList nodeList = itemNode.SelectNodes("targetResourceTypes/targetResourceType");
			if (nodeList.Count > 0)
			{
				foreach (XmlNode targetResourceTypeNode in nodeList)
				{
					Guid childItemGuid = new Guid(targetResourceTypeNode.Attributes["guid"].Value);
					// Entries whose guid is not a ResourceTypeItem are logged and skipped, so the
					// import still succeeds with the remaining types.
					if(!IsResourceTypeItem(childItemGuid))
					{
						EventLog.ReportError( "Unable to add this resource guid"+childItemGuid.ToString("B")+ " to ItemReference. Item guid=" +this.Guid.ToString("B") );
						continue;
					}
					m_References.Add(new ItemReference(childItemGuid, RESOURCE_ITEM_ACTION_HINT, RESOURCE_ITEM_ACTION_TYPE));
				}
			}
		}

		/// <summary>
		/// Called during export to write action xml
		/// </summary>
		/// <param name="xmlBuilder">XmlTextWriter being used to write the xml</param>
		protected override void OnExport(XmlTextWriter xmlBuilder)
		{
			if (References != null && References.Count > 0)
			{
				xmlBuilder.WriteStartElement("targetResourceTypes");
				foreach (ItemReference itemReference in References)
				{
					xmlBuilder.WriteStartElement("targetResourceType");
					// Written with the default Guid format. The import reads it back with new
					// Guid(string), which accepts either form.
					xmlBuilder.WriteAttributeString("guid", itemReference.ChildItemGuid.ToString());
					xmlBuilder.WriteEndElement();
				}
				xmlBuilder.WriteEndElement();
			}
			base.OnExport(xmlBuilder);
		}
		
		/// <summary>
		/// Saves the item
		/// </summary>
		/// <param name="bExistingItem">If true, this is an existing item</param>
		protected override void OnSave(bool bExistingItem)
		{
			foreach (ItemReference newItemRef in new List<ItemReference>(References))
			{
				//	only add 'ResourceTypeItems' to this list
				if(!IsResourceTypeItem(newItemRef.ChildItemGuid))
				{
					References.Remove(newItemRef);
					EventLog.ReportError( "Unable to save this resource guid"+newItemRef.ChildItemGuid.ToString("B")+ " to ItemReference. Item guid=" +this.Guid.ToString("B") );
				}
			}
			// The references are persisted before the base save runs.
			ItemReferenceHelper.Save(Guid, References);

			base.OnSave(bExistingItem);
		}

		/// <summary>
		/// Called when the item is being deleted
		/// </summary>
		protected override void OnDelete()
		{
			base.OnDelete();
			ItemReferenceHelper.Delete(Guid);
		}

		/// <summary>
		/// Gets the resource type collection for this action.
		/// </summary>
		public ItemReferenceCollection References
		{
			// Loaded lazily on first access. An import may already have filled this, in which case
			// stored references are not read.
			get
			{
				if (m_References == null)
					m_References = ItemReferenceHelper.Load(Guid);
				return m_References;
			}
		}

		/// <summary>
		/// determines if the guid passed in is a ResourceTypeItem 
		/// </summary>
		private static bool IsResourceTypeItem(Guid guid)
		{
			IItem item = Item.GetItem(guid);
			// Accepts ResourceTypeItem and any subclass of it. Item.GetItem must return non-null
			// for the guid, or GetType throws.
			return ( item.GetType() == typeof(ResourceTypeItem) || ( item.GetType().IsSubclassOf(typeof(ResourceTypeItem))) );
		} 

		/// <summary>
		/// Constructor
		/// </summary>
		public ResourceItemAction()
			: base()
		{
		}
	}
}
