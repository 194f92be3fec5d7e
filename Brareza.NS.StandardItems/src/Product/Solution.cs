using System;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;

using System.Xml;

using Brareza.NS;
using Brareza.NS.Configuration;
using Brareza.Common;
using Brareza.NS.ContextManagement;
using Brareza.NS.Exceptions;
using Brareza.NS.ItemManagement;
using Brareza.NS.Logging;
using Brareza.NS.Installation;
using Brareza.NS.Serialization;
using Brareza.NS.Utilities;
using Brareza.NS.Licensing;
using System.Threading;
using System.Collections.Generic;
using System.Xml.XPath;

namespace Brareza.NS.StandardItems.Product
{
    #region Product item class

    /// <summary>
    /// Base class that all product items inherit from.
    /// </summary>
	[Serializable]    
    [Guid("D6A8BFD6-AFB6-42dd-9A43-6E62B3E866AC")]
    public class Product : Folder, IProduct, IItem
    {
        #region Data members

        // Version properties
        /// <summary>
        /// Product version.
        /// </summary>
        protected Version m_Version = new Version(1, 0);

        protected bool m_supportsReplication = false;
        protected bool m_supportsHierarchy = false;
        protected ProductHierarchyCompatibility m_productHierarchyCompatibility = (ProductHierarchyCompatibility)2;
        protected String m_productHierarchyIncompatibleVersions = String.Empty;

        protected bool m_bUseMsiProductVersion = false;
        protected string m_MsiVersion = "";
        #endregion

        /// <summary>
        /// Specifies whether replication is supported for this product
        /// </summary>
        public bool SupportsReplication
        {
            get { return m_supportsReplication; }
        }

        /// <summary>
        /// Specifies whether hierarchy is supported for this product
        /// </summary>
        public bool SupportsHierarchy
        {
            get { return m_supportsHierarchy; }
        }

        /// <summary>
        /// Specifies whether the version of consumer product is compatible or not when hierarchy is enabled
        /// </summary>
        public ProductHierarchyCompatibility HierarchyCompatibility
        {
            get { return m_productHierarchyCompatibility; }
            set { m_productHierarchyCompatibility = value; }
        }
             
        /// <summary>
        /// Comma-sepearated list of incompatible versions
        /// </summary>
        public string HierarchyIncompatibleVersions
        {
            get { return m_productHierarchyIncompatibleVersions; }
            set { m_productHierarchyIncompatibleVersions = value; }
        }

        #region Methods

        /// <summary>
        /// Finds a given product based on its GUID and registers the corresponding MSI
        /// version number.
        /// </summary>
        /// <param name="msiProductCode">The MSI product code.</param>
        /// <param name="productGuid">The product item GUID.</param>
        [Obsolete("Incorrect spelling of function name.")]
        public static void RegisterMsiVesrion(Guid msiProductCode, Guid productGuid)
        {
            RegisterMsiVersion(msiProductCode, productGuid);
        } // RegisterMsiVersion

        /// <summary>
        /// Every failure is logged and none is rethrown, so a caller is never told whether the
        /// version was registered.
        /// </summary>
        public static void RegisterMsiVersion(Guid msiProductCode, Guid productGuid)
        {
            try
            {
                // The item is loaded as editable so that Save can persist the new MSI version.
                Product localProduct = (Product)Item.GetItem(productGuid, ItemLoadFlags.Shallow | ItemLoadFlags.Writeable);
                if (localProduct != null)
                {
                    // The Windows Installer COM object is reached by late binding through its
                    // ProgID, so no interop assembly is needed.
                    Type objType = Type.GetTypeFromProgID("WindowsInstaller.Installer");

                    object objInstance = Activator.CreateInstance(objType);
                    // The product code is passed in brace form, such as "{xxxxxxxx-...}", which is
                    // how ProductInfo is called here.
                    localProduct.m_MsiVersion = (string)objType.InvokeMember("ProductInfo", System.Reflection.BindingFlags.Public | BindingFlags.GetProperty, null, objInstance, new object[] { msiProductCode.ToString("B"), "VersionString" });

                    localProduct.Save();
                    EventLog.ReportInfo(
                        String.Format(
                            "Registered version {0} for product {1} from MsiProductCode {2}",
                            localProduct.MsiVersion,
                            localProduct.Name,
                            msiProductCode));
                }
                else
                {
                    EventLog.ReportVerbose(
                        String.Format(
                            "Failed to register msi version for {0}. Product Not Found! MsiProductCode={1}",
                            productGuid,
                            msiProductCode));
                }
            }
            catch (Exception e)
            {
                EventLog.ReportException(
                    String.Format(
                        "Failed to register msi version for {0}. MsiProductCode={1}",
                        productGuid,
                        msiProductCode),
                    e);
            }
        } // RegisterMsiVersion
        #endregion

        #region Publics

        /// <summary>
        /// MSI version of this product.
        /// </summary>
        public virtual string MsiVersion
        {
            get
            {
                return m_MsiVersion;
            }
        } // MsiVersion

        #endregion

        #region member access methods

        public virtual Version Version
        {
            get
            {
                return m_Version;
            }
        } // Version

        /// <summary>
        /// The product should return a list of all licensing negotiators it supports.
        /// </summary>
        /// <returns>If the product does not support any negotiators, return an empty list.</returns>
        public virtual ILicensingPolicy[] LicensingPolicies
        {
            get
            {
                // The XML is parsed again on every read, so each call builds new policy objects.
                return CreateLicensingPoliciesFromBasicXml(GetLicensingXml());   
            }
        }

        /// <summary>
        /// construct strongly type optimized licensing policies from the ones available
        /// in the generic xml
        /// </summary>
        protected ILicensingPolicy[] CreateLicensingPoliciesFromBasicXml(string xml)
        {
            // A null or empty string yields an empty array, not null, so callers can loop over the
            // result directly.
            if (string.IsNullOrEmpty(xml) == true)
                return new ILicensingPolicy[] { };

            List<ILicensingPolicy> lstPolicies = new List<ILicensingPolicy>();

            ////////////////////////////////
            // parser & construct policy types
            //

            using (StringReader stream = new StringReader(xml))
            {
                XmlReaderSettings readerSettings = new XmlReaderSettings();
                // Fragment conformance allows several top-level xmlData elements with no single
                // root.
                readerSettings.ConformanceLevel = ConformanceLevel.Fragment;

                using (XmlReader reader = XmlReader.Create(stream, readerSettings))
                {
                    XPathDocument doc = new XPathDocument(reader);
                    XPathNavigator nav = doc.CreateNavigator();

                    XPathNavigator style, guid;
                    // The descendant search finds xmlData at any depth. Elements without a style
                    // attribute, and styles that ConstructLicensingPolicyFromDetails does not
                    // know, are skipped without any message.
                    foreach (XPathNavigator policy in nav.Select("//xmlData"))
                    {
                        style = policy.SelectSingleNode("@style");
                        guid = policy.SelectSingleNode("@guid");

                        if (style != null)
                        {
                            // backward compatibility: guid attribute was forget in old policies created from the Notification Server.
                            Guid stId = GetGuid();
                            if (guid != null)
                                stId = new Guid(guid.Value);

                            ILicensingPolicy lpPolicy = ConstructLicensingPolicyFromDetails(stId, style.Value, policy);
                            if (lpPolicy != null)
                            {
                                lstPolicies.Add(lpPolicy);
                            }
                        }
                    }
                }
            }

            return lstPolicies.ToArray();
        }

        /// <summary>
        /// The product should return a strongly typed licensing policy for each
        /// xml 'style' that was supplied.
        /// </summary>
        protected virtual ILicensingPolicy ConstructLicensingPolicyFromDetails(Guid licensingPolicyId, string styleName, XPathNavigator licensingPolicyLoc)
        {
            switch (styleName)
            {
                case "unlicensed":
                {
                    return new LicensingPolicyUnlimited(licensingPolicyId);
                }

                case "server":
                {
                    return new LicensingPolicyServerBased(licensingPolicyId, licensingPolicyLoc);
                }

                case "inventoryBased":
                {
                    return new LicensingPolicyInventoryBased(licensingPolicyId, licensingPolicyLoc);
                }

                case "agentBased":
                {
                    return new LicensingPolicyAgentBased(licensingPolicyId, licensingPolicyLoc);
                }

                case "concurrentUserBased":
                {
                    return new LicensingPolicyConcurrentUserBased(licensingPolicyId, licensingPolicyLoc);
                }
            }

            // An unknown style returns null. Derived classes can override this method to add
            // styles, and should fall back to this base for the ones listed here.
            return null;
        }

        protected virtual string GetLicensingXml()
        {
            // The default is a single unlimited policy. A derived class overrides this to supply
            // its own policies.
            return @"
<xmlData style=""unlicensed"">
</xmlData>
";
        }
        #endregion

        #region IProduct Members

        /// <summary>
        /// Returns the classes that this product can create.
        /// </summary>
        /// <param name="presentatationCategory">The category that the returned
        /// classes will be placed in. Can be null.</param>
        public virtual GuidCollection GetCreateableClasses(ICategoryItem presentatationCategory)
        {
            return new GuidCollection();
        }

        /// <summary>
        /// Returns the installation directory of this product.
        /// </summary>
        public virtual string ProductDirectory
        {
            get
            {
                return ProductInstallation.GetPrimaryProductInstallation(Guid).InstallationDirectory;
            }
        }

        #endregion

        #region Serialization Methods

        /// <summary>
        /// Called by base class when exporting itself to XML.
        /// </summary>
        /// <param name="xmlBuilder"></param>
        protected override void OnToXml(XmlTextWriter xmlBuilder)
        {
            base.OnToXml(xmlBuilder);

            // While hashing, msiVersion and version are left out, so the hash does not depend on
            // which MSI build is installed.
            if (!SerializationContext.IsHashing())
            {
                xmlBuilder.WriteElementString("msiVersion", m_MsiVersion == null ? "" : m_MsiVersion);
                // When the item asked for its MSI version, the marker is written instead of the
                // resolved number, so reading the XML back runs the MSI lookup again.
                if (m_bUseMsiProductVersion)
                    xmlBuilder.WriteElementString("version", sUseMsiVersion);
                else
                    xmlBuilder.WriteElementString("version", m_Version.ToString());
            }
        } // OnToXml

        /// <summary>
        /// This marker text in the version element tells OnFromXml to read the version from the
        /// installed MSI instead of the XML.
        /// </summary>
        protected static string sUseMsiVersion = "@USE_MSI_PRODUCT_VERSION";

        /// <summary>
        /// called by base class when instantiating itself from XML.
        /// </summary>
        /// <param name="itemElem"></param>
        protected override void OnFromXml(XmlNode itemElem)
        {
            base.OnFromXml(itemElem);
            m_MsiVersion = XmlUtils.GetXmlNodeText(itemElem, "msiVersion", "");

            XmlNode verNode = itemElem.SelectSingleNode("version");
            if (verNode == null)
                throw new BrireRenXmlSchemaException(String.Format("Solution element is missing the \"Version\" element.",
                    GetGuid().ToString()));

            // retrieve the version from the installed MSI if the item asks for it.
            if (String.Compare(verNode.InnerText, sUseMsiVersion, true) == 0)
            {
                try
                {
                    Type objType = null;
                    object objInstance = null;

                    try
                    {
                        // Create the COM object by using Microsoft Installer 2.0 Common Component
                        objType = Type.GetTypeFromProgID("WindowsInstaller.Installer");
                        objInstance = Activator.CreateInstance(objType);
                    }
                    catch (Exception exc)
                    {
                        throw new BrireRenException("Failed to create COM object \"WindowsInstaller.Installer\".", exc);
                    }

                    // The GUID passed to RelatedProducts is an MSI upgrade code. By default the
                    // item's own GUID is used, so a product item that reads its version from the
                    // MSI needs an item GUID equal to its installer's upgrade code unless the
                    // version element names another one.
                    Guid guidMsiProductCodeToInspect = GetGuid();
                    // The core product always uses the installation manager's upgrade code. For
                    // the core product, any msiUpgradeCode attribute on the version element is
                    // ignored.
                    if (this.GetGuid().Equals(Brareza.NS.Configuration.Core.ProductGuid))
                    {
                        guidMsiProductCodeToInspect = InstallationManager.NSMsiUpgradeCode;
                    }
                    else
                    {
                        // allow a msiUpgradeCode to supersede the MSI Upgrade code
                        // to be used to pull version info
                        XmlAttribute altMsiUpgradeCode = verNode.Attributes["msiUpgradeCode"];
                        if (altMsiUpgradeCode != null && !String.IsNullOrEmpty(altMsiUpgradeCode.Value))
                        {
                            EventLog.ReportInfo(
                                string.Format(
                                    "Using MSI with upgrade code {0} as source of version info for product item {1}.",
                                    altMsiUpgradeCode.Value, GetGuid()));

                            // An attribute value that is not a valid GUID throws a FormatException
                            // here. The inner catch below then wraps it as a failure to get the
                            // product version.
                            guidMsiProductCodeToInspect = new Guid(altMsiUpgradeCode.Value);
                        }
                    }

                    try
                    {
                        object objRelatedProducts =
                            objType.InvokeMember(
                                "RelatedProducts",
                                BindingFlags.Public | BindingFlags.GetProperty,
                                null,
                                objInstance,
                                new object[] { guidMsiProductCodeToInspect.ToString("B") });

                        Type objRelatedProductsType = objRelatedProducts.GetType();
                        int nProductsCount =
                            (int) objRelatedProductsType.InvokeMember(
                                "Count",
                                BindingFlags.Public | BindingFlags.GetProperty,
                                null,
                                objRelatedProducts,
                                new object[] { });
                      
                        if (nProductsCount > 0)
                        {
                            Version maxVersion = new Version(0,0,0,0);
                            for (int i=0; i<nProductsCount; i++)
                            {
                                string strProductCode =
                                    (string) objRelatedProductsType.InvokeMember(
                                        "Item",
                                        BindingFlags.Public | BindingFlags.GetProperty,
                                        null,
                                        objRelatedProducts,
                                        new object[] { i });

                                string strProductVersion =
                                    (string) objType.InvokeMember(
                                        "ProductInfo",
                                        BindingFlags.Public | BindingFlags.GetProperty,
                                        null,
                                        objInstance,
                                        new object[] { strProductCode, "VersionString" });

                                // This throws if the installer returns a VersionString that
                                // Version cannot parse. The error is caught and wrapped as a
                                // failure to get the product version.
                                Version localVersion = new Version(strProductVersion);
                                if (localVersion > maxVersion)
                                {
                                    maxVersion = localVersion;
                                }
                            }

                            m_Version = maxVersion;
                        }
                        else
                        {
                            throw new BrireRenXmlSchemaException(string.Format(
                                "@USE_MSI_PRODUCT_VERSION is used in the solution \"{0}\" but the MSI is not installed.",
                                GetGuid().ToString()));
                        }
                    }
                    catch (BrireRenException)
                    {
                        throw;
                    }
                    catch (Exception exc)
                    {
                        throw new BrireRenException(
                            string.Format("Failed to get product version (Product GUID:{0})", GetGuid().ToString("B")),
                            exc);
                    }
                }
                catch (Exception exc)
                {
                    EventLog.ReportException(
                        string.Format("MSI version information could not be loaded. Product GUID:{0}", GetGuid()), exc);
                    throw;
                }
            }
            else
            {
                m_Version = new Version(verNode.InnerText);
            }
        } // OnFromXml

        /// <summary>
        /// Called when import of this item is complete.
        /// </summary>
        /// <param name="itemNode">XML node for this solution.</param>
        protected override void OnImport(XmlNode itemNode)
        {
            base.OnImport(itemNode);
            EventLog.ReportInfo(String.Format("OnImport: calling ILicensingPolicy.OnProductConfigure for product:{0}", GetGuid()));
            // Each policy is told the product is configured only after the base import has
            // finished.
            foreach (ILicensingPolicy lpPolicy in LicensingPolicies)
                lpPolicy.OnProductConfigure();
        } // OnImport

        /// <summary>
        /// Called when import of this item starts.
        /// </summary>
        /// <param name="itemNode">XML node for this solution.</param>
        protected override void OnPreImport(System.Xml.XmlNode itemNode)
        {
            base.OnPreImport(itemNode);
            XmlNode item = null;

            // replication properties
            item = itemNode.SelectSingleNode("supportsReplication");
            // Each setting is changed only when its element is present. Otherwise the value
            // already held is kept.
            if (item != null)
                m_supportsReplication = Convert.ToBoolean(item.InnerText);

            // hierarchy properties
            item = itemNode.SelectSingleNode("supportsHierarchy");
            if (item != null)
                m_supportsHierarchy = Convert.ToBoolean(item.InnerText);

            item = itemNode.SelectSingleNode("hierarchyCompatibility");
            if (item != null)
                m_productHierarchyCompatibility = (ProductHierarchyCompatibility)Enum.Parse(typeof(ProductHierarchyCompatibility), item.InnerText, true);

            item = itemNode.SelectSingleNode("hierarchyIncompatibleVersions");
            if (item != null)
                m_productHierarchyIncompatibleVersions = item.InnerText;

        } // OnPreImport

        /// <summary>
        /// Called by base class when exporting itself to XML.  Derived classes
        /// should always call the base implementation of this method.
        /// </summary>
        /// <param name="xmlBuilder">The <see cref="XmlTextWriter"/> used.</param>
        protected override void OnExport(XmlTextWriter xmlBuilder)
        {
            base.OnExport(xmlBuilder);

            // replication properties
            xmlBuilder.WriteElementString("supportsReplication", m_supportsReplication.ToString());

            // hierarchy properties
            xmlBuilder.WriteElementString("supportsHierarchy", m_supportsHierarchy.ToString());
            // The "g" format writes the member name, which OnPreImport reads back with Enum.Parse.
            xmlBuilder.WriteElementString("hierarchyCompatibility", m_productHierarchyCompatibility.ToString("g"));
            xmlBuilder.WriteElementString("hierarchyIncompatibleVersions", m_productHierarchyIncompatibleVersions);
        } // OnExport

        #endregion

        #region Virtual methods

        public override void Delete()
        {
            // make sure the item is not being used by the licensing policy engine
            // before allowing the delete to go thru
            LicensingPolicyEventProcessor.Instance.SendReinitEventNow();
            Thread.Sleep(5000);

            base.Delete();
        } // Delete

        /// <summary>
        /// Called when the object is being deleted.  Allows the product item to be
        /// removed from the items store in an orderly fashion, removing any child items,
        /// and any child product items.
        /// </summary>
        protected override void OnDelete()
        {
            // Policies are unconfigured first, while the product's child items still exist.
            foreach (ILicensingPolicy lpPolicy in LicensingPolicies)
                lpPolicy.OnProductUnConfigure();
            EventLog.ReportInfo(
                String.Format(
                    "OnDelete: calling ILicensingPolicy.OnProductUnConfigure for product:{0}", GetGuid()));

            // Remove the hostable flag when deleting.  This will allow this
            // item to be removed in the proper order.
            ItemAttributes &= ~ItemAttributes.HostableItem;

            // Find and delete all children recursively.
            using (DatabaseContext context = DatabaseContext.GetContext())
            {
                IDbCommand cmd = context.CreateCommand("spPrepareProductUninstallation");
                cmd.CommandType = CommandType.StoredProcedure;
                context.AddParameter(cmd, "@ProductGuid", DbType.Guid).Value = GetGuid();

                GuidCollection coll = new GuidCollection();

                // Retrieve all child items and child Product items
                IDataReader reader = cmd.ExecuteReader();
                try
                {
                    while (reader.Read())
                    {
                        Guid guid = reader.GetGuid(0);
                        // The stored procedure may return the product's own GUID. It is skipped
                        // here because this product is deleted by base.OnDelete at the end.
                        if (guid != GetGuid())
                        {
                            coll.Add(guid);
                        }
                    }
                }
                finally
                {
                    reader.Dispose();
                }

                bool bContinue = (coll.Count > 0);
                // Items are deleted in repeated passes. An item that throws
                // DeleteChildItemException is retried in the next pass, after the items that
                // depend on it may have been removed. The loop stops when every item is gone or
                // when a pass deletes nothing.
                while (bContinue)
                {
                    bool bDelete = false;
                    GuidCollection leftOver = new GuidCollection();

                    foreach (Guid guid in coll)
                    {
                        try
                        {
                            Item.DeleteItem(guid);
                            bDelete = true;
                        }
                        catch (DeleteChildItemException)
                        {
                            leftOver.Add(guid);
                        }
                    }

                    if (!bDelete)
                    {
                        // No item could be deleted in this pass; stop instead of looping forever.
                        break;
                    }

                    coll = leftOver;
                    bContinue = (coll.Count > 0);
                }

                // Items still left here could not be deleted because of each other, so the delete
                // fails before the base delete runs.
                if (coll.Count > 0)
                    throw new BrireRenException("Failed to delete all items. May have circular dependency here.");
            }

            base.OnDelete();
        }

        /// <summary>
        /// Called when saving the Item.  Allowes a class to save the extra data needed.
        /// </summary>
        /// <param name="bExistingItem">true if item already exists as saved in
        /// the data store.</param>
        protected override void OnSave(bool bExistingItem)
        {
            base.OnSave(bExistingItem);

            using (DatabaseContext context = DatabaseContext.GetContext())
            {
                // This is an upsert of both tables in one batch, so a first save inserts rows and
                // later saves update them. The row is keyed by ProductGuid.
                string cmdTSQL = @"
					IF EXISTS(SELECT [ProductGuid] FROM [Product] WHERE [ProductGuid] = @Guid)
						UPDATE [Product] SET [SupportsReplication] = @SupportsReplication, [SupportsHierarchy] = @SupportsHierarchy WHERE [ProductGuid] = @Guid
					ELSE
						INSERT INTO [Product] ([ProductGuid], [SupportsReplication], [SupportsHierarchy]) VALUES (@Guid, @SupportsReplication, @SupportsHierarchy)

					IF EXISTS(SELECT [ProductGuid] FROM [ProductHierarchyCompatibility] WHERE [ProductGuid] = @Guid)
						UPDATE [ProductHierarchyCompatibility] SET [HierarchyCompatibility] = @HierarchyCompatibility, [HierarchyIncompatibleVersions] = @HierarchyIncompatibleVersions WHERE [ProductGuid] = @Guid
					ELSE
						INSERT INTO [ProductHierarchyCompatibility] ([ProductGuid], [HierarchyCompatibility], [HierarchyIncompatibleVersions] ) VALUES (@Guid, @HierarchyCompatibility, @HierarchyIncompatibleVersions)";

                SqlCommand cmd = context.CreateCommand(cmdTSQL) as SqlCommand;
                SqlParameter param = cmd.Parameters.Add("@Guid", SqlDbType.UniqueIdentifier);
                param.Value = ProductGuid;
                param = cmd.Parameters.Add("@SupportsReplication", SqlDbType.Bit);
                param.Value = SupportsReplication;
                param = cmd.Parameters.Add("@SupportsHierarchy", SqlDbType.Bit);
                param.Value = SupportsHierarchy;
                param = cmd.Parameters.Add("@HierarchyCompatibility", SqlDbType.Int);
                param.Value = (int) HierarchyCompatibility;
                param = cmd.Parameters.Add("@HierarchyIncompatibleVersions", SqlDbType.NVarChar);
                param.Value = HierarchyIncompatibleVersions;
                cmd.ExecuteScalar();
            }
        }

		/// <summary>
		/// Called when loading the Item.  Allowes a class to load the extra data needed.
		/// </summary>
		protected override void OnLoad()
		{
			base.OnLoad ();

			using ( DatabaseContext context = DatabaseContext.GetContext() )
			{
				const string cmdTSQL = @"SELECT p.[SupportsReplication], p.[SupportsHierarchy], phc.[HierarchyCompatibility], phc.[HierarchyIncompatibleVersions] FROM [Product] p LEFT OUTER JOIN [ProductHierarchyCompatibility] phc ON p.[ProductGuid] = phc.[ProductGuid] WHERE p.[ProductGuid] = @Guid";
				SqlCommand cmd = context.CreateCommand( cmdTSQL ) as SqlCommand;

				SqlParameter param = cmd.Parameters.Add("@Guid", SqlDbType.UniqueIdentifier);
				param.Value = ProductGuid;
				
				using ( SqlDataReader reader = cmd.ExecuteReader() )
				{
					if ( null != reader && reader.HasRows )
					{
						// Only the first row is read, since ProductGuid picks a single product.
						reader.Read();
						m_supportsReplication = reader.IsDBNull( 0 ) ? false : reader.GetBoolean( 0 );
						m_supportsHierarchy = reader.IsDBNull( 1 ) ? false : reader.GetBoolean( 1 );
                        // The stored integer is mapped back to the enum through its text form.
                        if (!reader.IsDBNull(2))
                            m_productHierarchyCompatibility = (ProductHierarchyCompatibility)Enum.Parse(typeof(ProductHierarchyCompatibility), reader.GetInt32(2).ToString(), true);
						if(!reader.IsDBNull(3))
						{
							m_productHierarchyIncompatibleVersions = reader.GetString(3);
						}
						reader.Close();
					}
				}
			}
		}

		/// <summary>
		/// Gets a value indicating whether this product can or cannot be replicated.
		/// </summary>
		public override bool IsReplicable
		{
			get { return m_supportsReplication ; }
		}

		/// <summary>
		/// Gets all Classes which are replicable.
		/// </summary>
		public GuidCollection ReplicableClasses
		{
			get 
			{
				// The replicable class list is loaded once and then cached for the life of this
				// object, so changes in the database after the first read are not seen.
				if (this.m_replicableClasses == null)
				{
					using ( DatabaseContext context = DatabaseContext.GetContext() )
					{
						m_replicableClasses = new GuidCollection();
						IDbCommand cmd =  context.CreateCommand("SELECT ClassGuid FROM ClassProductReplication WHERE ProductGuid = @guid AND Replicable = 1");
						IDbDataParameter param = cmd.CreateParameter();
						param.ParameterName = "@guid";
						param.DbType = DbType.Guid;
						param.Direction = ParameterDirection.Input;
						param.Value = GetGuid();
						cmd.Parameters.Add(param);

						IDataReader reader = cmd.ExecuteReader();
						try
						{
							while (reader.Read())
							{
								m_replicableClasses.Add(reader.GetGuid(0));
							}
						}
						finally
						{
							reader.Close();
						}
					}
				}
				return m_replicableClasses; 
			}
		}

        private GuidCollection m_replicableClasses = null;

        #endregion
    } // Product

    #endregion
    #region Solution class.

    /// <summary>
    /// Base class for old solution item based classes.
    /// </summary>
    [Serializable]
    [Guid("AD741D40-4783-4f44-8AAB-E8E225B6AE02")]
    public abstract class Solution : Product, ILegacyItemConversion, IItem
    {

        #region Data members
        private string m_configurationXml = String.Empty;
		private string m_legacyXml = string.Empty;
		#endregion

		#region Publics
		/// <summary>
		/// provides access to the legacy ('5.5') xml.  It will be alivable
		/// until the ItemInstance table is refactored.
		/// </summary>
		public string LegacyXml
		{
			get 
			{
				return m_legacyXml;
			}
		}

		/// <summary>
		/// The licensing policy class of an older solution, built from the product guid; null uses the product's policies.
		/// </summary>
		public virtual Type LicensingPolicyType
		{
			get { return null; }
		}

		public override ILicensingPolicy[] LicensingPolicies
		{
			get
			{
				if (LicensingPolicyType == null)
					return base.LicensingPolicies;
				return new ILicensingPolicy[] { (ILicensingPolicy)Activator.CreateInstance(LicensingPolicyType, GetGuid()) };
			}
		}
		#endregion

		#region Protected Methods
		/// <summary>
		/// configuration Xml which is used for licensing overrides.
		/// </summary>
		protected string ConfigurationXml 
		{
			get { return m_configurationXml; }
		}


		/// <summary>
		/// Called by base class when exporting itself to XML.
		/// </summary>
		/// <param name="xmlBuilder"></param>
		protected override void  OnToXml(XmlTextWriter xmlBuilder)
		{
			base.OnToXml (xmlBuilder);

			//output 55 legacy info
			xmlBuilder.WriteStartElement("legacyXml");
			// The legacy XML is written raw without escaping, so it has to be well-formed markup
			// or empty for the output to stay valid.
			xmlBuilder.WriteRaw(m_legacyXml);
			xmlBuilder.WriteEndElement();
		}

		/// <summary>
		/// called by base class when instantiating itself from XML.
		/// </summary>
		/// <param name="itemElem"></param>
		protected override void OnFromXml(XmlNode itemElem)
		{
			base.OnFromXml (itemElem);

			XmlNode itemChildNode = itemElem.SelectSingleNode("SolutionConfiguration");
			if ( null != itemChildNode )
				m_configurationXml = itemChildNode.OuterXml;
			else
				m_configurationXml = String.Empty;

			itemChildNode = itemElem.SelectSingleNode("legacyXml");
			if ( null != itemChildNode )
				m_legacyXml = itemChildNode.InnerXml;
			else
				m_legacyXml = String.Empty;
		}

		/// <summary>
		/// 5_5 item xml is not supported; always throws.
		/// </summary>
		/// <param name="itemNode"></param>
		[Obsolete("5_5 item xml is not supported.  This function has been changed to throw an exception.")]
		protected override void OnFromLegacyXml(XmlNode itemNode)
		{
			throw new NotSupportedException("5_5 item xml is not supported.");
		}


		/// <summary>
		/// 5_5 item xml is not supported; always throws.
		/// </summary>
		/// <param name="legacySolnNode"></param>
		[Obsolete("5_5 item xml is not supported. This function has been changed to throw an exception.")]
		protected override void OnImportLegacy(XmlNode legacySolnNode)
		{
			throw new NotSupportedException("5_5 item xml is not supported.");
		}

		#endregion

        #region Private/Protected methods
		/// <summary>
		/// Pluralizes a legacy type.
		/// </summary>
		/// <param name="type">The type to pluralize.</param>
		/// <returns>The pluralized string.</returns>
		protected string GetLegacyTypePlural( string type )
		{
			// The type must not be null. A trailing "y" becomes "ies", as in "Policy" to
			// "Policies", and any other ending just adds "s". The check is case-sensitive, so a
			// trailing "Y" gets "s".
			if ( type.EndsWith( "y" ) )
			{
				return type.Remove( type.Length - 1, 1 ) + "ies";
			}
			else
				return type + "s";
		}

        
        #endregion

    } // Solution

    #endregion

} // namespace Brareza.NS.StandardItems.Product
