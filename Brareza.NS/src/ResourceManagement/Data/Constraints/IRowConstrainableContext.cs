/*
 * Constrainable context that raises RowDataReady with DataClassRow payloads through
 * DataReadyEventHandler<DataClassRow>, on top of the base settings and results.
 */
using System;
using System.Runtime.InteropServices;

using Brareza.NS.ItemManagement;
using Brareza.NS.ResourceManagement.Data.Constraints.Exceptions;

namespace Brareza.NS.ResourceManagement.Data.Constraints
{
	/// <summary>
	/// Summary description for IRowConstrainableContext.
	/// </summary>
	[Guid("2ad30e32-d3ac-4c9e-93ca-790bc3c09201")]
	public interface IRowConstrainableContext : IConstrainableContext
	{
		event DataReadyEventHandler<DataClassRow> RowDataReady;
	}
}
