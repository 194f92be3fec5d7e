/*
 * Contract for a store of objects keyed by string, read and written through an indexer.
 */
namespace Brareza.NS.Caching
{
	public interface ILocalSessionCache
	{
		object this[string dataKey] { get; set; }
	}
}
