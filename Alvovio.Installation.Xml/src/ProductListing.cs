using System;
using System.Collections.Generic;

namespace Alvovio.Installation.Xml
{
	/// <summary>
	/// This class represents the Products.xml file.
	/// </summary>
	[Serializable]
	public class ProductListing : PartialProductListing
	{
		/// <summary>
		/// Controls cloning behaviour for DateTime fields. When this flag is set to true, 
		/// cloned DateTime fields will be assigned this the current value of DateTime.Now. 
		/// When set to false, the fields will be copied directly. Used for copying a PL in 
		/// PDE. This flag should not be set for SIM, since at runtime SIM may use the cloned
		/// DateTime values to control what is displayed on the UI.
		/// </summary>
		public bool ResetDatesOnClone { get; set; }

		/// <summary>
		/// Indicates wheter the PL is using a consistent state
		/// </summary>
		public bool Loaded { get; set; }

		/// <summary>
		/// Indicates where Language contains unskinned strings
		/// </summary>
        public bool StringsNotLoaded { get; set; }

        /// <summary>
        /// The path of the currently loaded product listing.
        /// </summary>
        public string FilePath { get; set; }

        /// <summary>
        /// REsides in ProductListing but does not get handled by PLXmlWriter. In the case of a loaded PL it gets
        /// applied in the LanguageDir property's .get to instruct PL where to find its language neutral strings.
        /// In the case of A skinned PL, SimLibrary will fill it after the skinned PL has been loaded.
        /// </summary>
        public string Language { get; set; }

		/// <summary>
		/// Examines the product list and collects the install GUIDs of products (suites excepted) 
		/// none of whose components has the same version as the product.
		/// </summary>
		/// <param name="listProductGuidsFailed">list of failed products</param>
		/// <returns>True if no product failed the check.</returns>
		public bool CheckProductVersions(ref List<Guid> listProductGuidsFailed)
		{
			// The list must not be null. Failures are appended to it and it is never cleared.
			foreach (Product prod in this.Products.Values)
			{
				// Do not check for suites
				if (ProductType.Suite != prod.ProductType)
				{
					// Only an exact Suite value is skipped. A combined value such as Suite |
					// Platform (0x1010) is still checked.
					string strProductVersion = prod.Version;
					// A product with no components never sets this flag, so it is always reported
					// as failed.
					bool componentMatchFound = false;
					foreach(IProductComponentBase component in prod.ProductComponents)
					{
						// This is an exact string comparison, so "1.2.0" and "1.2" count as
						// different versions.
						componentMatchFound = (strProductVersion == component.Version);
						if (componentMatchFound)
						{
							break;   // one match is enough
						}
					}
					if (!componentMatchFound)
					{
						listProductGuidsFailed.Add(prod.ProductInstallGuid);
					}
				}
			}

			// The count includes entries that were in the list before the call, so passing a
			// non-empty list always yields false.
			return (listProductGuidsFailed.Count == 0);   // return true if there were no failures
		}

		/// <summary>
		/// The language flag is passed through to the base listing unchanged.
		/// </summary>
		public ProductListing(bool language = false): base(language)
		{
		}

		public override PartialProductListing Clone(ProductListing pl)
		{
			return null;   // not used
		}

		public static ProductListing EmptyStubInstance = new ProductListing();

		#region Clone

		public BaseEula CloneBaseEula(BaseEula toClone)
		{
			BaseEula clone;
			// An entry already in this listing under the same key is returned instead of a new
			// clone, so repeated calls for one definition yield the same instance.
			if (!this.BaseEulas.TryGetValue(toClone.DefinitionName, out clone))
			{
				clone = toClone.Clone(this);
			}
			return clone;
		}

		public ProductIcon CloneProductIcon(ProductIcon toClone)
		{
			ProductIcon clone;
			// The same reuse rule as CloneBaseEula applies, with icons keyed by Id.
			if (!this.ProductIcons.TryGetValue(toClone.Id, out clone))
			{
				clone = toClone.Clone(this);
			}
			return clone;
		}

		public Filter CloneFilter(Filter toClone)
		{
			Filter clone;
			// Filters are keyed by Key, and filter categories are keyed by DefinitionName in a
			// separate dictionary.
			if (!this.Filters.Filters.TryGetValue(toClone.Key, out clone))
			{
				clone = toClone.Clone(this);
			}
			return clone;
		}

		public FilterCategory CloneFilterCategory(FilterCategory toClone)
		{
			FilterCategory clone;
			if (!this.Filters.FilterCategories.TryGetValue(toClone.DefinitionName, out clone))
			{
				clone = toClone.Clone(this);
			}
			return clone;
		}

		public InstallReadinessCheck CloneInstallReadinessCheck(InstallReadinessCheck toClone)
		{
			InstallReadinessCheck clone;
			if (!this.InstallReadinessChecks.TryGetValue(toClone.DefinitionName, out clone))
			{
				clone = toClone.Clone(this);
			}
			return clone;
		}

		public Product CloneProduct(Product toClone)
		{
			Product clone;
			// Products are matched by ProductInstallGuid, so two products that share that GUID map
			// to one clone.
			if (!this.Products.TryGetValue(toClone.ProductInstallGuid, out clone))
			{
				clone = toClone.Clone(this);
			}
			return clone;
		}

		public Package ClonePackage(Package toClone)
		{
			Package clone;
			// Packages are matched by the key that PackageKey.Key builds from the package.
			if (!this.Packages.TryGetValue(PackageKey.Key(toClone), out clone))
			{
				clone = toClone.Clone(this);
			}
			return clone;
		}
		
		#endregion

		#region DefinitionName, Version, VersionMajor, VersionMinor, VersionBuild

		public string DefinitionName { get { return _definitionName; } set { _definitionName = value; } }
		public string Version
		{
			get
			{
				// This is computed on every read and has no setter. Parts 3, 1 and 42 give
				// "3.1.42", so change the version through its three parts.
				return String.Format(System.Globalization.CultureInfo.CurrentCulture, "{0}.{1}.{2}", _versionMajor, _versionMinor, _versionBuild);
			}
		}

		public int VersionMajor { get { return _versionMajor; } set { _versionMajor = value; } }
		public int VersionMinor { get { return _versionMinor; } set { _versionMinor = value; } }
		public int VersionBuild { get { return _versionBuild; } set { _versionBuild = value; } }

		private string _definitionName;
		private int _versionMajor;
		private int _versionMinor;
		private int _versionBuild;
		#endregion

	}
	
}
