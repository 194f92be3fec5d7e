/*
 * Builds a one-table DataSet of the data classes that users may edit for a resource type.
 * GetGridData fetches the class guids from ModifyEditFiltersPageDAL, loads them shallowly, and
 * keeps those marked UserEditable and not listed in IgnoredDataClassesForEditing. It then writes a
 * Name, Guid and Type row for each one kept. The parameterless overload feeds it the stored
 * SelectedId.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Brareza.NS.Utilities;
using Brareza.Resource;
using Brareza.NS.ItemManagement;
using Brareza.AssetContractCommon.Settings;
using Brareza.AssetContractCommon.EditFilters;
using Brareza.NS.ResourceManagement;
using System.Xml;
using Brareza.AssetContractCommon.DataAccessLayer;
using Brareza.WebControls;

namespace Brareza.AssetContractCommon.DataProviders
{
	public class ResourceTypeDataClassesGridProvider : IGridProvider
	{
		/// <summary>
		/// A null or empty id leaves selectedId as the empty string.
		/// </summary>
		public ResourceTypeDataClassesGridProvider(string selectedItem)
		{
			if (! String.IsNullOrEmpty(selectedItem))
			{
				this.selectedId = selectedItem;
			}
		}

		public ResourceTypeDataClassesGridProvider()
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
        /// When left empty, the parameterless GetGridData queries the DAL with Guid.Empty.
        /// </summary>
        private string selectedId = string.Empty;
        public DataSet GetGridData(string selectedItemString)
		{
            DataSet ds = new DataSet();

			DataTable dt = new DataTable();
			dt.Columns.Add("Name");
			dt.Columns.Add("Guid");
            dt.Columns.Add("Type");
            Guid itemGuid = Guid.Empty;
            // A non-empty string must parse as a Guid or FormatException is thrown.
            if (!string.IsNullOrEmpty(selectedItemString))
            {
                itemGuid = new Guid(selectedItemString);
            }

			List<Guid> dataClasses = ModifyEditFiltersPageDAL.Instance.CMDB_GetDataClassesForResourceType(itemGuid);
			IList<ResourceDataClass> dc = Item.GetItems<ResourceDataClass>(dataClasses, ItemLoadFlags.Shallow);


			CMDBGlobalSettings globalSettings = CMDBGlobalSettings.GetReadOnlyInstance();

			foreach (ResourceDataClass singleClass in dc)
			{
				// Both conditions must hold, so a class that is user-editable but ignored in
				// global settings is left out.
				if (singleClass.UserEditable && !globalSettings.IgnoredDataClassesForEditing.Contains(singleClass.Guid))
				{
					DataRow row = dt.NewRow();
					row["Name"] = singleClass.Name;
					row["Guid"] = singleClass.Guid;
                    // Every row is tagged DataClass, so the same Type column distinguishes these
                    // rows from association rows built by the associations provider.
                    row["Type"] = Brareza.AssetContractCommon.EditFilters.EditFilter.Entry.DataType.DataClass;
					dt.Rows.Add(row);
				}
			}

			ds.Tables.Add(dt);
            return ds;
		}

        public DataSet GetGridData()
		{
			return this.GetGridData(this.SelectedId);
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
    }
}
