/*
 * Keeps PropertyBinding items in CollectionBase's list, adding typed access by position and
 * lookups by component and property. Lookups scan in insertion order and return the first item
 * whose RefersTo accepts the keys, or null if none does.
 */
using System;
using System.Collections;

namespace Brareza.Common.UI.Components
{
	public class PropertyBindingCollection : CollectionBase
	{
		#region public PropertyBindingCollection()

		public PropertyBindingCollection() {}

		#endregion public PropertyBindingCollection()

		#region List object

		/// <summary>
		/// Returns the zero-based position of the new item, which is the count before adding.
		/// </summary>
		public virtual int Add(PropertyBinding item)
		{
			return List.Add(item);
		}

		public bool Contains(PropertyBinding item)
		{
			return List.Contains(item);
		}

		public void CopyTo(Array array, int index)
		{
			List.CopyTo(array, index);
		}

		public int IndexOf(PropertyBinding item)
		{
			return List.IndexOf(item);
		}

		public void Insert(int index, PropertyBinding item)
		{
			List.Insert(index, item);
		}

		public void Remove(PropertyBinding item)
		{
			List.Remove(item);
		}

		public new PropertyBinding this[int index]
		{
			get
			{
				// Casts the stored object back to PropertyBinding.
				return (PropertyBinding)List[index];
			}

			set
			{
				List[index] = value;
			}
		}

		#endregion List object
		#region this[IComponent]

		public PropertyBinding this[System.ComponentModel.IComponent component]
		{
			get
			{
				// Passes a null property, so what matches depends on how RefersTo treats null.
				return this[component, null];
			}
		}

		#endregion this[IComponent]
		#region this[IComponent, PropertyDescriptor]

		public PropertyBinding this[System.ComponentModel.IComponent component, System.ComponentModel.PropertyDescriptor property]
		{
			get
			{
				// The first match wins, so a later duplicate is never returned by this lookup.
				foreach (PropertyBinding propertyBinding in (IEnumerable)InnerList)
					if (propertyBinding.RefersTo(component, property))
						return propertyBinding;
				return null;
			}
		}

		#endregion this[IComponent, PropertyDescriptor]
		#region this[String, String]

		public PropertyBinding this[string componentName, string propertyName]
		{
			get
			{
				foreach (PropertyBinding propertyBinding in (IEnumerable)InnerList)
					if (propertyBinding.RefersTo(componentName, propertyName))
						return propertyBinding;
				// Null means no item matched the two names.
				return null;
			}
		}

		#endregion this[String, String]
	}
}
