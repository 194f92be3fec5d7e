using System;
using System.Collections.Generic;

namespace Brareza.NS.Utilities
{
	/// <summary>
	/// The strings of one item in one culture by reference; a reference that is absent gives null.
	/// </summary>
	[Serializable]
	public class StringSet
	{
		private readonly Dictionary<string, string> _strings = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

		public StringSet(Guid baseGuid)
		{
			BaseGuid = baseGuid;
		}

		public Guid BaseGuid { get; private set; }

		public int Count
		{
			get { return _strings.Count; }
		}

		public string this[string stringRef]
		{
			get
			{
				string value;
				return stringRef != null && _strings.TryGetValue(stringRef, out value) ? value : null;
			}
		}

		public bool Contains(string stringRef)
		{
			return _strings.ContainsKey(stringRef);
		}

		public void Add(string stringRef, string value)
		{
			_strings[stringRef] = value;
		}
	}
}
