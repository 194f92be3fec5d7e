using System;

namespace Brareza.NS.Scoping
{
	// A read-only list of scope sets.
	public interface IScopeSetList : IReadOnlyDelayLoadCollection< IScopeSet >
	{
	}
}
