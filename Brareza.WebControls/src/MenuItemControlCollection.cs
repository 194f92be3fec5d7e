/*
 * Typed list of MenuItemControl items built on CollectionBase, with each member passing through to
 * the inherited List.
 */
using System;
using System.Collections;

using System.Web.UI;

namespace Brareza.WebControls
{
	public class MenuItemControlCollection
		: CollectionBase
		, INamingContainer
	{
		public MenuItemControl this[int index]
		{
			get
			{
				// The cast throws InvalidCastException if the stored item is not a
				// MenuItemControl.
				return (MenuItemControl)List[index];
			}
			set
			{
				List[index] = value;
			}
		}
		public int Add(MenuItemControl menuItemControl)
		{
			// Returns the zero-based index of the new item, which equals the previous Count.
			return List.Add(menuItemControl);
		}
		public void Insert(int index, MenuItemControl menuItemControl)
		{
			List.Insert(index,menuItemControl);
		}
		public void Remove(MenuItemControl menuItemControl)
		{
			List.Remove(menuItemControl);
		}
		public void RemoveAt(int index)
		{
			List.RemoveAt(index);
		}
		public bool Contains(MenuItemControl menuItemControl)
		{
			return List.Contains(menuItemControl);
		}
	}
}
