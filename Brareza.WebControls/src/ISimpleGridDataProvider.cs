/*
 * Simple grid data source: returns a DataTable for the given options and names the data key field.
 */
using System;
 
using System.Data;
using System.Runtime.InteropServices;

namespace Brareza.WebControls
{
	[Guid("70bdb674-042c-4695-b191-90583d1ee50b")]
	public interface ISimpleGridDataProvider
	{
		DataTable GetData(SimpleGridControlOptions options);

		string GetDataKeyField(); 
	}
}
