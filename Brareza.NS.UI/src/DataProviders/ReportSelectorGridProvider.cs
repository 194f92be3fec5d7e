/*
 * Lists, for a selector grid, the items of the class in reportClassGuid that pass a Read
 * permission check. The list comes back as a one-table DataSet sorted by report name. The id
 * passed to GetGridData is ignored, so the selection never narrows the list. SelectedId is stored
 * as a Guid, so setting it to a string that is not a GUID throws.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Xml;
using Brareza.Common.Collections.Generic;
using Brareza.NS.ItemManagement;
using Brareza.NS.Security;

namespace Brareza.NS.UI.DataProviders
{
    public class ReportSelectorGridProvider : Brareza.WebControls.IGridProvider
    {
        private Guid selectedGuid;

        public ReportSelectorGridProvider()
        {
        }

        public virtual DataSet GetGridData()
        {
            Guid reportClassGuid = new Guid("A968A2A6-C9B9-483b-B9E0-7F0B199F9DA3");
            Brareza.Common.Collections.Generic.ISet<Guid> permissions = new Set<Guid>();
            // Read is the only permission requested, so only items passing that check are
            // returned.
            permissions.Add(SecurityPermissionConstant.Read);

            // The Hashtable maps each item guid to its name. Its order is arbitrary, which is why
            // the table is sorted below.
            Hashtable items = ItemHelper.GetItemsGuidNameByClass(reportClassGuid, true, permissions);

            DataTable tbl = new DataTable();
            tbl.Columns.Add("ItemGuid");
            tbl.Columns.Add("ReportName");

            foreach (Guid guid in items.Keys)
            {
                object temp = items[guid];
                // A null name becomes an empty string, which sorts ahead of the named reports.
                string name = temp == null ? string.Empty : (string)temp;
                DataRow row = tbl.NewRow();
                row["ItemGuid"] = guid.ToString();
                row["ReportName"] = name;
                tbl.Rows.Add(row);
            }

            // Sorting through the default view and ToTable gives a new table named "resourceTable"
            // whose rows are physically in ReportName order. Consumers reading rows by index
            // therefore see the sorted order.
            DataView view = tbl.DefaultView;
            view.Sort = "ReportName";
            tbl = view.ToTable("resourceTable");

            return new DataSet { Tables = { tbl } };
        }

        /// <summary>
        /// Since there no data filtering.  We don't need the parameter so ignore it
        /// </summary>
        public virtual DataSet GetGridData(string id)
        {
           return GetGridData();
        }

        public virtual bool IsGridDataComplete
        {
            get{ throw new Exception("The method or operation is not implemented."); }
        }

        public virtual Brareza.WebControls.IMenuProvider ContextMenuDataProvider
        {
            get
            {
                // A new menu provider is created by reflection on each read.
                return ReflectedProviders.CreateXmlMenuProvider();
            }
        }

        public virtual string SelectedId
        {
            get
            {
                return selectedGuid.ToString();
            }
            set
            {
                // The Guid constructor throws on null or malformed input, so only GUID strings can
                // be stored.
                selectedGuid = new Guid( value );
            }
        }

        public virtual XmlDocument FilterXml
        {
            get
            {
                throw new Exception("The method or operation is not implemented.");
            }
            set
            {
                throw new Exception("The method or operation is not implemented.");
            }
        }



    }
}
