namespace Brareza.NS.Licensing
{
	/// <summary>
	/// Allowed License Status Table Policy types
	/// </summary>
	public enum LicenseStatusTablePolicyType
	{
		/// <summary>
		/// The numeric values are explicit, so stored policy types keep their meaning if members
		/// are reordered.
		/// </summary>
		Server        = 0,
		Inventory     = 1,
		ConcurrentUser  = 2,
		Agent = 3,
		Unlimited = 4,
		Custom = 5
	}
}
