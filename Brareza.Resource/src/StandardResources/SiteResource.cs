using System;

namespace Brareza.Resource.StandardResources
{
	/// <summary>
	/// A site: a group of subnets that site services serve.
	/// </summary>
	[Serializable]
	public class SiteResource : ResourceItem
	{
		private static Guid s_siteResourceTypeGuid = Guid.Empty;

		/// <summary>
		/// The resource type whose class is SiteResource, read from ResourceType once.
		/// </summary>
		public static Guid SiteResourceTypeGuid
		{
			get
			{
				if (s_siteResourceTypeGuid == Guid.Empty)
					s_siteResourceTypeGuid = GetResourceTypeOfClass(typeof(SiteResource));
				return s_siteResourceTypeGuid;
			}
		}

		/// <summary>
		/// The site's associations whose children are subnets.
		/// </summary>
		private IResourceAssociations SubnetAssociations
		{
			get
			{
				foreach (IResourceAssociations associations in Data.ParentResourceAssociations)
				{
					ResourceAssociationType type = associations.ResourceAssociationType;
					if (type != null && type.ChildResourceType == SubnetResource.SubnetResourceTypeGuid)
						return associations;
				}
				throw new Brareza.NS.Exceptions.BrireRenException("The site resource type has no association type to subnets.");
			}
		}

		/// <summary>
		/// Adds the subnet to the site; Save stores it.
		/// </summary>
		public void AddSubnet(Guid subnetGuid)
		{
			SubnetAssociations.Resources.Add(subnetGuid);
		}

		public void RemoveSubnet(Guid subnetGuid)
		{
			SubnetAssociations.Resources.Remove(subnetGuid);
		}

		protected override void OnSaveCommit()
		{
			base.OnSaveCommit();
			SiteSubnetRelationCache.Invalidate();
		}

		protected override void OnDeleteCommit()
		{
			base.OnDeleteCommit();
			SiteSubnetRelationCache.Invalidate();
		}
	}
}
