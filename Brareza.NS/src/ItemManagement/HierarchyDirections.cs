namespace Brareza.NS.ItemManagement
{
	/// <summary>
	/// Directions in which items of a class migrate in a server hierarchy.
	/// </summary>
	public enum HierarchyDirections
	{
		MigrateUp = 1,
		MigrateDown = 2,
		BothDirections = 3,
		NotSupported = 4
	}
}
