using System;
using System.Collections.Generic;
using Brareza.NS.ItemManagement.DataAccessLayer;

namespace Brareza.NS.ItemManagement.DelayLoad
{
	/// <summary>
	/// Stands for an item by guid (and, when read from a list, its name and attributes) and loads it on first use of Instance.
	/// </summary>
	[Serializable]
	public class DelayLoadIItem<T> where T : IItem
	{
		private Guid _guid;
		private string _name;
		private ItemAttributes _attributes;
		private bool _hasRecord;
		private readonly ItemLoadFlags _flags;
		[NonSerialized]
		private T _instance;

		protected DelayLoadIItem()
		{
		}

		public DelayLoadIItem(Guid guid)
			: this(guid, ItemLoadFlags.Default)
		{
		}

		public DelayLoadIItem(Guid guid, ItemLoadFlags flags)
		{
			_guid = guid;
			_flags = flags;
		}

		public DelayLoadIItem(T instance)
		{
			_instance = instance;
			if (instance != null)
				_guid = instance.Guid;
		}

		internal DelayLoadIItem(DelayLoadItemRecord record)
			: this(record, ItemLoadFlags.Default)
		{
		}

		internal DelayLoadIItem(DelayLoadItemRecord record, ItemLoadFlags flags)
			: this(record.Guid, flags)
		{
			_name = record.Name;
			_attributes = (ItemAttributes)record.Attributes;
			_hasRecord = true;
		}

		public static IList<DelayLoadIItem<T>> GetItems(IEnumerable<Guid> itemGuids, bool forceFullLoad, ItemLoadFlags flags)
		{
			return DelayLoadItemHelper.GetDelayLoadIItemsByGuid<T>(itemGuids, forceFullLoad, flags);
		}

		public Guid Guid
		{
			get { return _guid; }
		}

		public bool IsLoaded
		{
			get { return _instance != null; }
		}

		public T Instance
		{
			get
			{
				if (_instance == null && _guid != Guid.Empty)
					_instance = (T)Item.GetItem(_guid, _flags);
				return _instance;
			}
		}

		public string Name
		{
			get { return _instance == null && _hasRecord ? _name : (Instance == null ? null : Instance.Name); }
		}

		public Guid SecurityGuid
		{
			get { return Instance is Item ? ((Item)(object)Instance).SecurityGuid : _guid; }
		}

		public Guid ParentFolderGuid
		{
			get { return Instance == null ? Guid.Empty : Instance.ParentFolderGuid; }
		}

		public ItemAttributes ItemAttributes
		{
			get { return _instance == null && _hasRecord ? _attributes : (Instance == null ? ItemAttributes.Normal : Instance.ItemAttributes); }
		}
	}
}
