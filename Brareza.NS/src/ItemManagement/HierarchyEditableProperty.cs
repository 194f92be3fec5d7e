using System;

namespace Brareza.NS.ItemManagement
{
	/// <summary>
	/// A property of an item that a child server in the hierarchy may be allowed to edit (Editable) on a replicated copy.
	/// </summary>
	[Serializable]
	public class HierarchyEditableProperty
	{
		private bool _editable;

		public HierarchyEditableProperty(Guid classGuid, string name, string description, bool defaultEditable)
		{
			ClassGuid = classGuid;
			Name = name;
			Description = description;
			DefaultEditable = defaultEditable;
			_editable = defaultEditable;
		}

		public Guid ClassGuid { get; private set; }

		public string Name { get; private set; }

		public string Description { get; private set; }

		public bool DefaultEditable { get; private set; }

		internal HierarchyEditablePropertyCollection Owner { get; set; }

		public bool Editable
		{
			get { return _editable; }
			set
			{
				_editable = value;
				if (Owner != null)
					Owner.Remember(this);
			}
		}
	}
}
