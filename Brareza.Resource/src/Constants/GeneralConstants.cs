using System;

namespace Brareza.Resource.Constants
{
	/// <summary>
	/// Fixed guids and names of the standard resources.
	/// </summary>
	public static class GeneralConstants
	{
		// Resource types
		public static readonly Guid constMonitorTypeGuid = new Guid("FE46D9CE-B71C-4de4-B790-242A9EF1A5D3");
		public static readonly Guid constNetworkPrinterTypeGuid = new Guid("8E4F62F4-948C-4071-87A0-F39EDFFA9795");

		// The fixed asset state association type; the same guid names the association item.
		public static readonly Guid constFixedAssetStateAssociationItemGuid = new Guid("3028166F-C0D6-41d8-9CB7-F64852E0FD01");

		// The reserved "all computers" collection filter.
		public static readonly Guid AllComputersFilterGuid = new Guid("EDB9C0CF-1EE9-4ba2-BC47-5BDF23AD5B05");

		// The subnet data class table and its columns.
		public const string constInvSubnetTable = "Inv_Subnet";
		public const string colInvSubnet = "Subnet";
		public const string colInvSubnetMask = "Subnet Mask";

		// The string reference and XML tag of an association type's reverse display name.
		public const string ResourceAssociationReverseDisplayNameStringRef = "ReverseDisplayName";
		public const string ResourceAssociationReverseDisplayNameXMLTag = "reverseDisplayName";
	}
}
