/*
 * Three selection filters: show all, assigned, or unassigned.
 */
using Brareza.NS.UI.Controls;

namespace Brareza.NS.UI.Controls
{
	public enum PkgSvrSelectionFilter 
	{
		ShowAll = 0,
		Assigned = 1,
		Unassigned = 2
	};
}
