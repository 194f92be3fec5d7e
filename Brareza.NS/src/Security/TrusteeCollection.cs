using System;
using System.Collections.Generic;

namespace Brareza.NS.Security {
	using Brareza.NS.Security.Constructs;


	/// <summary>
	/// Defines TrusteeCollection.
	/// </summary>
	[Serializable]
	public class TrusteeCollection : SecurityContainerList<TrusteeCollection, Trustee> {
		#region Constructors

		/// <summary>
		/// Constructor
		/// </summary>
		public TrusteeCollection()
			: base() { }

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="capacity">The initial capacity of the list.</param>
		public TrusteeCollection(int capacity)
			: base(capacity) { }

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="trustees">The trustees to add to this collection.</param>
		public TrusteeCollection(IEnumerable<Trustee> trustees)
			: base(trustees) { }

		#endregion Constructors
		
		#region Methods

		/// <summary>
		/// Create a copy of this object.
		/// </summary>
		/// <returns>The created copy.</returns>
		public override TrusteeCollection Copy() {
			// The copy is a new list holding the same Trustee references, not copies of each
			// trustee.
			return new TrusteeCollection(this); }

		#endregion Methods
	}
}
