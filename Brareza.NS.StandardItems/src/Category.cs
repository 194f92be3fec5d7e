using System;
using System.Runtime.InteropServices;
using Brareza.Common;
using Brareza.NS.DataAccessLayer;
using Brareza.NS.ItemManagement;

namespace Brareza.NS.StandardItems
{
	// A console category: the items filed under it are its references under the member hint.
	[Guid("5E2A7C14-3B9D-4F0E-8A61-C7D2B4E9F013")]
	public class Category : Item, ICategoryItem
	{
		public const string MemberHint = "categorymember";

		// The categories the item is filed under.
		public static GuidCollection GetItemCategories(Guid itemGuid)
		{
			return DatabaseAbilities.ExecuteGuidCollection(
				"select ParentItemGuid from ItemReference where ChildItemGuid = @item and Hint = @hint", 0, "@item", itemGuid, "@hint", MemberHint);
		}

		public void Remove(Guid itemGuid)
		{
			References.ClearReferences(reference => reference.Hint == MemberHint && reference.ChildItemGuid == itemGuid);
		}

		public void Add(Guid itemGuid)
		{
			References.Add(itemGuid, MemberHint, ItemReferenceType.RelatedChild);
		}

		public GuidCollection Members
		{
			get { return References[MemberHint].ToGuidCollection(); }
		}

		// The folder or category the category is saved under.
		public Guid Parent
		{
			get { return ParentFolderGuid; }
			set { ParentFolderGuid = value; }
		}
	}
}
