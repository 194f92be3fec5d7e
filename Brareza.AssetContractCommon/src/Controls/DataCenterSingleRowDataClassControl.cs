/*
 * Saves a data class row in one of two ways, depending on IsHidden. When IsHidden is set, it
 * clears the single row's columns from index 2 onward to DBNull instead of reading the child input
 * controls; otherwise the base save runs. IsHidden is stored in view state next to the base state,
 * so it survives postbacks.
 */
using System;
using System.Data;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using Brareza.NS.ItemManagement;
using Brareza.NS.ResourceManagement;

using Brareza.Resource;
using Brareza.AssetContractCommon;
using Brareza.AssetContractCommon.Controls.EditControls;

using System.Runtime.InteropServices;

namespace Brareza.AssetContractCommon.Controls 
{
	[Guid("54d63717-a2d9-41c4-bdb8-72df24e90449")]
	public class DataCenterSingleRowDataClassControl : SingleRowDataClassControl
	{
		public bool IsHidden = false;

		public DataCenterSingleRowDataClassControl() 
		{}

		#region Data saving
		public override void saveAttribValues(System.Data.DataTable dataTable )
		{
			if( IsHidden )
			{
				// Only a table with exactly one row is cleared; with zero or several rows the
				// table stays as it is and no row is added.
				if( dataTable.Rows.Count  == 1 )
				{
					int nCols = dataTable.Columns.Count;
					DataRow row = dataTable.Rows[0];

					// 2 is where the key table starts.
					for( int nCol=2; nCol < nCols; nCol++ )
					{
						object val = System.DBNull.Value;
						// A cell whose text already matches DBNull's is not reassigned, so
						// unchanged cells are not marked modified.
						if (val.ToString() != row[nCol].ToString() ) 
						{
							row[nCol] =val;
						}
					}
				
				}
			}
			else
			{
				base.saveAttribValues(dataTable);
			}
		}
		#endregion
		#region View State Save and Load
		protected override void LoadViewState(object savedState)
		{
			if (savedState != null)
			{
				// The layout matches SaveViewState: [0] holds the base state and [1] holds
				// IsHidden. A null entry keeps the current value.
				object[] state = (object[])savedState;
				if (state[0] != null)
				{
					base.LoadViewState(state[0]);
				}

				if (state[1] != null)
				{	
					this.IsHidden = (bool)state[1];
				}
			}
		}

		protected override object SaveViewState()
		{
			return new object[] {
								   base.SaveViewState()
								   ,this.IsHidden
							    };
		}
		#endregion
	}
}
