using System;
using System.Runtime.InteropServices;


namespace Brareza.NS.ItemManagement
{
	/// <exclude />
	[Guid("2CCC7F6E-BAE6-4d40-A1F5-8C7AFCD923E4")]
	public interface IItemCache : IItem
	{
		/// <exclude />
		bool IsCacheable { get; }
	}
}
