using System;
using System.Runtime.InteropServices;

namespace Brareza.NS.ItemManagement
{
	/// <exclude />
	[Guid("3200BF73-D3FF-4d32-AAD3-A62FC2D8A94F")]
	public interface IOrderedItem
	{
		/// <exclude />
		int Ordinal { get; }
	}
}
