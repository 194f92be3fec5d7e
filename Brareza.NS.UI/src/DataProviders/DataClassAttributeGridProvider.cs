/*
 * Builds a one-table DataSet of the attributes that can be chosen for the item named by a string
 * id. A GUID naming a DataClass yields one row per class attribute with a localized caption. A
 * GUID naming an EditableResourceAssociationType yields fixed Guid and Name rows. The literal
 * "Folder:Resource Item" yields Resource.Name and Resource.Guid rows, and any other input gives an
 * empty table that still has both columns. The parameterless GetGridData reads SelectedId, which
 * starts as an empty string.
 */
using System;
using System.Data;
using Brareza.WebControls.DataProviders;
using Brareza.NS.StandardItems;
using Brareza.NS.ResourceManagement;
using Brareza.NS.ItemManagement;
using Brareza.Resource;
using System.Resources;
using System.Collections.Generic;
using Brareza.NS.Utilities;
using Brareza.Common.Collections.Generic;

namespace Brareza.NS.UI.DataProviders
{
	[System.Runtime.InteropServices.Guid("0C89D52D-5FF2-4a79-BABE-7E6737479F47")]
	public class DataClassAttributeGridProvider : Brareza.WebControls.IGridProvider
    {
        private BrarezaResourceManager rm = BrarezaResourceManager.GetResourceManager();

        public Brareza.WebControls.IMenuProvider ContextMenuDataProvider
        {
            get
            {
                throw new NotSupportedException("The method or operation is not implemented.");
            }
        }

        public System.Xml.XmlDocument FilterXml
        {
            get
            {
                throw new NotSupportedException("The method or operation is not implemented.");
            }
            set
            {
                throw new NotSupportedException("The method or operation is not implemented.");
            }
        }

        public System.Data.DataSet GetGridData(string selectedItemString)
        {

            // Both columns are typed as strings because no type is given, and every branch below
            // fills them as (id, display text).
            DataTable dt = new DataTable( "itemTable" );
            dt.Columns.Add( "ItemGuid" );
            dt.Columns.Add( "Name" );
            
            bool isGuid = true;
            Guid selectedGuid = Guid.Empty;
            // A string that is not a GUID makes the constructor throw FormatException, which sends
            // control to the folder-name branch instead of failing. For example, the default empty
            // SelectedId lands there and produces an empty table.
            try
            {
                selectedGuid = new Guid( selectedItemString );
            }
            catch ( FormatException )
            {
                isGuid = false;
            }

            if( isGuid )
            {
                IItem selectedItem = Item.GetItem( selectedGuid );
                // A GUID with no matching item, or an item of any type other than the two checked
                // below, adds no rows.
                if( selectedItem != null )
                {
                    if ( selectedItem is DataClass )
                    {
                        DataClass dc = ( DataClass )selectedItem;
                        foreach( DataClassAttribute dca in dc.Attributes )
                        {
                            // The row id is the class GUID in "N" format (32 hex digits, no
                            // hyphens), a dot, then the column name, so the attribute can later be
                            // traced to both its class and its column.
                            string attributeId = string.Format( "{0}.{1}", dc.Guid.ToString( "N" ), dca.columnName );
                            // The caption key is "column." plus the lower-cased column name, so a
                            // column "Status" is looked up as "column.status". When that lookup
                            // returns nothing, the raw column name is shown.
                            string attributeValue = StringManager2.GetString( dc.Guid, "column." + dca.columnName.ToLowerInvariant() );
                            
                            if ( string.IsNullOrEmpty( attributeValue ) )
                            {
                                attributeValue = dca.columnName;
                            }
                            dt.Rows.Add( new object[] { attributeId, attributeValue } );
                        }
                    }
                    else if ( selectedItem is Brareza.Resource.EditableResourceAssociationType )
                    {
                        Brareza.Resource.EditableResourceAssociationType assoc = ( Brareza.Resource.EditableResourceAssociationType )selectedItem;
						// The association type supplies no attributes of its own. Its rows come
						// from this fixed Guid/Name pair, with the display texts read from the
						// resource manager, and ids built in the same guid-dot-name form as data
						// class rows.
						Dictionary<string, string> defaultAttributes = new Dictionary<string, string>();
						defaultAttributes.Add("Guid", rm.GetString("Guid"));
						defaultAttributes.Add("Name", rm.GetString("Name"));

						foreach (string attribute in defaultAttributes.Keys)
						{
							string attributeId = string.Format("{0}.{1}", assoc.Guid.ToString("N"), attribute);
							dt.Rows.Add(new object[] { attributeId, defaultAttributes[attribute] });
						}                       
                    }
                }
            }
            else
            {
                // Only this exact string is recognised among non-GUID ids. Note that here Name is
                // added before Guid.
                if( selectedItemString == "Folder:Resource Item" )
                {
					dt.Rows.Add(new object[] { "Resource.Name", rm.GetString("Name") });
					dt.Rows.Add(new object[] { "Resource.Guid", rm.GetString("Guid") });
                }
            }

            DataSet ds = new DataSet();
            ds.Tables.Add( dt );
            return ds;
        }

        public System.Data.DataSet GetGridData()
        {
            // Uses whatever SelectedId holds, so set it first; left at its empty default it yields
            // an empty table.
            return GetGridData(SelectedId);
        }

        public bool IsGridDataComplete
        {
            get
            {
                return true;
            }
        }

        private string _selectedId = string.Empty;
        public string SelectedId
        {
            get
            {
                return _selectedId;
            }
            set
            {
                _selectedId = value;
            }
        }
	}
}
