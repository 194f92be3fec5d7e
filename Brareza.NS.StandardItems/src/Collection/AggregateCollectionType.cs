/*
 * Names the two ways collections can be combined: intersection or difference.
 */
namespace Brareza.NS.StandardItems.Collection
{
	public enum AggregateCollectionType
	{
		Intersection = 0,
		Difference = 1
	}
}
