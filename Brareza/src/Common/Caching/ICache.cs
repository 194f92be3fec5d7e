namespace Brareza.Common.Caching
{
    public interface ICache<TKey, TValue>
    {
        bool TryGetValue(TKey key, out TValue value);

        void Add(TKey key, TValue value);

        bool Invalidate(TKey key);

        void MapSecondaryKey(object secondaryKeyType, TKey key, object secondaryKey);

        void UnMapSecondaryKey(object secondaryKeyType, TKey key, object secondaryKey);
    }
}
