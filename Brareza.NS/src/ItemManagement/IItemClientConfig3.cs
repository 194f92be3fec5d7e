using System;
using System.Runtime.InteropServices;
using System.Xml;

using Brareza.NS.ItemManagement;

namespace Brareza.NS.ItemManagement
{
	/// <summary>
	/// Obsolete, and kept only so that existing implementers still compile.
	/// </summary>
	[Guid("C836668B-EF0B-4d50-9CA8-FB21F5139653")]
	[Obsolete("Not used, will be removed. TK @ 2015/06/19 (replacement: IItemClientConfig4)")]
	public interface IItemClientConfig3 : IItem, IItemClientConfigSource
	{
		/// <summary>
		/// A Xml formatted string representing a piece of the information
		/// about this resource for specific clientconfig type. This
		/// method allows it to handle various version of the CalCfg.dll
		/// </summary>
		/// <param name="resourceGuid">Resource Guid</param>
		/// <param name="requestXml">Xml portion of the request. This
		/// value should equal the r_xmlParms column in the httpRequestResource
		/// method.
		/// </param>
		/// <param name="sPluginVersion">
		/// Version of the CalCfg.dll.
		/// </param>
		/// <returns>Xml string for some config information</returns>
		string GetConfigXml ( Guid resourceGuid, string requestXml, string sPluginVersion );

		/// <summary>
		/// Indicate whether the Config item is resource specific or share between all computers
		/// </summary>
		bool ResourceSpecific
		{
			// Same meaning as in the other client config versions.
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
