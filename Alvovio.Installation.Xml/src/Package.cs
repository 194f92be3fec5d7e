/*
 * Package is one installable package in a product listing: its definition name, three-part
 * version, package code, file and command data, repositories, and the products that own it. The
 * constructor registers a package in the given listing's Packages dictionary under PackageKey.Key
 * and adds it to the listing's PackagesByCode list for its package code. Clone either reuses a
 * package already registered under the same key in the target listing, or builds a copy there.
 * When CloneSettings asks for new products, it builds a renamed package with a new version and
 * caches it in CloneSettings. Equals compares the copied fields and the repositories in order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Globalization;
using System.Web;

namespace Alvovio.Installation.Xml
{
    [Serializable]
    public class Package : LocalizedEntity<Package>, IEquatable<Package>, IPackageKey, System.ICloneable
    {
        public bool SupersededByHFPackage = false;

        /// <summary>
        /// A null listing skips registration entirely, so the package is then absent from both
        /// listing lookups.
        /// </summary>
        public Package(string definitionName, int versionMajor, int versionMinor, int versionBuild, Guid packageCode, ProductListing pl)
            : base(pl)
        {
            this._definitionName = definitionName;
            this.VersionMajor = versionMajor;
            this.VersionMinor = versionMinor;
            this.VersionBuild = versionBuild;
            this._packageCode = packageCode;

            if (pl != null)
            {
                try
                {
                    // Dictionary.Add throws on a duplicate key; the rethrow adds the key to the
                    // message. Because it throws before the PackagesByCode step, a rejected
                    // package is left out of both lookups.
                    pl.Packages.Add(PackageKey.Key(this), this);
                }
                catch (Exception ex)
                {
                    throw new Exception("Cannot add package with key:" + PackageKey.Key(this), ex);
                }

                IList<Package> packageList;
                // Several packages can share one package code (for example a package and its
                // versioned clones), so each code maps to a list that is created on first use.
                if (pl.PackagesByCode.TryGetValue(this._packageCode, out packageList) == false)
                {
                    packageList = new List<Package>();
                    pl.PackagesByCode.Add(this._packageCode, packageList);
                }

                packageList.Add(this);
            }
        }

        /// <summary>
        /// Backed by a HashSet, so adding the same Product twice through AddOwnedProduct keeps one
        /// entry.
        /// </summary>
        public System.Collections.Generic.IEnumerable<Product> OwnedProducts
        {
            get { return _ownedProduct; }
        }
        public string PackageLocation { get; set; }

        #region Old and Obsolete Fields

        private int _id = 0;

        #endregion Old and Obsolete Fields

        #region Private Fields

        private Guid _packageCode;
        private Guid _upgradeCode;
        private Guid _productCode;
        private Guid _productGuid;
        private readonly string _definitionName;
        private bool _doNotExecute;
        private string _fileName;
        private string _fileHash;
        private ulong _fileSize;
        private string _installCommand;
        private string _upgradeCommand;
        private string _repairCommand;
        private string _uninstallCommand;
        private bool _requireLicense;

        private bool _downloadAlways;

        private readonly List<Repository> _repositories = new List<Repository>();

        /// <summary>
        /// DateTime.MinValue marks "not set"; the UpdateDate getter substitutes a value for it.
        /// </summary>
        private DateTime _updateDate = DateTime.MinValue;
        private DateTime _createdDate = DateTime.MinValue;
        private ProcessorType _architecture = ProcessorType.x86;
        private ProcessorType _plArchitecture = ProcessorType.x86;

        #endregion Private Fields

        private readonly System.Collections.Generic.HashSet<Product> _ownedProduct = new System.Collections.Generic.HashSet<Product>();

        #region Public Properties
        public Guid PackageCode
        {
            get { return _packageCode; }
        }

        public Guid UpgradeCode
        {
            get { return _upgradeCode; }
            set { _upgradeCode = value; }
        }

        public Guid ProductCode
        {
            get { return _productCode; }
            set { _productCode = value; }
        }

        public Guid ProductGuid
        {
            get { return _productGuid; }
            set { _productGuid = value; }
        }

        [Obsolete("This is no longer supported.  Licensing is defined exclusively at the product level now.  Set license properties on the product instead.")]
        public bool RequireLicense
        {
            get { return _requireLicense; }
            set { _requireLicense = value; }
        }

        public DateTime UpdateDate
        {
            get
            {
                // While unset, each read returns the current UTC time, so two reads can give
                // different values.
                if (_updateDate == DateTime.MinValue)
                {
                    return DateTime.Now.ToUniversalTime();
                }
                else
                {
                    return _updateDate;
                }
            }
            set { _updateDate = value; }
        }
        public DateTime CreatedDate { get { return _createdDate; } set { _createdDate = value; } }
        /// <summary>
        /// Falls back to FileName when no localized "Name" item exists.
        /// </summary>
        public string Name { get { return ContainsItem("Name") ? GetProperty("Name").CurrentCultureString : FileName; } }
        public string Description { get { return GetProperty("Description").CurrentCultureString; } }
        public string DefinitionName { get { return _definitionName; } }
        public int VersionMajor { get; private set; }
        public int VersionMinor { get; private set; }
        public int VersionBuild { get; private set; }
        /// <summary>
        /// Only Clone reads this, and only in create mode, where it replaces the default build+1
        /// version of the new package.
        /// </summary>
        public Version OverrideCloneVersion { private get; set; }
        /// <summary>
        /// For example, versions 2, 5 and 13 give "2.5.13".
        /// </summary>
        public string Version { get { return string.Format(CultureInfo.CurrentCulture, @"{0}.{1}.{2}", VersionMajor, VersionMinor, VersionBuild); } }
        public string NameAndVersion { get { return Name + " (" + Version + ")"; } }
        public bool DoNotExecute { get { return _doNotExecute; } set { _doNotExecute = value; } }
        public string FileName { get { return _fileName; } set { _fileName = value; } }
        public string FileHash { get { return _fileHash; } set { _fileHash = value; } }
        public ulong FileSize { get { return _fileSize; } set { _fileSize = value; } }
        /// <summary>
        /// Reads and writes only the first repository; with an empty list the indexer throws
        /// ArgumentOutOfRangeException. ToString reads this property, so it has the same
        /// precondition.
        /// </summary>
        [Obsolete("Packages may have more than one repository now. You should now reference property AvailableRepositories")]
        public string Repository { get { return _repositories[0].RepositoryPath; } set { _repositories[0].RepositoryPath = value; } }
        /// <summary>
        /// Returns the live list, so callers' additions and removals change this package directly.
        /// </summary>
        public List<Repository> AvailableRepositories { get { return _repositories; } }
        [Obsolete("Packages may have more than one repository now. You should now reference property AvailableRepositories")]
        public bool AuthenticateRepository { get { return _repositories[0].AuthenticateRepository; } set { _repositories[0].AuthenticateRepository = value; } }
        public string InstallCommand { get { return _installCommand; } set { _installCommand = value; } }
        public string UpgradeCommand { get { return _upgradeCommand; } set { _upgradeCommand = value; } }
        public string UninstallCommand { get { return _uninstallCommand; } set { _uninstallCommand = value; } }
        public string RepairCommand { get { return _repairCommand; } set { _repairCommand = value; } }
        public ProcessorType Architecture { get { return _architecture; } set { _architecture = value; } }
        public ProcessorType PLArchitecture { get { return _plArchitecture; } set { _plArchitecture = value; } }
        public bool DownloadAlways { get { return _downloadAlways; } set { _downloadAlways = value; } }

        #endregion Public Properties

        internal void AddOwnedProduct(Product p)
        {
            _ownedProduct.Add(p);
        }

        /// <summary>
        /// The |= operator, unlike ||, does not short-circuit, so every repository is re-evaluated
        /// even after one returns true; the result is true if any returned true.
        /// </summary>
        public bool Reevaluate()
        {
            bool evaluatedVariable = false;
            foreach (var r in _repositories)
                evaluatedVariable |= r.Reevaluate();

            return evaluatedVariable;
        }

        public override string ToString()
        {
            return "(Package: " + this.Name + ") " + this.Version + " {" + this.PackageCode.ToString() + "} " + this.Repository;
        }

        object ICloneable.Clone()
        {
            return this.Clone();
        }
        /// <summary>
        /// Clones into the package's own listing. Outside create mode, the key lookup in Clone(pl)
        /// finds any package already registered under this key there.
        /// </summary>
        public Package Clone()
        {
            return Clone(PL);
        }

        public override Package Clone(ProductListing pl)
        {
            // Create mode needs both a current CloneSettings instance and its CreateNewProducts
            // flag; later steps rely on Instance being non-null whenever create is true.
            bool create = CloneSettings.Instance != null && CloneSettings.Instance.CreateNewProducts;

            if (create)
            {
                // Returns a clone that was already made from this package, so cloning the same
                // package again does not build a second new package.
                Package clonedPackage = CloneSettings.Instance.GetClonedPackage(PackageKey.Key(this));

                if (clonedPackage != null)
                {
                    return clonedPackage;
                }
            }
            else
            {
                Package clonedPackage;
                // Reusing an existing entry also keeps the constructor below from failing on a
                // duplicate key in pl.
                if (pl.Packages.TryGetValue(PackageKey.Key(this), out clonedPackage))
                {
                    return clonedPackage;
                }
            }

            // Packages whose key is listed in SkipPackages are not copied; the original is
            // returned instead.
            if (CloneSettings.Instance == null || (CloneSettings.Instance.SkipPackages.Any(p => p.Equals(PackageKey.Key(this))) == false))
            {
                Package p;
                if (create)
                {
                    string name = CloneSettings.Instance.Replace(_definitionName);
                    // If the renamed definition already exists in this package's own listing at
                    // build+1, the original is returned. For example, "A" 1.2.3 renamed to "B"
                    // returns this package when "B" 1.2.4 is already present.
                    if (this.PL.Packages.ContainsKey(PackageKey.Key(name, VersionMajor, VersionMinor, VersionBuild + 1)))
                        return this;
                    // The same existence check applies when an override version is set.
                    if (OverrideCloneVersion != null && this.PL.Packages.ContainsKey(PackageKey.Key(name, OverrideCloneVersion.Major, OverrideCloneVersion.Minor, OverrideCloneVersion.Build)))
                        return this;
                    // The new package keeps the original package code, so the constructor appends
                    // it to the same PackagesByCode list as the original.
                    if (OverrideCloneVersion != null)
                        p = new Package(name, OverrideCloneVersion.Major, OverrideCloneVersion.Minor, OverrideCloneVersion.Build, _packageCode, pl);
                    else
                        p = new Package(name, VersionMajor, VersionMinor, VersionBuild + 1, _packageCode, pl);
                }
                else
                {
                    p = new Package(_definitionName, VersionMajor, VersionMinor, VersionBuild, _packageCode, pl);
                }

                p._architecture = _architecture;
                // With ResetDatesOnClone, a created date of 10:00 becomes 10:01. The update date
                // becomes MinValue, so UpdateDate reports the current time until it is set.
                p._createdDate = pl.ResetDatesOnClone ? _createdDate + TimeSpan.FromMinutes(1) : _createdDate;
                p._doNotExecute = _doNotExecute;
                p._downloadAlways = _downloadAlways;
                p._fileHash = _fileHash;
                // File names pass through Replace whenever CloneSettings exists, even outside
                // create mode.
                p._fileName = CloneSettings.Instance != null ? CloneSettings.Instance.Replace(_fileName) : _fileName;
                p._fileSize = _fileSize;
                p._id = _id;
                p._installCommand = _installCommand;
                p._packageCode = _packageCode;
                p._plArchitecture = _plArchitecture;
                p._productCode = _productCode;
                p._productGuid = _productGuid;
                p._repairCommand = _repairCommand;
                p._requireLicense = _requireLicense;
                p._uninstallCommand = _uninstallCommand;
                p._updateDate = pl.ResetDatesOnClone ? DateTime.MinValue : _updateDate;
                p._upgradeCode = _upgradeCode;
                p._upgradeCommand = _upgradeCommand;
                // Each repository is cloned into pl instead of being shared with the original.
                foreach (var r in _repositories)
                {
                    var repo = r.Clone(pl);
                    p._repositories.Add(repo);
                }
                // Create mode or FullClone rebuilds the localized strings through Replace;
                // otherwise the strings are copied as they are. The lambda can use
                // CloneSettings.Instance because both branches require it to be non-null.
                if (create || (CloneSettings.Instance != null && CloneSettings.Instance.FullClone))
                {
                    p.CloneNewStrings(this, s => CloneSettings.Instance.Replace((LocalizedString)s));
                    if (create)
                    {
                        // The cache is keyed by the original package's key, the same key the
                        // lookup at the top of Clone uses.
                        CloneSettings.Instance.AddClonedPackage(PackageKey.Key(this), p);
                    }
                }
                else
                {
                    p.CopyStrings(this);
                }
                return p;
            }
            else
            {
                return this;
            }
        }
        #region IEquatable Members

        /// <summary>
        /// Compares each copied field, but not _packageCode, _id, PackageLocation,
        /// OverrideCloneVersion, SupersededByHFPackage, owned products or localized strings. Dates
        /// are compared exactly, so a clone whose created date was shifted by ResetDatesOnClone is
        /// not equal to its source.
        /// </summary>
        public bool Equals(Package other)
        {
            if (other == null)
                return false;

            if (this._architecture != other._architecture)
                return false;

            if (this._createdDate != other._createdDate)
                return false;

            if (this._definitionName != other._definitionName)
                return false;

            if (this._doNotExecute != other._doNotExecute)
                return false;

            if (this._downloadAlways != other._downloadAlways)
                return false;

            if (this._fileHash != other._fileHash)
                return false;

            if (this._fileName != other._fileName)
                return false;

            if (this._fileSize != other._fileSize)
                return false;

            if (this._installCommand != other._installCommand)
                return false;

            if (this._plArchitecture != other._plArchitecture)
                return false;

            if (this._productCode != other._productCode)
                return false;

            if (this._productGuid != other._productGuid)
                return false;

            if (this._repairCommand != other._repairCommand)
                return false;

            if (this._requireLicense != other._requireLicense)
                return false;

            if (this._uninstallCommand != other._uninstallCommand)
                return false;

            if (this._upgradeCode != other._upgradeCode)
                return false;

            if (this._upgradeCommand != other._upgradeCommand)
                return false;

            if (this.VersionMajor != other.VersionMajor)
                return false;

            if (this.VersionMinor != other.VersionMinor)
                return false;

            if (this.VersionBuild != other.VersionBuild)
                return false;

            // Repositories are compared by position, so the same repositories in a different order
            // make two packages unequal.
            if (this._repositories.Count != other._repositories.Count)
                return false;

            for (int i = 0; i < this._repositories.Count; i++)
            {
                if (!this._repositories[i].Equals(other._repositories[i]))
                {
                    return false;
                }
            }

            return true;
        }
        #endregion IEquatable Members
    }
}
