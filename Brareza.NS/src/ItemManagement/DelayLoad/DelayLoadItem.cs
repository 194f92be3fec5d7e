using System;
using Brareza.Common;
using Brareza.NS.ItemManagement.DataAccessLayer;

namespace Brareza.NS.ItemManagement.DelayLoad
{
	/// <summary>
	/// This class is provided for backwards compatibility.  Please use the more general DelayLoadIItem&lt;T&gt;.
	/// </summary>
	[Serializable]
	[Obsolete("Use DelayLoadIItem instead.", false)]
	public class DelayLoadItem<T> : DelayLoadIItem<T> where T : IItem
	{
		/// <summary>
		/// Null constructor required for Serialization.  See ISerializable
		/// </summary>
		protected DelayLoadItem()
		{
		}

		/// <summary>
		/// Initializes the instance, setting the Guid to the specified value.
		/// </summary>
		/// <param name="guid">The resource guid to which to link the item.  Can be Guid.Empty, however the item is useless unless SetTarget() is called later to set the item resource.
		/// </param>
		public DelayLoadItem(Guid guid) : base(guid)
		{
		}

		/// <summary>
		/// Initializes the instance, setting the guid and flags as specified.
		/// </summary>
		/// <param name="guid">The resource guid to which to link the item.  Can be Guid.Empty, however the item is useless unless SetTarget() is called later to set the item resource.</param>
		/// <remarks>If guid is Guid.Empty, flags are ignored</remarks>
		public DelayLoadItem(Guid guid, ItemLoadFlags flags) : base(guid, flags)
		{
		}

		/// <summary>
		/// Initializes the instance, setting the instance as specified.
		/// </summary>
		/// <param name="instance">The item instance</param>
		/// <remarks>flags are not used unless the instance is initialized manually.
		/// Generally, an instance should be provided when you either have
		/// an instance in hand at instantiation, or you will be manually loading
		/// the instance rather than relying on delayload.
		/// </remarks>

		public DelayLoadItem(T instance) : base( instance )
		{
		}

		/// <summary>
		/// These constructors take a DelayLoadItemRecord and pass it to the base. They are
		/// internal, so only this assembly can build an item from a record.
		/// </summary>
		internal DelayLoadItem(DelayLoadItemRecord record) : base(record)
		{
		}

		/// <summary>
		/// Same as above, with the flags also passed to the base.
		/// </summary>
		internal DelayLoadItem(DelayLoadItemRecord record, ItemLoadFlags flags) : base(record, flags)
		{
		}
	}

	/// <summary>
	/// This class is provided for backwards compatibility.  Please use the more general DelayLoadIItem&lt;T&gt;.
	/// </summary>
	[Serializable]
	[Obsolete("Use DelayLoadIItem instead.", false)]
	public class DelayLoadItem : DelayLoadIItem<Item>
	{
		/// <summary>
		/// Null constructor required for Serialization.  See ISerializable
		/// </summary>
		protected DelayLoadItem()
		{
		}

		/// <summary>
		/// Initializes the instance, setting the Guid to the specified value.
		/// </summary>
		/// <param name="guid">The resource guid to which to link the item.  Can be Guid.Empty, however the item is useless unless SetTarget() is called later to set the item resource.
		/// </param>
		public DelayLoadItem(Guid guid) : base(guid)
		{
		}

		/// <summary>
		/// Initializes the instance, setting the guid and flags as specified.
		/// </summary>
		/// <param name="guid">The resource guid to which to link the item.  Can be Guid.Empty, however the item is useless unless SetTarget() is called later to set the item resource.</param>
		/// <remarks>If guid is Guid.Empty, flags are ignored</remarks>
		public DelayLoadItem(Guid guid, ItemLoadFlags flags) : base(guid, flags)
		{
		}

		/// <summary>
		/// Initializes the instance, setting the instance as specified.
		/// </summary>
		/// <param name="instance">The item instance</param>
		/// <remarks>flags are not used unless the instance is initialized manually.
		/// Generally, an instance should be provided when you either have
		/// an instance in hand at instantiation, or you will be manually loading
		/// the instance rather than relying on delayload.
		/// </remarks>

		public DelayLoadItem(Item instance) : base( instance )
		{
		}

		/// <summary>
		/// These constructors take a DelayLoadItemRecord and pass it to the base. They are
		/// internal, so only this assembly can build an item from a record.
		/// </summary>
		internal DelayLoadItem(DelayLoadItemRecord record) : base(record)
		{
		}

		/// <summary>
		/// Same as above, with the flags also passed to the base.
		/// </summary>
		internal DelayLoadItem(DelayLoadItemRecord record, ItemLoadFlags flags) : base(record, flags)
		{
		}

	}
}
