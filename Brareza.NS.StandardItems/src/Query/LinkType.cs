using System;

namespace Brareza.NS.StandardItems.Query
{
	/// <summary>
	/// When constructing a menu for a linked field, this enum
	/// holds the type of dialog to show when the menu item is selected
	/// </summary>
	[Obsolete("6.0 reporting will be removed at some future date.")]
	public enum LinkType
	{
		/// <summary>
		/// Don't do anything
		/// </summary>
		None,
		/// <summary>
		/// List the links in a ResourceSelector
		/// </summary>
		ResourceSelector,
		/// <summary>
		/// List the links in a FieldSelector
		/// </summary>
		FieldSelector,
		/// <summary>
		/// List the links in a CriteriaSelector
		/// </summary>
		CriteriaSelector,
		/// <summary>
		/// List the links in a SortSelector
		/// </summary>
		SortSelector,
		/// <summary>
		/// List the links in a GroupBySelector
		/// </summary>
		GroupBySelector,
		/// <summary>
		/// List the links in a AggregateSelector
		/// </summary>
		AggregateSelector
	}
}
