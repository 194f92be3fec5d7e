namespace Brareza.NS.Targeting
{
	/// <summary>
	/// The kind of source a target filter draws its resources from.
	/// </summary>
	public enum TargetFilterType
	{
		/// <summary>
		/// ScopeCollection is 0 and so is the default filter type.
		/// </summary>
		ScopeCollection = 0,
		ResourceCollection = 1,
		IndividualResources = 2,

		Scope = ScopeCollection,
		Resource = IndividualResources,
		DynamicQuery = IndividualResources,
		ResourceAttribute = 3
	}
}
