using System;
using System.Collections.Generic;

using Brareza.NS.ItemManagement;

namespace Brareza.NS.Scheduling
{
	/// <summary>
	/// The registered calendar serializers (items of the calendar serializer class), keyed by their class GUID.
	/// </summary>
	public static class CalendarSerializerFactory
	{
		// Class GUID of the CalendarSerializer item base class.
		private static readonly Guid CalendarSerializerClassGuid = new Guid("59E446F9-C7F1-4FB1-8F5C-3D8379C807B1");

		private static readonly object _lock = new object();
		private static Dictionary<Guid, ICalendarSerializer> _serializers;

		public static IDictionary<Guid, ICalendarSerializer> Serializers
		{
			get
			{
				lock (_lock)
				{
					if (_serializers == null)
					{
						var serializers = new Dictionary<Guid, ICalendarSerializer>();
						foreach (IItem item in ItemHelper.GetItemsByClass(CalendarSerializerClassGuid))
						{
							ICalendarSerializer serializer = item as ICalendarSerializer;
							if (serializer != null)
								serializers[serializer.GetType().GUID] = serializer;
						}
						_serializers = serializers;
					}
					return _serializers;
				}
			}
		}

		public static ICollection<ICalendarSerializer> GetRegisteredCalendarSerializerInstances()
		{
			return Serializers.Values;
		}

		/// <summary>
		/// The serializer whose item types include one of the item's classes; the most important one when several do.
		/// Null when none does.
		/// </summary>
		public static ICalendarSerializer GetSerializerForItem(IItem item)
		{
			var classes = ItemHelper.GetItemBaseClassGuids(item.Guid);
			ICalendarSerializer found = null;
			foreach (ICalendarSerializer serializer in Serializers.Values)
			{
				if (serializer.ItemTypeGuids == null || (found != null && found.Importance >= serializer.Importance))
					continue;
				foreach (Guid typeGuid in serializer.ItemTypeGuids)
				{
					if (classes.Contains(typeGuid))
					{
						found = serializer;
						break;
					}
				}
			}
			return found;
		}

		/// <summary>
		/// Drops the cached serializers so the next use reads them again.
		/// </summary>
		public static void InvalidateSerializerCache()
		{
			lock (_lock)
			{
				_serializers = null;
			}
		}
	}
}
