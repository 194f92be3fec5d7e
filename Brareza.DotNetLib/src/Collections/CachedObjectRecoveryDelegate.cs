namespace Brareza.DotNetLib.Collections
{
	/// <summary>
	/// Rebuilds the value of the cached entry with the given key.
	/// </summary>
	public delegate TValue CachedObjectRecoveryDelegate<TKey, TValue>(TKey key);
}
