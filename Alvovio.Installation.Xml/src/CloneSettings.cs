/*
 * Holds the rules for cloning a listing's products: the new version each product gets, the
 * products and packages to skip, and the text replacements. These come either from code or from an
 * XML file. The thread-static Instance lets cloning code on one thread share a single settings
 * object. That object also keeps the clones made so far, keyed by install GUID for products and by
 * key string for packages, so later steps can look them up and reuse them. ShouldClone decides for
 * each product and returns its target version.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace Alvovio.Installation.Xml
{
    public class CloneSettings
    {
        /// <summary>
        /// Each thread has its own settings object, and it is null on a thread until code there
        /// assigns it.
        /// </summary>
        [ThreadStatic]
        static public CloneSettings Instance;
        public class ProductData
        {
            public Guid InstallGuid;
            public string DefinitionName;
            public Version NewVersion;
        }
        readonly List<ProductData> _products;
        readonly List<Guid> _skipProducts;
        readonly List<string> _skipPackages;
        readonly List<Tuple<string, string>> _replacements;
        
        Dictionary<string, Package> _clonedPackages;
        Dictionary<Guid, Product> _clonedProducts;

        public bool SkipDeepCloning { get; set; }

        public CloneSettings(List<ProductData> products = null,
            List<Guid> skipProducts = null, List<string> skipPackages = null,
            List<Tuple<string, string>> replacements = null)
        {
            _products = products ?? new List<ProductData>();
            _skipProducts = skipProducts ?? new List<Guid>();
            _skipPackages = skipPackages ?? new List<string>();
            _replacements = replacements ?? new List<Tuple<string, string>>();
        }

        public CloneSettings(string fileName)
        {
            XElement data = XElement.Load(fileName);
            // A product entry without installGuid gets Guid.Empty. One without name gets a
            // placeholder name so that StartsWith does not match it by name. A missing newVersion
            // attribute throws.
            _products = data.Elements("products").Elements("product")
                .Select(el => new ProductData
                {
                    InstallGuid = (el.Attribute("installGuid") == null) ? Guid.Empty : new Guid(el.Attribute("installGuid").Value),
                    NewVersion = new Version(el.Attribute("newVersion").Value),
                    DefinitionName = (el.Attribute("name") == null) ? @"!@#$%^Fake_Product!@#$%^" : el.Attribute("name").Value
                })
                .ToList();
            _skipProducts = data.Elements("skip").Elements("product")
                .Select(el => new Guid(el.Attribute("installGuid").Value))
                .ToList();
            // Skip entries become PackageKey strings, so name Foo with version 1.2.3 gives
            // "Foo:1:2:3" and compares with keys built the same way.
            _skipPackages = data.Elements("skip").Elements("package")
                .Select(el => PackageKey.Key(el.Attribute("name").Value, new Version(el.Attribute("version").Value)))
                .ToList();
            _replacements = data.Elements("replacements").Elements("replace")
                .Select(el => new Tuple<string, string>(el.Attribute("old").Value, el.Attribute("new").Value))
                .ToList();
        }

        /// <summary>
        /// Matches entries by equal install GUID or by a name prefix, ignoring case. If any match's
        /// new version is not above the product's version, it returns false. Otherwise a GUID match
        /// sets newVer and outranks prefixes, and among prefixes the longest wins: for
        /// "BaseToolsPro", both "Base" and "BaseTools" match, and the "BaseTools" version is used.
        /// With no match it returns true and newVer stays null.
        /// </summary>
        public bool ShouldClone(Product prod, out Version newVer)
        {
            //Find applicable products
            int maxMatch = 0;
            newVer = null;
            foreach (var data in Products
                .Where(data => (prod.ProductInstallGuid == data.InstallGuid) ||
                (prod.DefinitionName.StartsWith(data.DefinitionName, StringComparison.InvariantCultureIgnoreCase))
                ))
            {
                if (prod.VersionValue >= data.NewVersion)
                    return false; //No need to produce any info - because the products is already greater or equal to the new version!
                if (prod.ProductInstallGuid == data.InstallGuid)
                {
                    newVer = data.NewVersion;
                    maxMatch = int.MaxValue;
                }
                else
                {
                    if (data.DefinitionName.Length > maxMatch)
                    {
                        maxMatch = data.DefinitionName.Length;
                        newVer = data.NewVersion;
                    }
                }
            }
            return true;
        }

        public delegate void CloneProduct(Product product, ProductListing sourcePL);

        public event CloneProduct OnProductCloned;
        /// <summary>
        /// Raises OnProductCloned with the clone first. When createNewProduct is set, it then
        /// records the clone under the original's install GUID in this thread's Instance, which
        /// must be non-null.
        /// </summary>
        public void ProductCloned(Product originalProduct, Product clonedProduct, ProductListing sourcePL, bool createNewProduct)
        {
            if (OnProductCloned != null)
                OnProductCloned(clonedProduct, sourcePL);

            if (createNewProduct)
                Instance.AddClonedProduct(originalProduct.ProductInstallGuid, clonedProduct);
        }

        public IReadOnlyList<ProductData> Products { get { return _products; } }
        public IReadOnlyList<Guid> SkipProducts { get { return _skipProducts; } }
        public IReadOnlyList<string> SkipPackages  { get { return _skipPackages; } }
        public IReadOnlyList<Tuple<string, string>> Replacements  { get { return _replacements; } }
        public bool FullClone { get; set; }
        public bool CreateNewProducts { get; set; }

        /// <summary>
        /// Replacements run in list order, each on the previous result, so the pairs (a,b) then
        /// (b,c) turn "a" into "c".
        /// </summary>
        public string Replace(string str)
        {
            return Replacements.Aggregate(str, (current, replacement) => current.Replace(replacement.Item1, replacement.Item2));
        }

        /// <summary>
        /// Applies the same ordered replacements to every string in str, writes them back through
        /// SetStrings and returns that same object.
        /// </summary>
        public LocalizedString Replace(LocalizedString str)
        {
            var s = str.GetStrings();
            for (int i = 0; i < s.Length; i++)
            {
                s[i] = Replacements.Aggregate(s[i], (current, replacement) => current.Replace(replacement.Item1, replacement.Item2));
            }
            str.SetStrings(s);
            return str;
        }

        public Product GetClonedProduct(Guid installGuid)
        {
            // Both lookup maps are created on the first add, so a lookup before any add returns
            // null, just like a miss.
            if (_clonedProducts == null) return null;

            Product ret;
            _clonedProducts.TryGetValue(installGuid, out ret);
            return ret;
        }

        public Package GetClonedPackage(string key)
        {
            if (_clonedPackages == null) return null;

            Package ret;
            _clonedPackages.TryGetValue(key, out ret);
            return ret;
        }

        public void AddClonedProduct(Guid installGuid, Product clone)
        {
            if (_clonedProducts == null) _clonedProducts = new Dictionary<Guid, Product>();
            // Indexer assignment lets a later clone under the same key replace the earlier one
            // instead of throwing.
            _clonedProducts[installGuid] = clone;
        }

        public void AddClonedPackage(string key, Package clone)
        {
            if (_clonedPackages == null) _clonedPackages = new Dictionary<string, Package>();
            _clonedPackages[key] = clone;
        }
    }
}
