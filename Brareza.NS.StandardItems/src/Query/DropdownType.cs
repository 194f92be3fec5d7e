namespace Brareza.NS.StandardItems.Query
{
	/// <summary>
	/// Describes what type of dropdown to use for <see cref="DropdownField"/>
	/// </summary>
	public enum DropdownType
	{
		/// <summary>
		/// Use a Fixed dropdown list
		/// </summary>
		FixedList = 0,
		/// <summary>
		/// Use an Sql Query to populate the dropdown list
		/// </summary>
		SqlQuery = 1
	}
}
