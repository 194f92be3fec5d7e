using System;

namespace Brareza.Resource.AccountManagement
{
	/// <summary>
	/// A security role as a resource.
	/// </summary>
	[Serializable]
	public class RoleResource : TrusteeResource
	{
		private static Guid s_roleResourceTypeGuid = Guid.Empty;

		/// <summary>
		/// The resource type whose class is RoleResource, read from ResourceType once.
		/// </summary>
		public static Guid RoleResourceTypeGuid
		{
			get
			{
				if (s_roleResourceTypeGuid == Guid.Empty)
					s_roleResourceTypeGuid = GetResourceTypeOfClass(typeof(RoleResource));
				return s_roleResourceTypeGuid;
			}
		}
	}
}
