using Brareza.NS.Security;

namespace Brareza.NS.ItemManagement
{
	/// <summary>
	/// Whether the current user may read or change the item's security.
	/// </summary>
	public partial class Item
	{
		public bool CanReadSecurity()
		{
			return SecurityCache.Demand(Guid, SecurityPermissionConstant.ReadPermissions);
		}

		public bool CanWriteSecurity()
		{
			return SecurityCache.Demand(Guid, SecurityPermissionConstant.WritePermissions);
		}
	}
}
