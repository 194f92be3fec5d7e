using System;
using System.Data;
using Brareza.NS.DataAccessLayer;

namespace Brareza.NS.ItemManagement
{
	/// <summary>
	/// The item's references to other items (ItemReference rows with this item as parent), read on first use and written back on Save.
	/// </summary>
	public partial class Item : IItemReference
	{
		[NonSerialized]
		private ItemReferenceCollection _references;

		public ItemReferenceCollection References
		{
			get
			{
				if (_references == null)
				{
					var references = new ItemReferenceCollection(this);
					if (_isCreated)
						DatabaseAbilities.ExecuteContainer("select ChildItemGuid, Hint, ReferenceType from ItemReference where ParentItemGuid = @parent", references,
							(reader, r) => r.Add(reader.GetGuid(0), reader.IsDBNull(1) ? string.Empty : reader.GetString(1), (ItemReferenceType)reader.GetInt32(2)),
							"@parent", _guid);
					_references = references;
				}
				return _references;
			}
		}

		// Writes the item's references now, outside Save; force writes them even when they were never read.
		protected void SaveItemReferences(bool force)
		{
			if (force && _references == null)
				_references = References;
			SaveReferences();
		}

		/// <summary>
		/// Replaces the item's stored references with the ones held, when they were read or changed.
		/// </summary>
		private void SaveReferences()
		{
			if (_references == null)
				return;
			DatabaseAbilities.ExecuteNonQuery(CommandType.Text, "delete from ItemReference where ParentItemGuid = @parent", "@parent", _guid);
			foreach (ItemReference reference in _references)
				DatabaseAbilities.ExecuteNonQuery(CommandType.Text,
					"insert into ItemReference ([ParentItemGuid], [ChildItemGuid], [Hint], [ReferenceType], [CreatedDate], [ModifiedDate]) values (@parent, @child, @hint, @type, getdate(), getdate())",
					"@parent", _guid, "@child", reference.ChildItemGuid, "@hint", reference.Hint ?? string.Empty, "@type", (int)reference.ReferenceType);
		}
	}
}
