using System;
using System.Collections;
using System.ComponentModel;

namespace Brareza.Common.UI
{
	// The localization bindings of a StringLocalizationBinder, in insertion order.
	[Serializable]
	public class LocalizationBindingCollection : CollectionBase
	{
		public int Add(LocalizationBinding item)
		{
			return List.Add(item);
		}

		public LocalizationBinding this[IComponent component, PropertyDescriptor property]
		{
			get
			{
				foreach (LocalizationBinding binding in InnerList)
					if (binding.RefersTo(component, property))
						return binding;
				return null;
			}
		}
	}
}
