using System;
using System.Runtime.InteropServices;
using Brareza.NS.ItemManagement;

namespace Brareza.NS.UI.Portal
{
	/// <summary>
	/// A console portal page item; derived items give the page through OnGetBaseUrl.
	/// </summary>
	[Guid("be46d4a9-4241-4149-9ed6-00b145524316")]
	public class PortalItem : ManagementItem
	{
	}
}
