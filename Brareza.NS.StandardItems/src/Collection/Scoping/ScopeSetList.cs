/*
 * A read-only, delay-loaded list of scope sets that wraps an existing delay-load collection and
 * exposes it through the scope set list interface.
 */
using System;
using Brareza.Common;

using Brareza.NS.ItemManagement;
using Brareza.NS.Logging;
using Brareza.NS.ItemManagement.DelayLoad;

namespace Brareza.NS.StandardItems.Collection.Scoping
{
	[Serializable]
	public class ScopeSetList : ReadOnlyDelayLoadCollection<Brareza.NS.Scoping.IScopeSet>, Brareza.NS.Scoping.IScopeSetList
	{
        public ScopeSetList(DelayLoadCollection<Brareza.NS.Scoping.IScopeSet> list)
            : base(list)
        {
		}
	}
}
