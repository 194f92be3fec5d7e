using System;
using System.Diagnostics.CodeAnalysis;
using System.Collections.Generic;

namespace Alvovio.Installation.Xml
{
	/// <summary>
	/// Provides partial functionality of a keyed collection.
	/// </summary>
	/// <typeparam name="TKey">the key type</typeparam>
	/// <typeparam name="TValue">the value type</typeparam>
	[SuppressMessage("Microsoft.Naming", "CA1715:IdentifiersShouldHaveCorrectPrefix", MessageId = "T", 
		Justification = "TKey, TValue are formal parameter types")]
	public class StoreEntity<TKey, TValue> where TValue : class
	{
		/// <summary>
		/// The key to retrieve the value from the dataStore collection
		/// </summary>
		TKey _key;

		/// <summary>
		/// The underlying collection
		/// </summary>
		IDictionary<TKey, TValue> _dataStore;

		/// <summary>
		/// Initializes a new instance <see cref="StoreEntity{TKey, TValue}"/>
		/// </summary>
		/// <param name="key">the key of collection item</param>
		/// <param name="dataStore">the underlying collection</param>
		public StoreEntity(TKey key, IDictionary<TKey, TValue> dataStore)
		{
			// When TKey is a value type this check can never be true.
			if (key == null)
				throw new ArgumentException("key");

			_key = key;
			// The dictionary is held by reference, not copied, so Value reflects entries added or
			// removed after construction.
			_dataStore = dataStore;
		}

		/// <summary>
		/// Retrieves the value or null if collection doesn't have it.
		/// </summary>
		public TValue Value
		{
			get
			{
				TValue value;
				// When the key is missing, TryGetValue leaves value at default, which is null
				// because TValue is constrained to class.
				_dataStore.TryGetValue(_key, out value);

				return value;
			}
		}

        /// <summary>
        /// Converts a <see cref="StoreEntity{TKey, TValue}"/> to its underlying <see cref="Value"/>.
        /// </summary>
        /// <param name="storeEntity">an existing instance of <see cref="StoreEntity{TKey, TValue}"/></param>
        /// <returns>the <see cref="Value"/> or null</returns>
		public static implicit operator TValue(StoreEntity<TKey, TValue> storeEntity)
		{
			// A null entity converts to null instead of throwing.
			if (storeEntity == null)
				return null;

			return storeEntity.Value;
		}
	}
}
