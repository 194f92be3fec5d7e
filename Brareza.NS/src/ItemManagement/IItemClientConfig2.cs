using System;
using System.Runtime.InteropServices;
using System.Xml;

using Brareza.NS.ItemManagement;

namespace Brareza.NS.ItemManagement
{
	/// <summary>
	/// Same as IItemClientConfig, but it also receives the raw request XML.
	/// </summary>
	[Guid("23883560-75E4-4e44-A16B-D6408437DFC1")]
	public interface IItemClientConfig2 : IItem, IItemClientConfigSource
	{
		/// <summary>
		/// A Xml formatted string representing a piece of the information
		/// about this resource for specific clientconfig type. This
		/// method allows access to the request document.
		/// </summary>
		/// <param name="resourceGuid">Resource Guid</param>
		/// <param name="requestXml">Xml portion of the request. This
		/// value should equal the r_xmlParms column in the httpRequestResource
		/// method.
		/// </param>
		/// <returns>Xml string for some config information</returns>
		string GetConfigXml ( Guid resourceGuid, string requestXml );

		/// <summary>
		/// Indicate whether the Config item is resource specific or share between all computers
		/// </summary>
		bool ResourceSpecific
		{
			get;
		}

		/// <summary>
		/// Allows implementors of this interface to cache XML configuration data so that future
		/// requested, for configuration data to this item, gets the cache XML instead of
		/// recalculating the data each time.
		/// </summary>
		/// <exclude/>
		bool CacheConfigXml
		{
			get;
		}

		/// <summary>
		/// Gets the category guid for this item.  Where this item will appear in the
		/// Client Configuration Editor.  If empty, then this item will appear in the 'Other
		/// Policies' category.
		/// </summary>
		Guid CategoryGuid
		{
			// Guid.Empty places the item in the Other Policies category.
			get;
		}
	}
}
