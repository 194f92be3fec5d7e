/*
 * Provides a per-thread, reference-counted item cache. GetContext creates the thread's instance on
 * the first call and only raises its count on later calls. Each Dispose lowers the count, and once
 * it drops below zero the held database context is released and the instance is cleared. While an
 * instance exists, GetItem, GetSingleItemByClass and TryGetItem serve items from its caches, and
 * otherwise they go straight to Item or ItemHelper.
 */
using System;
using System.Linq;
using Brareza.NS.Caching;
using Brareza.NS.ContextManagement;
using Brareza.NS.ItemManagement;
using Brareza.Profiling.Support;

namespace Brareza.NS.UI.Calendar
{
	/// <summary>
	/// Serves as a cache of items for changes made via calendar which are supposed 
	/// to saved at the end of a PostBack.
	/// </summary>
	/// <seealso cref="CalendarScheduleControl"/>
	/// <seealso cref="CalendarScheduleControl.SaveSchedule"/>
	internal sealed class CalendarContext : IDisposable
	{
		/// <summary>
		/// Each thread sees only its own context; another thread's context can be shared only by
		/// passing it to GetContext(ctx).
		/// </summary>
		[ThreadStatic]
		private static CalendarContext _instance;

		/// <summary>
		/// Counts extra holders: the first GetContext leaves it at 0, so two calls give 1, the
		/// first Dispose makes it 0 and the second makes it -1, which releases the context.
		/// </summary>
		private int _refs;

		private readonly PermanentIItemCache _items;
		private readonly SingleIItemByClassCache _singletons;
		private IDisposable _dbctx;

		private CalendarContext()
		{
			_dbctx = ThreadDatabaseContext<AdminDatabaseContext>.GetTopContext();
			_items = new PermanentIItemCache(128);
			_singletons = new SingleIItemByClassCache(_items, 16);
		}

		public static IDisposable GetContext()
		{
			var ctx = _instance;

			// The work runs in a finally block because a thread abort does not interrupt a finally
			// block, so the count and the instance are updated together.
			try { }
			finally
			{
				if (ctx != null)
				{
					++ctx._refs;
				}
				else
				{
					ctx = new CalendarContext();
					_instance = ctx;
				}
			}

			return ctx;
		}

		internal static IDisposable GetContext(CalendarContext ctx)
		{
			if (ctx == null)
			{
				return GetContext();
			}

			var current = _instance;

			try { }
			finally
			{
				if (current == null)
				{
					_instance = (current = ctx);
					if (current._dbctx == null)
					{
						current._dbctx = ThreadDatabaseContext<AdminDatabaseContext>.GetTopContext();
					}

					// An adopted context restarts at zero whatever count it carried before.
					current._refs = 0;
				}
				else
				{
					// Entries from the passed context overwrite same-keyed entries in the current
					// one, and the passed context itself is not installed.
					foreach (var item in ctx._items)
					{
						current._items[item.Key] = item.Value;
					}

					foreach (var singleton in ctx._singletons)
					{
						current._singletons[singleton.Key] = singleton.Value;
					}

					++current._refs;
				}
			}

			return current;
		}

		public void Dispose()
		{
			if (--_refs < 0)
			{
				SafeOps.SafeDispose(ref _dbctx);
				_instance = null;
			}
		}

		public static T GetItem<T>(Guid guid, ItemLoadFlags flags)
			where T : IItem
		{
			var ctx = _instance;

			if (ctx != null)
			{
				return (T)ctx._items.Get(guid, flags);
			}

			return Item.GetItem<T>(guid, null, flags);
		}

		public static T GetSingleItemByClass<T>(Guid classGuid, ItemLoadFlags flags)
			where T : IItem
		{
			var ctx = _instance;

			if (ctx != null)
			{
				return ctx._singletons.Get<T>(classGuid, flags);
			}

			var items = ItemHelper.GetItemsByClass(classGuid, ItemLoadFlags.Create);

			// Without a context, items of the class are loaded with the Create flag and the first
			// one is returned, or default if there are none.
			if (items == null)
			{
				return default(T);
			}

			return (T)items.FirstOrDefault();
		}

		internal static bool TryGetItem(Guid guid, out Item item)
		{
			var ctx = _instance;

			if (ctx != null)
			{
				// An entry that is cached but isn't an Item yields false without consulting
				// Item.TryGetItem.
				var i = ctx._items[guid];
				if (i != null)
				{
					item = i as Item;
					return item != null;
				}

				if (Item.TryGetItem(guid, out item))
				{
					if (item != null)
					{
						// Found items are cached for later lookups; a successful lookup that
						// returns null is reported as true but not cached.
						ctx._items[guid] = item;
					}

					return true;
				}

				return false;
			}

			return Item.TryGetItem(guid, out item);
		}
	}
}
