using System;
using Brareza.Resource;

namespace Brareza.SoftwareManagement.Resources
{
	public class ResourceManagementItem : ResourceItem
	{
		public ResourceManagementItem()
		{
		}

		protected ResourceManagementItem(Guid guidResourceType) : base(guidResourceType)
		{
		}
	}
}
