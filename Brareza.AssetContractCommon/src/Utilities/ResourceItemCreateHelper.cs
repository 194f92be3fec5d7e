/*
 * Records pending data class column values, associations and ownership percentages in hashtables,
 * then applies them to a resource item when one is created or updated. The setters only record
 * values; Create and UpdateItem get the item, write the recorded values inside one database
 * context, save the item and commit. Nothing clears the recorded values after a save, so one
 * helper applies the same values to every item it creates, which the list overload relies on.
 * Failures are logged with the item's name or GUID and rethrown.
 */
using System;
using System.Data;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;

using Brareza.Common;
using Brareza.NS;
using Brareza.NS.Logging;
using Brareza.NS.Exceptions;
using Brareza.NS.ItemManagement;
using Brareza.NS.ContextManagement;
using Brareza.NS.ResourceManagement;
using Brareza.Resource;

namespace Brareza.AssetContractCommon.Utilities
{
	/// <summary>
	/// Helper class to create a new ResourceItem from the .NS. It allows setting default datacalss values plus ownership and association resources.
	/// </summary>
	public class ResourceItemCreateHelper
	{
		/// <summary>
		/// Set by each public Create overload before the private one reads it; keeps the last type
		/// used.
		/// </summary>
		Guid m_resourceTypeGuidToCreate = Guid.Empty;
		/// <summary>
		/// Data class GUID to a Hashtable of column name to value; created on the first
		/// SetDataClassColumnValue call.
		/// </summary>
		Hashtable m_htDataClasses;
		/// <summary>
		/// Ownership type to a Dictionary of owner GUID to percentage; unlike the other two tables
		/// it exists from construction.
		/// </summary>
		Hashtable m_ownershipsByType = new Hashtable();
		/// <summary>
		/// Association type GUID to a ListDictionary whose keys are the associated resource GUIDs;
		/// created on the first SetAssociation call.
		/// </summary>
		Hashtable m_htAssociations;
		/// <summary>
		/// Passed to Resource.CreateItem for every item this helper creates.
		/// </summary>
		readonly Guid ProductGuid = new Guid("{E81A4114-5D09-45DC-97F6-4B06F08C9AB0}");

		/// <summary>
		/// Returns Guid.Empty without logging when CreateItem does not yield a ResourceItem; a null
		/// or empty name keeps the item's default name.
		/// </summary>
		private Guid Create(string name)
		{
			ResourceItem newResourceItem = Brareza.NS.ResourceManagement.Resource.CreateItem( ProductGuid, m_resourceTypeGuidToCreate ) as ResourceItem;

			if (newResourceItem != null)
			{
				if (name != null && name.Length > 0)
				{
					newResourceItem.Name = name;
				}

				try
				{
					// Data classes, associations and ownership are written and the item saved in
					// one context, committed only after every step succeeds.
					using (DatabaseContext dc = DatabaseContext.GetContext(true))
					{
						SaveDataClasses(newResourceItem);
						SaveAssociations(newResourceItem);
						SaveOwnership(newResourceItem);

						newResourceItem.Save();

						dc.Commit();

					}
					return newResourceItem.Guid;
				}
				catch (Exception e)
				{
					EventLog.ReportError(string.Format("Failed when creating resource item {0}: {1}", name, e.Message), "ResourceItemCreateHelper");
					throw;
				}
			}
			else
			{
				return Guid.Empty;
			}
		}

		/// <summary>
		/// Create a new resource item with name. Optionally set the resource type to create. 
		/// Otherwise it will try to create the default resource (See: RegisterResourceType)
		/// </summary>
		/// <param name="name"></param>
		/// <param name="resourceTypeToCreate"></param>
		/// <returns></returns>
		public Guid Create(string name, Guid resourceTypeToCreate)
		{
			// The type goes into a field, not a parameter, because the private overload reads it
			// from there.
			m_resourceTypeGuidToCreate = resourceTypeToCreate;
			return Create(name);
		}

		public void UpdateItem(Guid itemGuid )
		{
			// An empty name leaves the name untouched, and overwrite true lets recorded values
			// replace existing ones.
			UpdateItem(string.Empty, itemGuid, true);
		}

		/// <summary>
		/// Call when updating a resource item. Optionally 
		/// </summary>
		/// <param name="newName"></param>
		/// <param name="itemGuid"></param>
		/// <param name="bOverwriteExisting">Whether or not to overwrite existing datacalss values or not</param>
		public void UpdateItem(string newName, Guid itemGuid, bool bOverwriteExisting)
		{
			try
			{
				ResourceItem itemToUpdate = GeneralUtilities.GetItemWithMaxAccess(itemGuid) as ResourceItem;
				if (itemToUpdate == null)
					throw new BrireRenException("Item not found");

				// A new name is applied only when one is given and either the current name is
				// empty or overwriting is allowed.
				if (newName != string.Empty)
					if( itemToUpdate.Name == string.Empty || bOverwriteExisting)
					itemToUpdate.Name = newName;

				using (DatabaseContext dc = DatabaseContext.GetContext(true))
				{
					// With overwriting off, each step fills only gaps: DBNull columns, unset
					// single-valued associations and ownership types with no owners.
					SaveDataClasses(itemToUpdate, bOverwriteExisting);
					SaveAssociations(itemToUpdate, bOverwriteExisting);
					SaveOwnership(itemToUpdate, bOverwriteExisting);

					itemToUpdate.Save();

					dc.Commit();
				}
			}
			catch (Exception e)
			{
				EventLog.ReportError(string.Format("Failed when updating resource item {0}: {1}", itemGuid.ToString(), e.Message), "ResourceItemCreateHelper");
				throw;
			}

		}

		/// <summary>
		/// Creates one item per name with the current type. If any creation throws, the items
		/// already created in this call are deleted before rethrowing: with names A, B, C and C
		/// failing, A and B are deleted.
		/// </summary>
		private GuidCollection Create(ArrayList namesList)
		{
			GuidCollection collection = new GuidCollection();
			Item item;
			try
			{
				// Each entry must be a string; any other entry throws an InvalidCastException
				// inside the try, which also triggers the cleanup.
				foreach (string name in namesList)
				{
					collection.Add(Create(name));
				}
			}
			catch (Exception e)
			{
				foreach (Guid guid in collection)
				{
					item = Item.GetItem(guid) as Item;
					if (item != null)
						item.Delete();
				};
				EventLog.ReportError(string.Format("Failed when creating resource item: {0}", e.Message), "ResourceItemCreateHelper");
				throw;
			}
			return collection;
		}

		/// <summary>
		/// Create an arraylist names.
		/// </summary>
		/// <param name="namesList"></param>
		/// <param name="resourceTypeToCreate"></param>
		/// <returns></returns>
		public GuidCollection Create(ArrayList namesList, Guid resourceTypeToCreate)
		{
			m_resourceTypeGuidToCreate = resourceTypeToCreate;
			return Create(namesList);
		}

		/// <summary>
		/// Set a datacalss value 
		/// </summary>
		/// <param name="DataClassGuid"></param>
		/// <param name="columnName"></param>
		/// <param name="value"></param>
		public void SetDataClassColumnValue(Guid DataClassGuid, string columnName, object value)
		{
			// Repeated calls for the same data class and column keep only the last value; the
			// value is stored as given, with no type check here.
			if (m_htDataClasses == null)
				m_htDataClasses = new Hashtable();

			if (m_htDataClasses.ContainsKey(DataClassGuid))
			{
				Hashtable htColumnValues = (Hashtable)m_htDataClasses[DataClassGuid];
				if (htColumnValues.ContainsKey(columnName))
				{
					htColumnValues[columnName] = value;
				}
				else
				{
					htColumnValues.Add(columnName, value);
				}
			}
			else
			{
				Hashtable htColumnValues = new Hashtable();
				htColumnValues.Add(columnName, value);
				m_htDataClasses.Add(DataClassGuid, htColumnValues);
			}
		}
		/// <summary>
		/// Set's ownership to the resource. One owner is defined as 100%
		/// </summary>
		/// <param name="owner"></param>
		/// <param name="type"></param>
		public void SetOwnership(Guid owner, PercentageOwnershipHelpers.OwnershipTypes type)
		{
			// Replaces any earlier owners of this type with the one owner at 100.
			if (!m_ownershipsByType.Contains(type))
				m_ownershipsByType.Add(type, new Dictionary<Guid, decimal>());
			
			((Dictionary<Guid, decimal>)m_ownershipsByType[type]).Clear();
			
			((Dictionary<Guid, decimal>)m_ownershipsByType[type]).Add(owner, new decimal(100));
		}
		/// <summary>
		/// Set's ownership percentages to the resource.
		/// </summary>
		/// <param name="ownershipPercentages"></param>
		/// <param name="type"></param>
		public void SetOwnership(Dictionary<Guid, decimal> ownershipPercentages, PercentageOwnershipHelpers.OwnershipTypes type)
		{
			// Replaces any earlier owners of this type; the percentages are not checked to sum to
			// 100 here.
			m_ownershipsByType[type] = ownershipPercentages;
		}


		private void SaveOwnership(ResourceItem item)
		{
			SaveOwnership(item, true);
		}

		/// <summary>
		/// Save the ownership. Optionally overwrite
		/// </summary>
		/// <param name="item"></param>
		/// <param name="bOverwriteExisting"></param>
		private void SaveOwnership(ResourceItem item, bool bOverwriteExisting)
		{
			{
				foreach (PercentageOwnershipHelpers.OwnershipTypes ownershipType in m_ownershipsByType.Keys)
				{
					// With overwriting off, ownership types that already have owners on the item
					// are skipped.
					if (bOverwriteExisting || !PercentageOwnershipHelpers.HasOwners(item, ownershipType))
					{
						Dictionary<Guid, decimal> ownershipPercentages =
							(Dictionary<Guid, decimal>)m_ownershipsByType[ownershipType];
						
						PercentageOwnershipHelpers.SetOwnership(item, ownershipPercentages, ownershipType);
					}
				}
			}
		}

		private void SaveDataClasses(ResourceItem item)
		{
			SaveDataClasses(item, true);
		}

		/// <summary>
		/// Does nothing when no values are recorded. Multi-row classes get a new row, added only if
		/// at least one column was set; single-row classes update the singleton row in place. A
		/// column is written when it is DBNull or overwriting is allowed, and recorded names with
		/// no matching column are ignored.
		/// </summary>
		private void SaveDataClasses(ResourceItem item, bool bOverwriteExisting)
		{
			if (m_htDataClasses == null)
			{
				return;
			}

			if (m_htDataClasses.Count  == 0)
			{
				return;
			}

			DataClass dc;
			foreach (Guid dataClassGuid in m_htDataClasses.Keys)
			{
				// Unknown data class GUIDs, and tables the item lacks, are skipped without any
				// error.
				dc = Item.GetItem(dataClassGuid) as DataClass;
				if (dc != null)
				{
					if (item.Data.Tables[dc.DataTableName] != null)
					{
						ResourceDataTable dt = item.Data.Tables[dc.DataTableName];
						DataRow dr = dc.MultiRow == true ? dt.NewRow() : dt.SingletonRow;

						bool bUpdateRow = false;
						Hashtable columnValues = (Hashtable)m_htDataClasses[dataClassGuid];
						foreach (DataColumn dcol in dt.Columns)
						{
							if (columnValues.ContainsKey(dcol.ColumnName))
							{
								if (dr[dcol.ColumnName] == DBNull.Value || bOverwriteExisting)
								{
									dr[dcol.ColumnName] = columnValues[dcol.ColumnName];
									bUpdateRow = true;

								}
							}
						}
						if (dc.MultiRow && bUpdateRow == true)
						{
							dt.Rows.Add(dr);
						}

						// Row keys are validated and the table saved even when no column changed.
						ResourceModelHelpers.ValidateRowKeys(dr, item, dc);

						dt.Save();
					}
				}
			}
		}

		/// <summary>
		/// Set's the association defined by AssocationTypeGuid with AssociatedResourceItemGuid.
		/// </summary>
		/// <param name="AssociationTypeGuid"></param>
		/// <param name="AssociatedResourceItemGuid"></param>
		public void SetAssociation(Guid AssociationTypeGuid, Guid AssociatedResourceItemGuid)
		{
			// Recording the same resource twice under one type keeps a single entry, because the
			// resource GUID serves as both key and value.
			if (m_htAssociations == null)
				m_htAssociations = new Hashtable();
			if (m_htAssociations.ContainsKey(AssociationTypeGuid))
			{
				ListDictionary associatedResources = (ListDictionary)m_htAssociations[AssociationTypeGuid];
				if (associatedResources.Contains(AssociatedResourceItemGuid))
				{
					associatedResources[AssociatedResourceItemGuid] = AssociatedResourceItemGuid;
				}
				else
				{
					associatedResources.Add(AssociatedResourceItemGuid, AssociatedResourceItemGuid);
				}
			}
			else
			{
				ListDictionary associatedResources = new ListDictionary();
				associatedResources.Add(AssociatedResourceItemGuid, AssociatedResourceItemGuid);
				m_htAssociations.Add(AssociationTypeGuid, associatedResources);
			}
		}

		/// <summary>
		/// Save the association
		/// </summary>
		/// <param name="item"></param>
		private void SaveAssociations(ResourceItem item)
		{
			this.SaveAssociations(item, true);
		}
		/// <summary>
		/// Save the association. Optionally overwrite existing ?
		/// </summary>
		/// <param name="item"></param>
		/// <param name="bOverwriteExisting"></param>
		private void SaveAssociations(ResourceItem item, bool bOverwriteExisting)
		{
			// For each recorded association type, each recorded resource is added to the item as a
			// new association of that type.
			if (m_htAssociations == null)
				return;
			if (m_htAssociations.Count == 0)
				return;

			ResourceData data = item.Data as ResourceData;

			foreach (Guid associationTypeGuid in m_htAssociations.Keys)
			{
				ResourceAssociationType art = Item.GetItem(associationTypeGuid) as ResourceAssociationType;
				ResourceAssociationsCollection resourceAssociations = data.ChildResourceAssociations;
				ListDictionary associatedResources = (ListDictionary)m_htAssociations[associationTypeGuid];
				foreach (Guid guid in associatedResources.Keys)
				{

					// When overwriting is off and the single-valued association of this type
					// already has a resource, the break skips every recorded resource of this type
					// and moves on to the next type.
					IResourceAssociations ra = resourceAssociations[associationTypeGuid];
					// when it exists and has already a value stop with this association type.
					if ( ra != null && art.MaximumCardinality == 1 && 
						 ra.SingletonResource != Guid.Empty && !bOverwriteExisting ) 
						break;

					// Each resource gets its own newly loaded association object, which joins the
					// item's child associations before the resource GUID is put into it.
					ra = new ResourceAssociations();
					ra.Load(art, item.Guid, true);
					resourceAssociations.Add(ra);
					ra.Resources.Add(guid);
				}
			}
		}
	}
}
