/*
 * Models one installable product inside a ProductListing: its version, licences, install state,
 * warnings and lists of related entities such as components, dependencies, incompatibilities,
 * supersedes and updates. When the constructor gets a listing, it registers the new instance there
 * under its install guid, and also under its product guid, which several instances may share.
 * Supersede and incompatibility lists hold both declared entries and generated ones, and guid sets
 * record which entries were generated. Clone copies a product into a listing, using the
 * CloneSettings singleton to reuse earlier clones, skip products, change versions and rewrite
 * strings. The component classes at the end look up their Package or Product in the listing and
 * clone it when they are cloned themselves.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Alvovio.Installation.Common;
using System.Globalization;
using System.Text;

namespace Alvovio.Installation.Xml
{
    [Serializable]
    public class Product : LocalizedEntity<Product>, ICloneable, INameVersion
    {
        /// <summary>
        /// Lock object taken by RecursiveComponentSearch while it scans the supersedes list.
        /// </summary>
        public object SyncRoot
        {
            get { return _syncRoot; }
        }

        private readonly object _syncRoot = new object();

        /// <summary>
        /// With a non-null listing, the product is added to pl.Products keyed by
        /// productInstallGuid. It is also appended to the ProductsByGuid list for productGuid, and
        /// that list is created on first use. With a null listing the product is not registered
        /// anywhere.
        /// </summary>
        public Product(Guid productInstallGuid, Guid productGuid, ProductListing pl)
            : base(pl)
        {
            _productInstallGuid = productInstallGuid;
            _productGuid = productGuid;
            _eula = new ProductEula(pl);
            
            if (pl != null)
            {
                pl.Products.Add(productInstallGuid, this);
                IList<Product> val;
                if (!pl.ProductsByGuid.TryGetValue(productGuid, out val))
                {
                    val = new List<Product>();
                    pl.ProductsByGuid.Add(productGuid, val);
                }
                val.Add(this);
            }
        }


        /// <summary>
        /// Maps each warning key to its message text; Enabled, WarningsSeverity and WarningsSummary
        /// are all computed from these entries.
        /// </summary>
        private readonly Dictionary<ProductWarningKey, string> _warnings = new Dictionary<ProductWarningKey, string>();
        private bool _availability = true;
        private readonly List<InformationLink> _informationLinks = new List<InformationLink>();
        private readonly List<IProductComponentBase> _productComponents = new List<IProductComponentBase>();
        private readonly List<ManagementFeature> _managementFeatures = new List<ManagementFeature>();
        private readonly List<Filter> _filters = new List<Filter>();
        private readonly List<Dependency> _dependencies = new List<Dependency>();
        private readonly Dictionary<int,List<Dependency>> _dependenciesGroups = new Dictionary<int, List<Dependency>>();
        private readonly List<Incompatibility> _incompatibilities = new List<Incompatibility>();
        private readonly List<Update> _updates = new List<Update>();
        private readonly List<Product> _updatedBy = new List<Product>();
        private readonly List<Supersede> _supersedes = new List<Supersede>();
        /// <summary>
        /// Guids of incompatibilities that AddGeneratedIncomaptibility added to _incompatibilities,
        /// so GetIncompatibilitiesWithoutGenerated can leave them out.
        /// </summary>
        private readonly HashSet<Guid> _genIncompatibilities = new HashSet<Guid>();
        /// <summary>
        /// Guids of supersedes added through AddGeneratedSupersedeImpl;
        /// GetSupersedesWithoutGenerated leaves them out.
        /// </summary>
        private readonly HashSet<Guid> _genSupersedes = new HashSet<Guid>();
        private readonly List<Product> _supersededBy = new List<Product>();
        private readonly List<License> _licenses = new List<License>();
        private readonly List<Billboard> _billboards = new List<Billboard>();
        private bool _raiseEnabled;
        private bool _removable = true;
        /// <summary>
        /// Cached result of CanModify; it is only meaningful once _modifyCheck is true.
        /// </summary>
        private bool _canModify;
        private bool _modifyCheck;

        public bool Available
        {
            get { return _availability; }
            set { _availability = value; }
        }

        /// <summary>
        /// False as soon as any warning key has DisablesProduct set; a product with no warnings is
        /// enabled.
        /// </summary>
        public bool Enabled
        {
            get
            {
                foreach (ProductWarningKey key in _warnings.Keys)
                {
                    if (key.DisablesProduct)
                        return false;
                }
                return true;
            }
        }

        /// <summary>
        /// Works the value out on the first read: true if any component's InstallOption is other
        /// than InstallRequired. The result is then cached through _modifyCheck, so components
        /// added later do not change it. Clone copies both fields.
        /// </summary>
        public bool CanModify
        {
            get
            {
                if (_modifyCheck == false)
                {
                    List<IProductComponentBase> pc = ProductComponents;
                    foreach (IProductComponentBase item in pc)
                    {
                        if (item.InstallOption != ProductComponentInstallOption.InstallRequired)
                        {
                            _canModify = true;
                        }
                    }
                    _modifyCheck = true;
                }
                return _canModify;
            }
        }

        /// <summary>
        /// Returns the greatest Reason among all warning keys, using the enum's ordering, or None
        /// when there are no warnings.
        /// </summary>
        public ProductWarningKey.WarningReason WarningsSeverity
        {
            get
            {
                ProductWarningKey.WarningReason maxReason = ProductWarningKey.WarningReason.None;
                foreach (ProductWarningKey line in _warnings.Keys)
                {
                    if (line.Reason > maxReason)
                        maxReason = line.Reason;
                }
                return maxReason;
            }
        }

        public Dictionary<ProductWarningKey, string> Warnings { get { return _warnings; } }

        /// <summary>
        /// In verbose mode every warning becomes a line such as "- Disk low (SpaceCheck)".
        /// Otherwise messages are first made distinct, so two warnings that share one text give a
        /// single "- Disk low" line. Lines are joined by CRLF with no trailing line break, and an
        /// empty dictionary gives an empty string.
        /// </summary>
        public string WarningsSummary
        {
            get
            {
                int counter = 0;
                StringBuilder summary = new StringBuilder();
                Dictionary<string, string> messageKeys = new Dictionary<string, string>();
                foreach (KeyValuePair<ProductWarningKey, string> item in Warnings)
                {
                    if (_verboseWarnings)
                    {
                        summary.Append("- ");
                        summary.Append(item.Value);
                        summary.Append(" (" + item.Key.WarningType + ")");
                        // Compares with Count - 1 so the separator is written between entries and
                        // never after the last one.
                        if (counter < Warnings.Count - 1)
                        {
                            summary.Append("\r\n");
                        }
                        counter++;
                    }
                    else
                    {
                        if (messageKeys.ContainsKey(item.Value) == false)
                        {
                            messageKeys.Add(item.Value,item.Value);
                        }
                    }
                }
                // Resets the counter, which the verbose pass used, before the separator logic runs
                // again over the distinct messages.
                counter = 0;
                if (_verboseWarnings == false)
                {
                    foreach (string value in messageKeys.Values)
                    {
                        summary.Append("- ");
                        summary.Append(value);
                        if (counter < messageKeys.Count - 1)
                        {
                            summary.Append("\r\n");
                        }
                        counter++;
                    }
                }
                return summary.ToString();
            }
        }

        /// <summary>
        /// Gets or sets whether to display verbose warnings descriptions.
        /// </summary>
        public static bool EnableVerboseWarnings
        {
            get { return _verboseWarnings; }
            set { _verboseWarnings = value; }
        }
         
        /// <summary>
        /// Static, so the setting applies to every Product at once.
        /// </summary>
        private static bool _verboseWarnings = false;
        private readonly Guid _productInstallGuid;

        /// <summary>
        /// Guid for this concrete product instance.
        /// </summary>
        public Guid ProductInstallGuid
        {
            get { return _productInstallGuid; }
        }


        public List<License> Licenses
        {
            get { return _licenses; }
        }
        

        public bool CanRemove
        {
            get { return _removable; }
            set { _removable = value; }
        }
         
        public bool SupressMigration
        {
            get { return _supressMigration; }
            set { _supressMigration = value; }
        }
         
        private bool _supressMigration;

        public Guid ProductGuid
        {
            get { return _productGuid; }
            set { _productGuid = value; }
        }
        
            // The Guids need to stay same between different versions of the same product so that new it can be upgraded
        private Guid _productGuid;

        [Obsolete("Products can have multiple license guids. Refer to Licenses property instead.")]
        public Guid ProductLicenseGuid 
        { 
          // Reads only the first licence; List indexing throws when the product has no licences.
          get { return _licenses[0].LicenseGuid;} 
        }
        
        [Obsolete("Products can have multiple license guids. Refer to Licenses property instead.")]
        public LicenseModelType LicenseModel 
        {
          get { return _licenses[0].LicenseModel; } 
        }
        
        public bool LicenseRequired
        {
            // Only the first licence is checked; it counts as required when its guid is non-empty.
            get { return _licenses.Count > 0 && _licenses[0].LicenseGuid != Guid.Empty; }
        }

        /// <summary>
        /// Name of the definition file that represents this product.
        /// </summary>
        public string DefinitionName
        {
            get { return _definitionName; }
            set { _definitionName = value; }
        }
               
        private string _definitionName;

        /// <summary>
        /// Gets or sets the type of the product.
        /// </summary>
        public ProductType ProductType
        {
            get { return _productType; }
            set { _productType = value; }
        }

        /// <summary>
        /// SKU.
        /// </summary>
        public string ProductSku
        {
            get { return _sku; }
            set { _sku = value; }
        }

        /// <summary>
        /// Gets or sets the processor type supported by this product.
        /// </summary>
        public ProcessorType ProcessorType
        {
            get { return _processorType; }
            set { _processorType = value; }
        }

        public bool FIPSCompliant { get; set; }
        
        private ProcessorType _processorType;

        /// <summary>
        /// Indicative only. Not reliable.
        /// </summary>
        public bool InstalledAndConfigured
        {
            get { return Installed && Configured; }
        }

        /// <summary>
        /// Indicative only. Not reliable.
        /// </summary>
        public bool Installed
        {
            // Any install state other than NotInstalled counts as installed.
            get { return (InstallState != InstallState.NotInstalled); }
        }

        /// <summary>
        /// Indicative only. Not reliable.
        /// </summary>
        public bool Configured
        {
            get { return _configured; }
            set { _configured = value; }
        }

        public InstallState InstallState
        {
            get { return _installState; }
            set { _installState = value; }
        }
        
        /// <summary>
        /// Target version for Clone when CloneSettings.ShouldClone supplies none. Clone sets this
        /// on dependencies and on component entities before cloning them, so the whole tree moves
        /// to the same version.
        /// </summary>
        internal System.Version OverrideCloneVersion
        {
          get; set;
        }

        private int _versionMajor;
        private int _versionMinor;
        private int _versionBuild;

        public int VersionMajor
        {
            get { return _versionMajor; }
            set { _versionMajor = value; }
        }

        public int VersionMinor
        {
            get { return _versionMinor; }
            set { _versionMinor = value; }
        }

        public int VersionBuild
        {
            get { return _versionBuild; }
            set { _versionBuild = value; }
        }

        /// <summary>
        /// Formats the three parts with the current culture, for example 3, 2 and 7 become "3.2.7".
        /// </summary>
        public string Version
        {
            get { return string.Format(CultureInfo.CurrentCulture, "{0}.{1}.{2}", VersionMajor, VersionMinor, VersionBuild); }
        }

        private System.Version _versionValue;

        public System.Version VersionValue
        {
            // Built on first read and then cached, so later changes to VersionMajor, VersionMinor
            // or VersionBuild are not reflected here.
            get { return _versionValue ?? (_versionValue = new System.Version(VersionMajor, VersionMinor, VersionBuild)); }
        }

        public string NameAndVersion
        {
            get { return Name + " (" + Version + ")"; }
        }

        public ReleaseType ReleaseType
        {
            get { return _releaseType; }
            set { _releaseType = value; }
        }

        public bool IsolateInstall
        {
            get { return _isolateInstall; }
            set { _isolateInstall = value; }
        }
        
        public string PostInstallUrl
        {
            get { return _postInstallUrl; }
            set { _postInstallUrl = value; }
        }
        
        public HierarchyAllowMode HierarchyAllowMode
        {
            get { return _hierarchyAllowMode; }
            set { _hierarchyAllowMode = value; }
        }

        /// <summary>
        /// Name, ReleaseName and Description are localized strings that the base class resolves for
        /// the current culture.
        /// </summary>
        public string Name
        {
            get { return GetProperty("Name").CurrentCultureString; }
        }

        public string ReleaseName
        {
            get { return GetProperty("ReleaseName").CurrentCultureString; }
        }

        public string Description
        {
            get { return GetProperty("Description").CurrentCultureString; }
        }


        private string _productShortName;

        public string ProductShortName
        {
            get { return _productShortName; }
            set { _productShortName = value; }
        }

        private string _releaseShortName;

        public string ReleaseShortName
        {
            get { return _releaseShortName; }
            set { _releaseShortName = value; }
        }

        private ReleaseType _releaseType;
        private HierarchyAllowMode _hierarchyAllowMode;
        private InstallState _installState;
        private bool _configured;

        public ProductEula Eula
        {
            get { return _eula; }
        }

        public List<InformationLink> InformationLinks
        {
            get { return _informationLinks; }
        }

        public List<IProductComponentBase> ProductComponents
        {
            get { return _productComponents; }
        }

        /// <summary>
        /// Gets the management features.
        /// </summary>
        /// <value>The management features.</value>
        public List<ManagementFeature> ManagementFeatures
        {
            get { return _managementFeatures; }
        }



        public List<Filter> Filters
        {
            get { return _filters; }
        }


        public List<Dependency> Dependencies
        {
            get { return _dependencies; }
        }

        public Dictionary<int, List<Dependency>> DependenciesGroups
        {
            get { return _dependenciesGroups; }
        }

        public List<Incompatibility> Incompatibilities
        {
            get { return _incompatibilities; }
        }

        public List<Update> Updates
        {
            get { return _updates; }
        }

        public List<Product> UpdatedBy
        {
            get { return _updatedBy; }
        }

        public List<Supersede> Supersedes{get { return _supersedes; }}


        /// <summary>
        /// Adds a reference to a product that supersedes this product.
        /// </summary>
        /// <seealso cref="SupersededBy"/>
        public void AddSupersedeBy(Product product)
        {
            // Adds the product only when it is not already in the list, so repeated calls leave a
            // single entry.
            if (_supersededBy.All(sb => sb != product))
            {
                _supersededBy.Add(product);
            }
        }

        public void AddUpdatedBy(Product product)
        {
            if (_updatedBy.All(up => up != product))
            {
                _updatedBy.Add(product);
            }
        }

        /// <summary>
        /// Lazily walks the supersede tree depth-first: each entry is yielded, followed by
        /// everything its product supersedes. For example, if A supersedes B and B supersedes C,
        /// the result is B then C, or only C with skipCurrent. processed is only read here and
        /// never filled, so entries the caller put in it are skipped along with their subtrees.
        /// skipCurrent affects the top level only, because the nested calls use the default.
        /// </summary>
        public IEnumerable<Supersede> GetAllSupersedes(IDictionary<Guid, Supersede> processed, bool skipCurrent = false)
        {
            foreach (Supersede supersede in Supersedes)
            {
                if (!processed.ContainsKey(supersede.ProductInstallGuid))
                {
                    if (!skipCurrent)
                        yield return supersede;

                    foreach (Supersede supersede2 in supersede.Product.GetAllSupersedes(processed))
                    {
                        yield return supersede2;
                    }
                }
            }
        }

        /// <summary>
        /// A guid counts as present when it is either in the generated set or in any supersede
        /// entry.
        /// </summary>
        public bool ContainsSupersede(Guid supGuid)
        {
            return _genSupersedes.Contains(supGuid) || _supersedes.Any(s => s.ProductInstallGuid == supGuid);
        }

        public bool ContainsIncompatible(Guid incGuid)
        {
            return _genIncompatibilities.Contains(incGuid) || _incompatibilities.Any(s => s.ProductInstallGuid == incGuid);
        }

        /// <summary>
        /// Adds the supersede only when its guid is not already present, so the list and the
        /// generated set never gain duplicates from here.
        /// </summary>
        public void AddGeneratedSupersede(Supersede sup)
        {
            if (!ContainsSupersede(sup.ProductInstallGuid))
            {
                AddGeneratedSupersedeImpl(sup);
            }
        }

        /// <summary>
        /// Skips the presence check and keeps _supersedes and _genSupersedes in step; callers must
        /// make sure the guid is not already present.
        /// </summary>
        internal void AddGeneratedSupersedeImpl(Supersede sup)
        {
            _supersedes.Add(sup);
            _genSupersedes.Add(sup.ProductInstallGuid);
        }

        /// <summary>
        /// Makes the incompatibility symmetric: the other product is marked as incompatible with
        /// this one as well. The guard fails on the third call, which stops the recursion. For
        /// example, A.Add(B) records B, calls B.Add(A), which records A and calls A.Add(B), and
        /// that call finds B already in A's set. Recording the guid before the recursive call is
        /// what makes this work.
        /// </summary>
        public void AddGeneratedIncomaptibility(Product inc)
        {
            if (!_genIncompatibilities.Contains(inc.ProductInstallGuid) && _incompatibilities.All(i => i.ProductInstallGuid != inc.ProductInstallGuid))
            {
                _incompatibilities.Add(new Incompatibility(inc.ProductInstallGuid, PL));
                _genIncompatibilities.Add(inc.ProductInstallGuid);
                inc.AddGeneratedIncomaptibility(this);
            }
        }

        /// <summary>
        /// Only the declared supersedes, without those added through the generated path.
        /// </summary>
        public IEnumerable<Supersede> GetSupersedesWithoutGenerated()
        {
            return _supersedes.Where(sup => !_genSupersedes.Contains(sup.ProductInstallGuid));
        }

        public IEnumerable<Incompatibility> GetIncompatibilitiesWithoutGenerated()
        {
            return _incompatibilities.Where(i => !_genIncompatibilities.Contains(i.ProductInstallGuid));
        }

        /// <summary>
        /// Products that supersede this product; the reverse of the <see cref="Supersedes"/> structure.
        /// </summary>
        /// <seealso cref="AddSupersedeBy"/>
        public IEnumerable<Product> SupersededBy { get { return _supersededBy; } }

        public List<Billboard> Billboards
        {
            get { return _billboards; }
        }

        public bool BillboardLoop
        {
            get { return _loopBillboards; }
            set { _loopBillboards = value; }
        }
        
        private bool _loopBillboards;

        public int BillboardDisplayInterval
        {
            get { return _billboardDisplayInterval; }
            set { _billboardDisplayInterval = value; }
        }
        
        private int _billboardDisplayInterval;

        private readonly List<InstallReadinessCheck> _installReadinessChecks = new List<InstallReadinessCheck>();

        public List<InstallReadinessCheck> InstallReadinessChecks
        {
            get { return _installReadinessChecks; }
        }

        /// <summary>
        /// A platform product counts only when it has no dependencies.
        /// </summary>
        public bool IsPlatform { get { return ProductType == ProductType.Platform && Dependencies.Count == 0; } }

        public bool IsMigrationWizard { get { return ProductType == ProductType.MigrationWizard; } }

        /// <summary>
        /// Requires both at least one Update entry and a service pack or hotfix release type.
        /// </summary>
        public bool IsUpdate
        {
            get 
            { 
                return Updates.Count > 0 && 
                       (ReleaseType == ReleaseType.Servicepack || 
                        ReleaseType == ReleaseType.Hotfix); 
            }
        }

        public ProductIcon Icon
        {
            get { return _icon; }
            set { _icon = value; }
        }

        public DateTime UpdateDate
        {
            // DateTime.MinValue means unset; in that case every read returns the current UTC time.
            get { return _updateDate == DateTime.MinValue? DateTime.UtcNow : _updateDate;}
            set { _updateDate = value; }
        }

        public DateTime ReleasedDate
        {
            // Falls back to UpdateDate, so an unset release date can also read as the current
            // time.
            get { return _releasedDate == DateTime.MinValue? UpdateDate : _releasedDate; }
            set { _releasedDate = value; }
        }

        public ProcessorType PLArchitecture
        {
            get { return _plArchitecture; }
            set { _plArchitecture = value; }
        }

        #region Member Variables
        private bool _isolateInstall;
        private string _postInstallUrl;

        private System.DateTime _updateDate = System.DateTime.MinValue;

        private System.DateTime _releasedDate = System.DateTime.MinValue;

        private ProductEula _eula;

        #region license properties

        private string _sku;

        #endregion

        #region install custom action

        private ProductIcon _icon;

        #endregion

        #region Misc.
        private ProductType _productType;

        #endregion

        private ProcessorType _plArchitecture = ProcessorType.x86;

        #endregion

        public bool Reevaluate()
        {
            return false;
        }

        /// <summary>
        /// Matches the subcomponent against this product's components by ComponentGuid and returns
        /// this product's install option for it. KeyNotFoundException is thrown when no component
        /// matches.
        /// </summary>
        public ProductComponentInstallOption GetSubcomponentInstallOption(IProductComponentBase subcomponent)
        {
            foreach (IProductComponentBase pc in ProductComponents)
            {
                if (pc.ComponentGuid == subcomponent.ComponentGuid)
                {
                    return pc.InstallOption;
                }
            }
            throw new KeyNotFoundException(string.Format("Subcomponent '{0}' not part of product '{1}'", subcomponent.ToString(), this.ToString()));
        }

        /// <summary>
        /// Clones into this product's own listing.
        /// </summary>
        object ICloneable.Clone()
        {
            return this.Clone(PL);
        }

        /// <summary>
        /// In generate mode (CloneSettings exists with CreateNewProducts), a product already cloned
        /// under this install guid is returned. If ShouldClone declines, the product records itself
        /// as its own clone and is returned unchanged. When ShouldClone gives no version,
        /// OverrideCloneVersion is used instead; if that equals the current version, the product is
        /// also returned as is. Outside generate mode, a product already in the target listing
        /// under the same install guid is returned. When pl is this product's own listing and the
        /// constructor registered it there, that is this product itself.
        /// </summary>
        public override Product Clone(ProductListing pl)
        {
            Product clonedProduct;
            bool genClone = CloneSettings.Instance != null && CloneSettings.Instance.CreateNewProducts;

            System.Version newVer = null;

            if (genClone)
            {
                Product p = CloneSettings.Instance.GetClonedProduct(this.ProductInstallGuid);
                if (p != null)
                {
                    return p;
                }
                if (!CloneSettings.Instance.ShouldClone(this, out newVer))
                {
                    CloneSettings.Instance.AddClonedProduct(this.ProductInstallGuid, this);
                    return this;
                }
                else
                {
                    if ( newVer == null && this.OverrideCloneVersion != null)
                    {
                      newVer = this.OverrideCloneVersion;
                      if (VersionValue == newVer)
                      {
                        CloneSettings.Instance.AddClonedProduct(this.ProductInstallGuid, this);
                        return this;
                      }
                     }
                }
            }
            else
            {
                Product p;
                if (pl.Products.TryGetValue(this._productInstallGuid, out p))
                {
                  return p;
                }
            }
            // Products listed in SkipProducts are not copied; the original is returned at the end.
            if (CloneSettings.Instance == null || !CloneSettings.Instance.SkipProducts.Contains(this._productInstallGuid))
            {
                // Cloning into the same listing needs a fresh install guid, because the listing
                // already holds this one; another listing keeps the guid. The constructor
                // registers the clone in pl.
                clonedProduct = new Product(
                    pl == PL ? Guid.NewGuid() : _productInstallGuid,
                    _productGuid,
                    pl);
                    clonedProduct._availability = _availability;
                    clonedProduct._billboardDisplayInterval = _billboardDisplayInterval;
                    clonedProduct._canModify = _canModify;
                    clonedProduct._configured = _configured;
                    clonedProduct._definitionName = genClone ? CloneSettings.Instance.Replace(_definitionName) : _definitionName;
                    clonedProduct._installState = _installState;
                    clonedProduct._isolateInstall = _isolateInstall;
                    clonedProduct._loopBillboards = _loopBillboards;
                    clonedProduct._modifyCheck = _modifyCheck;
                    clonedProduct._plArchitecture = _plArchitecture;
                    clonedProduct._postInstallUrl = _postInstallUrl;
                    clonedProduct._processorType = _processorType;
                    clonedProduct.FIPSCompliant = FIPSCompliant;
                    clonedProduct._productGuid = _productGuid;
                    clonedProduct._productType = _productType;
                    clonedProduct._releasedDate = _releasedDate;
                    clonedProduct._releaseType = _releaseType;
                    clonedProduct._removable = _removable;
                    clonedProduct._sku = _sku;
                    clonedProduct._supressMigration = _supressMigration;
                    // A cleared date means the clone's UpdateDate reads as the current time. The
                    // date is cleared when the listing asks for it, or when cloning into the same
                    // listing.
                    clonedProduct._updateDate = pl.ResetDatesOnClone?DateTime.MinValue: (pl == PL ? DateTime.MinValue: _updateDate);
                    clonedProduct._versionMajor = newVer != null ? newVer.Major : _versionMajor;
                    clonedProduct._versionMinor = newVer != null ? newVer.Minor : _versionMinor;
                    // An explicit target version wins. Otherwise generate mode raises the build by
                    // one, so 3.2.7 becomes 3.2.8, and a plain clone keeps 3.2.7.
                    clonedProduct._versionBuild = newVer != null ? newVer.Build : (genClone ? _versionBuild + 1 : _versionBuild);
                    // Short names go through Replace whenever CloneSettings exists, while the
                    // definition name is rewritten only in generate mode.
                    clonedProduct._productShortName = CloneSettings.Instance != null ? CloneSettings.Instance.Replace(_productShortName) : _productShortName;
                    clonedProduct._releaseShortName = CloneSettings.Instance != null ? CloneSettings.Instance.Replace(_releaseShortName) : _releaseShortName;
                    clonedProduct._hierarchyAllowMode = _hierarchyAllowMode;
                    if (_eula != null)
                    {
                        clonedProduct._eula = _eula.Clone(pl);
                    }
                    if (_icon != null)
                    {
                        clonedProduct._icon = pl.CloneProductIcon(_icon);
                    }
                    foreach (Billboard billboard in _billboards)
                    {
                        clonedProduct._billboards.Add(billboard.Clone(pl));
                    }

                    // With SkipDeepCloning, dependency objects (and, further down, sub-product
                    // components) are shared with the original instead of being cloned.
                    bool skipDependencyCloning = (CloneSettings.Instance != null && CloneSettings.Instance.SkipDeepCloning);

                    foreach (Dependency dep in _dependencies)
                    {
                        if (newVer != null && !skipDependencyCloning)
                        {
                            // Stamps the target version on the original dependency before cloning
                            // it, so that its clone follows the same version.
                            dep.OverrideCloneVersion = newVer;
                        }
                        clonedProduct._dependencies.Add(skipDependencyCloning ? dep : dep.Clone(pl));
                    }

                    foreach (KeyValuePair<int, List<Dependency>> group in _dependenciesGroups)
                    {
                        // Each grouped dependency reuses the clone already made for the flat list
                        // when GroupId and install guid match, so the group and the flat list
                        // share instances. Entries missing from the flat list are cloned, or
                        // shared when deep cloning is skipped.
                        List<Dependency> dg = group.Value.Select(d =>
                        {
                            Dependency clone = clonedProduct._dependencies.FirstOrDefault(cd => cd.GroupId == d.GroupId && cd.ProductInstallGuid == d.ProductInstallGuid);
                            if (clone == null && newVer != null && !skipDependencyCloning)
                            {
                              d.OverrideCloneVersion = newVer;
                            }
                            return clone ?? (skipDependencyCloning ? (clone = d) : d.Clone(pl));
                        }                                   
                            ).ToList();


                        clonedProduct._dependenciesGroups.Add(group.Key, dg);
                    }

                    foreach (Filter filter in _filters)
                    {
                        clonedProduct._filters.Add(pl.CloneFilter(filter));
                    }

                    foreach (Incompatibility incompat in _incompatibilities)
                    {
                        clonedProduct._incompatibilities.Add(incompat.Clone(pl));
                    }

                    // Copying the generated guid sets keeps generated incompatibilities and
                    // supersedes distinguishable in the clone.
                    foreach (Guid genIncompatibility in _genIncompatibilities)
                    {
                        clonedProduct._genIncompatibilities.Add(genIncompatibility);
                    }

                    foreach (InformationLink infoLink in _informationLinks)
                    {
                        clonedProduct._informationLinks.Add(infoLink.Clone(pl));
                    }

                    foreach (InstallReadinessCheck irCheck in _installReadinessChecks)
                    {
                        clonedProduct._installReadinessChecks.Add(pl.CloneInstallReadinessCheck(irCheck));
                    }

                    foreach (License license in _licenses)
                    {
                        clonedProduct._licenses.Add(license.Clone(pl));
                    }

                    foreach (ManagementFeature mngFeature in _managementFeatures)
                    {
                        clonedProduct._managementFeatures.Add(mngFeature.Clone(pl));
                    }

                    foreach (IProductComponentBase pkgCompRef in _productComponents)
                    {
                        // Before a component is cloned, the target version is stamped on the
                        // package or product it refers to, so that entity is cloned at that
                        // version.
                        if (newVer != null)
                        {
                            var packageComponent = pkgCompRef as ProductComponentPackage;
                            if (packageComponent != null)
                              packageComponent.GetEntity().OverrideCloneVersion = newVer;
                        }

                        if (newVer != null)
                        {
                            var productComponent = pkgCompRef as ProductComponentProduct;
                           if (productComponent != null)
                             productComponent.GetEntity().OverrideCloneVersion = newVer;
                         }
                        
                        // Package components are always cloned; product components are shared when
                        // deep cloning is skipped.
                        bool reuseSub = (pkgCompRef is ProductComponentProduct) && skipDependencyCloning;
                        
                        clonedProduct._productComponents.Add(reuseSub ? pkgCompRef : pkgCompRef.Clone(pl));
                    }

                    foreach (Supersede supersede in _supersedes)
                    {
                        clonedProduct._supersedes.Add(supersede.Clone(pl));
                    }

                    foreach (Guid genSupersede in _genSupersedes)
                    {
                        clonedProduct._genSupersedes.Add(genSupersede);
                    }

                    foreach (Update update in _updates)
                    {
                        clonedProduct._updates.Add(update.Clone(pl));
                    }

                    foreach (KeyValuePair<ProductWarningKey, string> warning in _warnings)
                    {
                        clonedProduct._warnings.Add(warning.Key.Clone(), warning.Value);
                    }

                    // In generate or full-clone mode, localized strings are copied through
                    // CloneSettings.Replace; otherwise they are copied unchanged.
                    if (genClone || (CloneSettings.Instance != null && CloneSettings.Instance.FullClone))
                    {
                        clonedProduct.CloneNewStrings(this, s =>
                                                                CloneSettings.Instance.Replace(s));
                    }
                    else
                    {
                        clonedProduct.CopyStrings(this);
                    }

                    if (CloneSettings.Instance != null)
                    {
                        // Reports the finished pair to CloneSettings, which is how a later
                        // GetClonedProduct call can find this clone.
                        CloneSettings.Instance.ProductCloned(this, clonedProduct, PL, genClone);
                    }

                    return clonedProduct;
            }
            return this;
        }

        /// <summary>
        /// Checks only this product's direct Supersedes entries; nested supersedes are not
        /// searched.
        /// </summary>
        public bool ContainsInSupersedes(Guid guid)
        {
            return RecursiveComponentSearch(this.Supersedes, guid);
        }

        /// <summary>
        /// Returns null both when the group id does not exist and when no dependency in the group
        /// has the given install guid.
        /// </summary>
        public Dependency GetDependencyFromGroup(int groupId, Guid guid)
        {
            List<Dependency> group;
            if (!DependenciesGroups.TryGetValue(groupId, out group))
            {
                return null;
            }
            return group.FirstOrDefault(d => d.ProductInstallGuid == guid);
        }

        /// <summary>
        /// Linear scan for a matching install guid, done while holding SyncRoot.
        /// </summary>
        private bool RecursiveComponentSearch(List<Supersede> supersedes, Guid guid)
        {
            lock (SyncRoot)
            {
                foreach (var supersede in supersedes)
                {
                    if (supersede.ProductInstallGuid == guid)
                    {
                        return true;
                    }
                }
                return false; 
            }
        }

        public override string ToString()
        {
            return "(Product: " + DefinitionName + " " + Version + " {" + ProductInstallGuid.ToString() + "} Type: " + ProductType.ToString() + " SKU: " + ProductSku + " LicenseRequired: " + this.LicenseRequired.ToString() + ")";
        }
    }

    /// <summary>
    /// Passes a null listing to the base, so the package comes from ComponentPackage rather than
    /// from a listing lookup. Cloning uses the inherited GetCloneInstance, which returns a plain
    /// ProductComponentPackage bound to the target listing.
    /// </summary>
    public sealed class ProductComponentNonPlPackage : ProductComponentPackage
    {
        public Package ComponentPackage { get; set; }

        public ProductComponentNonPlPackage(string definitionName, int versionMajor, int versionMinor, int versionBuild, Guid componentGuid) : base(definitionName, versionMajor, versionMinor, versionBuild, componentGuid, null) { }

        public override Package GetEntity()
        {
            return ComponentPackage;
        }
    }

    public class ProductComponentPackage : ProductComponent<string, Package>
    {
        public ProductComponentPackage(string definitionName, int versionMajor, int versionMinor, int versionBuild, Guid componentGuid, ProductListing pl) :
            base(definitionName, versionMajor, versionMinor, versionBuild, componentGuid, ProductComponentType.Package, pl)
        {
            // The key is built from the definition name and version, and GetEntity uses it to look
            // up the package in the listing.
            ComponentKey = PackageKey.Key(definitionName, versionMajor, versionMinor, versionBuild);
        }

        /// <summary>
        /// Clones the package into pl first, then builds a component from the clone's name and
        /// version, with its PackageCode as the component guid.
        /// </summary>
        public override ProductComponent<string, Package> GetCloneInstance(ProductListing pl)
        {
            Package p = GetEntity().Clone(pl);
            return new ProductComponentPackage(p.DefinitionName, p.VersionMajor, p.VersionMinor, p.VersionBuild, p.PackageCode, pl);
        }

        public override Package GetEntity()
        {
            return this.PL.Packages[this.ComponentKey];
        }

    }

    public sealed class ProductComponentProduct : ProductComponent<Guid, Product>
    {
        public ProductComponentProduct(string definitionName, int versionMajor, int versionMinor, int versionBuild, Guid componentGuid, ProductListing pl)
            : base(definitionName, versionMajor, versionMinor, versionBuild, componentGuid, ProductComponentType.Product, pl)
        {
            // The key is the referenced product's install guid, used as an index into the
            // listing's Products.
            ComponentKey = componentGuid;
        }

        /// <summary>
        /// Returns the referenced product's live component list, not a copy.
        /// </summary>
        public IList<IProductComponentBase> SubComponents
        {
            get { return this.PL.Products[this.ComponentKey].ProductComponents; }
        }

        /// <summary>
        /// Product.Clone may return an existing product, for example one already in pl. The new
        /// component points at whichever product comes back, through that product's install guid.
        /// </summary>
        public override ProductComponent<Guid, Product> GetCloneInstance(ProductListing pl)
        {
            Product p = GetEntity().Clone(pl);
            return new ProductComponentProduct(p.DefinitionName, p.VersionMajor, p.VersionMinor, p.VersionBuild, p.ProductInstallGuid, pl);
        }

        public override Product GetEntity()
        {
          return this.PL.Products[this.ComponentKey];
        }

    }
}
