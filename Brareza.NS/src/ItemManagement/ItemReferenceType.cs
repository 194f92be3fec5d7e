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
		SingletonChild = 2
	}
}
