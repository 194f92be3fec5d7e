using System;
using System.Collections;
using System.Runtime.InteropServices;

using Brareza.NS.ItemManagement;
using Brareza.NS.Scoping;
using Brareza.Common;

namespace Brareza.Resource
{
	/// <summary>
	/// Summary description for IResource.
	/// </summary>
	[GuidAttribute("A1F82CA1-CBB1-46b5-9510-6D6ED916D750")]
	public interface IResource : IItem
	{
		/// <summary>
		/// Returns the ResourceType guid for the resource.
		/// </summary>
		/// <value></value>
		/// <permission>Allowed by all</permission>
		Guid	ResourceTypeGuid	{ get; set;}

		/// <summary>
		/// Returns the top collection object.
		/// </summary>
		/// <value>IResourceData</value>
		/// <permission>Allowed by all</permission>
		IResourceData	Data{ get; }

		/// <summary>
		/// Method to generate an appropriate name for a resourc.
		/// </summary>
		/// <returns></returns>
		string GenerateName();

		/// <summary>
		/// Method to generate a list of data class tabs.
		/// </summary>
		/// <returns></returns>
		GuidCollection GetResourceTabs( Hashtable args );
	}
}
