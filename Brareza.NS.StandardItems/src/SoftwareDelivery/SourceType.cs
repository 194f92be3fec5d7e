using System;
using System.Security.Permissions;



namespace Brareza.NS.StandardItems.SoftwareDelivery
{
	/// <summary>
	/// Indicates the source type of a package/program.
	/// </summary>
	[Serializable]
	public enum SourceType
	{
		/// <summary>The package/program has an invalid source type. This is the default value of the SourceType property</summary>
		Unknown = 0,
		/// <summary>Uniform Naming Convention</summary>
		Unc = 1,
		/// <summary>Local directory path</summary>
		Local = 2,
		/// <summary>
		/// These values have no descriptions; keep the numbers stable.
		/// </summary>
		Empty = 3,
		Url = 4,
		External = 5,
		NoSource = Empty,
		DP = 6,
		HttpFtp = 7,
		directory = Local,
		DirectFromLocation = 8,
		PackageServer = 9,
		CopyToLocation = 10,
		CopyToLocationDirectly = 11,
		fileExisting = 12,
		Distribution = 13,
		MANAGED = 14,
		CASCADED = 15,
		SMP = 16,
		PDMDistributed = 17,
		SoftwareInventoryTracking = 18,
		OrgUnitManaged = 19,
		SiliconImage = 20
	}
}
