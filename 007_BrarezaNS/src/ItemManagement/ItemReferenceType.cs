namespace Brareza.NS.ItemManagement
{
	/// <exclude />
	public enum ItemReferenceType
	{
		/// <exclude />
		RelatedChild = 0,

		/// <exclude />
		DependentChild = 1,
		/// <exclude />
		SingletonChild = 2,

		Dependent = DependentChild,

		External = 3,
		Locked = DependentChild,
		Strong = DependentChild,
		Link = DependentChild,
		ItemReference = External,
		Unknown = RelatedChild,
		Default = RelatedChild,
		Weak = External,
		Delegability = External,
		Unmanaged = External,
		ParentLink = RelatedChild,

		Dependency = DependentChild,
		Child = RelatedChild,
		Automatic = 4,
		Base = 5,
		HardReference = 6,
		Inclusive = 7,
		Lookup = 8,
		Normal = 9,
		Owner = 10,
		PredecessorOrOrdinal = 11,
		Recurse = 12,
		Reference = 13,
		ResourceTypeItem = 14,
		Standalone = 15,
		Standard = 16,
		StrongReference = 17,
		Hard = HardReference,
		Soft = Weak,
		Auto = Automatic,
		Requirement = DependentChild
	}
}
