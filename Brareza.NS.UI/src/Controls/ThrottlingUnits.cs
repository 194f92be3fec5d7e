namespace Brareza.NS.UI.Controls
{
	/// <summary>
	/// Throttling units
	/// </summary>
	public enum ThrottlingUnits
	{
		/// <summary>
		/// Percents is zero and therefore the default unit.
		/// </summary>
		Percents = 0,
		KB = 1
	}
}
