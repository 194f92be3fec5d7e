using System;
using System.Xml;
using System.Data;
using Brareza.WebControls;

namespace Brareza.NS.UI.DataProviders
{
    /// <summary>
    /// An Brareza Web Grid Provider.
    /// </summary>
    public class SimpleGridProvider : IGridProvider
    {
        private Brareza.Common.Delegates.Getter<DataTable> dataTableLoader;

        /// <summary>
        /// Initializes a new SimpleGridProvider.
        /// </summary>
        public SimpleGridProvider()
        {}

        /// <summary>
        /// When a loader is supplied it replaces GetDataTable as the source of rows.
        /// </summary>
        public SimpleGridProvider(Brareza.Common.Delegates.Getter<DataTable> dataTableLoader)
        {
            this.dataTableLoader = dataTableLoader;
        }

        /// <summary>
        /// Get's a grid data set.
        /// </summary>
        /// <returns>Returns the data set containing grid data.</returns>
        public virtual DataSet GetGridData()
        {
            // The table must not be null; a null would throw on the DataSet check below.
            DataTable table;

            if (dataTableLoader != null)
                table = dataTableLoader();
            else table = GetDataTable();


            // A table can belong to only one DataSet, so its existing owner is returned instead of
            // adding it to a new one.
            if (table.DataSet != null) 
                return table.DataSet;

            return new DataSet { Tables = { table } };
        }

        /// <summary>
        /// A specific implementation of IGridProvider.GetGridData.  Defers to
        /// GetGridData().
        /// </summary>
        /// <param name="id">an ID to defer on.</param>
        /// <returns>Returns the data set containing grid data.</returns>
        public virtual DataSet GetGridData(string id)
        {
            return GetGridData();
        }

        /// <summary>
        /// A specific property of IGridProvider.ContextMenuDataProvider
        /// </summary>
        private IMenuProvider _contextMenuDataProvider;

        /// <summary>
        /// A specific implementation of IGridProvider.ContextMenuDataProvider.
        /// </summary>
        public virtual IMenuProvider ContextMenuDataProvider
        {
            get
            {
                return _contextMenuDataProvider;
            }
            set
            {
                _contextMenuDataProvider = value;
            }
        }

        /// <summary>
        /// A specific implementation of IGridProvider.IsGridDataComlplete.  This
        /// provider has the complete data.
        /// </summary>
        public virtual bool IsGridDataComplete
        {
            // All rows are returned in one call, so the grid needs no paging requests.
            get { return true; }
        }

        /// <summary>
        /// GridProvider.FilterXml is not supported by this provider.
        /// </summary>
        public virtual XmlDocument FilterXml
        {
            get { throw new NotSupportedException(); }
            set { throw new NotSupportedException(); }
        }

        /// <summary>
        /// GridProvider.SelectedId is not supported by this provider.
        /// </summary>
        public virtual string SelectedId
        {
            get { throw new NotSupportedException(); }
            set { throw new NotSupportedException(); }
        }

        /// <summary>
        /// Returns an empty Datatable.
        /// </summary>
        /// <returns></returns>
        public virtual DataTable GetDataTable()
        {
            // The default table has no rows and a single Guid column.
            DataTable dt = new DataTable("Table");
            dt.Columns.Add("Guid", typeof(Guid));
            return dt;
        }
    }

}
