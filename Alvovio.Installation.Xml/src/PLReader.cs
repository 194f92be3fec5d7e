/*
 * Builds a ProductListing object graph from a product listing XML document and an optional
 * separate language document. Read fills the listing in a fixed order: variables, strings,
 * filters, install readiness checks, EULAs, icons, listing properties, packages, and finally
 * products. Strings come early because most elements refer to text only through a stringId GUID,
 * which GetString resolves against pl.Strings. Products come last because they look up filters,
 * checks, EULAs and icons that must already be in the listing. Once every product is read,
 * AdjustProducts links products to each other through supersedes, updates, dependencies and
 * incompatibilities. The platform filter and the MSI replacement list are static, so every reader
 * in the process shares them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Alvovio.Installation.Logging;
using System.Xml;
using System.Xml.Linq;
using Alvovio.Installation.Xml.Extensions;


namespace Alvovio.Installation.Xml
{
    //This class contains all of the logic for reading the xml
    public class PLReader
    {
        /// <summary>
        /// Pairs an incompatibility with a product that supersedes the incompatible product, so the
        /// LINQ query in AdjustProducts can carry both values through a SelectMany.
        /// </summary>
        class IncompatibilitySupersede<TV, T>
        {
            public IncompatibilitySupersede(TV source, T superseding)
            {
                this.Source = source;
                this.Superseding = superseding;
            }

            public T Superseding { get; private set; }

            public TV Source { get; private set; }
        }

        
        /// <summary>
        /// When true, AdjustProducts splits each product's dependencies by GroupId and keeps only
        /// the lowest-version dependency of each group in Dependencies.
        /// </summary>
        public static bool FromSIM = true;
        /// <summary>
        /// Has two effects in AdjustProducts: it drops supersedes between different
        /// language/documentation pack types, and it promotes dependencies to
        /// InstallAfterDependent.
        /// </summary>
        public static bool DeleteInvalidSupersedes = true;

        /// <summary>
        /// When true, GetString logs a warning each time a stringId has no entry in pl.Strings and
        /// the node's own text is used instead.
        /// </summary>
        public static bool LogMissingStrings = false;
        /// <summary>
        /// When true, Read ends by removing every string that no GetString call marked as Used.
        /// </summary>
        public static bool CleanupUnusedStrings = false;
        #region Product info regular expression

        /// <summary>
        /// Splits a product name into a base name and release suffixes. For "Tool SP2 HF3",
        /// productName is "Tool " and servicePack is "SP2", maintenanceRelease is empty and hotfix
        /// is "HF3". If the name has no SPnn part, the productName lookahead never succeeds, the
        /// whole match fails, and every group value is empty.
        /// </summary>
        private static readonly Regex _productInfoRegex = new Regex(@"(?<productName>.*(?=s*[Ss][Pp]\d{1,2}))\s*(?<servicePack>[Ss][Pp]\d{1,2}|)\s*(?<maintenanceRelease>[Mm][PpRr]\d{1,2}|)\s*(?<hotfix>[Hh][Ff]\d{1,2}|)\s*", RegexOptions.Compiled);

        #endregion

        #region Variables

        /// <summary>
        /// Main product listing document; every /ProductListing query runs against it.
        /// </summary>
        private XmlDocument _doc;
        /// <summary>
        /// Document that supplies the strings; Read sets it to _doc when the main document is
        /// itself a language listing.
        /// </summary>
        private XmlDocument _langDoc;
        /// <summary>
        /// Static, so constructing another reader overwrites the filter for any reader still in
        /// use.
        /// </summary>
        private static ProcessorType _platformFilter; //(32-bit or 64-bit)
        #endregion

        #region Constructor

        /// <summary>
        /// Only stores the inputs; no XML is parsed until Read is called.
        /// </summary>
        public PLReader(XmlDocument doc, XmlDocument langDoc, ProcessorType platform)
        {
            _doc = doc;
            _langDoc = langDoc;
            _platformFilter = platform;

        }

        #endregion

        /// <summary>
        /// Reads in the product listing xml
        /// </summary>
        /// <returns>ProductListing</returns>
        public ProductListing Read()
        {
            // The steps run in dependency order. Strings have to be loaded before any GetString
            // call. Filters, readiness checks, base EULAs and icons have to exist before products
            // are read, because GetProductData looks them up by name or ID. If the order changes,
            // those lookups can fail or return nothing.
            Log.WriteTrace("ReadXml started");

            var isLanguagePl = false;

            // With no separate language document, a root named ProductListingLanguage marks the
            // main document as the language listing, and it then serves as the string source.
            if (_langDoc == null && _doc != null && _doc.DocumentElement != null && _doc.DocumentElement.Name.Equals("ProductListingLanguage"))
            {
                isLanguagePl = true;
                _langDoc = _doc;
            }

            // StringsNotLoaded stays true only until GetProductListingStrings returns.
            var result = new ProductListing(isLanguagePl) { StringsNotLoaded = true };

            GetProductListingVariables(result);
            Log.WriteTrace("GetProductListingVariables complete");

            GetProductListingStrings(result);
            result.StringsNotLoaded = false;
            Log.WriteTrace("GetProductListingStrings complete");

            GetProductListingFilters(result);
            Log.WriteTrace("GetProductListingFilters complete");

            GetProductListingInstallReadinessChecks(result);
            GetEncryptedProductListingInstallReadinessChecks(result);
            Log.WriteTrace("GetProductListingInstallReadinessChecks complete");

            GetProductListingBaseEulas(result);
            Log.WriteTrace("GetProductListingBaseEulas complete");

            GetProductListingProductIcons(result);
            Log.WriteTrace("GetProductListingProductIcons complete");

            GetProductListingProperties(result);
            Log.WriteTrace("GetProductListingProperties complete");

            GetProductListingPackages(result);
            Log.WriteTrace("GetProductListingPackages complete");

            GetProductListingProducts(result);
            Log.WriteTrace("GetProductListingProducts complete");

            // Cleanup has to come after products, because GetString marks strings as Used only
            // while elements are being read.
            if (CleanupUnusedStrings)
            {
                CleanupStrings(result);
                Log.WriteTrace("CleanupStrings complete");
            }

            Log.WriteTrace("ReadXml complete");

            return result;
        }

        private void CleanupStrings(ProductListing pl)
        {
            // ToArray collects the keys before any removal, since removing from the dictionary
            // while enumerating it would throw.
            var keys = pl.Strings.Where(s => !s.Value.Used).Select(s => s.Key).ToArray();

            foreach (var k in keys)
            {
                pl.Strings.Remove(k);
            }
        }

        private void GetProductListingVariables(ProductListing productListing)
        {
            // Variables are read from the document root, whichever root name it has.
            ReadVariables(_doc.DocumentElement, productListing);
        }

        /// <summary>
        /// Adds each string node to pl.Strings keyed by its stringId GUID. The first occurrence of
        /// an ID wins and later duplicates are dropped. A warning is logged for each duplicate
        /// unless ignoreDuplicates is set.
        /// </summary>
        private void LoadStrings(ProductListing pl, XmlNodeList plStringNodes, bool ignoreDuplicates = false)
        {
            foreach (XmlNode stringNode in plStringNodes)
            {
                string value = stringNode.InnerText;
                // UpdateDate comes from the node's updateDate attribute, the same as for other
                // listing items.
                var localizedString = new LocalizedString(value, pl, Validator.GetInnerTextType<Guid>(Validator.GetRequiredAttribute(stringNode, "stringId"), false, default(Guid))) { UpdateDate = GetUpdateDate(stringNode) };

                if (!pl.Strings.TryGetValue(localizedString.StringId, out var existString))
                {
                    pl.Strings.Add(localizedString.StringId, localizedString);
                }
                else
                {
                    if (!ignoreDuplicates)
                    {
                        LogActivity.ReportWarning("Found duplicate string with ID: " + localizedString.StringId + ", during PL loading.");
                    }
                }
            }
        }

        private void GetProductListingStrings(ProductListing pl)
        {
            // When there is a language document, its strings load first, so they take precedence.
            // Strings from the main document then fill only the IDs still missing, with no
            // duplicate warnings.
            if (_langDoc != null)
            {
                XmlNodeList strings = Validator.GetRequiredElements(_langDoc, "//strings/string", false);
                var langStrings = _doc != null ? Validator.GetRequiredElements(_doc, "/ProductListing/strings/string", true) : null;
                LoadStrings(pl, strings);
                if (langStrings != null)
                {
                    LoadStrings(pl, langStrings, true);
                }
            }
            else
            {
                // In a single-document listing, strings are loaded only when no string element has
                // a language child. Otherwise pl.Strings stays empty, and GetString falls back to
                // each node's own text.
                XmlNodeList strings = Validator.GetRequiredElements(_doc, "/ProductListing/strings/string", false);
                //Check for Lang Strings
                if (_doc.SelectSingleNode("/ProductListing/strings/string/language") == null)
                    LoadStrings(pl, strings);
            }

        }



        /// <summary>
        /// Builds filter categories and their subfilters. The constructors take the listing, and
        /// GetProductData later resolves product filters through pl.Filters.GetFilter by category
        /// and subfilter name.
        /// </summary>
        private void GetProductListingFilters(ProductListing pl)
        {
            pl.Filters.Clear();
            XmlNodeList productFilters = Validator.GetOptionalElements(_doc, "/ProductListing/productFilters/productFilter");

            foreach (XmlNode productFilter in productFilters)
            {
                //Create a new filter category and set the properties
                var filterCategory = new FilterCategory(Validator.GetRequiredAttribute(productFilter, "definitionName").InnerText, pl);

                XmlNode filterCategoryName = Validator.GetRequiredElement(productFilter, "name");
                // Name is a LocalizedString resolved by stringId, not the raw element text.
                filterCategory.SetProperty("Name", GetString(pl, filterCategoryName));

                //Now get the subfilters
                XmlNodeList subfilters = productFilter.SelectNodes("productSubfilter");
                foreach (XmlNode subfilter in subfilters)
                {
                    var filter = new Filter(filterCategory, Validator.GetRequiredAttribute(subfilter, "definitionName").InnerText, pl);
                    XmlNode filterName = Validator.GetRequiredElement(subfilter, "name");
                    filter.SetProperty("Name", GetString(pl, filterName));
                }
            }
        }

        /// <summary>
        /// Reads the plain-text readiness checks. Products later find them with
        /// pl.InstallReadinessChecks[definitionName], so the definition names act as keys.
        /// </summary>
        private void GetProductListingInstallReadinessChecks(ProductListing pl)
        {
            // Cleared here but not in the encrypted pass, which runs next and adds to the same
            // collection.
            pl.InstallReadinessChecks.Clear();
            XmlNode installReadinessChecks = Validator.GetRequiredElement(_doc, "/ProductListing/productInstallReadinessChecks", true);

            if (installReadinessChecks != null)
            {
                XmlNodeList nodesInstallReadinessChecks = Validator.GetOptionalElements(installReadinessChecks, "productInstallReadinessCheck");
                foreach (XmlNode nodeInstallReadinessCheck in nodesInstallReadinessChecks)
                {
                    var irCheck = new InstallReadinessCheck
                                  (Validator.GetRequiredAttribute(nodeInstallReadinessCheck, "definitionName").InnerText, pl)
                    {
                        Encrypted = false,
                        Source = Validator.GetRequiredElement(nodeInstallReadinessCheck, "source").InnerText
                    };

                    XmlNode helpHtmlNode = Validator.GetRequiredElement(nodeInstallReadinessCheck, "helpHtml");
                    irCheck.SetProperty("HelpHtml", GetString(pl, helpHtmlNode));

                    XmlNode stringResourcesNode = Validator.GetRequiredElement(nodeInstallReadinessCheck, "resourceStrings");
                    irCheck.SetProperty("StringResources", GetString(pl, stringResourcesNode));

                    irCheck.UpdateDate = GetUpdateDate(nodeInstallReadinessCheck);
                }
            }
        }

        /// <summary>
        /// Same as the plain pass, except the source text is decrypted before it is stored. If the
        /// encryptedProductInstallReadinessChecks element is absent, nothing is added.
        /// </summary>
        private void GetEncryptedProductListingInstallReadinessChecks(ProductListing pl)
        {
            var encryptedInstallReadinessChecks = Validator.GetOptionalElement(_doc, "/ProductListing/encryptedProductInstallReadinessChecks");

            if (encryptedInstallReadinessChecks == null) return;

            foreach (XmlNode nodeInstallReadinessCheck in Validator.GetOptionalElements(encryptedInstallReadinessChecks, "encryptedProductInstallReadinessCheck"))
            {
                var irCheck = new InstallReadinessCheck(Validator.GetRequiredAttribute(nodeInstallReadinessCheck, "definitionName").InnerText, pl);

                irCheck.Encrypted = true;
                irCheck.Source = DecryptIrcSource(Validator.GetRequiredElement(nodeInstallReadinessCheck, "source").InnerText, irCheck.DefinitionName);

                XmlNode helpHtmlNode = Validator.GetRequiredElement(nodeInstallReadinessCheck, "helpHtml");
                irCheck.SetProperty("HelpHtml", GetString(pl, helpHtmlNode));

                XmlNode stringResourcesNode = Validator.GetRequiredElement(nodeInstallReadinessCheck, "resourceStrings");
                irCheck.SetProperty("StringResources", GetString(pl, stringResourcesNode));

                irCheck.UpdateDate = GetUpdateDate(nodeInstallReadinessCheck);
            }
        }

        /// <summary>
        /// Decrypts with Utils.Decrypt using fixed key-derivation arguments. On failure it logs the
        /// exception together with the check's name and then rethrows, so a check that cannot be
        /// decrypted aborts Read.
        /// </summary>
        internal static string DecryptIrcSource(string encryptedData, string ircName)
        {
            try
            {
                return Utils.Decrypt(encryptedData, "PASSPHRASE_PLACEHOLDER", "SALT_PLACEHOLDER", "SHA1", 2, "IV_PLACEHOLDER16", 256);
            }
            catch (Exception ex)
            {
                LogActivity.ReportException($"Exception while trying to decrypt '{ircName}' install readiness check source code.", ex);
                throw;
            }
        }

        /// <summary>
        /// Products later pick their base EULA with pl.BaseEulas[definitionName], so every EULA a
        /// product names must be defined here.
        /// </summary>
        private void GetProductListingBaseEulas(ProductListing pl)
        {
            pl.BaseEulas.Clear();
            XmlNodeList baseEulas = Validator.GetRequiredElements(_doc, "/ProductListing/baseEulas/eula", true);
            foreach (XmlNode baseEula in baseEulas)
            {
                var eula = new BaseEula(Validator.GetRequiredAttribute(baseEula, "definitionName").InnerText, pl);
                XmlNode textNode = Validator.GetRequiredElement(baseEula, "text");
                eula.SetProperty("Text", GetString(pl, textNode));
            }
        }

        /// <summary>
        /// Reads the root element's identity and version. The root name depends on LanguagePL, so
        /// the language listing is read from a ProductListingLanguage root.
        /// </summary>
        private void GetProductListingProperties(ProductListing pl)
        {
            var productListNode = Validator.GetRequiredElement(_doc, "/" + (pl.LanguagePL ? "ProductListingLanguage" : "ProductListing"), false);

            pl.DefinitionName = Validator.GetRequiredAttribute(productListNode, "definitionName").InnerText;
            // Each version part must parse as an int. The same pattern applies to minor and build.
            pl.VersionMajor = Validator.GetInnerTextType<int>(Validator.GetRequiredAttribute(productListNode, "majorVersion"), false, 0);
            pl.VersionMinor = Validator.GetInnerTextType<int>(Validator.GetRequiredAttribute(productListNode, "minorVersion"), false, 0);
            pl.VersionBuild = Validator.GetInnerTextType<int>(Validator.GetRequiredAttribute(productListNode, "buildVersion"), false, 0);
            if (pl.LanguagePL)
            {
                // Only language listings carry a language attribute. For normal listings Language
                // is left untouched.
                pl.Language = Validator.GetInnerTextType<string>(Validator.GetOptionalAttribute(productListNode, "language"), false, null);
            }

            XmlNode nodeName = Validator.GetRequiredElement(productListNode, "name");
            pl.SetProperty("Name", GetString(pl, nodeName));

            XmlNode nodeDescription = Validator.GetRequiredElement(productListNode, "description");
            pl.SetProperty("Description", GetString(pl, nodeDescription));
        }

        /// <summary>
        /// Reads every product. It records the install GUIDs of products rejected by the platform
        /// filter, so AdjustProducts can strip references to them.
        /// </summary>
        private void GetProductListingProducts(ProductListing pl)
        {
            pl.Products.Clear();

            XmlNodeList nodesProduct = Validator.GetRequiredElements(_doc, "/ProductListing/products/product", true);

            Log.WriteTrace(string.Format("Reading in {0} products.", nodesProduct.Count));


            var skippedProductGuids = new HashSet<Guid>();
            foreach (XmlNode nodeProduct in nodesProduct)
            {
                string nameAndVersion;
                Guid productInstallGuid;

                // GetProductData returns null for a product excluded by platform, but it still
                // fills both out values so the skip can be logged and tracked.
                Product product = GetProductData(pl, nodeProduct, out nameAndVersion, out productInstallGuid);
                if (product == null)
                {
                    skippedProductGuids.Add(productInstallGuid);
                    Log.WriteTrace(string.Format("Skip product data for {0}.", nameAndVersion));
                }
                else
                {
                    Log.WriteTrace(string.Format("Added product data for {0}.", product.NameAndVersion));
                }
            }

            // Has to run after every product is read, because the linking steps look up other
            // products by GUID.
            AdjustProducts(pl, skippedProductGuids);
        }

        /// <summary>
        /// apply additional processing to the parsing products after all products have loaded
        /// </summary>
        /// <param name="pl">productlisting object</param>
        /// <param name="skippedProducts">a set of product guids of excluded products</param>
        public static void AdjustProducts(ProductListing pl, HashSet<Guid> skippedProducts)
        {

            // Some data obtained from the pl can contain product guids which were skipped because of platform filtering
            // We need to remove this products
            foreach (Product product in pl.Products.Values)
            {
                // The first pass removes every reference to a product skipped by platform
                // filtering, so later lookups such as pl.Products[guid] don't hit absent entries.
                product.Supersedes.RemoveAll(p => skippedProducts.Contains(p.ProductInstallGuid));
                product.Incompatibilities.RemoveAll(p => skippedProducts.Contains(p.ProductInstallGuid));
                product.Dependencies.RemoveAll(p => skippedProducts.Contains(p.ProductInstallGuid));
                product.Updates.RemoveAll(p => skippedProducts.Contains(p.ProductInstallGuid));
                // Only product-type components refer to products. Package components are matched
                // by package code, so they are never removed here.
                product.ProductComponents.RemoveAll(p =>
                {
                    ProductComponentProduct p1 = p as ProductComponentProduct;
                    return p1 != null && skippedProducts.Contains(p1.ComponentKey);
                });
                // Registers the product as an owner of each package it contains.
                foreach (var package in product.ProductComponents.OfType<ProductComponentPackage>().Select(p => p.GetEntity()))
                {
                    package.AddOwnedProduct(product);
                }
            }

            // setup dependencies which should run after dependant product has been installed - InstallAfterDependent == true
            var allInstallAfterDependencies = new HashSet<Dependency>();
            var incorrectSupersedes = new List<Supersede>();
            foreach (var product in pl.Products.Values)
            {
                // Candidate targets are all products that share this product's ProductGuid, which
                // can include the product itself. The version comparison below rules out the
                // product itself.
                if (pl.ProductsByGuid.TryGetValue(product.ProductGuid, out var toProducts))
                {
                    foreach (var to in toProducts)
                    {
                        // A supersede is generated only when neither product already supersedes
                        // the other, both have the same PLArchitecture, and the target has a
                        // strictly lower VersionValue.
                        if (!product.ContainsSupersede(to.ProductInstallGuid) && !to.ContainsSupersede(product.ProductInstallGuid)
                                && to.PLArchitecture == product.PLArchitecture
                            && to.VersionValue < product.VersionValue)
                        {
                            // create a supersede for older products which have the same name
                            if ((to.ProductGuid == product.ProductGuid && to.ProductGuid != Guid.Empty)
                                || to.DefinitionName.Equals(product.DefinitionName, StringComparison.InvariantCultureIgnoreCase)
                                || to.ProductShortName.Equals(product.ProductShortName, StringComparison.InvariantCultureIgnoreCase))
                            {
                                // Because && binds tighter than ||, this condition reads as (same
                                // type and full product) or (both updates). In the full-product
                                // case, the PCA product also needs strictly later update and
                                // release dates than the target. In the update case, two updates
                                // with equal major and minor versions qualify, unless this product
                                // has the SMS GUID.
                                if (product.ProductType == to.ProductType &&
                                        //for full products - last written
                                        (!product.IsUpdate
                                        //mandatory check 'cause sometimes order of products in plxml differs
                                        && (product.ProductGuid != Utils.PCAGuid || (product.UpdateDate > to.UpdateDate && product.ReleasedDate > to.ReleasedDate))
                                        )
                                    //for updates only newer version supersede older in case both are updates
                                    || (product.IsUpdate && to.IsUpdate &&
                                            to.VersionMajor == product.VersionMajor	&& product.VersionMinor == to.VersionMinor && product.ProductGuid != Utils.SMSGuid)
                                    )
                                {
                                    var ss = new Supersede(to.ProductInstallGuid, pl)
                                    {

                                    };
                                    product.AddGeneratedSupersedeImpl(ss);
                                }
                            }
                        }
                    }
                }
				
                // The list is reused for each product. Invalid supersedes are only collected while
                // Supersedes is being enumerated, and are removed after the loop, because removing
                // during enumeration would throw.
                incorrectSupersedes.Clear();
                foreach (Supersede supersede in product.Supersedes)
                {
                    // Every remaining supersede target must be in pl.Products. The indexer throws
                    // for an unknown GUID.
                    var supersededProduct = pl.Products[supersede.ProductInstallGuid];
                    // Example: a language pack superseding a documentation pack is dropped,
                    // because the types differ and both are in the pack group. A language pack
                    // superseding a full product is kept, because the target is not a pack.
                    if (DeleteInvalidSupersedes
                        && supersededProduct.ProductType != product.ProductType // product is not superseded by other type
						// 'product' is language or documentation pack
                        && ((product.ProductType & (ProductType.LanguagePack | ProductType.DocumentationPack)) != 0
                        // and 'supersededProduct' is also language or documentation pack
                        && (supersededProduct.ProductType & (ProductType.LanguagePack | ProductType.DocumentationPack)) != 0))
                    {
                        incorrectSupersedes.Add(supersede);
                    }
                    else
                    {
                        // Valid supersedes also get the reverse link on the superseded product,
                        // which the incompatibility pass below reads through SupersededBy.
                        supersededProduct.AddSupersedeBy(product);
                    }
                }
				
                if (product.IsUpdate)
                {
                    // Builds UpdatedBy links. The dependency promotion in the next pass depends on
                    // these links.
                    foreach (var update in product.Updates)
                    {
                        update.Product.AddUpdatedBy(product);
                    }
                }
				
                foreach (var supersede in incorrectSupersedes)
                {
                    product.Supersedes.Remove(supersede);
                }

                // Dependencies on products not in the listing are dropped, and each drop is logged
                // as an error.
                product.Dependencies.RemoveAll(d =>
                {
                    if (!pl.Products.ContainsKey(d.ProductInstallGuid))
                    {
                        LogActivity.ReportError($"Incorrect dependency[{d.ProductInstallGuid}] was removed from product[{product}]");
                        return true;
                    }
                    return false;
                });

                if (FromSIM)
                {
                    // GroupBy is deferred over product.Dependencies, so it is turned into a list
                    // before Dependencies is cleared. Example: group 1 holds versions 2.0 and 1.5.
                    // Then Dependencies keeps 1.5, and DependenciesGroups[1] holds [1.5, 2.0].
                    // When every group has a single item, nothing changes.
                    var groupedDependencies = product.Dependencies.GroupBy(d => d.GroupId);
                    if (groupedDependencies.Any(g => g.Count() > 1))
                    {
                        var deps = groupedDependencies.ToList();
                        product.Dependencies.Clear();
                        foreach (var dep in deps)
                        {
                            var list = dep.OrderBy(d => d.VersionValue).ToList();
                            product.DependenciesGroups.Add(dep.Key, list);
                            product.Dependencies.Add(list.First());
                        }
                    }
                }

                
                // These are collected across all products before the next pass, which compares
                // each dependency against the full set.
                foreach (var d in product.Dependencies.Where(d => d.InstallAfterDependent))
                {
                    allInstallAfterDependencies.Add(d);
                }
            }

            // setup incompatibilities generated from dependencies with 'InstallAfterDependent == false'
            var superSedeExemptions = new Dictionary<Guid, Supersede>();
            foreach (var product in pl.Products.Values)
            {
                // A dependency is promoted to InstallAfterDependent when the target of any
                // install-after dependency is updated by this dependency's product.
                if (DeleteInvalidSupersedes)
                    foreach (var dependency in product.Dependencies)
                    {
                        if (allInstallAfterDependencies.Any(d => d.Product.UpdatedBy.Any(u => u == dependency.Product)))
                        {
                            if (dependency.InstallAfterDependent == false)
                            {
                                dependency.InstallAfterDependent = true;
                            }
                        }
                    }
                
                // Each declared incompatibility is mirrored on the incompatible product, so the
                // relation holds in both directions.
                foreach (var incompatibility in product.Incompatibilities)
                {
                    incompatibility.Product.AddGeneratedIncomaptibility(product);
                }

                // The dictionary is reused for each product. Keying by install GUID collapses
                // repeated supersedes from GetAllSupersedes to one entry per target, with the last
                // one kept.
                superSedeExemptions.Clear();
                foreach (var supersede in product.GetAllSupersedes(superSedeExemptions, true))
                {
                    superSedeExemptions[supersede.ProductInstallGuid] = supersede;
                }

                foreach (var generatedSupersede in superSedeExemptions.Values)
                {
                    product.AddGeneratedSupersede(generatedSupersede);
                }
            }

            // create incompatibilities from incompatibilities hitting superseded products
            var addIncompatibility = new List<Product>();
            // Spreads all-version incompatibilities to newer releases. If A is incompatible with B
            // and C supersedes B, A becomes incompatible with C as well, unless A depends on C.
            foreach (var product in pl.Products.Values)
            {
                addIncompatibility.Clear();
                var i1 = product;
                // The Where checks each candidate against entries already in addIncompatibility,
                // so a superseding product reached through several incompatibilities is considered
                // only once.
                addIncompatibility.AddRange(product.Incompatibilities.Where(incompatibility => incompatibility.AllVersions)
                    .SelectMany(inc => inc.Product.SupersededBy, (inc, sinc) => new IncompatibilitySupersede<Incompatibility, Product>(inc, sinc))
                    .Where(d => addIncompatibility.All(ta => ta.ProductInstallGuid != d.Superseding.ProductInstallGuid))
                    .Select(d => d.Superseding));

                foreach (var pIncomp in addIncompatibility.Where(i => i1.Dependencies.All(d => d.ProductInstallGuid != i.ProductInstallGuid)))
                {
                    product.AddGeneratedIncomaptibility(pIncomp);
                }
            }

            //create incompatibilities for cross-dependancies of update-released products 
            foreach (var product in pl.Products.Values)
            {
                // An update inherits the incompatibilities of every product it updates. Example:
                // if U updates P and P is incompatible with X, U becomes incompatible with X.
                if (product.IsUpdate)
                {
                    foreach (var incomp in product.Updates.SelectMany(update => update.Product.Incompatibilities))
                    {
                        product.AddGeneratedIncomaptibility(incomp.Product);
                    }
                }
            }
        }

        /// <summary>
        /// Icon content is base64 in the element text. Text that is not valid base64 makes
        /// Convert.FromBase64String throw, which stops Read.
        /// </summary>
        private void GetProductListingProductIcons(ProductListing pl)
        {
            pl.ProductIcons.Clear();
            XmlNodeList nodesProductIcon = Validator.GetRequiredElements(_doc, "/ProductListing/productIcons/productIcon", true);
            foreach (XmlNode nodeProductIcon in nodesProductIcon)
            {
                var productIcon = new ProductIcon(Validator.GetInnerTextType<Guid>(Validator.GetRequiredAttribute(nodeProductIcon, "id"), false, default(Guid)), pl);
                var bytes = Convert.FromBase64String(nodeProductIcon.InnerText);
                productIcon.ImageBytes = bytes;
                productIcon.UpdateDate = GetUpdateDate(nodeProductIcon);
            }
        }


        /// <summary>
        /// Parses one product element into a Product, or returns null when the platform filter
        /// rejects it. The out parameters are set before the filter check, so they are valid in
        /// both cases.
        /// </summary>
        private Product GetProductData(ProductListing pl, XmlNode nodeProduct, out string nameAndVersion, out Guid productInstallGuid)
        {

            XmlNode plArchitectureNode = Validator.GetOptionalAttribute(nodeProduct, "plArchitecture");
            // When there is no plArchitecture attribute, the product takes the reader's own filter
            // value, so the filter check below always keeps it.
            var productPlArchitecture = _platformFilter;
            if (plArchitectureNode != null)
            {
                productPlArchitecture = Validator.GetInnerTextType<ProcessorType>(plArchitectureNode, false, ProcessorType.None);
            }


            string productDefName = Validator.GetRequiredAttribute(nodeProduct, "definitionName").InnerText;
            int productVersionMajor = Validator.GetInnerTextType<int>(Validator.GetRequiredAttribute(nodeProduct, "majorVersion"), false, 0);
            int productVersionMinor = Validator.GetInnerTextType<int>(Validator.GetRequiredAttribute(nodeProduct, "minorVersion"), false, 0);
            int productVersionBuild = Validator.GetInnerTextType<int>(Validator.GetRequiredAttribute(nodeProduct, "buildVersion"), false, 0);

            productInstallGuid = Validator.GetInnerTextType<Guid>(Validator.GetRequiredElement(nodeProduct, "productInstallGuid"), false, default(Guid));

            Guid productGuid = Guid.Empty;
            XmlNode productGuidNode = Validator.GetOptionalElement(nodeProduct, "productGuid");
            if (productGuidNode != null)
            {
                productGuid = Validator.GetInnerTextType<Guid>(productGuidNode, false, default(Guid));
            }

            nameAndVersion = productDefName + " ("
                                            + productVersionMajor + "."
                                            + productVersionMinor + "."
                                            + productVersionBuild + ")";

            // A product is kept only when every bit of its plArchitecture is also set in the
            // filter. A product with some bit outside the filter is skipped.
            if ((productPlArchitecture & _platformFilter) != productPlArchitecture)
            {
                //Product is not for this platform
                return null;
            }

            var product = new Product(productInstallGuid, productGuid, pl)
            {
                DefinitionName = productDefName,
                VersionMajor = productVersionMajor,
                VersionMinor = productVersionMinor,
                VersionBuild = productVersionBuild
            };

            XmlNode nodeName = Validator.GetRequiredElement(nodeProduct, "name");
            product.SetProperty("Name", GetString(pl, nodeName));

            XmlNode nodeDescription = Validator.GetRequiredElement(nodeProduct, "description");
            product.SetProperty("Description", GetString(pl, nodeDescription));

            XmlNode nodeReleaseName = Validator.GetRequiredElement(nodeProduct, "ReleaseName");
            product.SetProperty("ReleaseName", GetString(pl, nodeReleaseName));

            // Must follow the Name property, because short names are generated from product.Name
            // when the attributes are absent.
            ReadProductAndReleaseShortNames((XmlElement)nodeProduct, product);

            // An extProductType attribute overrides the required productType attribute.
            // productType is read only when extProductType is absent.
            var extProductTypeNode = Validator.GetOptionalAttribute(nodeProduct, "extProductType");
            if (extProductTypeNode != null)
            {
                product.ProductType = Validator.GetInnerTextType<ProductType>(extProductTypeNode, false, default(ProductType));
            }
            else
            {
                product.ProductType = Validator.GetInnerTextType<ProductType>(Validator.GetRequiredAttribute(nodeProduct, "productType"), false, default(ProductType));
            }


            product.ReleaseType = Validator.GetInnerTextType<ReleaseType>(Validator.GetRequiredAttribute(nodeProduct, "releaseType"), false, ReleaseType.Major);
            product.ProcessorType = Validator.GetInnerTextType<ProcessorType>(Validator.GetRequiredAttribute(nodeProduct, "processorType"), false, ProcessorType.None);
            // For optional flags, the current property value is the default, so a missing
            // attribute leaves it unchanged.
            product.FIPSCompliant = Validator.GetInnerTextType<bool>(Validator.GetOptionalAttribute(nodeProduct, "fipsCompliant"), true, product.FIPSCompliant);
            product.IsolateInstall = Validator.GetInnerTextType<bool>(Validator.GetRequiredAttribute(nodeProduct, "isolated"), false, false);


            var postInstallUrlNode = Validator.GetOptionalAttribute(nodeProduct, "postInstallUrl");
            if (postInstallUrlNode != null)
            {
                product.PostInstallUrl = postInstallUrlNode.InnerText;
            }
            else
            {
                product.PostInstallUrl = string.Empty;
            }

            var hierarchyAllowModeNode = Validator.GetOptionalAttribute(nodeProduct, "HierarchyAllowMode");
            product.HierarchyAllowMode = hierarchyAllowModeNode == null ? HierarchyAllowMode.All :
                Validator.GetInnerTextType<HierarchyAllowMode>(hierarchyAllowModeNode, false, HierarchyAllowMode.All);


            product.CanRemove = Validator.GetInnerTextType<bool>(Validator.GetOptionalAttribute(nodeProduct, "removable"), true, product.CanRemove);
            product.SupressMigration = Validator.GetInnerTextType<bool>(Validator.GetOptionalAttribute(nodeProduct, "supressMigration"), true, product.SupressMigration);

            product.UpdateDate = GetUpdateDate(nodeProduct);
            // An absent releaseDate gives DateTime.MinValue, so for the PCA product the
            // release-date comparison in AdjustProducts then fails.
            product.ReleasedDate = GetReleaseDate(nodeProduct);

            product.PLArchitecture = productPlArchitecture;
            var skuNode = Validator.GetOptionalAttribute(nodeProduct, "sku");
            product.ProductSku = skuNode != null ? skuNode.InnerText : string.Empty;

            // Icon choice: the icon with the named ID if it is loaded, otherwise the default icon
            // if that exists, otherwise no icon. A product with no productIcon attribute goes
            // straight to the default icon.
            var productIconNode = Validator.GetOptionalAttribute(nodeProduct, "productIcon");
            Guid productIconGuid = new Guid();
            if (productIconNode != null)
            {
                productIconGuid = Validator.GetInnerTextType<Guid>(productIconNode, false, default(Guid));
                if (pl.ProductIcons.ContainsKey(productIconGuid))
                {
                    product.Icon = pl.ProductIcons[productIconGuid];
                }
                else if (pl.ProductIcons.ContainsKey(ProductIcon.DefaultId))
                {
                    product.Icon = pl.ProductIcons[ProductIcon.DefaultId];
                }
            }
            else if (pl.ProductIcons.ContainsKey(ProductIcon.DefaultId))
            {
                product.Icon = pl.ProductIcons[ProductIcon.DefaultId];
            }

            product.ProductGuid = productGuid;

            XmlNode nodeLicenses = Validator.GetOptionalElement(nodeProduct, "licenses");
            if (nodeLicenses != null)
            {
                foreach (XmlNode nodeLicense in Validator.GetOptionalElements(nodeLicenses, "license"))
                {
                    var license = new License(pl);
                    license.LicenseGuid = Validator.GetInnerTextType<Guid>(Validator.GetRequiredAttribute(nodeLicense, "licenseGuid"), false, default(Guid));
                    license.LicenseModel = Validator.GetInnerTextType<LicenseModelType>(Validator.GetRequiredAttribute(nodeLicense, "licenseModel"), false, LicenseModelType.Unlicensed);
                    product.Licenses.Add(license);
                }
            }

            product.Billboards.Clear();
            XmlNode nodeBillboards = Validator.GetOptionalElement(nodeProduct, "billboards");
            if (nodeBillboards != null)
            {
                product.BillboardDisplayInterval = Validator.GetInnerTextType<int>(Validator.GetRequiredAttribute(nodeBillboards, "displayInterval"), false, 0);
                // Convert.ToBoolean accepts only "true" or "false" in any case. Any other text
                // throws.
                product.BillboardLoop = Convert.ToBoolean(Validator.GetRequiredAttribute(nodeBillboards, "loop").InnerText);

                foreach (XmlNode nodeBillboard in Validator.GetOptionalElements(nodeBillboards, "billboard"))
                {
                    var billboard = new Billboard(Validator.GetRequiredAttribute(nodeBillboard, "definitionName").InnerText, pl);
                    billboard.DisplayOrder = Convert.ToInt32(Validator.GetRequiredAttribute(nodeBillboard, "displayOrder").InnerText);

                    XmlNode nodeHtml = Validator.GetRequiredElement(nodeBillboard, "html");
                    billboard.SetProperty("Html", GetString(pl, nodeHtml));

                    billboard.BackgroundImage = Validator.GetRequiredElement(nodeBillboard, "backgroundImage").InnerText;

                    product.Billboards.Add(billboard);
                }
            }

            product.ManagementFeatures.Clear();
            foreach (XmlNode nodeFeature in Validator.GetOptionalElements(nodeProduct, "features/feature"))
            {
                var feature = new ManagementFeature(pl);
                // Features share the product's icon, so this must run after the icon is resolved.
                feature.Icon = product.Icon;
                feature.DefinitionName = Validator.GetRequiredAttribute(nodeFeature, "definitionName").InnerText;
                feature.DefaultSetting = Validator.GetInnerTextType<FeatureDefaultSetting>(Validator.GetRequiredAttribute(nodeFeature, "defaultSetting"), false, FeatureDefaultSetting.EnableNoPrompt);
                feature.PolicyGuid = Validator.GetInnerTextType<Guid>(Validator.GetRequiredElement(nodeFeature, "policyGuid"), false, default(Guid));

                XmlNode nodeDisplayText = Validator.GetRequiredElement(nodeFeature, "displayText");
                feature.SetProperty("DisplayText", GetString(pl, nodeDisplayText));

                XmlNode nodeFeatureDescription = Validator.GetRequiredElement(nodeFeature, "description");
                feature.SetProperty("Description", GetString(pl, nodeFeatureDescription));

                product.ManagementFeatures.Add(feature);
            }

            product.ProductComponents.Clear();
            foreach (XmlNode componentNode in Validator.GetRequiredElements(nodeProduct, "productComponents/productComponent"))
            {
                ProductComponentType type = Validator.GetInnerTextType<ProductComponentType>(Validator.GetRequiredAttribute(componentNode, "type"), false, ProductComponentType.Package);
                string componentName = Validator.GetRequiredAttribute(componentNode, "componentName").InnerText;
                // The version attribute must have at least three dot-separated integers. "4.2.100"
                // gives major 4, minor 2 and build 100. Extra parts are ignored, and fewer parts
                // throw an index error.
                string[] version = Validator.GetRequiredAttribute(componentNode, "version").InnerText.Split('.');
                int major = Convert.ToInt32(version[0]);
                int minor = Convert.ToInt32(version[1]);
                int build = Convert.ToInt32(version[2]);
                var installOption = Validator.GetInnerTextType<ProductComponentInstallOption>(Validator.GetRequiredElement(componentNode, "installOption"), false, ProductComponentInstallOption.InstalledByDefault);

                Guid componentKey;
                // Package components are keyed by MSI package code, remapped through
                // MSIReplacements the same way as in GetPackageData, so the component keeps
                // matching the replaced package. Product components are keyed by install GUID.
                if (type == ProductComponentType.Package)
                {
                    Guid pkgCode = Validator.GetInnerTextType<Guid>(Validator.GetRequiredElement(componentNode, "msiPackageCode"), false, default(Guid));
                    var replacement = MSIReplacements.FirstOrDefault(m => m.OldMsiPackageCode == pkgCode);
                    componentKey = replacement != null ? replacement.NewMsiPackageCode : pkgCode;
                }
                else
                {
                    componentKey = Validator.GetInnerTextType<Guid>(Validator.GetRequiredElement(componentNode, "productInstallGuid"), false, default(Guid));
                }

                IProductComponentBase productComponent = type != ProductComponentType.Package ? (IProductComponentBase)new ProductComponentProduct(componentName, major, minor, build, componentKey, pl) : new ProductComponentPackage(componentName, major, minor, build, componentKey, pl);
                productComponent.InstallOption = installOption;

                product.ProductComponents.Add(productComponent);
            }

            product.Dependencies.Clear();
            foreach (XmlNode nodeDependency in Validator.GetOptionalElements(nodeProduct, "dependencies/dependency"))
            {
                var dependency = new Dependency(Validator.GetInnerTextType<Guid>(Validator.GetRequiredElement(nodeDependency, "productInstallGuid"), false, default(Guid)), pl)
                {
                    GroupId = Validator.GetInnerTextType<int>(Validator.GetRequiredAttribute(nodeDependency, "groupId"), false, 0),
                    InstallAfterDependent = Validator.GetInnerTextType<bool>(Validator.GetRequiredAttribute(nodeDependency, "InstallAfterDependent"), false, false),
                    RunConfiguration = Validator.GetInnerTextType<ProductConfigMode>(Validator.GetRequiredAttribute(nodeDependency, "RunConfiguration"), false, ProductConfigMode.OnDependentInstall)
                };
                product.Dependencies.Add(dependency);
            }

            product.Incompatibilities.Clear();
            foreach (XmlNode nodeIncompatibility in Validator.GetOptionalElements(nodeProduct, "incompatibilities/incompatibility"))
            {
                Guid incompatibleProductGuid = Validator.GetInnerTextType<Guid>(Validator.GetRequiredElement(nodeIncompatibility, "productInstallGuid"), false, default(Guid));
                // allVersions defaults to true when the attribute is absent.
                bool allVersions = Validator.GetInnerTextType<bool>(Validator.GetOptionalAttribute(nodeIncompatibility, "allVersions"), true, true);
                var incompatibility = new Incompatibility(incompatibleProductGuid, pl) { AllVersions = allVersions };
                product.Incompatibilities.Add(incompatibility);
            }

            product.Supersedes.Clear();
            foreach (XmlNode nodeSupersede in Validator.GetOptionalElements(nodeProduct, "supersedes/supersede"))
            {
                Guid supersededProductGuid = Validator.GetInnerTextType<Guid>(Validator.GetRequiredElement(nodeSupersede, "productInstallGuid"), false, default(Guid));
                var supersede = new Supersede(supersededProductGuid, pl);
                product.Supersedes.Add(supersede);
            }

            var nodesUpdates = Validator.GetOptionalElements(nodeProduct, "updates/update");

            product.Updates.Clear();
            foreach (XmlNode nodeUpdate in nodesUpdates)
            {
                Guid updateProductGuid = Validator.GetInnerTextType<Guid>(Validator.GetRequiredElement(nodeUpdate, "productInstallGuid"), false, default(Guid));
                var update = new Update(updateProductGuid, pl);
                update.UpdatePriority = Validator.GetInnerTextType<ProductUpdatePriority>(Validator.GetRequiredAttribute(nodeUpdate, "updatePriority"), false, ProductUpdatePriority.Recommended);
                product.Updates.Add(update);
            }

            product.Filters.Clear();
            var nodesFilters = Validator.GetOptionalElements(nodeProduct, "filters/filter");
            if (nodesFilters.Count > 0)
            {
                foreach (XmlNode nodeFilter in nodesFilters)
                {
                    string filterCategory = Validator.GetRequiredAttribute(nodeFilter, "filterCategory").InnerText;
                    string filterName = Validator.GetRequiredAttribute(nodeFilter, "subfilter").InnerText;
                    // Resolves against categories built in GetProductListingFilters, so a product
                    // can only name filters defined at listing level.
                    var filter = pl.Filters.GetFilter(filterCategory, filterName);
                    product.Filters.Add(filter);
                }
            }

            product.InformationLinks.Clear();
            foreach (XmlNode nodeInformationLink in Validator.GetOptionalElements(nodeProduct, "links/link"))
            {
                var informationLink = new InformationLink(pl);
                informationLink.Url = Validator.GetRequiredElement(nodeInformationLink, "url").InnerText;

                XmlNode nodeLinkText = Validator.GetRequiredElement(nodeInformationLink, "linkText");
                informationLink.SetProperty("LinkText", GetString(pl, nodeLinkText));

                product.InformationLinks.Add(informationLink);
            }

            var irChecks = Validator.GetOptionalElements(nodeProduct, "installReadinessChecks/installReadinessCheck");
            var encreyptedIrChecks = Validator.GetOptionalElements(nodeProduct, "encryptedInstallReadinessChecks/encryptedInstallReadinessCheck");

            product.InstallReadinessChecks.Clear();
            foreach (XmlNode nodeInstallReadinessCheck in irChecks)
            {
                string irCheckName = Validator.GetRequiredAttribute(nodeInstallReadinessCheck, "definitionName").InnerText;
                // Both plain and encrypted references resolve in the same listing-level
                // collection. A name the listing does not define makes the indexer throw.
                var irCheck = pl.InstallReadinessChecks[irCheckName];
                product.InstallReadinessChecks.Add(irCheck);
            }

            foreach (XmlNode nodeInstallReadinessCheck in encreyptedIrChecks)
            {
                string irCheckName = Validator.GetRequiredAttribute(nodeInstallReadinessCheck, "definitionName").InnerText;
                var irCheck = pl.InstallReadinessChecks[irCheckName];
                product.InstallReadinessChecks.Add(irCheck);
            }

            var nodeBaseEula = Validator.GetRequiredElement(nodeProduct, "productEula/baseEula");
            string eulaDefinitionName = Validator.GetRequiredAttribute(nodeBaseEula, "definitionName").InnerText;
            // The base EULA must be defined in baseEulas, or the dictionary lookup throws.
            BaseEula baseEula = pl.BaseEulas[eulaDefinitionName];
            product.Eula.BaseEula = baseEula;

            XmlNode nodeAddendumText = Validator.GetRequiredElement(nodeProduct, "productEula/addendumText");
            product.Eula.SetProperty("AddendumText", GetString(pl, nodeAddendumText));

            

            return product;
        }

        /// <summary>
        /// Returns DateTime.MinValue when the lookup gives no attribute. Otherwise it returns the
        /// value parsed by Utils.GetDateTime.
        /// </summary>
        private DateTime GetUpdateDate(XmlNode node)
        {
            var updateDate = DateTime.MinValue;
            XmlNode nodeUpdateDate = Validator.GetRequiredAttribute(node, "updateDate");
            if (nodeUpdateDate != null)
            {
                updateDate = Utils.GetDateTime(nodeUpdateDate.InnerText);
            }
            return updateDate;
        }

        /// <summary>
        /// Optional createdDate. When it is absent, the result is DateTime.MinValue.
        /// </summary>
        private DateTime GetCreatedDate(XmlNode node)
        {
            var createdDate = DateTime.MinValue;
            var nodeCreatedDate = Validator.GetOptionalAttribute(node, "createdDate");
            if (nodeCreatedDate != null)
            {
                createdDate = Utils.GetDateTime(nodeCreatedDate.InnerText);
            }
            return createdDate;
        }

        /// <summary>
        /// Optional releaseDate. When it is absent, the result is DateTime.MinValue.
        /// </summary>
        private DateTime GetReleaseDate(XmlNode node)
        {
            var releaseDate = DateTime.MinValue;
            var nodeReleaseDate = Validator.GetOptionalAttribute(node, "releaseDate");
            if (nodeReleaseDate != null)
            {
                releaseDate = Utils.GetDateTime(nodeReleaseDate.InnerText);
            }

            return releaseDate;
        }

        /// <summary>
        /// Resolves a node's stringId to a LocalizedString. A known ID returns the shared entry and
        /// marks it Used, which keeps it through CleanupStrings.
        /// </summary>
        private LocalizedString GetString(ProductListing pl, XmlNode node)
        {
            string id = string.Empty;

            try
            {
                id = Validator.GetRequiredAttribute(node, "stringId").InnerText;
                Guid stringId = new Guid(Validator.GetRequiredAttribute(node, "stringId").InnerText);

                if (pl.Strings.ContainsKey(stringId))
                {
                    var result = pl.Strings[stringId];
                    result.Used = true;
                    return result;
                }

                // For backward compatibility. If stringId is not found in the strings node, assume that this is the actual text.
                string value = node.InnerText;

                if (LogMissingStrings)
                {
                    LogActivity.ReportWarning(
                        string.Format("stringId [{0}, \"{1}\"] was not found...adding string into strings list",
                                                stringId.ToString("B"), value));
                }

                return new LocalizedString(value, pl, stringId) { Used = true };
            }
            catch (Exception e)
            {
                LogActivity.ReportWarning(string.Format("stringId {0} is not a valid Guid. Exception message:{1}", id, e.Message));
                return LocalizedString.Empty(pl);
            }

        }






        /// <summary>
        /// Reads productShortName and releaseShortName from the product element's attributes. When
        /// either attribute is absent, it generates that name from product.Name and the version
        /// fields. Both generated names are capped at 50 characters.
        /// </summary>
        internal static void ReadProductAndReleaseShortNames(XmlElement productElement, Product product)
        {
            if (productElement == null)
            {
                throw new ArgumentNullException("productElement");
            }

            if (product == null)
            {
                throw new ArgumentNullException("product");
            }

            // The regex match is shared between both names, so the regex runs at most once.
            Match productInfoMatch = null;

            #region Generate or read product short name

            if (!productElement.HasAttribute("productShortName"))
            {
                // Product's short name is not defined => generate it
                productInfoMatch = _productInfoRegex.Match(product.Name.Trim());

                Group productNameGroup = productInfoMatch.Groups["productName"];
                // Example: "My-Product X SP1" gives productName "My-Product X", which becomes
                // "MyProductX" after spaces and hyphens are removed. Without a match, the full
                // untrimmed name is used.
                var productShortName = new StringBuilder(productNameGroup.Success ? productNameGroup.Value.Trim() : product.Name);

                productShortName.Replace(" ", string.Empty);
                productShortName.Replace("-", string.Empty);

                if (productShortName.Length > 50) productShortName.Length = 50;
                product.ProductShortName = productShortName.ToString();
            }
            else
            {
                product.ProductShortName = productElement.GetAttribute("productShortName");
            }

            #endregion

            #region Generate or read release short name

            if (!productElement.HasAttribute("releaseShortName"))
            {
                // Release's short name is not defined => generate it

                if (productInfoMatch == null) productInfoMatch = _productInfoRegex.Match(product.Name.Trim());

                Group spGroup = productInfoMatch.Groups["servicePack"];
                Group mrGroup = productInfoMatch.Groups["maintenanceRelease"];
                Group hotfixGroup = productInfoMatch.Groups["hotfix"];


                // Example: version 5.1.200 with name "Tool SP2 HF3" gives "5_1_200_SP2_HF3". A
                // name without SPnn gives just "5_1_200", because every group value is then empty.
                var releaseShortName = new StringBuilder();
                releaseShortName.Append(product.VersionMajor);
                releaseShortName.Append('_');
                releaseShortName.Append(product.VersionMinor);
                releaseShortName.Append('_');
                releaseShortName.Append(product.VersionBuild);

                string servicePack = spGroup.Value.Trim();
                if (servicePack != string.Empty)
                {
                    releaseShortName.Append('_');
                    releaseShortName.Append(servicePack.ToUpper());
                }

                string maintenanceRelease = mrGroup.Value.Trim();
                if (maintenanceRelease != string.Empty)
                {
                    releaseShortName.Append('_');
                    releaseShortName.Append(maintenanceRelease.ToUpper());
                }

                string hotfix = hotfixGroup.Value.Trim();
                if (hotfix != string.Empty)
                {
                    releaseShortName.Append('_');
                    releaseShortName.Append(hotfix.ToUpper());
                }

                if (releaseShortName.Length > 50) releaseShortName.Length = 50;
                product.ReleaseShortName = releaseShortName.ToString();
            }
            else
            {
                product.ReleaseShortName = productElement.GetAttribute("releaseShortName");
            }

            #endregion
        }


        /// <summary>
        /// Copies each variables/variable name/value pair into the listing. It throws
        /// XmlValidationException when name or value is absent, when the name is empty, or when a
        /// name repeats. Empty values are allowed.
        /// </summary>
        internal static void ReadVariables(XmlElement rootElement, PartialProductListing partialProductListing)
        {
            if (partialProductListing == null) throw new ArgumentNullException("partialProductListing");

            XmlNodeList varNodes = rootElement.SelectNodes("variables/variable");
            foreach (XmlElement varElement in varNodes)
            {
                if (!varElement.HasAttribute("name"))
                {
                    throw new XmlValidationException("'variable' element is missing 'name' attribute.");
                }

                if (!varElement.HasAttribute("value"))
                {
                    throw new XmlValidationException("'variable' element is missing 'value' attribute.");
                }

                string name = varElement.GetAttribute("name");
                if (name == string.Empty)
                {
                    throw new XmlValidationException("'variable' element has empty 'name' attribute.");
                }

                if (partialProductListing.Variables.ContainsKey(name))
                {
                    throw new XmlValidationException(string.Format("Product listing contains duplicate definitions for variable '{0}'.", name));
                }

                string value = varElement.GetAttribute("value");

                partialProductListing.Variables.Add(name, value);
            }
        }

        public static IEnumerable<Guid> ReadXmlFileForInstalledProduct(string file)
        {
            // The file is loaded when the method is called, but the GUIDs are parsed lazily. A
            // product element with no productInstallGuid attribute, or with text that is not a
            // GUID, throws only when the result is enumerated.
            return XDocument.Load(file).Root.Elements("product").Select(d => new Guid(d.Attribute("productInstallGuid").Value));
        }

        /// <summary>
        /// Reads every package element. The "Added" trace is written only when the package shares
        /// an architecture bit with the filter or has DownloadAlways set.
        /// </summary>
        private void GetProductListingPackages(ProductListing pl)
        {
            XmlNodeList nodesPackages = Validator.GetRequiredElements(_doc, "/ProductListing/packages/package", true);

            Log.WriteTrace(string.Format("Reading in {0} packages.", nodesPackages.Count));
            pl.Packages.Clear();
            foreach (XmlNode nodePackage in nodesPackages)
            {
                var start = DateTime.UtcNow;
                Package package = GetPackageData(pl, nodePackage);
                // The format string is built by concatenating the elapsed time, and {0} is then
                // filled with the package name.
                Log.WriteTrace(string.Format("Obtained package data for {0}. total=" + (DateTime.UtcNow - start), package.NameAndVersion));

                if (((package.PLArchitecture & _platformFilter) != 0) || package.DownloadAlways)
                {
                    Log.WriteTrace(string.Format("Added package data for {0}. total=" + (DateTime.UtcNow - start), package.NameAndVersion));
                }
            }

        }

        /// <summary>
        /// Parses one package element. When its package code matches an MSIReplacements entry, the
        /// new code, location and hash replace the document's values.
        /// </summary>
        private Package GetPackageData(ProductListing pl, XmlNode nodePackage)
        {
            var pkgCode = Validator.GetInnerTextType<Guid>(Validator.GetRequiredElement(nodePackage, "msiPackageCode"), false, default(Guid));
            // Only the first matching replacement is used.
            var replacement = MSIReplacements.FirstOrDefault(m => m.OldMsiPackageCode == pkgCode);
            if (replacement != null)
            {
                pkgCode = replacement.NewMsiPackageCode;
            }

            var package = new Package(Validator.GetRequiredAttribute(nodePackage, "definitionName").InnerText, Validator.GetInnerTextType<int>(Validator.GetRequiredAttribute(nodePackage, "majorVersion"), false, 0), Validator.GetInnerTextType<int>(Validator.GetRequiredAttribute(nodePackage, "minorVersion"), false, 0), Validator.GetInnerTextType<int>(Validator.GetRequiredAttribute(nodePackage, "buildVersion"), false, 0), pkgCode, pl);

            XmlNode nodeName = Validator.GetRequiredElement(nodePackage, "name");
            package.SetProperty("Name", GetString(pl, nodeName));

            XmlNode nodeDescription = Validator.GetRequiredElement(nodePackage, "description");
            package.SetProperty("Description", GetString(pl, nodeDescription));

            XmlNode nodeProductGuid = Validator.GetOptionalElement(nodePackage, "productGuid");
            if (nodeProductGuid != null)
            {
                var pr = Validator.GetInnerTextType<Guid>(nodeProductGuid, false, default(Guid));
                package.ProductGuid = pr;
            }

            package.UpgradeCode = Validator.GetInnerTextType<Guid>(Validator.GetRequiredElement(nodePackage, "msiUpgradeCode"), false, default(Guid));
            package.ProductCode = Validator.GetInnerTextType<Guid>(Validator.GetRequiredElement(nodePackage, "msiProductCode"), false, default(Guid));

            package.DoNotExecute = Validator.GetInnerTextType<bool>(Validator.GetRequiredAttribute(nodePackage, "doNotExecute"), false, false);
            package.RequireLicense = Validator.GetInnerTextType<bool>(Validator.GetRequiredAttribute(nodePackage, "requireLicense"), false, false);

            package.UpdateDate = GetUpdateDate(nodePackage);
            package.CreatedDate = GetCreatedDate(nodePackage);

            // A replaced package gets a single repository at the replacement location, and the
            // repositories listed in the XML are ignored.
            if (replacement != null)
            {
                var repository = new Repository(package, pl)
                {
                    RepositoryPath = replacement.NewMsiLocation,
                };
                package.AvailableRepositories.Add(repository);
            }
            else
            {
                var repositories = nodePackage.SelectNodes("repositories/repository");
                foreach (XmlNode nodeRepository in repositories)
                {
                    var repository = new Repository(package, pl)
                    {
                        AuthenticateRepository = Validator.GetInnerTextType<bool>(Validator.GetRequiredAttribute(nodeRepository, "authenticate"), false, false),
                        RepositoryPath = nodeRepository.InnerText
                    };
                    package.AvailableRepositories.Add(repository);
                }

            }
            
            package.FileName = Validator.GetRequiredElement(nodePackage, "fileName").InnerText.ToLower();
            package.FileSize = Convert.ToUInt64(Validator.GetRequiredElement(nodePackage, "fileSize").InnerText);
            package.FileHash = replacement != null ? replacement.NewMsiHash : Validator.GetRequiredElement(nodePackage, "fileHash").InnerText;

            var installCmd = Validator.GetOptionalElement(nodePackage, "installCommand");
            if (installCmd != null)
            {
                package.InstallCommand = installCmd.InnerText;
            }

            var upgradeCmd = Validator.GetOptionalElement(nodePackage, "upgradeCommand");
            if (upgradeCmd != null)
            {
                package.UpgradeCommand = upgradeCmd.InnerText;
            }

            var uninstallCmd = Validator.GetOptionalElement(nodePackage, "uninstallCommand");
            if (uninstallCmd != null)
            {
                package.UninstallCommand = uninstallCmd.InnerText;
            }

            var repairCmd = Validator.GetOptionalElement(nodePackage, "repairCommand");
            if (repairCmd != null)
            {
                package.RepairCommand = repairCmd.InnerText;
            }

            var architectureNode = Validator.GetOptionalAttribute(nodePackage, "architecture");
            if (architectureNode != null)
            {
                package.Architecture = Validator.GetInnerTextType<ProcessorType>(architectureNode, false, ProcessorType.None);
            }

            var plArchitectureNode = Validator.GetOptionalAttribute(nodePackage, "plArchitecture");
            if (plArchitectureNode != null)
            {
                package.PLArchitecture = Validator.GetInnerTextType<ProcessorType>(plArchitectureNode, false, ProcessorType.None);
            }

            // The optional lookup only checks that the attribute is present. The value is then
            // read through the required accessor.
            var downloadAlwaysNode = Validator.GetOptionalAttribute(nodePackage, "downloadAlways");
            if (downloadAlwaysNode != null)
            {
                package.DownloadAlways = Validator.GetInnerTextType<bool>(Validator.GetRequiredAttribute(nodePackage, "downloadAlways"), false, false);
            }

            return package;
        }

        /// <summary>
        /// Maps an old MSI package code to a new code, file location and hash. Package and
        /// component parsing both consult these entries.
        /// </summary>
        public class MSIReplacement
        {
            public Guid OldMsiPackageCode { get; set; }
            public Guid NewMsiPackageCode { get; set; }
            public string NewMsiHash { get; set; }
            public string NewMsiLocation { get; set; }
        }
        /// <summary>
        /// Static and shared by all readers. Entries must be added before Read runs to affect
        /// parsing.
        /// </summary>
        public static ICollection<MSIReplacement> MSIReplacements = new List<MSIReplacement>();
    }
}
