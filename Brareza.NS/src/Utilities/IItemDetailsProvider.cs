using System;
using System.Collections.Specialized;

using Brareza.NS.ItemManagement;

namespace Brareza.NS.Utilities
{
	/// <summary>
	/// Provides details for an item.
	/// </summary>
	internal interface IItemDetailsProvider : IItem
	{
		/// <summary>
		/// Extra options are passed as name and value pairs.
		/// </summary>
		object GetDetails( Guid itemGuid, NameValueCollection nvc );
	}
}
