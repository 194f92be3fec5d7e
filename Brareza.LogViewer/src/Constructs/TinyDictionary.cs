using System.Collections.Generic;

namespace Brareza.LogViewer.Constructs
{
	/// <summary>
	/// A small dictionary preallocated to its expected size.
	/// </summary>
	public class TinyDictionary<TKey, TValue> : Dictionary<TKey, TValue>
	{
		public TinyDictionary(int capacity) : base(capacity) { }
	}
}
