/*
 * Builds the data for a resource-target grid as a DataSet holding one DataTable, whose layout is
 * chosen by ViewType. For each layout the base class creates the columns and then calls a matching
 * abstract Update method, so a derived class only adds rows and must follow that column order. The
 * protected fields hold the state that derived classes read while filling rows. PolicyGuid and the
 * two resource strings are set by the constructor, and ResourceTargets and ViewType are set
 * through their properties. The members meant only for Selector controls throw instead of
 * returning data.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Xml;

using Brareza.TaskManagement.Common;
using Brareza.WebControls;

namespace Brareza.TaskManagement.UI.DataProviders
{
    [Obsolete("This class will be removed in a future build")]
    public abstract class BaseResourceTargetViewGridProvider : IGridProvider
    {
        protected NSItemGuid m_policyGuid;
        protected string m_unnamed;
        protected string m_unknown;
        protected XmlDocument m_filterXml;
        protected IEnumerable<Guid> m_resourceTargets;
        /// <summary>
        /// GetGridData picks its table layout from this value, so it must be set before that call;
        /// a value with no matching case throws.
        /// </summary>
        protected ResourceTargetViewType m_viewType;

        public NSItemGuid PolicyGuid
        {
            get { return m_policyGuid; }
            set { m_policyGuid = value; }
        }

        public IEnumerable<Guid> ResourceTargets
        {
            get { return m_resourceTargets; }
            set { m_resourceTargets = value; }
        }

        public ResourceTargetViewType ViewType
        {
            get { return m_viewType; }
            set { m_viewType = value; }
        }

        /// <summary>
        /// Resource strings for unnamed and unknown entries are looked up once, for derived classes
        /// to fill rows with.
        /// </summary>
        public BaseResourceTargetViewGridProvider(NSItemGuid policyGuid)
        {
            m_policyGuid = policyGuid;
            m_unnamed = Resources.GetString("unnamed");
            m_unknown = Resources.GetString("unknown");
        }

        /// <summary>
        /// Returns null unless a derived class overrides it.
        /// </summary>
        public virtual IMenuProvider ContextMenuDataProvider
        {
            get { return null; }
        }

        public virtual XmlDocument FilterXml
        {
            get { return m_filterXml; }
            set { m_filterXml = value; }
        }

        /// <summary>
        /// Only applicable to grid providers being used in Selector controls.
        /// </summary>
        /// <returns></returns>
        public virtual DataSet GetGridData(string id)
        {
            // A derived class has to override this overload before a Selector control can use it.
            throw new NotImplementedException("This method is only applicable to grid providers being used in Selector controls.");
        }

        /// <summary>
        /// Get the grid data for the current view type
        /// </summary>
        /// <returns></returns>
        public virtual DataSet GetGridData()
        {
            DataTable table;

            // Computers and Users share one column layout, and the derived class tells them apart
            // by reading ViewType. For example, ViewType.Users calls GetResourcesTable and so
            // returns the six-column table.
            switch (ViewType)
            {
                case ResourceTargetViewType.AppliedBy:
                    table = GetAppliedByTable();
                    break;
                case ResourceTargetViewType.Targets:
                    table = GetResourceTargetsTable();
                    break;
                case ResourceTargetViewType.Computers:
                    table = GetResourcesTable();
                    break;
                case ResourceTargetViewType.Users:
                    table = GetResourcesTable();
                    break;
                default:
                    throw new InvalidOperationException("Unknown ViewType: " + ViewType.ToString());
            }

            // The table is wrapped alone in a new DataSet, so callers find it at Tables[0].
            DataSet ds = new DataSet();
            ds.Tables.Add(table);
            return ds;
        }

        public virtual bool IsGridDataComplete
        {
            get { return true; }
        }

        /// <summary>
        /// This method is only called when the ResourceTargetViewControl is being used in Selector Mode
        /// </summary>
        public virtual string SelectedId
        {
            get
            {
                // Both accessors throw NotSupportedException, so reading or setting this property
                // outside Selector use fails at once.
                throw new NotSupportedException("This method is only applicable to grid providers being used in Selector controls.");
            }
            set
            {
                throw new NotSupportedException("This method is only applicable to grid providers being used in Selector controls.");
            }
        }

        #region data tables

        protected abstract void UpdateAppliedByTable(DataTable table);
        /// <summary>
        /// The columns are created here and the rows are filled by the derived class, so row values
        /// must follow this column order.
        /// </summary>
        protected virtual DataTable GetAppliedByTable()
        {
            DataTable table = new DataTable();
            // Columns added with only a name default to the string type. The locale set here
            // governs culture-sensitive comparison, sorting and formatting inside the table.
            table.Locale = CultureInfo.CurrentCulture;
            table.Columns.Add("ItemGuid");
            table.Columns.Add("User");
            table.Columns.Add("Resource");
            table.Columns.Add("AppliedOn");
            table.Columns.Add("Status");

            UpdateAppliedByTable(table);

            return table;
        }

        protected abstract void UpdateResourcesTable(DataTable table);
        /// <summary>
        /// Builds the six-column layout used for both computers and users. Rows must supply values
        /// in this order, ending with Status and Status2.
        /// </summary>
        protected virtual DataTable GetResourcesTable()
        {
            DataTable table = new DataTable();
            table.Locale = CultureInfo.CurrentCulture;
            table.Columns.Add("ItemGuid");
            table.Columns.Add("Name");
            table.Columns.Add("Domain");
            table.Columns.Add("Scheduled");
            table.Columns.Add("Status");
            table.Columns.Add("Status2");

            UpdateResourcesTable(table);

            return table;
        }

        protected abstract void UpdateResourcesTargetsTable(DataTable table);
        /// <summary>
        /// Builds the eight-column layout for the target view. UpdateResourcesTargetsTable must
        /// fill its rows in this column order.
        /// </summary>
        protected virtual DataTable GetResourceTargetsTable()
        {
            DataTable table = new DataTable();
            table.Locale = CultureInfo.CurrentCulture;
            table.Columns.Add("ItemGuid");
            table.Columns.Add("RealName");
            table.Columns.Add("Status");
            table.Columns.Add("Name");
            table.Columns.Add("User");
            table.Columns.Add("Count");
            table.Columns.Add("AppliedOn");
            table.Columns.Add("Mode");

            UpdateResourcesTargetsTable(table);

            return table;
        }

        #endregion data tables
    }
}
