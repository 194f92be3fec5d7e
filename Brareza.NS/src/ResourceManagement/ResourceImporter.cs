using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;

namespace Brareza.NS.ResourceManagement
{
	// Imports the resources of an inventory message (<resources> of <resource> elements, see MessagingResource) and
	// its references (<references> of <resource ref=".." guid=".."/>), keeping the message's ref names of them.
	public class ResourceImporter
	{
		private readonly Dictionary<string, Guid> _refs = new Dictionary<string, Guid>(StringComparer.OrdinalIgnoreCase);
		private readonly Dictionary<Guid, Guid> _types = new Dictionary<Guid, Guid>();

		public IDictionary<string, Guid> ResourceRefToGuidHash
		{
			get { return _refs; }
		}

		public IDictionary<Guid, Guid> ResourceGuidToResourceTypeGuid
		{
			get { return _types; }
		}

		public void LoadResources(string resourcesXml)
		{
			using (var reader = new XmlTextReader(new StringReader(resourcesXml)))
			{
				reader.XmlResolver = null;
				reader.MoveToContent();
				LoadResources(reader);
			}
		}

		// Saves each resource of the resources element the reader is positioned on.
		public void LoadResources(XmlReader reader)
		{
			foreach (XmlElement element in Read(reader).SelectNodes("resource"))
			{
				var resource = new MessagingResource();
				resource.FromXml(element);
				resource.Save();
				Remember(resource.Ref, resource.Guid, resource.ResourceTypeGuid);
			}
		}

		// Notes the resources the references element names; they are not saved.
		public void LoadResourceRefs(XmlReader reader)
		{
			foreach (XmlElement element in Read(reader).SelectNodes("resource"))
			{
				var resource = new MessagingResource();
				resource.FromXml(element);
				Remember(resource.Ref, resource.Guid, resource.ResourceTypeGuid);
			}
		}

		// The guid a resource attribute stands for: a ref name of the message, else the guid itself.
		public Guid GetResourceGuid(string reference)
		{
			Guid guid;
			return _refs.TryGetValue(reference, out guid) ? guid : new Guid(reference);
		}

		private void Remember(string reference, Guid guid, Guid resourceTypeGuid)
		{
			_refs[string.IsNullOrEmpty(reference) ? guid.ToString() : reference] = guid;
			_types[guid] = resourceTypeGuid;
		}

		private static XmlElement Read(XmlReader reader)
		{
			return (XmlElement)new XmlDocument().ReadNode(reader);
		}
	}
}
