/*
 * Gives a selector a flat, name-sorted grid of items of one class, with a tree alongside it. The
 * class Guid and a derived-classes flag arrive as a base-64 object array through
 * InitializeWithState, written by GetStateString. GridDataProvider then passes both settings to a
 * new nested grid provider, which queries the items and builds the table. Open/save, filter,
 * context menu, filter XML and completeness members throw NotSupportedException.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Xml;

using Brareza.WebControls;
using Brareza.NS;
using Brareza.NS.ItemManagement;
using Brareza.NS.ItemManagement.DelayLoad;
using ItemAttribute = Brareza.NS.ItemManagement.ItemAttributes;

namespace Brareza.AssetContractCommon.Controls.Pickers
{
    public class GenericItemDataProvider : ISelectorProvider, IActivatable
    {
        private Guid m_ClassGuid = Guid.Empty;
        private bool m_IncludeDerivedClasses;

        #region ISelectorProvider Members

        public IGridProvider GridDataProvider
        {
            // A new grid provider is built on every read. It gets ClassGuid as a string, which its
            // SelectedId setter parses back into a Guid.
            get { return new GenericItemGridDataProvider() {SelectedId = ClassGuid.ToString(), IncludeDerivedClasses = IncludeDerivedClasses }; }
        }

        public ITreeViewProvider TreeDataProvider
        {
            get { return new Brareza.NS.UI.DataProviders.NSScopedTreeViewProvider(); }
        }

        public IOpenSaveProvider OpenSaveDataProvider
        {
            get { throw new NotSupportedException(); }
        }

        public IFilterBuilderProvider FilterBuilderProvider
        {
            get { throw new NotSupportedException(); }
        }

        #endregion

        
        /// <summary>
        /// Guid.Empty until set. GetGridData turns an empty Guid into an empty-Guid class query.
        /// </summary>
        public Guid ClassGuid
        {
            get
            {
                return m_ClassGuid;
            }

            set
            {
                m_ClassGuid = value;
            }
        }

        public bool IncludeDerivedClasses
        {
            get
            {
                return m_IncludeDerivedClasses;
            }

            set
            {
                m_IncludeDerivedClasses = value;
            }
        }

        /// <summary>
        /// Builds a DataSet with one table of ItemGuid and Name, taken from the items of the class
        /// named by SelectedId.
        /// </summary>
        public class GenericItemGridDataProvider : IGridProvider
        {
            


            #region IGridProvider Members

            private Guid m_SelectedGuid = Guid.Empty;
            private bool m_IncludeDerivedClasses;
            /// <summary>
            /// The returned DataSet always holds exactly one table, named "sortedItemTable". The
            /// table is empty when no item passes the filters.
            /// </summary>
            public virtual DataSet GetGridData()
            {
                DataSet ds = new DataSet();

                IList<DelayLoadIItem<IItem>> list = DelayLoadItemHelper.GetDelayLoadItemsByClass<IItem>(new Guid(SelectedId));

                DataTable dt = new DataTable("ItemTable");
                dt.Columns.Add("ItemGuid");
                dt.Columns.Add("Name");

                foreach (DelayLoadIItem<IItem> resource in list)
                {
                    try
                    {
                        // Items with the Deleted attribute flag set are left out of the grid.
                        if (((ItemAttribute)resource.ItemAttributes & ItemAttribute.Deleted) != 0)
                            continue;
                        // Without derived classes, the instance's runtime type must equal the
                        // class type exactly, so items of subclasses are dropped. Any exception
                        // raised while reading an item is caught by the empty handler, and that
                        // item is skipped.
                        if (!IncludeDerivedClasses && resource.Instance.GetType() != Item.GetClassType(m_SelectedGuid))
                            continue;
                        DataRow dr = dt.NewRow();
                        dr["ItemGuid"] = resource.Guid;
                        dr["Name"] = resource.Name;

                        dt.Rows.Add(dr);
                    }
                    catch { }
                }

                // Both columns were added without a type, so they hold strings and Name sorts as
                // text. ToTable copies the rows in view order, and only this sorted copy goes into
                // the DataSet.
                DataView dv = dt.DefaultView;
                dv.Sort = "Name";
                DataTable sortedTable = dv.ToTable("sortedItemTable");

                ds.Tables.Add(sortedTable);

                return ds;
            }

            /// <summary>
            /// The id argument is not used. The grid always reflects SelectedId and
            /// IncludeDerivedClasses.
            /// </summary>
            public DataSet GetGridData(string id)
            {
                return GetGridData();
            }

            public IMenuProvider ContextMenuDataProvider
            {
                get { throw new NotSupportedException(); }
            }

            public string SelectedId
            {
                get
                {
                    return m_SelectedGuid.ToString();
                }
                set
                {
                    // A null or malformed string makes the Guid constructor throw, and
                    // m_SelectedGuid then keeps its old value.
                    m_SelectedGuid = new Guid(value);
                }
            }

            public bool IncludeDerivedClasses
            {
                get
                {
                    return m_IncludeDerivedClasses;
                }

                set
                {
                    m_IncludeDerivedClasses = value;
                }
            }

            public XmlDocument FilterXml
            {
                get
                {
                    throw new NotSupportedException();
                }
                set
                {
                    throw new NotSupportedException();
                }
            }

            public bool IsGridDataComplete
            {
                get { throw new NotSupportedException(); }
            }

            #endregion

        }

        #region IActivatable Members

        public void InitializeWithState(string stateString)
        {
            // Expects the layout written by GetStateString: a Guid at index 0 and a bool at index
            // 1. Any other shape throws InvalidCastException or IndexOutOfRangeException.
            object[] elems = (object[])ActivationHelper.DeserializeStateDataFromBase64String(stateString);
            ClassGuid = (Guid)elems[0];
            IncludeDerivedClasses = (bool)elems[1];
        }

        /// <summary>
        /// Packs the two settings into an object array in the order InitializeWithState reads them,
        /// then base-64 encodes it.
        /// </summary>
        public static string GetStateString(Guid classGuid, bool includeDerivedClasses)
        {
            object[] stateData = new object[2] {classGuid, includeDerivedClasses};
            return ActivationHelper.SerializeStateDataToBase64String(stateData);
        }

        #endregion
    }
}
