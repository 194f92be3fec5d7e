using System;
using System.Runtime.InteropServices;

using Brareza.NS.ItemManagement;

namespace Brareza.NS.ItemManagement
{
	/// <summary>
	/// First client config contract; an item returns one fragment of XML for each resource.
	/// </summary>
	[Guid("65AA1331-24E0-4cbc-A532-CF835D7ACE03")]
	public interface IItemClientConfig : IItem, IItemClientConfigSource
	{
		/// <summary>
		/// A Xml formatted string representing a piece of the information
		/// about this resource for specific clientconfig type.
		/// </summary>
		/// <param name="resourceGuid">Resource Guid</param>
		/// <returns>Xml string for some config information</returns>
		string GetConfigXml ( Guid resourceGuid );

		/// <summary>
		/// Indicate whether the Config item is resource specific or share between all computers
		/// </summary>
		bool ResourceSpecific
		{
			// When false, one XML result is shared by all computers and can be reused.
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
	}
}
