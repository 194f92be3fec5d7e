namespace Brareza.NS.ResourceManagement
{
	/// <summary>
	/// Summary description for DataClassType.
	/// </summary>
	public enum DataClassType : int
	{
		/// <summary>
		/// No explicit values are given, so these are 0, 1 and 2 in declaration order; inserting a
		/// member renumbers those after it.
		/// </summary>
		Inventory,
		Event,
		Common
	}
}
