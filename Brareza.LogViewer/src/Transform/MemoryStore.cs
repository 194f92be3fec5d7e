using System;
using System.Collections.Generic;
using System.ComponentModel;

using Brareza.LogViewer.Constructs;
using Brareza.LogViewer.Interfaces;

namespace Brareza.LogViewer.Transform
{
	/// <summary>
	/// The bottom store: entries in arrival order, one per data hash, at most MaxCount of them.
	/// Sorting and filtering are left to the LogDataStoreTransform above it.
	/// </summary>
	public class MemoryStore : ILogDataStore
	{
		private readonly List<LogData> _items = new List<LogData>();
		private readonly Dictionary<Guid, int> _index = new Dictionary<Guid, int>();
		private long _statsStart = DateTime.UtcNow.Ticks;
		private int _statsCount;

		public MemoryStore(int maxCount)
		{
			MaxCount = maxCount;
		}

		public ILogDataStore InnerStore { get { return null; } }

		public int MaxCount { get; set; }

		public void Insert(IList<LogData> data)
		{
			List<LogData> added = new List<LogData>(data.Count);
			lock (_items)
			{
				foreach (LogData d in data)
				{
					// Entries past the limit are dropped; a hash already stored is not added twice.
					if (d == null || _items.Count >= MaxCount || _index.ContainsKey(d.DataHash))
						continue;
					_index[d.DataHash] = _items.Count;
					_items.Add(d);
					added.Add(d);
				}
				if (CollectStats)
					_statsCount += added.Count;
			}
			if (added.Count > 0 && DataInserted != null)
				DataInserted(this, added);
		}

		public LogData Retrieve(int index)
		{
			lock (_items)
				return index < 0 || index >= _items.Count ? null : _items[index];
		}

		public LogData Retrieve(Guid hash)
		{
			lock (_items)
			{
				int i;
				return _index.TryGetValue(hash, out i) ? _items[i] : null;
			}
		}

		public IList<LogData> RetrieveRange(int index, int length)
		{
			lock (_items)
			{
				index = Math.Max(0, index);
				return _items.GetRange(index, Math.Max(0, Math.Min(length, _items.Count - index)));
			}
		}

		public int RetrieveRange(int index, int length, LogData[] results)
		{
			IList<LogData> li = RetrieveRange(index, length);
			li.CopyTo(results, 0);
			return li.Count;
		}

		public int DataHashToIndex(Guid dataHash)
		{
			lock (_items)
			{
				int i;
				return _index.TryGetValue(dataHash, out i) ? i : -1;
			}
		}

		public void Clear()
		{
			lock (_items)
			{
				_items.Clear();
				_index.Clear();
			}
		}

		public int Count { get { lock (_items) return _items.Count; } }

		public int Capacity { get { lock (_items) return _items.Capacity; } }

		public void EnsureCapacity(int size)
		{
			lock (_items)
				if (_items.Capacity < size)
					_items.Capacity = Math.Min(size, MaxCount);
		}

		public LogFilterPair Filters { get; set; }

		public PriorityFilter PriorityFilter { get; set; }

		public event DataInsertedEventHandler DataInserted;

		public LogSortType SortType { get; set; }

		public ListSortDirection SortOrder { get; set; }

		public bool SetSort(LogSortType t, ListSortDirection o)
		{
			// Arrival order is kept; only the transform sorts.
			return false;
		}

		public bool CollectStats { get; set; }

		/// <summary>Entries per second since the last ClearStats.</summary>
		public double GrowSpeed
		{
			get
			{
				double seconds = TimeSpan.FromTicks(DateTime.UtcNow.Ticks - _statsStart).TotalSeconds;
				return seconds > 0 ? _statsCount / seconds : 0;
			}
		}

		public void ClearStats()
		{
			_statsStart = DateTime.UtcNow.Ticks;
			_statsCount = 0;
		}

		public void Dispose()
		{
			Clear();
		}
	}
}
