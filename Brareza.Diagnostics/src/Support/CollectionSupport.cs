namespace Brareza.Diagnostics.Support {
	using System;
	using System.Collections;
	using System.Reflection;

	/// <summary>
	/// Provides support methods for working with collections.
	/// </summary>
	public sealed class CollectionSupport {
		private CollectionSupport() {
		}
		/// <summary>
		/// State of rehash method detection occurs across entire class, before instances
		/// are constructed.
		/// </summary>
		private static int rehashState = 0; // 0 = unknown, 1 = available, 2 = unavailable
		/// <summary>
		/// Method info for rehash method.
		/// </summary>
		private static MethodInfo rehashMethod = null;
		/// <summary>
		/// Sync root for static initialization.
		/// </summary>
		private static readonly object rehashSyncRoot = new object();
		/// <summary>
		/// This shared empty argument array avoids an allocation on each Invoke.
		/// </summary>
		private static readonly object[] EmptyParameters = new object[0];
		/// <summary>
		/// Rehashes a hashtable if the underlying framework supports it.
		/// This method is optional.  If the method is not supported, then the rehashing is skipped.
		/// This method is useful if the hashtable exhibits poor distribution.
		/// </summary>
		/// <param name="hashtable">The hash table to rehash.</param>
		/// <returns>True if the rehash succeeded, false if this capability is not supported by the underlying framework.</returns>
		public static bool Rehash(Hashtable hashtable) {
			if (hashtable == null) {
				return false;
			}

			// Detect if rehash method is available
			if (rehashState == 0) {
				// The state is checked again under the lock, so the reflection lookup runs only
				// once.
				lock (rehashSyncRoot) {
					if (rehashState == 0) {
						try {
							// A non-public parameterless instance method named "rehash" is looked
							// up. If it is not found, every later call returns false.
							rehashMethod = typeof(Hashtable).GetMethod("rehash",
								BindingFlags.NonPublic | BindingFlags.Instance, null, Type.EmptyTypes, null);

							if (rehashMethod == null) {
								rehashState = 2;
							} else {
                                rehashState = 1;
							}
						} catch {
							rehashState = 2;
						}
					}
				}
			}

			// Attempt to call rehash method.
			if (rehashState == 1
				&& rehashMethod != null) {
				try {
					// Any failure, including a wrapped exception from the invoked method, disables
					// rehashing for all tables.
					rehashMethod.Invoke(hashtable, EmptyParameters);
					return true;
				} catch {
					rehashState = 2;
				}
			}

			return false;
		}
	}
}
