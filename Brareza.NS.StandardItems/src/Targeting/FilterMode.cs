/*
 * Two filter modes: read and write.
 */
using System.Data.SqlClient;
using Brareza.Common;
using Brareza.NS.ContextManagement;
using Brareza.NS.ItemManagement;

namespace Brareza.NS.StandardItems.Targeting
{
	public enum FilterMode
	{
		Read,
		Write
	}
}
