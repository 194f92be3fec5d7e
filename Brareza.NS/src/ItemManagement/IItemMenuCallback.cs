using System;
using System.Runtime.InteropServices;

namespace Brareza.NS.ItemManagement
{
	/// <exclude />
	[Guid("4FC01ACB-4D00-415c-9C3A-0313F68E9E81")]
	public interface IItemMenuCallback : IItem
	{
		/// <exclude />
		Guid OnMenuCallback(string arg);
	}
}
