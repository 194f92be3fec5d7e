using System;
using System.Collections.Generic;

namespace Brareza.NS.Security.Constructs
{
	// A list of security objects (trustees, entries) that can copy itself as its own type.
	[Serializable]
	public abstract class SecurityContainerList<TList, T> : List<T>
		where TList : SecurityContainerList<TList, T>
	{
		protected SecurityContainerList()
		{
		}

		protected SecurityContainerList(int capacity)
			: base(capacity)
		{
		}

		protected SecurityContainerList(IEnumerable<T> items)
			: base(items)
		{
		}

		public abstract TList Copy();
	}
}
