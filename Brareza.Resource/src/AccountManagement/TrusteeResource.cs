using System;

using Brareza.NS.ResourceManagement;

namespace Brareza.Resource.AccountManagement
{
	/// <summary>
	/// A resource that stands for a security trustee: an account or a role.
	/// </summary>
	[Serializable]
	public class TrusteeResource : ResourceItem
	{
		private static Guid s_trusteeRoleResourceAssociationGuid = Guid.Empty;

		/// <summary>
		/// The association type that makes a trustee a member of a role (the role is the child).
		/// </summary>
		public static Guid TrusteeRoleResourceAssociationGuid
		{
			get
			{
				if (s_trusteeRoleResourceAssociationGuid == Guid.Empty)
				{
					foreach (Guid associationTypeGuid in ResourceManagementCache.GetResourceTypeAssociations(RoleResource.RoleResourceTypeGuid, false, true))
					{
						s_trusteeRoleResourceAssociationGuid = associationTypeGuid;
						break;
					}
				}
				return s_trusteeRoleResourceAssociationGuid;
			}
		}
	}
}
