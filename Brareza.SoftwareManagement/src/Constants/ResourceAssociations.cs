/*
 * Guid identifiers for the association types that link software resources, such as components to
 * files, vendors, platforms or packages. Most associations appear twice: a public static readonly
 * field ending in Guid holds the value, and a property with the same name minus that suffix
 * returns the field, so either spelling yields the identical value. The fields are set once during
 * type initialization and nothing here changes them afterwards.
 */
using System;

namespace Brareza.SoftwareManagement.Constants
{
	/// <summary>Constants that describe various ResourceManager association types that SMF resources.</summary>
	/// <remarks>Ultimately, these constants should be returned by rr (ResourceRelationships) webservices for
	/// value association type names that direct customers to to ITeamTask for their use.</remarks>
	public abstract class ResourceAssociations
	{
		/// <summary>
		/// The private constructor, together with abstract, blocks creating instances and blocks
		/// deriving from the class anywhere outside its own body, so it is only a holder of static
		/// members.
		/// </summary>
		private ResourceAssociations()
		{
		}

		/// <summary>
		/// The property below reads the field rather than building a new Guid, so field and
		/// property can never disagree; changing the literal in the field updates both names.
		/// </summary>
		public static readonly Guid SoftwareComponentContainsSoftwareComponentGuid = new("194709B5-8EA2-4594-A0CD-CBEBC2A07551");
		public static Guid SoftwareComponentContainsSoftwareComponent
		{
			get { return SoftwareComponentContainsSoftwareComponentGuid; } 
		}

		/// <summary>
		/// Static field initializers run during type initialization, before any property here can
		/// read a field, so no property returns Guid.Empty.
		/// </summary>
		public static readonly Guid SoftwareComponentDependsonSoftwareComponentGuid = new("920F1D74-8FCF-4553-9208-4AE2882D4315");
		public static Guid SoftwareComponentDependsonSoftwareComponent
		{
			get { return SoftwareComponentDependsonSoftwareComponentGuid; }
		}

		public static readonly Guid SoftwareComponentSupercedesSoftwareComponentGuid = new("644A995E-211A-4d94-AA8A-788413B7BE5D");
		public static Guid SoftwareComponentSupercedesSoftwareComponent
		{
			get { return SoftwareComponentSupercedesSoftwareComponentGuid; }
		}

		public static readonly Guid SoftwareComponentConflictsWithSoftwareComponentGuid = new("644BA107-E0B0-41c1-9171-8BCFAC9A390A");
		public static Guid SoftwareComponentConflictsWithSoftwareComponent
		{
			get { return SoftwareComponentConflictsWithSoftwareComponentGuid; }
		}

		public static readonly Guid ServicePackAppliesToSoftwareReleaseGuid = new("223C10E6-D635-4f80-AA3C-309DF3A7DD3C");
		public static Guid ServicePackAppliesToSoftwareRelease
		{
			get { return ServicePackAppliesToSoftwareReleaseGuid; }
		}

		public static readonly Guid SoftwareProductToVendorGuid = new("D5C66D5A-7686-4ca2-B7C1-AC980576CE1D");
		public static Guid SoftwareProductToVendor
		{
			get { return SoftwareProductToVendorGuid; }
		}
		/// <summary>
		/// SoftwareProductToPrimaryDeliverableComponent has no property wrapper and no Guid suffix,
		/// so this field name is the only way to reach the value.
		/// </summary>
		public static readonly Guid SoftwareProductToPrimaryDeliverableComponent = new("31988407-48C7-49F8-BD7D-FEFA879BA791");

		public static readonly Guid SoftwareComponentToVendorGuid = new("292dbd81-1526-423a-ae6d-f44eb46c5b16");
		public static Guid SoftwareComponentToVendor
		{
			get { return SoftwareComponentToVendorGuid; }
		}
		public static readonly Guid SoftwareProductToSoftwareComponentGuid = new("9D67B0C6-BEFF-4fcd-86C1-4A40028FE483");
		public static Guid SoftwareProductToSoftwareComponent
		{
			get { return SoftwareProductToSoftwareComponentGuid; }
		}

		public static readonly Guid SoftwarePackageToSoftwareInstallationFileGuid = new("34f2b0fe-e63e-4b8e-b359-ff73a026fe51");
		public static Guid SoftwarePackageToSoftwareInstallationFile
		{
			get { return SoftwarePackageToSoftwareInstallationFileGuid; }
		}

		/// <summary>
		/// This field holds the same Guid literal as SoftwareComponentAppliesToPlatformGuid further
		/// down, so both fields and both properties compare equal and identify one association
		/// type.
		/// </summary>
		public static readonly Guid SoftwareComponentAppliesToSoftwarePlatformGuid = new("fce06c55-ab2d-4849-a5ef-77eb7cdd217e");
		public static Guid SoftwareComponentAppliesToSoftwarePlatform
		{
			get { return SoftwareComponentAppliesToSoftwarePlatformGuid; }
		}
		
		public static readonly Guid SoftwareComponentAppliesToOperatingSystemGuid = new("48236d29-02fa-4ab4-95d5-66255d457490");
		public static Guid SoftwareComponentAppliesToOperatingSystem
		{
			get { return SoftwareComponentAppliesToOperatingSystemGuid; }
		}

		public static readonly Guid SoftwareInstallationFileToSoftwareInstallationTypeGuid = new("4d33d29b-dc9f-4e72-9a80-c5fb7cec0fb6");
		public static Guid SoftwareInstallationFileToSoftwareInstallationType
		{
			get { return SoftwareInstallationFileToSoftwareInstallationTypeGuid; }
		}

		public static readonly Guid SoftwareProductToSoftwareTypeGuid = new("AE4DBDF7-457B-4828-A83E-B64B91AE0E87");
		public static Guid SoftwareProductToSoftwareType
		{
			get { return SoftwareProductToSoftwareTypeGuid; }
		}

		public static readonly Guid SoftwareComponentAppliesToLocaleGuid = new("f35c6627-f70c-44a0-afb8-490ce4d3ecaf");
		public static Guid SoftwareComponentAppliesToLocale
		{
			get { return SoftwareComponentAppliesToLocaleGuid; }
		}

		/// <summary>
		/// Shares its literal with SoftwareComponentAppliesToSoftwarePlatformGuid; changing one
		/// without the other would make the two names stop matching.
		/// </summary>
		public static readonly Guid SoftwareComponentAppliesToPlatformGuid = new("fce06c55-ab2d-4849-a5ef-77eb7cdd217e");
		public static Guid SoftwareComponentAppliesToPlatform
		{
			get { return SoftwareComponentAppliesToPlatformGuid; }
		}

		public static readonly Guid SoftwarePackageContainsFileGuid = new("c5a960a2-bca2-410a-aabf-d3fc9a29b7ce");
		public static Guid SoftwarePackageContainsFile
		{
			get { return SoftwarePackageContainsFileGuid; }
		}

		public static readonly Guid SoftwareUpdateAppliesToSoftwareReleaseGuid = new("9603714F-078D-4b85-989D-81FC23ABF397");
		public static Guid SoftwareUpdateAppliesToSoftwareRelease
		{
			get { return SoftwareUpdateAppliesToSoftwareReleaseGuid; }
		}

		public static readonly Guid SoftwareComponentContainsFileGuid = new("EABE86D3-AAFD-487a-AF63-5C95D7511AF6");
		public static Guid SoftwareComponentContainsFile
		{
			get { return SoftwareComponentContainsFileGuid; }
		}

		/// <summary>Association between Software Package and the Software Component it installs/uninstalls.</summary>
		public static readonly Guid PackageInstallsSoftwareComponentGuid = new("4486DFB2-D504-4493-B5B0-DF950352AB05");
		public static Guid PackageInstallsSoftwareComponent
		{
			get { return PackageInstallsSoftwareComponentGuid; }
		}

		/// <summary>Association between Software Program and the Software Component it installs/uninstalls.</summary>
		public static readonly Guid ProgramInstallsSoftwareComponentGuid = new("2D12146F-8AA9-4a41-B7DB-577892EF8692");
		public static Guid ProgramInstallsSoftwareComponent
		{
			get { return ProgramInstallsSoftwareComponentGuid; }
		}

		public static readonly Guid CommandLineRequiresPackageGuid = new("64727DE8-29BD-4529-8622-BD0DD92E4258");
		public static Guid CommandLineRequiresPackage
		{
			get { return CommandLineRequiresPackageGuid; }
		}

		/// <summary>
		/// Association between a computer resource and the software components that it has installed
		/// based on recent inventory, detection rules, and scans.
		/// </summary>
		public static readonly Guid SoftwareComponentInstalledGuid = new("6CCB60F8-E88D-4BA2-959F-4B531C8C5FCD");
		/// <summary>
		/// SoftwareComponentInstalled and SoftwareComponentApplicable hold distinct Guids, so
		/// comparing a Guid against one never matches the other.
		/// </summary>
		public static Guid SoftwareComponentInstalled
		{
			get { return SoftwareComponentInstalledGuid; }
		}

		/// <summary>
		/// Advertised association between a computer resource and the software components that are qualified for them.
		/// </summary>
		public static readonly Guid SoftwareComponentApplicableGuid = new("D528BCE5-8911-4762-90D9-72CA0AB87D86");
		/// <summary>
		/// New associations follow the same field plus property pattern; having the property return
		/// the field rather than a fresh literal keeps the two equal.
		/// </summary>
		public static Guid SoftwareComponentApplicable
		{
			get { return SoftwareComponentApplicableGuid; }
		}
	}
}
