/*
 * Holds the shared vocabulary of the product listing XML: the schema namespace, element and
 * attribute names as string constants, and the enumerations that typed values are stored in.
 * Nothing here runs logic. Other code compares XML node names against these constants and keeps
 * parsed values in these enums. XML names are case sensitive, so each constant's string must match
 * the documents exactly, though the C# identifier can be renamed. Enums without explicit values
 * number their members from zero in declaration order, so inserting or reordering members changes
 * their numeric values.
 */
using System;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Security.Cryptography;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using System.IO.Compression;
using System.Runtime.InteropServices;
using Microsoft.Win32;
using System.Management;

using Alvovio.Installation;
using Alvovio.Installation.Xml;

namespace Alvovio.Installation.Xml
{
	/// <summary>
	/// A XSD - extracted constants.
	/// </summary>
	[SuppressMessage("Microsoft.Design", "CA1052:StaticHolderTypesShouldBeSealed",
		Justification="Only exists to simplify access to generated constants")]
	public static class XmlConstants
	{
		/// <summary>
		/// targetNamespace: http://schemas.alvovio.com/smp/sim/productlisting/1.0
		/// </summary>
		public const string NamespaceUri = "http://schemas.alvovio.com/smp/sim/productlisting/1.0";
	}
}

namespace Alvovio.Installation.Xml
{
	/// <summary>
	/// Element names.
	/// </summary>
	public static class ElementNames
	{
		/// <summary>
		/// Most names are camelCase, but a few are PascalCase: this one, ProductListing,
		/// InstalledProducts, ProductExport and ReleaseName. An XmlReader name comparison treats
		/// "ProductListing" and "productListing" as different elements.
		/// </summary>
		public const string ProductListingLanguage = "ProductListingLanguage";
		public const string ProductListing = "ProductListing";
		public const string InstalledProducts = "InstalledProducts";
		/// <summary>
		/// AttributeNames.Name holds the same string; which constant applies depends on whether the
		/// reader is on an element or an attribute.
		/// </summary>
		public const string Name = "name";
		public const string Description = "description";
		/// <summary>
		/// Names mostly come in plural and singular pairs, such as products/product and
		/// licenses/license, which differ only by a trailing s.
		/// </summary>
		public const string Products = "products";
		public const string Product = "product";
		/// <summary>
		/// AttributeNames.ProductInstallGuid holds the same text. ProductListing keys its Products
		/// dictionary by a product's install GUID.
		/// </summary>
		public const string ProductInstallGuid = "productInstallGuid";
		public const string ProductGuid = "productGuid";
		public const string Licenses = "licenses";
		public const string License = "license";
		public const string ProductEula = "productEula";
		public const string BaseEula = "baseEula";
		public const string AddendumText = "addendumText";
		public const string ProductComponents = "productComponents";
		public const string ProductComponent = "productComponent";
		public const string InstallOption = "installOption";
		public const string MsiPackageCode = "msiPackageCode";
		public const string Dependencies = "dependencies";
		public const string Dependency = "dependency";
		public const string Incompatibilities = "incompatibilities";
		public const string Incompatibility = "incompatibility";
		public const string Supersedes = "supersedes";
		public const string Supersede = "supersede";
		public const string Updates = "updates";
		public const string Update = "update";
		public const string Filters = "filters";
		public const string Filter = "filter";
		public const string Links = "links";
		public const string Link = "link";
		public const string Url = "url";
		public const string LinkText = "linkText";
		public const string Features = "features";
		public const string Feature = "feature";
		public const string PolicyGuid = "policyGuid";
		public const string DisplayText = "displayText";
		public const string Billboards = "billboards";
		public const string Billboard = "billboard";
		public const string Html = "html";
		public const string BackgroundImage = "backgroundImage";
		public const string InstallReadinessChecks = "installReadinessChecks";
		public const string InstallReadinessCheck = "installReadinessCheck";
		public const string EncryptedInstallReadinessChecks = "encryptedInstallReadinessChecks";
		public const string EncryptedInstallReadinessCheck = "encryptedInstallReadinessCheck";
		public const string Packages = "packages";
		public const string Package = "package";
		public const string MsiProductCode = "msiProductCode";
		public const string MsiUpgradeCode = "msiUpgradeCode";
		public const string Repositories = "repositories";
		public const string Repository = "repository";
		public const string FileName = "fileName";
		public const string FileSize = "fileSize";
		public const string FileHash = "fileHash";
		public const string InstallCommand = "installCommand";
		public const string UninstallCommand = "uninstallCommand";
		public const string UpgradeCommand = "upgradeCommand";
		public const string RepairCommand = "repairCommand";
		public const string ProductFilters = "productFilters";
		public const string ProductFilter = "productFilter";
		public const string ProductSubfilter = "productSubfilter";
		public const string ProductInstallReadinessChecks = "productInstallReadinessChecks";
		public const string EncryptedProductInstallReadinessChecks = "encryptedProductInstallReadinessChecks";
		public const string EncryptedProductInstallReadinessCheck = "encryptedProductInstallReadinessCheck";
		public const string ProductInstallReadinessCheck = "productInstallReadinessCheck";
		public const string Source = "source";
		public const string HelpHtml = "helpHtml";
		public const string ResourceStrings = "resourceStrings";
		public const string BaseEulas = "baseEulas";
		public const string Eula = "eula";
		public const string Text = "text";
		public const string ProductIcons = "productIcons";
		public const string ProductIcon = "productIcon";
		public const string Strings = "strings";
		/// <summary>
		/// Inside ElementNames the simple name String resolves to this constant rather than
		/// System.String, so code added to this class must write string for the type. The same goes
		/// for ProductListing, Product and Language, which name constants here and not the types.
		/// </summary>
		public const string String = "string";
		public const string Variables = "variables";
		public const string Variable = "variable";
		public const string ProductExport = "ProductExport";
		public const string Language = "language";
		public const string ExtLanguage = "extLanguage";
		/// <summary>
		/// Has no singular or plural partner.
		/// </summary>
		public const string ReleaseName = "ReleaseName";
	}

	/// <summary>
	/// Attribute names.
	/// </summary>
	public static class AttributeNames
	{
		/// <summary>
		/// Usually read with the three version attributes that follow. Version strings in this code
		/// are built as major.minor.build, so 2, 1 and 300 give "2.1.300".
		/// </summary>
		public const string DefinitionName = "definitionName";
		public const string MajorVersion = "majorVersion";
		public const string MinorVersion = "minorVersion";
		public const string BuildVersion = "buildVersion";
		public const string StringId = "stringId";
		public const string ProductShortName = "productShortName";
		public const string ReleaseShortName = "releaseShortName";
		/// <summary>
		/// Inside AttributeNames, simple names such as ProductType, Version, HierarchyAllowMode and
		/// Language resolve to these constants, not to the enums or System.Version, so code here
		/// needs qualified type names.
		/// </summary>
		public const string ProductType = "productType";
		public const string ExtProductType = "extProductType";
		public const string ReleaseType = "releaseType";
		/// <summary>
		/// The identifier is upper case but the XML text is "fipsCompliant"; matching uses the
		/// string.
		/// </summary>
		public const string FIPSCompliant = "fipsCompliant";
		public const string ProcessorType = "processorType";
		public const string Isolated = "isolated";
		public const string SKU = "sku";
		public const string PostInstallUrl = "postInstallUrl";
		public const string Removable = "removable";
		public const string SupressMigration = "supressMigration";
		public const string UpdateDate = "updateDate";
		public const string ReleaseDate = "releaseDate";
		public const string PlArchitecture = "plArchitecture";
		public const string ProductIcon = "productIcon";
		public const string LicenseModel = "licenseModel";
		public const string LicenseGuid = "licenseGuid";
		public const string ComponentName = "componentName";
		public const string Version = "version";
		public const string Type = "type";
		public const string ProductName = "productName";
		public const string GroupId = "groupId";
		public const string UpdatePriority = "updatePriority";
		public const string FilterCategory = "filterCategory";
		public const string Subfilter = "subfilter";
		public const string DefaultSetting = "defaultSetting";
		public const string DisplayInterval = "displayInterval";
		public const string Loop = "loop";
		public const string DisplayOrder = "displayOrder";
		public const string DoNotExecute = "doNotExecute";
		public const string RequireLicense = "requireLicense";
		public const string CreatedDate = "createdDate";
		public const string Architecture = "architecture";
		public const string DownloadAlways = "downloadAlways";
		/// <summary>
		/// Unlike its neighbours the identifier is lower case, and C# identifiers are case
		/// sensitive, so callers must write AttributeNames.authenticate.
		/// </summary>
		public const string authenticate = "authenticate";
		public const string Id = "id";
		public const string Name = "name";
		public const string Value = "value";
		public const string Culture = "culture";
		public const string CultureCode = "cultureCode";
		public const string ProductInstallGuid = "productInstallGuid";
		/// <summary>
		/// These three attribute strings are PascalCase while the rest are camelCase.
		/// </summary>
		public const string RunConfiguration = "RunConfiguration";
		public const string InstallAfterDependent = "InstallAfterDependent";
		public const string HierarchyAllowMode = "HierarchyAllowMode";
		public const string Language = "language";
	}

	/// <summary>
	/// ProductListing is 0 and Product is 1, so default(ExportType) is ProductListing.
	/// </summary>
	public enum ExportType
	{
		ProductListing,
		Product, 
	}

	/// <summary>
	/// product type enumeration.
	/// </summary>
	[Flags]
	public enum ProductType
	{
		/// <summary>
		/// Each member sets a single 1 in its own hex digit, so every value is one distinct bit and
		/// members can be combined. For example, Solution | Suite is 0x11 = 17, which no single
		/// member equals. No member is zero, so default(ProductType) names no type.
		/// ProductListing.CheckProductVersions skips a product only when its type equals Suite
		/// exactly.
		/// </summary>
		Solution = 0x1,
		/// <summary>
		/// Applies to products and packages.
		/// </summary>
		Suite = 0x10,
		/// <summary>
		/// Applies to products and packages.
		/// </summary>
		SolutionComponent = 0x100,
		/// <summary>
		/// 4096.
		/// </summary>
		Platform = 0x1000,
		/// <summary>
		/// Applies to products and packages.
		/// </summary>
		MigrationWizard = 0x10000,
		/// <summary>
		/// 0x100000 is 1048576.
		/// </summary>
		AIM = 0x100000,
		/// <summary>
		/// 0x1000000 is 16777216. After DocumentationPack at 0x10000000, the next step in this
		/// pattern would be 0x100000000, which does not fit the enum's int underlying type.
		/// </summary>
		LanguagePack = 0x1000000,
		/// <summary>
		/// 268435456.
		/// </summary>
		DocumentationPack = 0x10000000
	}

	/// <summary>
	/// All is 0 and so the default. The enum shares its name with the
	/// AttributeNames.HierarchyAllowMode string.
	/// </summary>
	public enum HierarchyAllowMode
	{
		All,
		Parent,
		Child
	}

	/// <summary>
	/// Release Type enumeration
	/// </summary>
	public enum ReleaseType
	{
		/// <summary>
		/// Members take the values 0 to 4 in this order, so inserting a member shifts every later
		/// value.
		/// </summary>
		Major,
		Minor,
		Servicepack,
		Hotfix,
		Beta
	}

	/// <summary>
	/// Implicit is 0 and the default; Explicit is 1.
	/// </summary>
	public enum DependencyType
	{
		Implicit,
		Explicit
	}

	/// <summary>
	/// Install state enumeration.
	/// </summary>
	public enum InstallState
	{
		/// <summary>
		/// The values run from 0 for NotInstalled to 3 for Same.
		/// </summary>
		NotInstalled,
		Incompatible,
		Compatible,
		Same
	}
	
	/// <summary>
	/// Language enumeration.
	/// </summary>
	public enum Language
	{
		/// <summary>
		/// English is 0 and the default, and Korean is 10. ProductListing.Language is a string
		/// property, not this enum.
		/// </summary>
		English,
		Spanish,
		Portugese,
		French,
		German,
		Italian,
		Russian,
		Japanese,
		ChineseSimplified,
		ChineseTraditional,
		Korean
	}
	
	/// <summary>
	/// IProductComponentBase.InstallOption has this type and is settable. InstalledByDefault is 0,
	/// so an unset value reads as InstalledByDefault.
	/// </summary>
	public enum ProductComponentInstallOption
	{
		/// <summary>
		/// component may be installed
		/// </summary>
		InstalledByDefault,
		/// <summary>
		/// component shouldn't be installed by default, but later the user might choose to perform the installation
		/// </summary>
		NotInstalledByDefault,
		/// <summary>
		/// the component's installation is imperative, it is built in the base product
		/// </summary>
		InstallRequired
	}
	
	/// <summary>
	/// The type of IProductComponentBase.Type. Package is 0 and Product is 1.
	/// </summary>
	public enum ProductComponentType
	{
		Package,
		Product
	}

	/// <summary>
	/// License Model model enumeration.
	/// </summary>
	public enum LicenseModelType
	{
		/// <summary>
		/// Unlicensed is 0 and so the default; Unlimited is 5.
		/// </summary>
		Unlicensed,
		PerServer,
		PerInventory,
		PerAgent,
		PerConcurrentUser,
		Unlimited
	}

	/// <summary>
	/// Handler for log messages.
	/// </summary>
	public delegate void LogHandler(TraceLevel messageLevel, string message);

    /// <summary>
    /// Processor Type enumeration
    /// </summary>
    [Flags]
    public enum ProcessorType
    {
        /// <summary>
        /// None - Value not defined
        /// </summary>
        None = 0x00,

        /// <summary>
        /// ia32 architecture
        /// </summary>
        x86 = 0x01,

        /// <summary>
        /// x64 architecture
        /// </summary>
        x64 = 0x10,

        /// <summary>
        /// ia64 architecture
        /// </summary>
        IA64 = 0x100
    }
	
	/// <summary>
	/// Recommended is 0 and the default; Critical is 1.
	/// </summary>
	public enum ProductUpdatePriority
	{
		Recommended,
		Critical
	}

	/// <summary>
	/// An attribute that determines when the policy should be applied
	/// </summary>
	public enum ProductConfigMode
	{
		/// <summary>
		/// Apply policy when the product is installed, either directly or as a dependency of another product
		/// </summary>
		OnDependentInstall,
		/// <summary>
		/// Apply policy only when the product is installed directly (not a dependency).
		/// </summary>
		OnInstall
	}

	
	/// <summary>
	/// EnableNoPrompt is 0, so an unset value means no prompt.
	/// </summary>
	public enum FeatureDefaultSetting
	{
		EnableNoPrompt,
		ShowPromptSelectedByDefault,
		ShowPromptNotSelected
	}
}
