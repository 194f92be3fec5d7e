using System;
using System.Runtime.InteropServices;

namespace Brareza.NS.ItemManagement
{
	/// <exclude />
	[Guid("8B270C90-F34D-4f85-8908-87B82409AFEF")]
	public interface IGenericItemAction : IItemAction
	{
		/// <exclude />
		bool MultiItemEnabled { get; set; }
	}
}
