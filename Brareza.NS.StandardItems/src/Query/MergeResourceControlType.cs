using System;

namespace Brareza.NS.StandardItems.Query
{
	/// <summary>
	/// Private different resource control types to construct on the merged field screen
	/// </summary>
	[Obsolete("6.0 reporting will be removed at some future date.")]
	public enum MergeResourceControlType
	{
		/// <summary>
		/// No control to add
		/// </summary>
		None,
		/// <summary>
		/// Normal label with text 
		/// </summary>
		Label,
		/// <summary>
		/// Checkbox allowing users to check/uncheck controls
		/// </summary>
		CheckBox,
		/// <summary>
		/// RadioButton, mainly used for user selecting Report name or Field display name in merged fields options
		/// </summary>
		RadioButton,
		/// <summary>
		/// Hyperlink without drilldown links
		/// </summary>
		HyperLink,
		/// <summary>
		/// Hyperlink with drilldown links
		/// </summary>
		LinkButton
	}
}
