using System;
using System.Runtime.InteropServices;

using Brareza.NS.Scoping;

namespace Brareza.NS.Targeting
{
	/// <summary>
	/// A filter that specifies a resources, scope collections, or resource collections to include in a list derived from serveral methods.
	/// </summary>
	[GuidAttribute("0F8D6B57-9E49-4732-A420-4B7F59E186A8")]
	public interface ITargetFilter
	{
        /// <summary>
        /// This interface is an event which generates call-backs when a filter has been updated.
        /// </summary>
		event ResourceTargetFilterChangeDelegate Changed;

		/// <summary>
		/// Gets a unique logical access to a value list.
		/// </summary>
		Guid	FilterGuid	{ get; }

		/// <summary>
		/// The filter type
		/// </summary>
		TargetFilterType Type	{get;}

		/// <summary>
		/// How this filter's results affect the union of all filter results of a given resource target.
		/// </summary>
		ResourceTargetOperation	Operation	{ get; set;}

		/// <summary>
		/// Calculate the resources, members of this collection.
		/// </summary>
		/// <returns>CmResourceTargetList</returns>
		/// <permission>Allowed for all to call.</permission>
		IResourceList		Evaluate();
	}

	/// <summary>
	/// Delegate handler for change events.
	/// </summary>
	public delegate void	ResourceTargetFilterChangeDelegate();
}
