using System;

namespace Brareza.NS.ItemManagement
{
	/// <summary>
	/// Marks a property of an item as hierarchy editable under the given name (see Item.HierarchyEditableProperties).
	/// </summary>
	[AttributeUsage(AttributeTargets.Property | AttributeTargets.Field, AllowMultiple = false, Inherited = true)]
	public sealed class HierarchyEditableAttribute : Attribute
	{
		public HierarchyEditableAttribute(string name)
		{
			Name = name;
		}

		public string Name { get; private set; }
	}
}
