namespace Brareza.NS.UI.Calendar
{
	/// <summary>
	/// Types of filtering for calendar entries.
	/// </summary>
	public enum CalendarFilterByType
	{
		/// <summary>
		/// All is zero and therefore the default of an unset filter value.
		/// </summary>
		All,
		Resource,
		ResourceTarget
	}
}
