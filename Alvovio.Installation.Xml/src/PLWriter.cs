/*
 * Serializes an in-memory product listing into an XML file with a forward-only XmlTextWriter, plus
 * a few helpers that set the same attributes and elements on an existing XmlDocument. Write opens
 * the file, writes the root element and its listing-level sections in a fixed order, and hands
 * each product, package, filter category, readiness check, EULA, icon and string to a static
 * helper that writes one element subtree. Each helper assumes the writer is positioned inside the
 * right container element and leaves it there again, so the order of calls decides the document's
 * shape. Encrypted readiness checks have their source encrypted while the file is being written,
 * and an encryption failure is rethrown and stops the write.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml;

namespace Alvovio.Installation.Xml
{
    /// <summary>
    /// Holds the listing to serialize and the target path. Only Write and GetNode use instance
    /// state; every other writer method is static and receives what it needs as arguments.
    /// </summary>
    public class PLWriter
    {
        // -----------------------------------------------------------------------------------------------------------------
        // INSTANCE VARIABLES
        // -----------------------------------------------------------------------------------------------------------------
        private XmlDocument _doc;
        /// <summary>
        /// Source of every value Write emits; it must be non-null before Write is called, because
        /// it is dereferenced without a check.
        /// </summary>
        private ProductListing _pl;
        /// <summary>
        /// Path handed to XmlTextWriter, which creates the file or overwrites an existing one when
        /// Write runs.
        /// </summary>
        private string _fileName;

        /// <summary>
        /// Only stores the arguments: nothing is validated or opened here, so a bad path or a null
        /// listing surfaces first in Write.
        /// </summary>
        public PLWriter(ProductListing pl, string fileName, XmlDocument doc = null)
        {
            _doc = doc;
            _pl = pl;
            _fileName = fileName;
        }

        public XmlNode GetNode(XmlNode parent, string nodeName, string path)
        {
            // The path is appended to nodeName as raw XPath text, so it must continue the
            // expression (a predicate or a further step) for the selection to be valid.
            XmlNode node = parent.SelectSingleNode(nodeName + path);
            if (node == null)
            {
                // An XmlDocument has a null OwnerDocument, so when parent is the document itself,
                // nothing is created and null is returned.
                if (parent.OwnerDocument != null)
                {
                    // The new element is named by nodeName only; any condition encoded in path is
                    // not applied to it, so a later lookup with the same path may still not find
                    // it.
                    return parent.AppendChild(parent.OwnerDocument.CreateElement(nodeName));
                }
            }
            return node;
        }

        /// <summary>
        /// Write updated XML to be written back to file
        /// </summary>
        internal void Write()
        {
            // A trace entry is written before the file is opened, so a failure while opening still
            // follows a "started" entry.
            Log.WriteTrace("Write WriteProductListing started");

            // If any later step throws (for example an encryption failure), the using block
            // disposes the writer and the exception propagates, leaving the file with only the
            // output written so far.
            using (XmlTextWriter writer = new XmlTextWriter(_fileName, Encoding.UTF8))
            {
                writer.Formatting = Formatting.Indented;
                writer.WriteStartDocument();

                // The root element name depends on LanguagePL; the version and definitionName
                // attributes are written the same way for both root names.
                writer.WriteStartElement(_pl.LanguagePL ? "ProductListingLanguage" : "ProductListing");
                writer.WriteAttributeString("definitionName", _pl.DefinitionName);
                writer.WriteAttributeString("majorVersion", _pl.VersionMajor.ToString());
                writer.WriteAttributeString("minorVersion", _pl.VersionMinor.ToString());
                writer.WriteAttributeString("buildVersion", _pl.VersionBuild.ToString());
                if (_pl.LanguagePL)
                {
                    // A language listing with a null or empty Language gets "en" here; ordinary
                    // listings never receive a language attribute.
                    writer.WriteAttributeString("language", string.IsNullOrEmpty(_pl.Language) ? "en" : _pl.Language);
                }

                // The name and description elements carry the GUID of their localized string in a
                // stringId attribute and the current text as element content. GetProperty must
                // return a non-null property for both keys, because StringId is read without a
                // check.
                writer.WriteStartElement("name");
                writer.WriteStartAttribute("stringId");
                writer.WriteString(Utils.FormatGuid(_pl.GetProperty("Name").StringId));
                writer.WriteEndAttribute();
                writer.WriteString(_pl.Name);
                writer.WriteEndElement();

                writer.WriteStartElement("description");
                writer.WriteStartAttribute("stringId");
                writer.WriteString(Utils.FormatGuid(_pl.GetProperty("Description").StringId));
                writer.WriteEndAttribute();
                writer.WriteString(_pl.Description);
                writer.WriteEndElement();

                //write variables
                writer.WriteStartElement("variables");
                // Variables keep the enumeration order of the collection and are not sorted,
                // unlike the sections below.
                foreach (var variable in _pl.Variables)
                {
                    writer.WriteStartElement("variable");
                    writer.WriteAttributeString("name", variable.Key);
                    writer.WriteAttributeString("value", variable.Value);
                    writer.WriteEndElement();
                }
                writer.WriteEndElement();

                //write products
                writer.WriteStartElement("products");
                // Products, packages, filter categories, filters, readiness checks and EULAs are
                // sorted by DefinitionName with the default string comparer, so reordering the
                // source collections does not change the file.
                foreach (Product product in _pl.Products.Values.OrderBy(p => p.DefinitionName))
                {
                    WriteProduct(writer, product, ExportType.ProductListing);
                }
                writer.WriteEndElement();

                //write packages
                writer.WriteStartElement("packages");
                foreach (Package package in _pl.Packages.Values.OrderBy(p => p.DefinitionName))
                {
                    WritePackage(writer, package);
                }
                writer.WriteEndElement();

               
                //write filters
                writer.WriteStartElement("productFilters");
                foreach (FilterCategory category in _pl.Filters.FilterCategories.Values.OrderBy(f => f.DefinitionName))
                {
                    // WriteFilterCategory writes an attribute onto this productFilter element, so
                    // it must run before any child is written into it; the subfilters follow
                    // inside the same element.
                    writer.WriteStartElement("productFilter");
                    WriteFilterCategory(writer, category);

                    // Subfilters are looked up by the category's DefinitionName and sorted on
                    // their own, so each productFilter lists only the filters belonging to its
                    // category.
                    foreach (var filter in _pl.Filters.GetFilters(category.DefinitionName).OrderBy(f => f.DefinitionName))
                    {
                        WriteFilter(writer, filter);
                    }
                    writer.WriteEndElement();
                    
                }
                writer.WriteEndElement();

               
                //write install readiness checks
                writer.WriteStartElement("productInstallReadinessChecks");
                // The same collection is walked twice: this pass writes the unencrypted checks,
                // and the next pass writes only the encrypted ones into a separate container. Each
                // check lands in exactly one of the two sections.
                foreach (InstallReadinessCheck check in _pl.InstallReadinessChecks.Values.OrderBy(i => i.DefinitionName))
                {
                    if (!check.Encrypted)
                    {
                        WriteIRC(writer, check);
                    }
                }
                writer.WriteEndElement();

                //write encrypted install readiness checks
                writer.WriteStartElement("encryptedProductInstallReadinessChecks");
                foreach (InstallReadinessCheck check in _pl.InstallReadinessChecks.Values.OrderBy(e=>e.DefinitionName))
                {
                    if (check.Encrypted)
                    {
                        // The check's source is encrypted here during serialization; an exception
                        // from EncryptIrcSource is logged there and rethrown, which stops the
                        // whole Write.
                        WriteEIRC(writer, check);
                    }
                }
                writer.WriteEndElement();

               
                //write base eulas
                writer.WriteStartElement("baseEulas");
                foreach (BaseEula eula in _pl.BaseEulas.Values.OrderBy(e => e.DefinitionName))
                {
                    WriteBaseEulas(writer, eula);
                }
                writer.WriteEndElement();

               
                //write product icons
                writer.WriteStartElement("productIcons");
                // Icons are ordered by Id and strings by StringId, because neither has a
                // DefinitionName.
                foreach (ProductIcon icon in _pl.ProductIcons.Values.OrderBy(i => i.Id))
                {
                    WriteProductIcons(writer, icon);
                }
                writer.WriteEndElement();

               
                //write localized strings
                writer.WriteStartElement("strings");
                foreach (LocalizedString localizedString in _pl.Strings.Values.OrderBy(s => s.StringId))
                {
                    WriteStrings(writer, localizedString);
                }
                writer.WriteEndElement();

                // Closes whichever root element was opened at the top; the using block then
                // flushes and closes the file.
                writer.WriteEndElement(); //ProductListing
            }
            // Runs only when every section was written without an exception.
            Log.WriteTrace("WriteProductListing completed");
        }

        /// <summary>
        /// Write XML for an individual product
        /// </summary>
        private static void WriteProduct(XmlWriter writer, Product product, ExportType exportType)
        {
            // Every product-level helper repeats these null checks, so any of them can also be
            // called on its own with an open writer.
            if (writer == null)
            {
                throw new ArgumentNullException("writer");
            }
            if (product == null)
            {
                throw new ArgumentNullException("product");
            }


            writer.WriteStartElement("product");
            writer.WriteAttributeString("definitionName", product.DefinitionName);
            writer.WriteAttributeString("majorVersion", product.VersionMajor.ToString());
            writer.WriteAttributeString("minorVersion", product.VersionMinor.ToString());
            writer.WriteAttributeString("buildVersion", product.VersionBuild.ToString());

            // The short names are optional and are left out entirely when empty, rather than
            // written as empty attributes.
            if (!string.IsNullOrEmpty(product.ProductShortName))
            {
                writer.WriteAttributeString("productShortName", product.ProductShortName);
            }
            if (!string.IsNullOrEmpty(product.ReleaseShortName))
            {
                writer.WriteAttributeString("releaseShortName", product.ReleaseShortName);
            }
            // LanguagePack and DocumentationPack are written with productType "Solution", and the
            // real type goes into extProductType. For a LanguagePack this gives
            // productType="Solution" and extProductType="LanguagePack"; every other type writes
            // only productType.
            if (product.ProductType == ProductType.LanguagePack ||
                product.ProductType == ProductType.DocumentationPack)
            {
                writer.WriteAttributeString("productType", ProductType.Solution.ToString());//for backward compatibility
                writer.WriteAttributeString("extProductType", product.ProductType.ToString());
            }
            else
            {
                writer.WriteAttributeString("productType", product.ProductType.ToString());
            }
            writer.WriteAttributeString("releaseType", product.ReleaseType.ToString());
            // fipsCompliant appears only when true, with the bool's default text "True"; a missing
            // attribute stands for false.
            if (product.FIPSCompliant)
            {
                writer.WriteAttributeString("fipsCompliant", product.FIPSCompliant.ToString());
            }
            writer.WriteAttributeString("processorType", product.ProcessorType.ToString());
            // Boolean attributes are formatted in two ways: isolated, sku and postInstallUrl are
            // lowercased, while removable, supressMigration and fipsCompliant keep .NET's
            // "True"/"False" casing.
            writer.WriteAttributeString("isolated", product.IsolateInstall.ToString().ToLower());
            if (!string.IsNullOrEmpty(product.ProductSku))
            {
                writer.WriteAttributeString("sku", product.ProductSku.ToString().ToLower());
            }

            writer.WriteAttributeString("postInstallUrl", product.PostInstallUrl.ToString().ToLower());
            writer.WriteAttributeString("HierarchyAllowMode", product.HierarchyAllowMode.ToString());
            writer.WriteAttributeString("removable", product.CanRemove.ToString());
            writer.WriteAttributeString("supressMigration", product.SupressMigration.ToString());
            // Dates are written as DateTime.Ticks, e.g. a value of 1 January 2020 00:00 is written
            // as 637134336000000000, so a reader must rebuild them with new DateTime(ticks).
            writer.WriteAttributeString("updateDate", product.UpdateDate.Ticks.ToString());
            writer.WriteAttributeString("releaseDate", product.ReleasedDate.Ticks.ToString());
            writer.WriteAttributeString("plArchitecture", product.PLArchitecture.ToString());
            // The icon is referenced only by its formatted Id; its image data is written once in
            // the listing-level productIcons section.
            if (product.Icon != null)
            {
                writer.WriteAttributeString("productIcon", Utils.FormatGuid(product.Icon.Id));
            }

            writer.WriteStartElement("name");
            writer.WriteStartAttribute("stringId");
            writer.WriteString(Utils.FormatGuid(product.GetProperty("Name").StringId));
            writer.WriteEndAttribute();
            writer.WriteString(product.Name);
            writer.WriteEndElement();

            writer.WriteStartElement("description");
            writer.WriteStartAttribute("stringId");
            writer.WriteString(Utils.FormatGuid(product.GetProperty("Description").StringId));
            writer.WriteEndAttribute();
            writer.WriteString(product.Description);
            writer.WriteEndElement();

            // ReleaseName is always written as an element, but it stays empty when the product has
            // no ReleaseName property or that property's StringId is Guid.Empty.
            writer.WriteStartElement("ReleaseName");
            LocalizedString localizedString = null;
           
            // Any exception from GetProperty("ReleaseName") is swallowed, so a product without
            // that property leaves localizedString null and gets an empty ReleaseName element.
            try
            {
                localizedString = product.GetProperty("ReleaseName");
                
            }
            catch (Exception)
            {
               
            }

            // After a successful first lookup, the property is fetched again for both the
            // Guid.Empty test and the stringId value.
            if ((localizedString != null) && product.GetProperty("ReleaseName").StringId != Guid.Empty)
            {
                writer.WriteStartAttribute("stringId");
                writer.WriteString(Utils.FormatGuid(product.GetProperty("ReleaseName").StringId));
                writer.WriteEndAttribute();
                if (!string.IsNullOrEmpty(product.ReleaseName))
                {
                    // Text is written only when non-empty, so the stringId attribute can appear on
                    // an element with no content.
                    writer.WriteString(product.ReleaseName);
                }
            }
            
            writer.WriteEndElement();

            writer.WriteStartElement("productInstallGuid");
            writer.WriteString(Utils.FormatGuid(product.ProductInstallGuid));
            writer.WriteEndElement();

            writer.WriteStartElement("productGuid");
            writer.WriteString(Utils.FormatGuid(product.ProductGuid));
            writer.WriteEndElement();

            // The order of these child sections is fixed by these calls, and a reader that depends
            // on element order will see it change if they are reordered.
            WriteProductLicenses(writer, product);
            WriteProductEula(writer, product);
            WriteProductComponents(writer, product);
            WriteProductDependencies(writer, product);
            // For a ProductListing export, incompatibilities follow dependencies and features are
            // written; for a Product export, features are skipped and incompatibilities move to
            // after links. Any other ExportType value writes neither section.
            if (exportType == ExportType.ProductListing)
            {
                WriteProductIncompatibilities(writer, product);
            }
            WriteProductSupersedes(writer, product);
            WriteProductUpdates(writer, product);
            WriteProductFilters(writer, product);
            WriteProductLinks(writer, product);
            if (exportType == ExportType.ProductListing)
            {
                WriteProductFeatures(writer, product);
            }
            if (exportType == ExportType.Product)
            {
                WriteProductIncompatibilities(writer, product);
            }
            WriteProductBillBoards(writer, product);
            // The export type is passed on so that encrypted check references are written only for
            // listing exports.
            WriteInstallationPrerequisites(writer, product, exportType);

            writer.WriteEndElement(); //product
        }

        private static void WriteProductLicenses(XmlWriter writer, Product product)
        {
            if (writer == null)
            {
                throw new ArgumentNullException("writer");
            }
            if (product == null)
            {
                throw new ArgumentNullException("product");
            }

            // Each license becomes an empty element whose data sits in two attributes; the GUID
            // uses Guid.ToString, not Utils.FormatGuid.
            writer.WriteStartElement("licenses");
            foreach (License license in product.Licenses)
            {
                writer.WriteStartElement("license");
                writer.WriteAttributeString("licenseModel", license.LicenseModel.ToString());
                writer.WriteAttributeString("licenseGuid", license.LicenseGuid.ToString());
                writer.WriteEndElement();
            }
            writer.WriteEndElement(); //licenses
        }

        private static void WriteProductEula(XmlWriter writer, Product product)
        {
            if (writer == null)
            {
                throw new ArgumentNullException("writer");
            }
            if (product == null)
            {
                throw new ArgumentNullException("product");
            }

            // Assumes product.Eula and its BaseEula are non-null; the EULA is referenced by name
            // only, and its full text is written in the listing's baseEulas section.
            writer.WriteStartElement("productEula");

            writer.WriteStartElement("baseEula");
            writer.WriteAttributeString("definitionName", product.Eula.BaseEula.DefinitionName);
            writer.WriteEndElement();

            writer.WriteStartElement("addendumText");
            writer.WriteAttributeString("stringId", Utils.FormatGuid(product.Eula.GetProperty("AddendumText").StringId));
            // The addendum text goes into CDATA, so markup in it is kept unescaped; XmlTextWriter
            // rejects CDATA text that contains "]]>".
            writer.WriteCData(product.Eula.AddendumText);
            writer.WriteEndElement();

            writer.WriteEndElement();
        }

        private static void WriteProductComponents(XmlWriter writer, Product product)
        {
            if (writer == null)
            {
                throw new ArgumentNullException("writer");
            }
            if (product == null)
            {
                throw new ArgumentNullException("product");
            }

            writer.WriteStartElement("productComponents");

            // A null ProductComponents collection yields an empty productComponents element
            // instead of an exception.
            if (product.ProductComponents != null)
            {
                foreach (IProductComponentBase component in product.ProductComponents)
                {

                    writer.WriteStartElement("productComponent");
                    writer.WriteAttributeString("componentName", component.DefinitionName);
                    writer.WriteAttributeString("version", component.Version);
                    writer.WriteAttributeString("type", component.Type.ToString());

                    writer.WriteStartElement("installOption");
                    writer.WriteString(component.InstallOption.ToString());
                    writer.WriteEndElement();

                    // The component GUID goes into productInstallGuid for product components and
                    // into msiPackageCode for every other component type.
                    if (component.Type == ProductComponentType.Product)
                    {
                        writer.WriteStartElement("productInstallGuid");
                        writer.WriteString(Utils.FormatGuid(component.ComponentGuid));
                        writer.WriteEndElement();
                    }
                    else //package
                    {
                        writer.WriteStartElement("msiPackageCode");
                        writer.WriteString(Utils.FormatGuid(component.ComponentGuid));
                        writer.WriteEndElement();
                    }

                    writer.WriteEndElement(); //productComponent
                }
            }

            writer.WriteEndElement(); //productComponents
        }

        private static void WriteProductDependencies(XmlWriter writer, Product product)
        {
            if (writer == null)
            {
                throw new ArgumentNullException("writer");
            }
            if (product == null)
            {
                throw new ArgumentNullException("product");
            }

            writer.WriteStartElement("dependencies");

            // The explanatory XML comment and all dependency elements are emitted only when
            // Dependencies or any dependency group has at least one entry.
            if (product.Dependencies.Count > 0 || product.DependenciesGroups.Any(dg => dg.Value.Any()))
            {
                writer.WriteComment(
                    "Multiple dependencies with the same dependencyGroupID represent an 'or' relationship meaning only one of them has to be satisfied");

                // The plain Dependencies come first, followed by grouped entries not already in
                // Dependencies (compared with Contains). With Dependencies [A] and groups {1: [A,
                // B]}, the output is A then B; an entry listed under two groups and absent from
                // Dependencies is written twice.
                IEnumerable<Dependency> mixedList = product.Dependencies.Concat(
                    product.DependenciesGroups.SelectMany(
                        dg => dg.Value.Where(
                            ddg => !product.Dependencies.Contains(ddg))));

                foreach (Dependency dependency in mixedList)
                {
                    writer.WriteStartElement("dependency");
                    writer.WriteAttributeString("productName", dependency.ProductName);
                    writer.WriteAttributeString("version", dependency.Version);
                    writer.WriteAttributeString("groupId", dependency.GroupId.ToString());
                    writer.WriteAttributeString("InstallAfterDependent", dependency.InstallAfterDependent.ToString());
                    writer.WriteAttributeString("RunConfiguration", dependency.RunConfiguration.ToString());
                    writer.WriteStartElement("productInstallGuid");
                    writer.WriteString(Utils.FormatGuid(dependency.ProductInstallGuid));
                    writer.WriteEndElement();

                    writer.WriteEndElement(); //dependency
                }
            }

            writer.WriteEndElement(); //dependencies
        }

        private static void WriteProductIncompatibilities(XmlWriter writer, Product product)
        {
            if (writer == null)
            {
                throw new ArgumentNullException("writer");
            }
            if (product == null)
            {
                throw new ArgumentNullException("product");
            }

            writer.WriteStartElement("incompatibilities");

            // Only non-generated incompatibilities are written, so entries derived at load time
            // are not stored back into the file.
            foreach (Incompatibility incompat in product.GetIncompatibilitiesWithoutGenerated())
            {
                writer.WriteStartElement("incompatibility");
                writer.WriteAttributeString("productName", incompat.ProductName);
                writer.WriteAttributeString("version", incompat.Version);
                writer.WriteAttributeString("allVersions", incompat.AllVersions.ToString());

                writer.WriteStartElement("productInstallGuid");
                writer.WriteString(Utils.FormatGuid(incompat.ProductInstallGuid));
                writer.WriteEndElement();

                writer.WriteEndElement(); //incompatibility
            }

            writer.WriteEndElement(); //incompatibilities
        }

        private static void WriteProductSupersedes(XmlWriter writer, Product product)
        {
            if (writer == null)
            {
                throw new ArgumentNullException("writer");
            }
            if (product == null)
            {
                throw new ArgumentNullException("product");
            }

            writer.WriteStartElement("supersedes");

            // As with incompatibilities, generated supersedes are left out.
            foreach (Supersede supersede in product.GetSupersedesWithoutGenerated())
            {
                writer.WriteStartElement("supersede");
                writer.WriteAttributeString("productName", supersede.ProductName);
                writer.WriteAttributeString("version", supersede.Version);

                writer.WriteStartElement("productInstallGuid");
                writer.WriteString(Utils.FormatGuid(supersede.ProductInstallGuid));
                writer.WriteEndElement();

                writer.WriteEndElement(); //supersede
            }

            writer.WriteEndElement(); //supersedes
        }

        private static void WriteProductUpdates(XmlWriter writer, Product product)
        {
            if (writer == null)
            {
                throw new ArgumentNullException("writer");
            }
            if (product == null)
            {
                throw new ArgumentNullException("product");
            }

            writer.WriteStartElement("updates");

            // Updates is the only product collection here checked for null; the empty check only
            // skips a loop that would run zero times anyway.
            if (product.Updates != null && product.Updates.Count > 0)
            {
                foreach (Update update in product.Updates)
                {
                    writer.WriteStartElement("update");
                    writer.WriteAttributeString("productName", update.ProductName);
                    writer.WriteAttributeString("version", update.Version);
                    writer.WriteAttributeString("updatePriority", update.UpdatePriority.ToString());

                    writer.WriteStartElement("productInstallGuid");
                    writer.WriteString(Utils.FormatGuid(update.ProductInstallGuid));
                    writer.WriteEndElement();

                    writer.WriteEndElement(); //update
                }
            }

            writer.WriteEndElement(); //updates
        }

        private static void WriteProductFilters(XmlWriter writer, Product product)
        {
            if (writer == null)
            {
                throw new ArgumentNullException("writer");
            }
            if (product == null)
            {
                throw new ArgumentNullException("product");
            }

            writer.WriteStartElement("filters");

            foreach (Filter filter in product.Filters)
            {
                writer.WriteStartElement("filter");
                // A filter is referenced by its category name and its own definitionName, both of
                // which the listing-level productFilters section defines.
                writer.WriteAttributeString("filterCategory", filter.Category.DefinitionName);
                writer.WriteAttributeString("subfilter", filter.DefinitionName);
                writer.WriteEndElement(); //filter
            }

            writer.WriteEndElement(); //filters
        }

        private static void WriteProductLinks(XmlWriter writer, Product product)
        {
            if (writer == null)
            {
                throw new ArgumentNullException("writer");
            }
            if (product == null)
            {
                throw new ArgumentNullException("product");
            }

            writer.WriteStartElement("links");

            if (product.InformationLinks.Count > 0)
            {
                foreach (InformationLink link in product.InformationLinks)
                {
                    writer.WriteStartElement("link");

                    writer.WriteStartElement("url");
                    writer.WriteString(link.Url);
                    writer.WriteEndElement();

                    writer.WriteStartElement("linkText");
                    writer.WriteStartAttribute("stringId");
                    // The link text is localized through its stringId, while the url is written as
                    // plain text.
                    writer.WriteString(Utils.FormatGuid(link.GetProperty("LinkText").StringId));
                    writer.WriteEndAttribute();
                    writer.WriteString(link.LinkText);
                    writer.WriteEndElement();

                    writer.WriteEndElement(); //link
                }
            }

            writer.WriteEndElement(); //links
        }

        private static void WriteProductFeatures(XmlWriter writer, Product product)
        {
            if (writer == null)
            {
                throw new ArgumentNullException("writer");
            }
            if (product == null)
            {
                throw new ArgumentNullException("product");
            }

            writer.WriteStartElement("features");

            if (product.ManagementFeatures.Count > 0)
            {
                foreach (ManagementFeature feature in product.ManagementFeatures)
                {
                    writer.WriteStartElement("feature");
                    writer.WriteAttributeString("definitionName", feature.DefinitionName);
                    writer.WriteAttributeString("defaultSetting", feature.DefaultSetting.ToString());

                    writer.WriteStartElement("policyGuid");
                    writer.WriteString(Utils.FormatGuid(feature.PolicyGuid));
                    writer.WriteEndElement();

                    writer.WriteStartElement("displayText");
                    writer.WriteStartAttribute("stringId");
                    // The display text and description of each feature each carry their own
                    // stringId, following the same pattern as product name and description.
                    writer.WriteString(Utils.FormatGuid(feature.GetProperty("DisplayText").StringId));
                    writer.WriteEndAttribute();
                    writer.WriteString(feature.DisplayText);
                    writer.WriteEndElement();

                    writer.WriteStartElement("description");
                    writer.WriteStartAttribute("stringId");
                    writer.WriteString(Utils.FormatGuid(feature.GetProperty("Description").StringId));
                    writer.WriteEndAttribute();
                    writer.WriteString(feature.Description);
                    writer.WriteEndElement();

                    writer.WriteEndElement(); //feature
                }
            }

            writer.WriteEndElement(); //features
        }

        private static void WriteProductBillBoards(XmlWriter writer, Product product)
        {
            if (writer == null)
            {
                throw new ArgumentNullException("writer");
            }
            if (product == null)
            {
                throw new ArgumentNullException("product");
            }

            writer.WriteStartElement("billboards");

            // displayInterval keeps its default ToString formatting, while loop is lowercased.
            writer.WriteAttributeString("displayInterval", product.BillboardDisplayInterval.ToString());
            writer.WriteAttributeString("loop", product.BillboardLoop.ToString().ToLower());

            foreach (Billboard billboard in product.Billboards)
            {
                writer.WriteStartElement("billboard");
                writer.WriteAttributeString("definitionName", billboard.DefinitionName);
                writer.WriteAttributeString("displayOrder", billboard.DisplayOrder.ToString());

                writer.WriteStartElement("html");
                // The html element holds only the stringId of the billboard HTML; the content
                // itself lives in the strings section.
                writer.WriteAttributeString("stringId", Utils.FormatGuid(billboard.GetProperty("Html").StringId));
                writer.WriteEndElement();

                writer.WriteStartElement("backgroundImage");
                writer.WriteString(billboard.BackgroundImage);
                writer.WriteEndElement();

                writer.WriteEndElement(); //billboard
            }

            writer.WriteEndElement(); //billboards
        }

        private static void WriteInstallationPrerequisites(XmlWriter writer, Product product, ExportType exportType)
        {
            if (writer == null)
            {
                throw new ArgumentNullException("writer");
            }
            if (product == null)
            {
                throw new ArgumentNullException("product");
            }

            writer.WriteStartElement("installReadinessChecks");
            // Products reference checks only by definitionName; the check bodies are in the
            // listing-level readiness check sections that Write emits.
            if (product.InstallReadinessChecks.Count > 0)
            {
                foreach (InstallReadinessCheck check in product.InstallReadinessChecks)
                {
                    if (!check.Encrypted)
                    {
                        writer.WriteStartElement("installReadinessCheck");
                        writer.WriteAttributeString("definitionName", check.DefinitionName);
                        writer.WriteEndElement(); //installReadinessCheck
                    }
                }
            }
            writer.WriteEndElement(); //installReadinessChecks
            
            // For a Product export, encrypted checks are dropped from the product entirely, and
            // only the unencrypted references above remain.
            if (exportType == ExportType.ProductListing)
            {
                writer.WriteStartElement("encryptedInstallReadinessChecks");
                if (product.InstallReadinessChecks.Count > 0)
                {
                    foreach (InstallReadinessCheck check in product.InstallReadinessChecks)
                    {
                        if (check.Encrypted)
                        {
                            writer.WriteStartElement("encryptedInstallReadinessCheck");
                            writer.WriteAttributeString("definitionName", check.DefinitionName);
                            writer.WriteEndElement(); //encryptedInstallReadinessCheck
                        }
                    }
                }
                writer.WriteEndElement(); //encryptedInstallReadinessChecks
            }
        }

        private static void WritePackage(XmlWriter writer, Package package)
        {
            if (writer == null)
            {
                throw new ArgumentNullException("writer");
            }
            if (package == null)
            {
                throw new ArgumentNullException("package");
            }

            writer.WriteStartElement("package");
            writer.WriteAttributeString("definitionName", package.DefinitionName);
            writer.WriteAttributeString("majorVersion", package.VersionMajor.ToString());
            writer.WriteAttributeString("minorVersion", package.VersionMinor.ToString());
            writer.WriteAttributeString("buildVersion", package.VersionBuild.ToString());
            // Package flags are lowercased, unlike several product flags, which keep
            // "True"/"False".
            writer.WriteAttributeString("doNotExecute", package.DoNotExecute.ToString().ToLower());
            writer.WriteAttributeString("requireLicense", package.RequireLicense.ToString().ToLower());
            writer.WriteAttributeString("updateDate", package.UpdateDate.Ticks.ToString());
            writer.WriteAttributeString("createdDate", package.CreatedDate.Ticks.ToString());
            writer.WriteAttributeString("architecture", package.Architecture.ToString());
            writer.WriteAttributeString("plArchitecture", package.PLArchitecture.ToString());
            writer.WriteAttributeString("downloadAlways", package.DownloadAlways.ToString().ToLower());

            writer.WriteStartElement("name");
            writer.WriteStartAttribute("stringId");
            writer.WriteString(Utils.FormatGuid(package.GetProperty("Name").StringId));
            writer.WriteEndAttribute();
            // The name and description text is skipped when empty, but the stringId attribute is
            // still written.
            if (!string.IsNullOrEmpty(package.Name))
            {
                writer.WriteString(package.Name);
            }
            writer.WriteEndElement();

            writer.WriteStartElement("description");
            writer.WriteStartAttribute("stringId");
            writer.WriteString(Utils.FormatGuid(package.GetProperty("Description").StringId));
            writer.WriteEndAttribute();
            if (!string.IsNullOrEmpty(package.Description))
            {
                writer.WriteString(package.Description);
            }
            writer.WriteEndElement();

            writer.WriteStartElement("msiPackageCode");
            writer.WriteString(Utils.FormatGuid(package.PackageCode));
            writer.WriteEndElement();

            writer.WriteStartElement("msiProductCode");
            writer.WriteString(Utils.FormatGuid(package.ProductCode));
            writer.WriteEndElement();

            writer.WriteStartElement("msiUpgradeCode");
            writer.WriteString(Utils.FormatGuid(package.UpgradeCode));
            writer.WriteEndElement();

            writer.WriteStartElement("productGuid");
            writer.WriteString(Utils.FormatGuid(package.ProductGuid));
            writer.WriteEndElement();

            writer.WriteStartElement("repositories");
            // Each repository path is written as CDATA with its authenticate flag as a lowercase
            // attribute.
            foreach (Repository repository in package.AvailableRepositories)
            {
                writer.WriteStartElement("repository");
                writer.WriteAttributeString("authenticate", repository.AuthenticateRepository.ToString().ToLower());
                writer.WriteCData(repository.RepositoryPath);
                writer.WriteEndElement();
            }
            writer.WriteEndElement();

            writer.WriteStartElement("fileName");
            // The file name is lowercased before writing, and FileName must be non-null because
            // ToLower is called on it.
            writer.WriteCData(package.FileName.ToLower());
            writer.WriteEndElement();

            writer.WriteStartElement("fileSize");
            writer.WriteString(package.FileSize.ToString());
            writer.WriteEndElement();

            writer.WriteStartElement("fileHash");
            writer.WriteString(package.FileHash);
            writer.WriteEndElement();

            // Each command element is optional and written only for a non-empty command, so a
            // package without an uninstall command has no uninstallCommand element at all.
            if (package.InstallCommand != null && package.InstallCommand != string.Empty)
            {
                writer.WriteStartElement("installCommand");
                writer.WriteCData(package.InstallCommand);
                writer.WriteEndElement();
            }

            if (package.UninstallCommand != null && package.UninstallCommand != string.Empty)
            {
                writer.WriteStartElement("uninstallCommand");
                writer.WriteCData(package.UninstallCommand);
                writer.WriteEndElement();
            }

            if (package.UpgradeCommand != null && package.UpgradeCommand != string.Empty)
            {
                writer.WriteStartElement("upgradeCommand");
                writer.WriteCData(package.UpgradeCommand);
                writer.WriteEndElement();
            }

            if (package.RepairCommand != null && package.RepairCommand != string.Empty)
            {
                writer.WriteStartElement("repairCommand");
                writer.WriteCData(package.RepairCommand);
                writer.WriteEndElement();
            }

            writer.WriteEndElement(); //package
        }

        /// <summary>
        /// Writes into an element the caller has already opened: it adds the definitionName
        /// attribute and a name child, then leaves the element open for the caller to add
        /// subfilters and close.
        /// </summary>
        private static void WriteFilterCategory(XmlWriter writer, FilterCategory filterCategory)
        {

            writer.WriteAttributeString("definitionName", filterCategory.DefinitionName);
            writer.WriteStartElement("name");
            writer.WriteAttributeString("stringId", Utils.FormatGuid(filterCategory.GetProperty("Name").StringId));
            writer.WriteString(filterCategory.Name);
            writer.WriteEndElement();
        }

        /// <summary>
        /// DOM counterpart of the writer overload: it reuses the definitionName attribute and name
        /// child when they exist and creates them otherwise, so repeated calls update in place and
        /// add no duplicates. The node must belong to a document, since OwnerDocument is
        /// dereferenced.
        /// </summary>
        private static void WriteFilterCategory(XmlNode node, FilterCategory filterCategory)
        {
            var t = node.Attributes["definitionName"] ?? node.Attributes.Append(node.OwnerDocument.CreateAttribute("definitionName"));
            t.Value = filterCategory.DefinitionName;

            XmlNode nameNode = node.SelectSingleNode("name") ?? node.AppendChild(node.OwnerDocument.CreateElement("name"));
            // Setting InnerText replaces the name element's child nodes but keeps its attributes,
            // so the stringId set next is not lost.
            nameNode.InnerText = filterCategory.Name;
            XmlAttribute idAttrib = nameNode.Attributes["stringId"] ?? nameNode.Attributes.Append(nameNode.OwnerDocument.CreateAttribute("stringId"));
            idAttrib.Value = Utils.FormatGuid(filterCategory.GetProperty("Name").StringId);
        }

        private static void WriteFilter(XmlWriter writer, Filter filter)
        {
            // Written inside the productFilter element that Write opened for the filter's
            // category.
            writer.WriteStartElement("productSubfilter");
            writer.WriteAttributeString("definitionName", filter.DefinitionName);

            writer.WriteStartElement("name");
            writer.WriteStartAttribute("stringId");
            writer.WriteString(Utils.FormatGuid(filter.GetProperty("Name").StringId));
            writer.WriteEndAttribute();
            writer.WriteString(filter.Name);
            writer.WriteEndElement();

            writer.WriteEndElement(); //productSubfilter
        }

        private static void WriteIRC(XmlWriter writer, InstallReadinessCheck check)
        {
            // Unencrypted checks store their source as-is in CDATA.
            string source = check.Source;

            writer.WriteStartElement("productInstallReadinessCheck");
            writer.WriteAttributeString("definitionName", check.DefinitionName);
            writer.WriteAttributeString("updateDate", check.UpdateDate.Ticks.ToString());

            writer.WriteStartElement("source");
            writer.WriteCData(source);
            writer.WriteEndElement();

            // Help HTML and resource strings are written only as stringId references into the
            // strings section.
            writer.WriteStartElement("helpHtml");
            writer.WriteAttributeString("stringId", Utils.FormatGuid(check.GetProperty("HelpHtml").StringId));
            writer.WriteEndElement();

            writer.WriteStartElement("resourceStrings");
            writer.WriteAttributeString("stringId", Utils.FormatGuid(check.GetProperty("StringResources").StringId));
            writer.WriteEndElement();

            writer.WriteEndElement(); //productInstallReadinessCheck
        }

        /// <summary>
        /// Writes encrypted checks in dictionary enumeration order, with no sorting and no
        /// container element, so the caller must have opened the surrounding element first.
        /// </summary>
        private static void WriteEncryptedProductInstallReadinessChecks(XmlWriter writer, Dictionary<string, InstallReadinessCheck> InstallReadinessChecks)
        {
            if (writer == null)
            {
                throw new ArgumentNullException("writer");
            }
            if (InstallReadinessChecks == null)
            {
                throw new ArgumentNullException("InstallReadinessChecks");
            }

            foreach (InstallReadinessCheck check in InstallReadinessChecks.Values)
            {
                if (check.Encrypted)
                {
                    WriteEIRC(writer, check);
                }
            }
        }

        /// <summary>
        /// Has the same element shape as WriteIRC under a different element name, with the source
        /// replaced by its encrypted form; encryption runs first, so a failure occurs before this
        /// check's element is opened.
        /// </summary>
        private static void WriteEIRC(XmlWriter writer, InstallReadinessCheck check)
        {
            string source = EncryptIrcSource(check);

            writer.WriteStartElement("encryptedProductInstallReadinessCheck");
            writer.WriteAttributeString("definitionName", check.DefinitionName);
            writer.WriteAttributeString("updateDate", check.UpdateDate.Ticks.ToString());

            writer.WriteStartElement("source");
            writer.WriteCData(source);
            writer.WriteEndElement();

            writer.WriteStartElement("helpHtml");
            writer.WriteAttributeString("stringId", Utils.FormatGuid(check.GetProperty("HelpHtml").StringId));
            writer.WriteEndElement();

            writer.WriteStartElement("resourceStrings");
            writer.WriteAttributeString("stringId", Utils.FormatGuid(check.GetProperty("StringResources").StringId));
            writer.WriteEndElement();

            writer.WriteEndElement(); //encryptedProductInstallReadinessCheck
        }

        private static void WriteBaseEulas(XmlWriter writer, BaseEula eula)
        {
            if (writer == null)
            {
                throw new ArgumentNullException("writer");
            }
            if (eula == null)
            {
                throw new ArgumentNullException("eula");
            }

            // Holds the full EULA text that products reference from productEula by definitionName.
            writer.WriteStartElement("eula");
            writer.WriteAttributeString("definitionName", eula.DefinitionName);

            writer.WriteStartElement("text");
            writer.WriteAttributeString("stringId", Utils.FormatGuid(eula.GetProperty("Text").StringId));
            writer.WriteCData(eula.Text);
            writer.WriteEndElement();

            writer.WriteEndElement(); //eula
        }

        private static void WriteProductIcons(XmlWriter writer, ProductIcon icon)
        {
            if (writer == null)
            {
                throw new ArgumentNullException("writer");
            }
            if (icon == null)
            {
                throw new ArgumentNullException("icon");
            }

            writer.WriteStartElement("productIcon");
            // Id uses its own ToString, while updateDate uses ticks like the other dated elements.
            writer.WriteAttributeString("id", icon.Id.ToString());
            writer.WriteAttributeString("updateDate", icon.UpdateDate.Ticks.ToString());
            // The serialized image is embedded as CDATA text.
            writer.WriteCData(icon.GetSerializedImage());
            writer.WriteEndElement();
        }

        private static void WriteStrings(XmlWriter writer, LocalizedString localizedString)
        {
            if (writer == null)
            {
                throw new ArgumentNullException("writer");
            }
            if (localizedString == null)
            {
                throw new ArgumentNullException("localizedString");
            }

            writer.WriteStartElement("string");
            writer.WriteAttributeString("stringId", Utils.FormatGuid(localizedString.StringId));
            writer.WriteAttributeString("updateDate", localizedString.UpdateDate.Ticks.ToString());

            // Only the English text of each localized string is written, even for a language
            // listing whose Language is something else.
            string value = localizedString.GetString(Language.English);
            writer.WriteCData(value);
            writer.WriteEndElement();
        }

        /// <summary>
        /// Encrypts a check's Source through Utils.Encrypt with fixed arguments and returns the
        /// result for embedding as CDATA.
        /// </summary>
        internal static string EncryptIrcSource(InstallReadinessCheck check)
        {
            try
            {
                string encSource = Utils.Encrypt(check.Source, "PASSPHRASE_PLACEHOLDER", "SALT_PLACEHOLDER", "SHA1", 2, "IV16_PLACEHOLDER", 256);
                Log.WriteTrace(string.Format("Encrypted install readiness check '{0}'.", check.DefinitionName));
                return encSource;
            }
            catch (Exception ex)
            {
                // The failure is reported with the check's name and then rethrown unchanged, so
                // callers such as Write still abort.
                Logging.LogActivity.ReportException(string.Format("Exception while trying to encrypt '{0}' install readiness check source code.", check.DefinitionName), ex);
                throw;
            }
        }

        /// <summary>
        /// DOM counterpart of the short-name logic in WriteProduct: an attribute is set only when
        /// its value is non-empty, and an attribute already on the element is left in place when
        /// the value is empty.
        /// </summary>
        internal static void WriteProductAndReleaseShortNames(Product product, XmlElement productElement)
        {
            if (product == null)
            {
                throw new ArgumentNullException("product");
            }
            if (productElement == null)
            {
                throw new ArgumentNullException("productElement");
            }
            if (!string.IsNullOrEmpty(product.ProductShortName))
            {
                productElement.SetAttribute("productShortName", product.ProductShortName);
            }
            if (!string.IsNullOrEmpty(product.ReleaseShortName))
            {
                productElement.SetAttribute("releaseShortName", product.ReleaseShortName);
            }
        }

        internal static void WriteVariables(IEnumerable<KeyValuePair<string, string>> variables, XmlElement productListingElement)
        {
            if (variables == null)
            {
                throw new ArgumentNullException("variables");
            }
            if (productListingElement == null)
            {
                throw new ArgumentNullException("productListingElement");
            }
            // New elements must be created by the element's owning document before they can be
            // appended under it.
            var document = productListingElement.OwnerDocument;

            // A new variables element is appended on every call, so calling this twice on the same
            // element produces two variables sections.
            var variablesElement = (XmlElement)productListingElement.AppendChild(document.CreateElement("variables"));
            foreach (KeyValuePair<string, string> variable in variables)
            {
                var variableElement = (XmlElement)variablesElement.AppendChild(document.CreateElement("variable"));
                variableElement.SetAttribute("name", variable.Key);
                variableElement.SetAttribute("value", variable.Value);
            }
        }

        // Export InstalledProducts to XML
        public static void WriteXmlFileForInstalledProduct(string file, IEnumerable<Product> installedProducts)
        {
            // Writes a separate, simpler file listing installed products by name and install GUID,
            // independent of any ProductListing.
            Log.WriteTrace("Write WriteXmlFileForInstalledProduct started");
            using (XmlTextWriter writer = new XmlTextWriter(file, Encoding.UTF8))
            {

               
                // Output is indented with one tab per nesting level instead of the default two
                // spaces.
                writer.Formatting = Formatting.Indented;
                writer.Indentation = 1;
                writer.IndentChar = '\t';
                writer.WriteStartDocument();
                writer.WriteStartElement("InstalledProducts");
                foreach (Product product in installedProducts)
                {

                    writer.WriteStartElement("product");
                    // Each product contributes only its Name and its install GUID, formatted with
                    // ToString rather than Utils.FormatGuid.
                    writer.WriteAttributeString("productName", product.Name);
                    writer.WriteAttributeString("productInstallGuid", product.ProductInstallGuid.ToString());
                    writer.WriteEndElement(); //product
                }
                writer.WriteEndElement(); //InstalledProducts
                // Logged inside the using block, so it is written before the writer is disposed
                // and the file is closed.
                Log.WriteTrace("WriteXmlFileForInstalledProduct completed");
            }
            

        }




    }
}
