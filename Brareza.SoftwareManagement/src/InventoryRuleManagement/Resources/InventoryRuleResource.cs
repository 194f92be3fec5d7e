using Brareza.Resource;

namespace Brareza.InventoryRuleManagement.Resources
{
	public class InventoryRuleResource : ResourceItem
	{
		public InventoryRuleResource() : base(Brareza.SoftwareManagement.Constants.ResourceTypes.InventoryRule)
		{
		}
	}
}
