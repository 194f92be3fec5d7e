/*
 * Resolves a product item's version before the item is bulk inserted. Insert rewrites the item's
 * version element in place and only then hands the node to the base installer. A version of
 * @USE_MSI_PRODUCT_VERSION is replaced by the highest version among installed Windows Installer
 * products that share an upgrade code. That lookup goes through the WindowsInstaller.Installer COM
 * object by late binding, and any other text is kept as written. Failures during the lookup are
 * logged and rethrown, so they leave Insert before the base insert runs.
 */
using System;
using System.Reflection;
using System.Xml;
using Brareza.NS.Configuration;
using Brareza.NS.Exceptions;
using Brareza.NS.Logging;

namespace Brareza.NS.Installation.Bulk.Installers.Core.Item.Specialized
{
    public class ProductInstaller : ItemMappedTableBulkInstaller
    {
        public ProductInstaller(XmlNode mapping) : base(mapping)
        {
        }

        public ProductInstaller(XmlNode mapping, Tree<ItemMappedTableBulkInstaller>.TreeNode parentNode) : base(mapping, parentNode)
        {
        }

        /// <summary>
        /// Mutates the caller's XML node first, so the base insert receives the resolved version
        /// text instead of the sentinel.
        /// </summary>
        public override System.Collections.Generic.List<object[]> Insert(XmlNode itemNode)
        {
            ReplaceProductVersion(itemNode);

            return base.Insert(itemNode);
        }

        /// <summary>
        /// Whenever the item node has attributes, it must carry a parsable guid attribute. Items
        /// without a version child are left untouched and never reach GetProductVersion.
        /// </summary>
        static private void ReplaceProductVersion(XmlNode itemNode)
        {
            if (itemNode.Attributes != null)
            {
                Guid itemGuid = new Guid(itemNode.Attributes["guid"].Value);
                XmlNode xnVersion = itemNode.SelectSingleNode("version");

                if (xnVersion != null)
                {
                    string version = GetProductVersion(xnVersion, itemGuid);
                    xnVersion.InnerText = version;
                }
            }
        }

        static public string GetProductVersion(XmlNode versionNode, Guid itemGuid)
        {
            if (versionNode == null)
            {
                throw new BrireRenXmlSchemaException(string.Format("Product element is missing the \"Version\" element. Item guid: {0}", itemGuid));
            }

            string productVersion = versionNode.InnerText;

            // If the product version is set to @USE_MSI_PRODUCT_VERSION,
            // then read the product version from the MSI Product Installer database.
            if (string.Compare(versionNode.InnerText, "@USE_MSI_PRODUCT_VERSION", StringComparison.OrdinalIgnoreCase) == 0)
            {
                // The outer try catches every failure in the lookup, including the schema
                // exception thrown below when no product is installed. It logs the failure and
                // rethrows it with its original stack.
                try
                {
                    Type installerType;
                    object installerObject;

                    // Both the ProgID lookup and the instance creation are wrapped, so any COM
                    // failure there surfaces as one BrireRenException with the cause attached.
                    try
                    {
                        // Get the WindowsInstaller type.
                        installerType = Type.GetTypeFromProgID("WindowsInstaller.Installer");

                        // Create an instance of the installer.
                        installerObject = Activator.CreateInstance(installerType);
                    }
                    catch (Exception ex)
                    {
                        // Throw a more helpful error message.
                        throw new BrireRenException("Failed to create COM object \"WindowsInstaller.Installer\".", ex);
                    }

                    // Set a default upgrade code.
                    Guid msiUpgradeCode = itemGuid;

                    // Core has its own upgrade code.
                    if (itemGuid.Equals(Brareza.NS.Configuration.Core.ProductGuid))
                    {
                        msiUpgradeCode = InstallationManager.NSMsiUpgradeCode;
                    }
                    else
                    {
                        // Upgrade code choice, in order: the fixed code for the core product, then
                        // a non-empty msiUpgradeCode attribute on the version node, then the item
                        // guid itself. A non-empty attribute must parse as a Guid or the lookup
                        // fails.
                        if (versionNode.Attributes != null)
                        {
                            XmlAttribute upgradeCodeAttribute = versionNode.Attributes["msiUpgradeCode"];
                            if (upgradeCodeAttribute != null && !string.IsNullOrEmpty(upgradeCodeAttribute.Value))
                            {
                                EventLog.ReportInfo(string.Format("Using MSI with upgrade code {0} as source of version info for product item {1}.", upgradeCodeAttribute.Value, itemGuid));
                                msiUpgradeCode = new Guid(upgradeCodeAttribute.Value);
                            }
                        }
                    }

                    // Call the RelatedProducts initial to get the list of products related to the upgrade code.
                    object relatedProducts = installerType.InvokeMember("RelatedProducts",
                                                                        BindingFlags.GetProperty |
                                                                        BindingFlags.Public, null,
                                                                        installerObject,
                                                                        new object[] {msiUpgradeCode.ToString("B")});

                    // Retrieve the "Count" subobject.
                    Type relatedProductsType = relatedProducts.GetType();
                    // Count, and below Item and ProductInfo, are read as properties through
                    // InvokeMember, since the installer is a COM instance with no compiled type
                    // here. RelatedProducts was given the upgrade code in "B" format, the braced
                    // form Windows Installer uses for codes.
                    int relatedProductsCount = (int) relatedProductsType.InvokeMember("Count",
                                                                                      BindingFlags.GetProperty |
                                                                                      BindingFlags.Public, null,
                                                                                      relatedProducts, new object[] {});

                    if (relatedProductsCount > 0)
                    {
                        // In cases when this is a core upgrade 2 versions of nskey can exist - one from 6.4 or 7.0 and the upgraded one from 6.5. which is the latest version
                        // that we are searching for.
                        Version lastKnownVersion = new Version(0, 0, 0, 0);

                        for (int i = 0; i < relatedProductsCount; i++)
                        {
                            // Get the product code
                            string productCode = (string) relatedProductsType.InvokeMember("Item",
                                                                                           BindingFlags.GetProperty |
                                                                                           BindingFlags.Public, null,
                                                                                           relatedProducts,
                                                                                           new object[] {i});

                            // Get the version
                            string productVersionTemp =
                                (string)
                                installerType.InvokeMember("ProductInfo",
                                                           BindingFlags.GetProperty | BindingFlags.Public, null,
                                                           installerObject, new object[] {productCode, "VersionString"});

                            Version productVersionTempObject = new Version(productVersionTemp);

                            if (productVersionTempObject > lastKnownVersion)
                            {
                                lastKnownVersion = productVersionTempObject;
                            }
                        }

                        // Version.ToString prints only the components the parsed string had, so
                        // "2.4" stays "2.4" rather than gaining zero build and revision parts.
                        productVersion = lastKnownVersion.ToString();
                    }
                    else
                    {
                        // No installed product under this upgrade code is reported as a schema
                        // error, because the XML asked for a version that cannot be resolved.
                        throw new BrireRenXmlSchemaException("@USE_MSI_PRODUCT_VERSION is used in the solution \"" + itemGuid + "\" but the MSI with upgrade code[" + msiUpgradeCode + "] is not installed.");
                    }
                }
                catch (Exception ex)
                {
                    EventLog.ReportException(string.Format("Failed to get version from MSI. Product {0}", itemGuid), ex);
                    throw;
                }
            }

            return productVersion;
        }
    }
}
