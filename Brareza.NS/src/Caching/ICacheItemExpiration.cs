namespace Brareza.NS.Caching
{
	/// <summary>
	/// Summary description for ICacheItemExpiration.
	/// </summary>
	/// <remarks>Cache item expiration is an implementable interface that can be applied to both a free-standing
	/// control or to a custom cache item. The benefit of this approach is that the caching layer does not have to 
	/// know anything about the clock cycles and timings of a given cache item. It simply acts upon a yes/no query.</remarks>
	[System.Obsolete("This will be removed or made internal to the platform.")]
	public interface ICacheItemExpiration
	{
		/// <summary>
		/// The cache acts only on this yes or no answer and knows nothing of the clock behind it.
		/// </summary>
		bool HasExpired();
		/// <summary>
		/// Lets the expiration react when the cache signals it, for example to reset a sliding
		/// window.
		/// </summary>
		void Notify();
	}
}
