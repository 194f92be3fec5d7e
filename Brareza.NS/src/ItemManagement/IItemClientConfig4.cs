using System;
using System.Runtime.InteropServices;
using Brareza.NS.ItemManagement;

namespace Brareza.NS.ItemManagement
{
	/// <summary>
	/// Modern clientconfig that does not rely on unique signatures
	/// </summary>
	[Guid("6C9DEEF9-AC45-425C-AEB0-F40BFDBAECDE")]
	public interface IItemClientConfig4 : IItem, IItemClientConfigSource
	{
		/// <summary>
		/// A Xml formatted string representing a piece of the information about this resource for specific clientconfig type.
		/// This method allows access to the request document.
		/// </summary>
		/// <param name="request">
		/// Requesting resource and request.
		/// </param>
		/// <returns>Xml string for some config information</returns>
		string GetConfigXml ( IClientConfigRequest request );

		/// <exclude />
		string PluginId
		{
			// Identifies the agent plugin that this config targets.
			get;
		}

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
			get;
		}

		/// <exclude />
		int PolicyPriority
		{
			// Priority used to order policies, the same as in IItemClientConfigPriority.
			get;
		}
	}
}
