using System;
using System.Data;
using Brareza.NS.DataAccessLayer;

namespace Brareza.NS.ItemManagement
{
	// Reads and writes the stored references (ItemReference rows) of an item by its guid.
	public static class ItemReferenceHelper
	{
		public static ItemReferenceCollection Load(Guid parentItemGuid)
		{
			return DatabaseAbilities.ExecuteContainer("select ChildItemGuid, Hint, ReferenceType from ItemReference where ParentItemGuid = @parent", new ItemReferenceCollection(),
				(reader, r) => r.Add(reader.GetGuid(0), reader.IsDBNull(1) ? string.Empty : reader.GetString(1), (ItemReferenceType)reader.GetInt32(2)),
				"@parent", parentItemGuid);
		}

		// Replaces the item's stored references with the ones given.
		public static void Save(Guid parentItemGuid, ItemReferenceCollection references)
		{
			Delete(parentItemGuid);
			foreach (ItemReference reference in references)
				DatabaseAbilities.ExecuteNonQuery(CommandType.Text,
					"insert into ItemReference ([ParentItemGuid], [ChildItemGuid], [Hint], [ReferenceType], [CreatedDate], [ModifiedDate]) values (@parent, @child, @hint, @type, getdate(), getdate())",
					"@parent", parentItemGuid, "@child", reference.ChildItemGuid, "@hint", reference.Hint ?? string.Empty, "@type", (int)reference.ReferenceType);
		}

		public static void Delete(Guid parentItemGuid)
		{
			DatabaseAbilities.ExecuteNonQuery(CommandType.Text, "delete from ItemReference where ParentItemGuid = @parent", "@parent", parentItemGuid);
		}
	}
}
