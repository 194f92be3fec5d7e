/*
 * Builds a one-table DataSet listing the association types that can be edited for a resource type,
 * in either the forward or the reverse direction. The resource type guid and the direction are
 * held in fields set by the constructor or the properties. The parameterless IGridProvider
 * overloads pass them to the two-argument GetGridData. That method fetches association guids from
 * ModifyEditFiltersPageDAL, loads the items shallowly, filters them against global settings and
 * the edit-control lookup, and writes Name, Guid and Type rows. Reverse results are then sorted by
 * Name through SortTableByReverseAssocNames, which rewrites the same table in place.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Text;
using Brareza.NS.Utilities;
using Brareza.Resource;
using Brareza.NS.ItemManagement;
using Brareza.AssetContractCommon.Settings;
using Brareza.AssetContractCommon.EditFilters;
using Brareza.NS.ResourceManagement;
using System.Xml;
using Brareza.AssetContractCommon.Controls;
using Brareza.AssetContractCommon.DataAccessLayer;
using Brareza.WebControls;

namespace Brareza.AssetContractCommon.DataProviders
{
	public class ResourceTypeAssociationsGridProvider : IGridProvider
	{
        /// <summary>
        /// Stays empty unless a non-empty id is given; an empty id makes GetGridData query with
        /// Guid.Empty.
        /// </summary>
        private string selectedId = string.Empty;
        /// <summary>
        /// Defaults to forward, and the parameterless constructor leaves it that way.
        /// </summary>
        bool isForwardAssociation = true;
        
		public ResourceTypeAssociationsGridProvider(string selectedItem, bool isForward)
		{
			if (! String.IsNullOrEmpty(selectedItem))
			{
				this.selectedId = selectedItem;
			}

			this.isForwardAssociation = isForward;
		}

		public ResourceTypeAssociationsGridProvider()
		{
		}

        #region IGridProvider Members

        public IMenuProvider ContextMenuDataProvider
        {
            get { throw new NotImplementedException("The method or operation is not implemented."); }
        }

        public XmlDocument FilterXml
        {
            get
            {
                throw new NotImplementedException("The method or operation is not implemented.");
            }
            set
            {
                throw new NotImplementedException("The method or operation is not implemented.");
            }
        }

        /// <summary>
        /// Builds the grid from the stored SelectedId and IsForwardAssociation, as the
        /// parameterless overload does.
        /// </summary>
        public DataSet GetGridData(string selectedItemString)
		{
			return this.GetGridData(this.SelectedId , this.IsForwardAssociation);
		}

        public DataSet GetGridData()
		{
            return this.GetGridData(this.SelectedId, this.IsForwardAssociation); 
		}

        public bool IsGridDataComplete
        {
            get
            {
                return true;
            }
        }

        public string SelectedId
        {
            get
            {
                return this.selectedId;
            }
            set
            {
                this.selectedId = value;
            }
        }

        #endregion

        public bool IsForwardAssociation
		{
			get
			{
				return isForwardAssociation;
			}
			set
			{
				isForwardAssociation = value;
			}
		}

		public DataSet GetGridData(string selectedItemString, bool isForwardAssoc)
		{
		    string resourceTypeParentNameForDeprExp = string.Empty;
		    string resourceTypeParentNameForDeprSched = string.Empty;
		    
		    DataSet ds = new DataSet();

			// The columns are added without a type, so all three default to string.
			DataTable dt = new DataTable();
			dt.Columns.Add("Name");
			dt.Columns.Add("Guid");
            dt.Columns.Add("Type");
			Guid itemGuid = Guid.Empty;
            Guid parentResourceTypeGuid = Guid.Empty;
            // A non-empty string must parse as a Guid or the Guid constructor throws
            // FormatException; an empty or null one reaches the DAL as Guid.Empty.
            if (!string.IsNullOrEmpty(selectedItemString))
            {
                itemGuid = new Guid(selectedItemString);
            }

			List<Guid> assocTypes;
			
			if ( isForwardAssoc )
			{
				assocTypes = ModifyEditFiltersPageDAL.Instance.CMDB_GetForwardAssociationsForResourceType(itemGuid);
			}
			else
			{
				assocTypes = ModifyEditFiltersPageDAL.Instance.CMDB_GetReverseAssociationsForResourceType(itemGuid);
			}
			IList<EditableResourceAssociationType> assoc = Item.GetItems<EditableResourceAssociationType>(assocTypes, ItemLoadFlags.Shallow);

			CMDBGlobalSettings globalSettings = CMDBGlobalSettings.GetReadOnlyInstance();

			foreach (EditableResourceAssociationType associationType in assoc)
			{
				
				// A type is listed only if it loaded, is not in IgnoredAssociationsForEditing, and
				// has an edit-control class for its direction; the lookup takes a reverse flag,
				// hence !isForwardAssoc.
				if (associationType != null && !globalSettings.IgnoredAssociationsForEditing.Contains(associationType.Guid) 
					&& Controls.ResourceDetailsEditCtrl.GetEditControlClassForAssociationsType(associationType, !isForwardAssoc) != Guid.Empty)
				{
					DataRow row = dt.NewRow();
					row["Guid"] = associationType.Guid;
					StringBuilder strBuffer = new StringBuilder();

					if (isForwardAssoc)
					{
						// The three depreciation asset association types share one parent-name
						// lookup. The first one met fetches its parent resource type's name and
						// caches it in resourceTypeParentNameForDeprExp, and later ones reuse it.
						// For a type named N with cached parent name P, the row reads "N ( P )".
						if ( associationType.Guid == AssetConstants.constTaxDepreciationAssocTypeGuid
							|| associationType.Guid == AssetConstants.constBookDepreciationAssocTypeGuid
							|| associationType.Guid == AssetConstants.constCustomDepreciationAssocTypeGuid)
						{
							if (String.IsNullOrEmpty(resourceTypeParentNameForDeprExp))
							{
								parentResourceTypeGuid = associationType.ParentResourceType;
								resourceTypeParentNameForDeprExp =  Brareza.NS.ItemManagement.Item.GetName(parentResourceTypeGuid);
							}

							strBuffer.AppendFormat("{0} ( {1} )", associationType.Name, resourceTypeParentNameForDeprExp);
							row["Name"] = strBuffer.ToString();
						}
						else if (associationType.Guid == ContractConstants.constTaxDepreciationScheduleContract
						        || associationType.Guid == ContractConstants.constBookDepreciationScheduleContract
						        || associationType.Guid == ContractConstants.constCustomDepreciationScheduleContract)
						{
							// The three depreciation schedule contract types follow the same
							// pattern with their own cached name, so the two groups never share a
							// parent name.
							if (String.IsNullOrEmpty(resourceTypeParentNameForDeprSched))
							{
								parentResourceTypeGuid = associationType.ParentResourceType;
								resourceTypeParentNameForDeprSched =  Brareza.NS.ItemManagement.Item.GetName(parentResourceTypeGuid);
							}
							
							strBuffer.AppendFormat("{0} ( {1} )", associationType.Name, resourceTypeParentNameForDeprSched);
							row["Name"] = strBuffer.ToString();
						}
						else
						{
							row["Name"] = associationType.Name;
						}
					}
					else
					{
						// Reverse rows show the reverse display name instead of Name, and these
						// are the values the later sort orders by.
						row["Name"] = associationType.ReverseDisplayName;
					}
                    
                    // Tags each row as a forward or reverse association so consumers of the grid
                    // can tell the two apart.
                    row["Type"] = (isForwardAssoc == true) ? Brareza.AssetContractCommon.EditFilters.EditFilter.Entry.DataType.ForwardAssociation : Brareza.AssetContractCommon.EditFilters.EditFilter.Entry.DataType.ReverseAssociation;
					
					dt.Rows.Add(row);
				}
			}

		    // Only reverse results are sorted; forward rows keep the order in which the loaded
		    // items came back.
		    if(!isForwardAssoc)
		    {
                SortTableByReverseAssocNames(dt);
		    }
			ds.Tables.Add(dt);
            return ds;
		}

        /// <summary>
        /// Reorders the rows of dataTable by Name ascending while keeping the same DataTable
        /// object, so callers holding it need no change. The sorted values are first copied into a
        /// clone with the same schema so they are held outside the rows being removed. The original
        /// rows are then cleared, and fresh rows with those values are added back. Example: names
        /// "c", "a", "b" come back as "a", "b", "c". The table needs a Name column for the Select
        /// sort to work.
        /// </summary>
        public void SortTableByReverseAssocNames(DataTable dataTable)
        {        
            DataRow[] foundRows;
            
            // Sorting the association names and returning the sorted rows in array
            foundRows  = dataTable.Select(null, "Name asc");

            //creating a duplicate table to copy the sorted rows
            DataTable duplicateTable = dataTable.Clone();

            // iterating through the total count of rows
            int rowCount = dataTable.Rows.Count; 
            int index;
            for(index = 0; index < rowCount; index++)
            {
                //Creating a new instance of a row
                DataRow newRow = duplicateTable.NewRow();
                
                //Copying the row from the sorted array of the sorted rows
                newRow.ItemArray = foundRows[index].ItemArray;
                duplicateTable.Rows.Add(newRow);
            }

            //Clearing the original table
            dataTable.Rows.Clear();

            //Transferring the sorted rows from the duplicate table to
            // the original table
            foreach (DataRow dr in duplicateTable.Rows)
            {
                DataRow newRow = dataTable.NewRow();
                newRow.ItemArray = dr.ItemArray;
                dataTable.Rows.Add(newRow);
            }
        }    
    }
}
