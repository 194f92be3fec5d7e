/*
 * PartialProductListing is the abstract base that holds a listing's registries: products by id and
 * grouped by product guid, packages by key and grouped by package code, and strings, icons, EULAs,
 * readiness checks, filters and variables. Packages fill Packages and PackagesByCode from their
 * own constructor; the dictionaries are exposed directly for others to fill. The installed-product
 * lookups lock on the _products dictionary. Reevaluate passes the call down to every product and
 * every package.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;

namespace Alvovio.Installation.Xml
{
    [Serializable]
    public abstract class PartialProductListing : LocalizedEntity<PartialProductListing>
    {
        /// <summary>
        /// Returns null when the guid is unknown or no matching product is installed; otherwise it
        /// returns the installed product with the highest InstallState.
        /// </summary>
        public Product GetInstalledProduct(Guid productGuid)
        {
            lock (_products)
            {
                IList<Product> products;
                return _productsByGuid.TryGetValue(productGuid, out products)
                           ? products.Where(p => p.Installed).OrderByDescending(p => p.InstallState).FirstOrDefault()
                           : null;
            }
        }
        /// <summary>
        /// The returned query is lazy: the lock covers only building it, so filtering and sorting
        /// run later, outside the lock, when the caller enumerates it.
        /// </summary>
        public IEnumerable<Product> GetInstalledProducts(Guid productGuid)
        {
            IList<Product> products;
            lock (_products)
            {
                return _productsByGuid.TryGetValue(productGuid, out products)
                         ? products.Where(p => p.Installed).OrderByDescending(p => p.InstallState)
                         : Enumerable.Empty<Product>();
            }
        }
        #region Private Properties

        private readonly VariableEvaluator _variableEvaluator = new VariableEvaluator();
        private readonly Dictionary<Guid, LocalizedString> _strings = new Dictionary<Guid, LocalizedString>();
        private readonly FilterDefinitions _filters = new FilterDefinitions();
        /// <summary>
        /// Products holds one product per Guid key, while ProductsByGuid groups several products
        /// under one product guid.
        /// </summary>
        private readonly Dictionary<Guid, Product> _products = new Dictionary<Guid, Product>();
        private readonly Dictionary<Guid, IList<Product>> _productsByGuid = new Dictionary<Guid, IList<Product>>();
        private readonly Dictionary<Guid, ProductIcon> _productIcons = new Dictionary<Guid, ProductIcon>();
        private readonly Dictionary<string, InstallReadinessCheck> _installreadinesschecks = new Dictionary<string, InstallReadinessCheck>();
        private readonly Dictionary<string, BaseEula> _baseEulas = new Dictionary<string, BaseEula>();
        /// <summary>
        /// Package lists keyed by package code; Package's constructor creates each list on first
        /// use.
        /// </summary>
        private readonly Dictionary<Guid, IList<Package>> _packagesByCode = new Dictionary<Guid, IList<Package>>();
        /// <summary>
        /// Keys come from PackageKey.Key, and Package's constructor rejects a duplicate key by
        /// throwing.
        /// </summary>
        private readonly Dictionary<string, Package> _packages = new Dictionary<string, Package>();

        #endregion Private Properties

        #region Constructors

        protected PartialProductListing()
            : base(null)
        {
        }

        /// <summary>
        /// The flag is set only here and cannot be changed afterwards.
        /// </summary>
        protected PartialProductListing(bool language)
            : base(null)
        {
            this.LanguagePL = language;
        }

        #endregion Constructors

        #region Public Properties

        /// <summary>
        /// Exposes the evaluator's own dictionary, so entries added here are visible to the
        /// evaluator.
        /// </summary>
        public IDictionary<string, string> Variables { get { return _variableEvaluator.Variables; } }
        public Dictionary<Guid, LocalizedString> Strings { get { return _strings; } }
        public FilterDefinitions Filters { get { return _filters; } }
        public Dictionary<Guid, Product> Products { get { return _products; } }
        public Dictionary<Guid, IList<Product>> ProductsByGuid { get { return _productsByGuid; } }
        public Dictionary<Guid, ProductIcon> ProductIcons { get { return _productIcons; } }
        public bool LanguagePL { get; private set; }
        public Dictionary<string, BaseEula> BaseEulas { get { return _baseEulas; } }
        public Dictionary<string, InstallReadinessCheck> InstallReadinessChecks { get { return _installreadinesschecks; } }
        public Dictionary<Guid, IList<Package>> PackagesByCode { get { return _packagesByCode; } }
        public Dictionary<string, Package> Packages { get { return _packages; } }
        public string Name { get { return GetProperty("Name").CurrentCultureString; } }
        public string Description { get { return GetProperty("Description").CurrentCultureString; } }
        #endregion Public Properties

        public virtual bool Reevaluate()
        {
            // Aggregate with | does not short-circuit, so every product and then every package is
            // re-evaluated. The result is true if any of them returned true.
            bool evaluatedVariable = this._products.Values.Aggregate(false, (current, product) => current | product.Reevaluate());

            return _packages.Values.Aggregate(evaluatedVariable, (current, package) => current | package.Reevaluate());
        }

        //It has been discovered that some vendors are including strings that are not actually translated in the RPP file. This should
        //be detected at the time of importing the RPP file
        public bool StringsTranslated()
        {
            // Returns false at the first untranslated string; an empty dictionary counts as
            // translated.
            foreach (var s in _strings.Values)
            {
                if(s.Translated == false)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Gives assembly-internal code the evaluator itself; public callers see only its Variables
        /// dictionary.
        /// </summary>
        internal VariableEvaluator VariableEvaluator
        {
            get { return _variableEvaluator; }
        }
    }
}
