using System;
using System.Resources;

using Brareza.Resource;
using Brareza.NS.Logging;

namespace Brareza.NS.StandardItems.Query
{
	/// <summary>
	/// Used to override the SwapLabels property of a filterable resource class
	/// </summary>
	[Serializable(), Obsolete("6.0 reporting will be removed at some future date.")]
	public enum SwapLabelsOverride
	{
		/// <summary>
		/// Use the SwapLabels property defined in the FilterableResourceClass
		/// </summary>
		None,
		/// <summary>
		/// Set the SwapLabels = true
		/// </summary>
		True,
		/// <summary>
		/// Set the SwapLabels = false
		/// </summary>
		False
	}
}
