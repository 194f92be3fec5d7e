using System;
using System.Runtime.InteropServices;

namespace Brareza.NS.ItemManagement
{
	/// <exclude />
	[Guid("BC6B086D-116D-45b7-82F2-4F02ABC99E22")]
	public interface IItemPurging
	{
		/// <exclude />
		int OnPurge ( DateTime purgeDate );
	}
}
