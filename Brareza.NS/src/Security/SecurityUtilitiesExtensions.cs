using System.Collections.Generic;

namespace Brareza.NS.Security {
	using Brareza.NS.Security.Constructs;


	/// <summary>
	/// Both helpers return early on the first deciding entry; on an empty list IsAll returns true
	/// and IsAny returns false.
	/// </summary>
	internal static class SecurityUtilitiesExtensions {

		/// <summary>
		/// Performs a `&amp;&amp;` type operation on the list of booleans
		/// </summary>
		public static bool IsAll(this IList<bool> me, bool value) {
			for (int i = 0; i < me.Count; ++i) {
				if (me[i] != value)
					return false; }

			return true; }

		/// <summary>
		/// Performs a `||` type operation on the list of booleans
		/// </summary>
		public static bool IsAny(this IList<bool> me, bool value) {
			for (int i = 0; i < me.Count; ++i) {
				if (me[i] == value)
					return true; }

			return false; }
	}
}
