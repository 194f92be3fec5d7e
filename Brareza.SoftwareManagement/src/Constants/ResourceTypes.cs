using System;
namespace Brareza.SoftwareManagement.Constants
{
	/// <summary>Constants that describe various ResourceManager resource types that SMF resources.</summary>
	/// <remarks>Ultimately, these constants should be returned by rr (ResourceRelationships) webservices for
	/// resource types that direct customers to to ITeamTask for their use.</remarks>
	public static class ResourceTypes
	{
        /// <summary>
        /// Used to decide whether a resource type counts as a software component. Only these four
        /// types qualify; OperatingSystem and SoftwareType return false even though they sit in the
        /// same region below. A new component type must be added here to be recognised.
        /// </summary>
        internal static bool IsNativeSoftwareComponentType(Guid resourceTypeGuid)
        {
            return resourceTypeGuid == ResourceTypes.SoftwareComponent
                || resourceTypeGuid == ResourceTypes.SoftwareRelease
                || resourceTypeGuid == ResourceTypes.SoftwareUpdate
                || resourceTypeGuid == ResourceTypes.ServicePack;
        }

		/// <summary>Software Product</summary>
		public static readonly Guid SoftwareProduct = new("7B314570-02D7-4111-AB39-ADAA59047D2D");

		#region Software Component Resource Types
		/// <summary>Software Component</summary>
		public static readonly Guid SoftwareComponent = new("07849305-d41a-45c2-95f0-333fa79fb862");

		/// <summary>Software Release</summary>
		public static readonly Guid SoftwareRelease = new("E52AE490-FA9C-45de-B22E-47B7E9FB34B7");

		/// <summary>Service Pack</summary>
		public static readonly Guid ServicePack = new("EB86DCF7-1E14-4862-87DA-9B26EC931D75");

		/// <summary>Software Update</summary>
		public static readonly Guid SoftwareUpdate = new("386E25C7-F12A-4D42-96B5-4E086d2EE850");

		/// <summary>Operating System</summary>
		public static readonly Guid OperatingSystem = new("99b38aea-c354-4efe-8a57-d5ecd849c497");

		/// <summary>Software Type</summary>
		public static readonly Guid SoftwareType = new("5ACDE8C3-A175-4718-9B61-CA94C0D0B2BA");
		#endregion

		#region Software Installation File Resource Types
		/// <summary>MSI Product</summary>
		public static readonly Guid MsiProduct = new("FA42A504-FE0C-4127-8999-5993FFDC1561");

		/// <summary>Software Installation File - MSI Package</summary>
		public static readonly Guid MsiSoftwareInstallationFile = new("1875ce55-25aa-41ef-a7bb-e1c3e74e723e");

		/// <summary>Software Installation File - RPM Package</summary>
		public static readonly Guid RPMSoftwareInstallationFile = new("3FE6EC77-2EAB-46f7-9615-59654CDA8C22");

		/// <summary>Software Installation File - EXE Package</summary>
		public static readonly Guid ExeSoftwareInstallationFile = new("102E65E8-89CF-40c7-9DEE-907FA5E3CA6C");

		/// <summary>Software Installation File - WSH Package</summary>
		public static readonly Guid WindowsScriptInstallationFile = new("FF607DC9-3F7E-4d00-9325-D6E760714C55");

		/// <summary>Software Installation File - Windows Batch Package</summary>
		public static readonly Guid WindowsBatchInstallationFile = new("0378FCAC-B7A9-47f6-AB0E-23BF4569E821");

        /// <summary>Software Installation File - IS EXE Package</summary>
        public static readonly Guid ISExeSoftwareInstallationFile = new("be5b64e7-c014-489e-8c96-d4543f0706ca");

		/// <summary>File</summary>
		public static readonly Guid File = new("018B191B-47AE-4180-9FCD-7F3CEA4F1E12");

		/// <summary>Software Program</summary>
		public static readonly Guid SoftwareInstallationFile = new("67101df3-1ba5-4e9b-8fa5-7d8eef1dfcc7");

		/// <summary>Software Package</summary>
		public static readonly Guid SoftwarePackage = new("d109f74c-0d56-400d-b213-c62d71d1eefc");

		/// <summary>Software Suite</summary>
		public static readonly Guid SoftwareSuiteRelease = new("46d5ffab-7c5e-40a7-90b9-dc802e4c2174");

		/// <summary>Company</summary>
		public static readonly Guid Company = new("D2CFA253-5266-4E77-ADF4-026D997EF7A2");

		/// <summary>Culture</summary>
		public static readonly Guid Culture = new("8C85CF6D-9FEA-4B2A-B11F-A7C4DF558D17");

		/// <summary>Virtual Software Layer - SVS Layer</summary>
		public static readonly Guid VirtualSoftwareLayer = new("F1C4EFDB-C130-4906-943D-61AE940A28D0");

		/// <summary>Software Installation File - VSA Package</summary>
		public static readonly Guid VsaSoftwareInstallationFile = new("B3A4DA98-40A1-4c77-848B-EC03CCD7D75C");

		/// <summary>Signature</summary>
		public static readonly Guid Signature = new("AC2E68ED-D3C7-4909-9081-01A750fE2CC2");

		/// <summary>
		/// These types have no summary. They are still matched by value against stored resource
		/// types.
		/// </summary>
		public static readonly Guid CommandLineType = new("293B836A-CABA-48f9-84C0-0AF4A8B69120");

		public static readonly Guid SoftwareCommandLine = new("E42CAE12-2CB6-41c1-B08C-AB5E8036EE5B");

		/// <summary>
		/// ErrorCode and PackageItem hold the same value. A resource of that type equals both
		/// constants.
		/// </summary>
		public static readonly Guid ErrorCode = new("36f41f01-c218-4792-a656-5a05b9e04610");

		// aHD 6.5 shells over a new relationship PackageIsAssembledFromItem (36f41f01-c218-4792-a656-5a05b9e04610) 
		// to connect packages to other referenced items.  Adding this here to help designate what is a package inside 
		// the DelCommand schedule tool and others
		/// <summary>Software Package</summary>
		public static readonly Guid PackageItem = new("36f41f01-c218-4792-a656-5a05b9e04610");

		#endregion

		#region Internal use Resource Types 
		/// <summary>Inventory Rule Resource Type</summary>
		public static readonly Guid InventoryRule = new("94A2BCC3-8F8B-499F-A135-378C00C9C533");

		/// <summary>
		/// Internal platform type, separate from the SoftwareComponentAppliesToSoftwarePlatform
		/// association.
		/// </summary>
		public static readonly Guid SoftwarePlatform = new("8da2ac6a-f78f-4842-aeb8-26cc771a5506");

		public static readonly Guid TaskBasedInventoryRule = new("4CCD2849-FE5A-46DC-B5AF-6E24E58703E4");
		#endregion
	}
}
