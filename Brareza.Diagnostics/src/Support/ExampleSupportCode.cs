/*
 * Two small enums: the direction of an item reference, and the kind of child link.
 */
namespace Brareza.Diagnostics.Support
{
	public enum ItemReferenceDirection
	{
		Parent,
		Child
	}
	public enum ItemReferenceType
	{
		RelatedChild,
		DependentChild,
		SingletonChild
	}
}
