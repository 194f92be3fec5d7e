/*
 * Supplies a grid with the items of one fixed class that the current user may read, as a single
 * table of ItemGuid and Name sorted by name. Both GetGridData overloads return the same data;
 * filtering and the completeness query are not supported.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Web.UI;
using System.Data;
using Brareza.NS.ItemManagement;

using Brareza.NS.UI.Controls;
using Brareza.Common;
using Brareza.NS.Logging;
using Brareza.NS.Utilities;
using System.Xml;
using Brareza.NS;


namespace Brareza.NS.UI.DataProviders
{
	public class CollectionSelectorGridProvider : Brareza.WebControls.IGridProvider
	{
        private Guid selectedGuid; 

		public CollectionSelectorGridProvider()
		{

		}

		public virtual System.Data.DataSet GetGridData()
        {
            Brareza.Common.Collections.Generic.ISet<Guid> rights = new Brareza.Common.Collections.Generic.Set<Guid>();
            rights.Add(Brareza.NS.Security.SecurityPermissionConstant.Read);
            
            // Asks only for items the caller holds Read permission on; the result maps each item
            // GUID to its name.
            Hashtable guidsHash = ItemHelper.GetItemsGuidNameByClass(new Guid("36F5962C-32CA-4959-9163-A5179EDA55AA"), true, rights);

            // create a datatable
            DataTable table = new DataTable();
            table.Columns.Add("ItemGuid");
            table.Columns.Add("Name");

            // A null result leaves the table with its two columns and no rows, so the grid still
            // gets a valid data set.
            if (guidsHash != null)
            {
                foreach (Guid guid in guidsHash.Keys)
                {
                    object nameObj = guidsHash[guid];
                    string nameString = nameObj == null ? string.Empty : nameObj.ToString();
                    DataRow row = table.NewRow();
                    row["ItemGuid"] = guid;
                    row["Name"] = nameString;
                    table.Rows.Add(row);
                }

            }

            //Add sorting by Name
            const string TEMP_TABLE_NAME = "filterTable";
            DataView dv = table.DefaultView;
            dv.Sort = "Name";
            // Setting Sort only reorders the view, so ToTable copies the rows in that order into a
            // new table, which is the one handed out.
            DataTable sortedTable = dv.ToTable(TEMP_TABLE_NAME); 
            
            DataSet dataSet = new DataSet { Tables = { sortedTable } };

            return dataSet;

		}

		public virtual System.Data.DataSet GetGridData(string id)
		{
			// The id is ignored; every call rebuilds the full list.
			return GetGridData();
		}

        public virtual bool IsGridDataComplete
		{
			get
			{
				throw new System.NotSupportedException("The method or operation is not supported.");
            }
		}

        public virtual Brareza.WebControls.IMenuProvider ContextMenuDataProvider
        {
            get { return ReflectedProviders.CreateXmlMenuProvider(); }
        }

        public virtual string SelectedId
        {
            get
            {
                return selectedGuid.ToString();
            }
            set
            {
                // The value must be a GUID string; anything else throws from the Guid constructor,
                // and the getter returns the empty GUID until set.
                selectedGuid = new Guid(value);
            }
        }

        public virtual XmlDocument FilterXml
        {
            get
            {
                throw new System.NotSupportedException("The method or operation is not supported.");
            }
            set
            {
                throw new System.NotSupportedException("The method or operation is not supported.");
            }
        }
    }
}
