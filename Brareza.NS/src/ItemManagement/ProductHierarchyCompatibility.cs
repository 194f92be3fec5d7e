namespace Brareza.NS.ItemManagement
{
	/// <summary>
	/// Enum that represents whether the product tree these items have can be
	/// replicated onto the destination machine.
	/// </summary>
	public enum ProductHierarchyCompatibility
	{
		/// <summary>
		/// the destination machine has the specified product in the required state, and all items in the hierarchy can be replicated onto that machine
		/// </summary>
		Full,
		/// <summary>
		/// the destination machine has the specified product in the required state, and only some items can be replicated onto that machine
		/// </summary>
		Partial,
		/// <summary>
		/// the destination machine does not have the specified product in the required state, or cannot run that version of NS, or the destination machine is not NS, so products cannot be replicated
		/// </summary>
		None
	}
}
