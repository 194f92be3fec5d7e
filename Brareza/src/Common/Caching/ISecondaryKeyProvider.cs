namespace Brareza.Common.Caching
{
    // A cached value that names further keys under which its entry can be invalidated.
    public interface ISecondaryKeyProvider<TKey, TValue>
    {
        void MapSecondaryKeys(ICache<TKey, TValue> cache, TKey key);

        void UnMapSecondaryKeys(ICache<TKey, TValue> cache, TKey key);
    }
}
