using System;
using System.Collections;
using System.Runtime.InteropServices;


using Brareza.Common;

namespace Brareza.NS.ItemManagement
{
	/// <summary>
	/// A IItemTemplate may return a set of items awhen the CreateTemplateItems(...) method is called.
	/// This method will return default items associated with the calling items' product
	/// Typically there are one or more items involved in a product. When one item is created,
	/// such as a scheduled task, there is a desire to create other associated items, such as
	/// security or message throttles.
	/// </summary>
	[Guid("e12f0d7a-9d1e-4d05-bf28-691f3bf7ef79")]
	public interface IItemTemplate : IItem
	{
		/// <summary>
		/// Called in member item while creation, this is to empower user to over-design product defaults.
		/// </summary>
		/// <param name="ProductGuid"></param>
		/// <param name="ParentFolderGuid"></param>
		/// <param name="Arguments"></param>
		/// <returns>null if no child items needs to be created or prefered automatic creation</returns>
		ItemCollection CreateTemplateItems(Guid ProductGuid, Guid ParentFolderGuid, Hashtable Arguments);
	}
}
