/*
 * Constrainable context whose SQLDataReady event passes an untyped object payload instead of a
 * DataClassRow.
 */
using System;
using System.Runtime.InteropServices;

using Brareza.NS.ResourceManagement.Data.Constraints.Exceptions;

namespace Brareza.NS.ResourceManagement.Data.Constraints
{
	/// <summary>
	/// Summary description for ISQLConstrainableContext.
	/// </summary>
	[Guid("1bc7cb7d-51f0-4c79-a6c7-dc3031a92a05")]
	public interface ISQLConstrainableContext : IConstrainableContext
	{
		event DataReadyEventHandler<object> SQLDataReady;
	}
}
