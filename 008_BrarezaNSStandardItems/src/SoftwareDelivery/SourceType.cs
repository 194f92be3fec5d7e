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
	}
}
