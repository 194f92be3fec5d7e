using System;
using System.Collections.Generic;

namespace Brareza.TaskManagement.UI.Controls.Grid
{
	[Serializable]
	public class BrarezaGridColumnCollection : List<BrarezaGridColumn>
	{
		// The first column bound to the data column of that name (case ignored), or null.
		public BrarezaGridColumn this[ string dataColumn ]
		{
			get
			{
				return Find( column => string.Compare( column.DataColumn, dataColumn, StringComparison.OrdinalIgnoreCase ) == 0 );
			}
		}
	}
}
