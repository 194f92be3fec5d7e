using System;

namespace Brareza.NS.ResourceManagement
{
	// Guids of the standard resource types.
	public static class ResourceType
	{
		public static readonly Guid ComputerTypeGuid = new Guid("493435F7-3B17-4C4C-B07F-C23E7AB7781F");
		public static readonly Guid ComputerResourceTypeGuid = ComputerTypeGuid;
		public static readonly Guid UserTypeGuid = new Guid("FD864F19-4437-4a4f-8709-58EB5E3AE0A4");
		// No resource type of the tree carries this guid yet: virtual machines count as computers once one is installed with it.
		public static readonly Guid VirtualMachineTypeGuid = new Guid("AF97C535-0F56-40B8-9614-036383D5D275");
	}
}
