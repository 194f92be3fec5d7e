using System;
using System.Collections.Generic;

namespace Brareza.NS.ItemManagement
{
	/// <summary>
	/// An item's hierarchy editable properties; a property added takes the editable state saved with the item, and a
	/// change of state is kept with the item.
	/// </summary>
	[Serializable]
	public class HierarchyEditablePropertyCollection : List<HierarchyEditableProperty>
	{
		private readonly IDictionary<string, bool> _states;

		public HierarchyEditablePropertyCollection()
			: this(new Dictionary<string, bool>(StringComparer.OrdinalIgnoreCase))
		{
		}

		internal HierarchyEditablePropertyCollection(IDictionary<string, bool> states)
		{
			_states = states;
		}

		public new void Add(HierarchyEditableProperty property)
		{
			bool editable;
			if (_states.TryGetValue(property.Name, out editable))
				property.Editable = editable;
			property.Owner = this;
			base.Add(property);
		}

		public new void AddRange(IEnumerable<HierarchyEditableProperty> properties)
		{
			foreach (HierarchyEditableProperty property in properties)
				Add(property);
		}

		public HierarchyEditableProperty this[string name]
		{
			get { return Find(p => string.Equals(p.Name, name, StringComparison.OrdinalIgnoreCase)); }
		}

		internal void Remember(HierarchyEditableProperty property)
		{
			_states[property.Name] = property.Editable;
		}
	}
}
