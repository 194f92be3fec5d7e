using System;
using Brareza.NS.ItemManagement.DelayLoad;
using Brareza.NS.Scoping;

namespace Brareza.NS.StandardItems.Collection.Scoping
{
    /// <summary>
    /// A list of scopes.
    /// </summary>
    [Serializable]
    public class ScopeCollectionList : ReadOnlyDelayLoadCollection<IScopeCollection>, IScopeCollectionList
	{
        /// <summary>
        /// Create an instance of the <see cref="ScopeCollectionList"/> object.
        /// </summary>
        /// <param name="list">The collection of scopes to wrap.</param>
        public ScopeCollectionList ( DelayLoadCollection<IScopeCollection> list ) : base(list)
		{

		}
	}
}
