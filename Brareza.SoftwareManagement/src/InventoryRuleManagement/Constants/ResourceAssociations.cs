using System;

namespace Brareza.InventoryRuleManagement.Constants
{
	public static class ResourceAssociations
	{
		public static readonly Guid ResourceIsInstalled = new Guid("c49302ba-a4c8-40df-9a0c-c700a5ccb8cc");
		public static readonly Guid ResourceIsApplicable = new Guid("cf02ec5d-6497-4518-bfa5-6d82d59b3991");
	}
}
