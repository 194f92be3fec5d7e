using System;
using System.Xml;

namespace Brareza.NS.ItemManagement
{
	/// <summary>
	/// A client configuration request read from the request element an agent sent (its configVersion,
	/// agentVersion and plug-in elements by clsid), for code written for the older request form.
	/// </summary>
	public sealed class ClientConfigRequestContext : IClientConfigRequest, IDisposable
	{
		private XmlElement _request;

		private ClientConfigRequestContext(Guid hostGuid, XmlNode requestDocumentElement)
		{
			HostGuid = hostGuid;
			_request = requestDocumentElement as XmlElement ?? (requestDocumentElement as XmlDocument)?.DocumentElement;
			Document = _request == null ? null : _request.OwnerDocument;
			Bag = new LegacyAccessCheckBag(Document);
		}

		public static ClientConfigRequestContext GetContext(Guid hostGuid, XmlNode requestDocumentElement)
		{
			return new ClientConfigRequestContext(hostGuid, requestDocumentElement);
		}

		public XmlDocument Document { get; private set; }

		public IAccessCheckBag<XmlDocument> Bag { get; private set; }

		public IClientConfigRequestIdent Ident
		{
			get { return null; }
		}

		public Guid HostGuid { get; private set; }

		public string ConfigVersion
		{
			get { return Attribute("configVersion"); }
		}

		public string AgentVersion
		{
			get { return Attribute("agentVersion"); }
		}

		public string GetPluginVersion(string clsid)
		{
			if (_request == null)
				return null;
			foreach (XmlNode node in _request.SelectNodes("//*[@clsid]"))
			{
				if (string.Equals(((XmlElement)node).GetAttribute("clsid"), clsid, StringComparison.OrdinalIgnoreCase))
					return ((XmlElement)node).GetAttribute("version");
			}
			return null;
		}

		private string Attribute(string name)
		{
			return _request == null || !_request.HasAttribute(name) ? null : _request.GetAttribute(name);
		}

		public void Dispose()
		{
			_request = null;
			Document = null;
		}
	}
}
