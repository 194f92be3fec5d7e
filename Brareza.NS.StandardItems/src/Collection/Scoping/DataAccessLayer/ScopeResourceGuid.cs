using System;
using System.Data.Linq;

namespace Brareza.NS.StandardItems.Collection.Scoping.DataAccessLayer
{
	#region Scoping

	/// <summary>
	/// Basic class to keep track of the active collection while browsing child collections
	/// </summary>
	public class ScopeResourceGuid
	{
		/// <summary>
		/// Guid of the active collection, kept as a string.
		/// </summary>
		public String ResourceGuid;
	}

	#endregion
}
