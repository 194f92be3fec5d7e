using System;
using System.Data;
using Brareza.Common;
using Brareza.Common.Collections.Generic;
using Brareza.NS.DataAccessLayer;

namespace Brareza.NS.ItemManagement
{
	/// <summary>
	/// An item that holds other items; an item's folder is its ItemFolder row (ItemGuid, ParentFolderGuid, IsFolder).
	/// </summary>
	[Serializable]
	[System.Runtime.InteropServices.Guid("2D6A1D7E-54F1-4E5B-8E0B-3C2F0A9F6B14")]
	public class Folder : Item
	{
		public const string FolderChildItemHint = "folderchilditem";

		public static readonly Guid FolderOpenContextMenuGuid = new Guid("3F6E1A52-0C4B-4D1E-9B7A-1A2E5C8D4F01");
		public static readonly Guid FolderOpenInNewWindowContextMenuGuid = new Guid("3F6E1A52-0C4B-4D1E-9B7A-1A2E5C8D4F02");
		public static readonly Guid FolderDeleteContextMenuGuid = new Guid("3F6E1A52-0C4B-4D1E-9B7A-1A2E5C8D4F03");
		public static readonly Guid FolderExportContextMenuGuid = new Guid("3F6E1A52-0C4B-4D1E-9B7A-1A2E5C8D4F04");
		public static readonly Guid FolderImportContextMenuGuid = new Guid("3F6E1A52-0C4B-4D1E-9B7A-1A2E5C8D4F05");
		public static readonly Guid FolderPropertiesContextMenuGuid = new Guid("3F6E1A52-0C4B-4D1E-9B7A-1A2E5C8D4F06");
		public static readonly Guid FolderMoveContextMenuGuid = new Guid("3F6E1A52-0C4B-4D1E-9B7A-1A2E5C8D4F07");

		/// <summary>
		/// A folder takes any item unless a derived folder narrows it.
		/// </summary>
		public virtual bool CanContain(Type itemType) { return true; }

		/// <summary>
		/// True when the folder may be given children (it is not marked NoModify).
		/// </summary>
		public virtual bool CanCreateChildren()
		{
			return (ItemAttributes & ItemAttributes.NoModify) == 0;
		}

		// Files the item in this folder; returns how many items the folder then holds.
		public virtual int Add(IItem item)
		{
			MoveToFolder(item.Guid, Guid);
			return DatabaseAbilities.ExecuteScalarInt("select count(*) from ItemFolder where ParentFolderGuid = @folder", 0, "@folder", Guid);
		}

		public virtual void Remove(IItem item)
		{
			Remove(item.Guid);
		}

		// Takes the item out of this folder; an item the folder does not hold is left alone.
		public virtual void Remove(Guid itemGuid)
		{
			DatabaseAbilities.ExecuteNonQuery(CommandType.Text, "delete from ItemFolder where ItemGuid = @item and ParentFolderGuid = @folder", "@item", itemGuid, "@folder", Guid);
			InvalidateCachedItem(itemGuid);
		}

		public virtual bool Contains(IItem item)
		{
			return item != null && Contains(item.Guid);
		}

		public virtual bool Contains(Guid itemGuid)
		{
			return DatabaseAbilities.ExecuteScalarInt("select count(*) from ItemFolder where ItemGuid = @item and ParentFolderGuid = @folder", 0, "@item", itemGuid, "@folder", Guid) > 0;
		}

		/// <summary>
		/// Makes folderGuid the only folder holding the item.
		/// </summary>
		public static void MoveToFolder(Guid itemGuid, Guid folderGuid)
		{
			DatabaseAbilities.ExecuteNonQuery(CommandType.Text,
				"update ItemFolder set ParentFolderGuid = @parent where ItemGuid = @item" + Environment.NewLine +
				"if @@rowcount = 0 insert into ItemFolder (ItemGuid, ParentFolderGuid, IsFolder) select @item, @parent, case when exists (select 1 from Item i join ClassBaseClass c on c.ClassGuid = i.ClassGuid where i.[Guid] = @item and c.BaseClassGuid = @folderClass) then 1 else 0 end",
				"@item", itemGuid, "@parent", folderGuid, "@folderClass", typeof(Folder).GUID);
			InvalidateCachedItem(itemGuid);
		}

		/// <summary>
		/// The direct children of the folder whose class is classGuid or derives from it.
		/// </summary>
		public static GuidCollection GetChildrenByClass(Guid folderGuid, Guid classGuid)
		{
			var children = new GuidCollection();
			DatabaseAbilities.ExecuteContainer(
				"select i.[Guid] from ItemFolder f join Item i on i.[Guid] = f.ItemGuid" +
				" where f.ParentFolderGuid = @folder" +
				" and (i.ClassGuid = @class or i.ClassGuid in (select ClassGuid from ClassBaseClass where BaseClassGuid = @class))",
				children, (reader, c) => c.Add(reader.GetGuid(0)), "@folder", folderGuid, "@class", classGuid);
			return children;
		}

		public static ISet<Guid> GetChildrenByClassSet(Guid folderGuid, Guid classGuid)
		{
			return new Set<Guid>(GetChildrenByClass(folderGuid, classGuid));
		}

		/// <summary>
		/// Every item below the folder, at any depth; includeSelf adds the folder itself.
		/// </summary>
		public static GuidCollection GetDescendants(Guid folderGuid, bool includeSelf)
		{
			var descendants = new GuidCollection();
			if (includeSelf)
				descendants.Add(folderGuid);
			DatabaseAbilities.ExecuteContainer(
				"with d (ItemGuid) as (select ItemGuid from ItemFolder where ParentFolderGuid = @folder" +
				" union all select f.ItemGuid from ItemFolder f join d on f.ParentFolderGuid = d.ItemGuid)" +
				" select distinct ItemGuid from d",
				descendants, (reader, c) => c.Add(reader.GetGuid(0)), "@folder", folderGuid);
			return descendants;
		}

		/// <summary>
		/// An item may move into a folder unless that folder is the item itself or lies below it.
		/// </summary>
		public static bool IsFolderMoveable(Guid itemGuid, Guid destFolderGuid)
		{
			if (itemGuid == destFolderGuid)
				return false;
			return !GetDescendants(itemGuid, false).Contains(destFolderGuid);
		}
	}
}
