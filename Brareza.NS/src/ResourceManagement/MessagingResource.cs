using System;
using System.Xml;
using Brareza.NS.ItemManagement;

namespace Brareza.NS.ResourceManagement
{
	// A resource as an inventory message names it: <resource guid=".." typeGuid=".." name=".." ref=".."/>. A resource
	// without a guid gets a new one; ref is the name the rest of the message uses for it.
	public class MessagingResource
	{
		public Guid Guid { get; set; }

		public Guid ResourceTypeGuid { get; set; }

		public string Name { get; set; }

		public string Ref { get; set; }

		// Reads the resource element the reader is positioned on and moves past it.
		public void FromXml(XmlReader reader)
		{
			FromXml((XmlElement)new XmlDocument().ReadNode(reader));
		}

		public void FromXml(XmlElement element)
		{
			string guid = element.GetAttribute("guid");
			Guid = guid.Length == 0 ? Guid.NewGuid() : new Guid(guid);
			string type = element.GetAttribute("typeGuid");
			ResourceTypeGuid = type.Length == 0 ? Resource.GetResourceType(Guid) : new Guid(type);
			Name = element.GetAttribute("name");
			Ref = element.GetAttribute("ref");
		}

		// Creates the resource as an item of its type's class, or renames the one that exists.
		public void Save()
		{
			IItem existing = Item.TryGetItem(Guid);
			if (existing != null)
			{
				if (Name.Length > 0 && Name != existing.Name)
				{
					IItem writable = Item.GetItem(Guid, ItemLoadFlags.Writeable);
					writable.Name = Name;
					writable.Save();
				}
				return;
			}
			Guid classGuid = Resource.GetResourceTypeClassGuid(ResourceTypeGuid);
			if (classGuid == Guid.Empty)
				throw new ArgumentException("Unknown resource type " + ResourceTypeGuid.ToString("B") + " of resource " + Guid.ToString("B") + ".");
			Item resource = Item.CreateInstance(classGuid, Guid);
			resource.Name = Name;
			resource.Save();
		}
	}
}
