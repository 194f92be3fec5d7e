/*
 * Builds the list of editable entries for a resource type: its visible data classes first, then
 * its forward associations, then its reverse associations. Each candidate must pass permission,
 * internal-item and global ignore-list checks. DisambiguateEntry then renames it against the
 * entries already added, so when two share a display name the later one gets the numbered name.
 */
using System;
using Brareza.Common;
using Brareza.NS;
using Brareza.NS.Security;
using Brareza.NS.ItemManagement;
using Brareza.NS.Utilities;
using Brareza.Resource;
using Brareza.NS.ResourceManagement;
using Brareza.AssetContractCommon.Settings;

namespace Brareza.AssetContractCommon.EditFilters
{
	public class EditFilterFactory
	{
		public static EditFilter GetShowAllFilter( ResourceTypeItem resourceTypeItem )
		{
			CMDBGlobalSettings 	setting = CMDBGlobalSettings.GetReadOnlyInstance();

			EditFilter entries = new EditFilter();

			// A data class is skipped when it is hidden for edit in the type's presentation, can't
			// be loaded, isn't user editable, is multi-row, isn't readable, is marked internal, or
			// is in the global ignore list.
			foreach( Guid dataClassGuid in resourceTypeItem.DataClasses )
			{
				if( resourceTypeItem.Presentation.DataClassesHiddenForEdit.Contains( dataClassGuid ) )
					continue;

				ResourceDataClass dataClass;
				if( !Item.TryGetItem( dataClassGuid, out dataClass ) || dataClass == null )
					continue;

				if( !dataClass.UserEditable )
					continue;

				// Only single-instance data classes are offered; multi-row classes are
				// skipped.
				if( dataClass.MultiRow )
					continue;

				if( !dataClass.CheckPermission( SecurityPermissionConstant.DataClassRead ) )
					continue;		// does not have permission on the data class, move on!

				if( ( (ItemAttributes)dataClass.ItemAttributes & ItemAttributes.Internal ) != 0 )
					continue;	//this item is internal to the core and should not be shown in the UI

				if( setting.IgnoredDataClassesForEditing.Contains(dataClass.Guid) )
					continue;

				EditFilter.Entry entry = new EditFilter.Entry( dataClassGuid, dataClass.Name, EditFilter.Entry.DataType.DataClass );
				DisambiguateEntry( entry, entries );
				entries.Add( entry );
			}

			// forward associations
			foreach( Guid associationTypeGuid in ResourceAssociationType.GetAssociationTypesForResourceType( resourceTypeItem.Guid, true, true ) )
			{
				if( setting.IgnoredAssociationsForEditing.Contains(associationTypeGuid) )
					continue;

				// CreateEntryForAssociationType returns null for a type it rejects, so only
				// accepted types are disambiguated and added.
				EditFilter.Entry entry = CreateEntryForAssociationType( associationTypeGuid, true );
				if( entry != null )
				{
					DisambiguateEntry( entry, entries );
					entries.Add( entry );
				}
			}

			// reverse associations
			foreach( Guid associationTypeGuid in ResourceAssociationType.GetAssociationTypesForResourceType( resourceTypeItem.Guid, true, false ) )
			{
				if( setting.IgnoredAssociationsForEditing.Contains(associationTypeGuid) )
					continue;

				EditFilter.Entry entry = CreateEntryForAssociationType( associationTypeGuid, false );
				if( entry != null )
				{
					DisambiguateEntry( entry, entries );
					entries.Add( entry );
				}
			}

			return entries;
		}

		/// <summary>
		/// Returns null when the association type can't be loaded, isn't user editable, lacks read
		/// permission or is internal. Forward entries take the type's Name. Reverse entries need
		/// the type to be an EditableResourceAssociationType so they can use its
		/// ReverseDisplayName, and are dropped otherwise.
		/// </summary>
		private static EditFilter.Entry CreateEntryForAssociationType( Guid assocTypeGuid, bool isForward )
		{
			ResourceAssociationType resourceAssociationType;
			if( !Item.TryGetItem( assocTypeGuid, out resourceAssociationType ) )
			{
				return null;
			}

			if( resourceAssociationType == null )
				return null;

			if( !resourceAssociationType.IsUserEditable )
				return null;
			if( !resourceAssociationType.CheckPermission( SecurityPermissionConstant.ResourceAssociationRead ) )
				return null;

			if( ( (ItemAttributes)resourceAssociationType.ItemAttributes & ItemAttributes.Internal ) != 0 )
				return null;	//this item is internal to the core and should not be shown in the UI

			EditFilter.Entry entry = new EditFilter.Entry();
			entry.ItemGuid = assocTypeGuid;

			if( isForward )
			{
				entry.Name = resourceAssociationType.Name;
				entry.Type = EditFilter.Entry.DataType.ForwardAssociation;
			}
			else
			{
				EditableResourceAssociationType assoctype = resourceAssociationType as EditableResourceAssociationType;
				if( assoctype == null )
					return null;
				entry.Name = assoctype.ReverseDisplayName;
				entry.Type = EditFilter.Entry.DataType.ReverseAssociation;
			}

			return entry;
		}

		/// <summary>
		/// Appends "(n)", starting at 2, until the name is unused, always building from the
		/// original name. Example: with "Owner" and "Owner(2)" present, "Owner" is taken, then
		/// "Owner(2)" is taken, then "Owner(3)" is free and is assigned. The name match is exact
		/// and case-sensitive.
		/// </summary>
		public static void DisambiguateEntry( EditFilter.Entry entry, EditFilter existingEntries )
		{
			int count = 2;
			string newName = entry.Name;
			while( existingEntries.Exists(
										delegate( EditFilter.Entry newEntry )
										{
											return newEntry.Name == newName;
										} ) )
			{
				newName = entry.Name + '(' + count + ')';
				count++;
			}
			entry.Name = newName;
		}
	}
}
