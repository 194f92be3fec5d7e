using System;

namespace Brareza.SoftwareManagement.Constants
{
	/// <summary>
	/// Holds the guid for our hash algorithms
	/// </summary>
	public static class HashAlgorithms
	{
		/// <summary>
		/// This is the guid for the SMF MD5 Hash create webservice
		/// </summary>
		public static readonly Guid MD5 = new("{144dbca2-6f60-4f57-be20-921170055f39}");

		/// <summary>
		/// This is the guid for the SMF SHA1 Hash create webservice
		/// </summary>
		public static readonly Guid SHA1 = new("{3bc0e8a0-caa1-40e0-b705-c8d990c0babf}");

		/// <summary>
		/// This is the guid for the SMF MSI Hash create webservice
		/// </summary>
		public static readonly Guid MSI = new("{38D7C1A9-5F72-4f64-A485-6F8C6B67C042}");
	}
}
