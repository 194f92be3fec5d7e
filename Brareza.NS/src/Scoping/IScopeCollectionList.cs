using System;

namespace Brareza.NS.Scoping
{
	// A read-only list of scope collections, such as the children of a scope.
	public interface IScopeCollectionList : IReadOnlyDelayLoadCollection< IScopeCollection >
	{
	}
}
