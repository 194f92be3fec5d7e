using System;
using System.Xml;

namespace Brareza.NS.ItemManagement
{
	/// <exclude />
	public interface IClientConfigRequest
	{
		/// <exclude />
		XmlDocument Document { get; }

		/// <exclude />
		IAccessCheckBag<XmlDocument> Bag { get; }

		/// <exclude />
		IClientConfigRequestIdent Ident { get; }

		/// <exclude />
		Guid HostGuid { get; }

		/// <exclude />
		string ConfigVersion { get; }


		/// <exclude />
		string AgentVersion { get; }


		/// <exclude />
		string GetPluginVersion ( string clsid );
	}

	/// <exclude />
	public interface IClientConfigRequestIdent
	{
		/// <exclude />
		Guid ResourceGuid  { get;}

		/// <exclude />
		Guid ResourceTypeGuid { get; }

		/// <exclude />
		bool IsComputer { get; }

		/// <exclude />
		bool IsHost { get; }

		/// <exclude/>
		bool IsRequired { get; }

		/// <exclude/>
		string SystemType { get; }

		/// <exclude/>
		string PsVersion { get; }
	}
}
