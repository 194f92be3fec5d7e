namespace Brareza.NS.UI.Controls
{
	/// <summary>
	/// Download blockout units
	/// </summary>
	public enum BlockoutUnits
	{
		/// <summary>
		/// Values are explicit, so reordering members does not change them.
		/// </summary>
		Download = 0,
		Total = 1
	}
}
