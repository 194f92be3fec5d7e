using System;
using System.Runtime.InteropServices;
using Brareza.Common.Collections.Generic;

namespace Brareza.NS.ItemManagement
{
	/// <exclude />
	[Guid("C17B7728-829D-4902-84A8-9DE984673F69")]
	public interface IGetMembers
	{
		/// <exclude />
		ISet<Guid> GetMembers();
	}
}
