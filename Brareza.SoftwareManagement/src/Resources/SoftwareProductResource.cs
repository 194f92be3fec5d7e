using System;
using System.Data;
using System.Xml;
using System.ComponentModel;
using System.Collections;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;

using Brareza.Common;
using Brareza.DotNetLib.Xml;
using Brareza.NS;
using Brareza.NS.DataAccessLayer;
using Brareza.NS.Exceptions;
using Brareza.NS.ItemManagement;
using Brareza.NS.Logging;
using Brareza.NS.ResourceManagement;
using Brareza.NS.Security;
using Brareza.NS.StandardItems;
using Brareza.NS.UI;
using Brareza.Reporting.DataSource;
using Brareza.Resource;
using Brareza.SoftwareManagement;
using Brareza.SoftwareManagement.Constants;
using ResourceAssociations = Brareza.SoftwareManagement.Constants.ResourceAssociations;
using Brareza.SoftwareManagement.DataClasses;
using Brareza.SoftwareManagement.Filters;
using Brareza.SoftwareManagement.Resources;
using Brareza.SoftwareManagement.SDK;
using Brareza.SoftwareManagement.SearchEngine;
using Brareza.SoftwareManagement.Utilities;
using Brareza.Profiling.CodeProfiling;

using Brareza.InventoryRuleManagement;

namespace Brareza.SoftwareManagement.Resources
{
	/// <summary>
	/// SoftwareProductResource class
	/// </summary>
	[Serializable]
    [System.Runtime.InteropServices.Guid( "AA34B7C1-1C65-4085-A9D1-E7F83D633B2F" ) ]
    public class SoftwareProductResource : HashedResource, ISearchable
    {
        internal const string ProductKey = "vendor|product";

        /// <summary>
        /// Default constructor
        /// </summary>
        public SoftwareProductResource() : base( ResourceTypes.SoftwareProduct )
        {
        }

        /// <summary>
        /// Gets the collection of the guids of components assigned to this product resource
        /// </summary>
        [Obsolete("SoftwareReleaseGuids has been deprecated.  Use the SoftwareReleases collection instead.",false)]
        public GuidCollection SoftwareReleaseGuids
        {
            get
            {
                return new GuidCollection(
                    ResourceData.ParentResourceAssociations[ResourceAssociations.SoftwareProductToSoftwareComponent].Resources);
            }
        }

		/// <summary>
		/// Gets/Sets the SoftwareProduct version
		/// </summary>
		[System.Diagnostics.CodeAnalysis.SuppressMessage( "Microsoft.Maintainability", "CA1507:UseNamedArgumentsWhenCallingSomeMethods", MessageId = "Brareza.SoftwareManagement.Utilities.DataclassHelper.GetStringColumn(Brareza.Resource.ResourceItem,System.Guid,System.String)" )]
        public string Version
        {
            get { using (CodeProfiler.StartProfiling("SoftwareProductResource.cs", "get_Version"))
			{
				// Use the helper class to get the column since it might not exist
				string value = DataclassHelper.GetStringColumn(this,
					Constants.DataClasses.SoftwareProductVersion.TableName, "Version");

				// If the value is null then return String.Empty
				return (value != null) ? value : string.Empty;
			}}
            set { using (CodeProfiler.StartProfiling("SoftwareProductResource.cs", "set_Version"))
			{	
				// Use the helper class to set the column since it might not exist
				DataclassHelper.SetTableColumn(this, Constants.DataClasses.SoftwareProductVersion.TableName, "Version", value);
			}}
        }

		/// <summary>
		/// Gets/Sets the SoftwareProduct's state (managed/unmanaged).
		/// </summary>
        [System.Diagnostics.CodeAnalysis.SuppressMessage( "Microsoft.Maintainability", "CA1507:UseNamedArgumentsWhenCallingSomeMethods", MessageId = "Brareza.SoftwareManagement.Utilities.DataclassHelper.GetStringColumn(Brareza.Resource.ResourceItem,System.Guid,System.String)" )]
        public int IsManaged
        {
            // Convert.ToInt32 on null returns 0, so a missing state row reads as 0. A non-numeric
            // string throws FormatException.
            get { using (CodeProfiler.StartProfiling("SoftwareProductResource.cs", "get_State"))
			{
				// Use the helper class to get the column since it might not exist
				return Convert.ToInt32(DataclassHelper.GetStringColumn(this, 
					Constants.DataClasses.SoftwareProductState.TableName, "IsManaged"));
			}}
            set { using (CodeProfiler.StartProfiling("SoftwareProductResource.cs", "set_State"))
			{
				// Use the helper class to set the column since it might not exist
				DataclassHelper.SetTableColumn(this, 
					Constants.DataClasses.SoftwareProductState.TableName, "IsManaged", value);
			}}
        }
        
		/// <summary>
		/// Gets/Sets the SoftwareProduct Company (Vendor)
		/// </summary>
		public Guid Company
		{
			get {return (ResourceData.ParentResourceAssociations[ResourceAssociations.SoftwareProductToVendorGuid].SingletonResource);}
			set {ResourceData.ParentResourceAssociations[ResourceAssociations.SoftwareProductToVendorGuid].SingletonResource = value;}
		}
		
		/// <summary>
		/// Gets/Sets the SoftwareProduct's associated deliverable component
		/// </summary>
		public Guid DeliverableComponent
		{
			get { return ResourceData.ParentResourceAssociations[ResourceAssociations.SoftwareProductToPrimaryDeliverableComponent].SingletonResource; }
			//Verify that component is deliverable before allowing set of the new deliverable
			set 
			{
				// The component must load and be deliverable before the association changes. If
				// either check throws, the previous deliverable component stays in place.
				SoftwareComponentResource component = Item.GetItem(value) as SoftwareComponentResource;

				if(component == null)
				{
					throw new BrireRenException(string.Format("Software component {0} cannot be loaded", value));
				}
				
				if(!component.IsDeliverable)
				{
					throw new BrireRenException(string.Format("Software component {0} cannot be set as deliverable for the product {1}, because it does not have associated packages or commandlines", value, this));
				}

				ResourceData.ParentResourceAssociations[ResourceAssociations.SoftwareProductToPrimaryDeliverableComponent].SingletonResource = value;
			}
		}
		
		/// <summary>
		/// Gets/Sets the SoftwareProduct's associated software type
		/// </summary>
		public Guid SoftwareType
		{
			get { return ResourceData.ParentResourceAssociations[ResourceAssociations.SoftwareProductToSoftwareTypeGuid].SingletonResource; }
			set { ResourceData.ParentResourceAssociations[ResourceAssociations.SoftwareProductToSoftwareTypeGuid].SingletonResource = value; }
		}

		/// <summary>
		/// Gets/Sets the SoftwareProduct's alias list
		/// </summary>
		[System.Diagnostics.CodeAnalysis.SuppressMessage( "Microsoft.Performance", "CA1804:RemoveUnusedLocals", MessageId = "strAlias" )]
		public SoftwareManagementCollection<string> Aliases
		{
			get 
			{
				// Each read builds a fresh collection from the current rows. Its callback writes
				// through to the table or the database, so Remove and Clear hit the database
				// immediately while Add only changes in-memory rows.
				SoftwareManagementCollection<string> aliases = new SoftwareManagementCollection<string>(new SoftwareManagementCollection<string>.ItemCallback(AliasItemCallback));
				foreach(ProductKnownAsRow row in this.ProductKnownAsRows)
				{
					// InternalAdd fills the collection without firing the callback, so reading the
					// aliases never writes them back.
					aliases.InternalAdd(row.Name);
				}

				return aliases;
			}
		}

        /// <summary>
        /// Each access runs a fresh query; cache the result from the extension method instead of
        /// reading the property repeatedly.
        /// </summary>
        [Obsolete("Property goes to DB on every access, extremely slow w/out a notice. Use extension method: Get...() JD @ 2021/06/12")]
        public SoftwareManagementCollection SoftwareComponents
        {
            get { return this.GetSoftwareComponents(); }
        }

        [Obsolete("Property goes to DB on every access, extremely slow w/out a notice. Use extension method: Get...() JD @ 2021/06/12")]
        public SoftwareManagementCollection SoftwareReleases
        {
            get { return this.GetSoftwareReleases(); }
        }

        [Obsolete("Property goes to DB on every access, extremely slow w/out a notice. Use extension method: Get...() JD @ 2021/06/12")]
        public SoftwareManagementCollection ServicePacks
        {
            get { return this.GetServicePacks(); }
        }

        [Obsolete("Property goes to DB on every access, extremely slow w/out a notice. Use extension method: Get...() JD @ 2021/06/12")]
        public SoftwareManagementCollection SoftwareUpdates
        {
            get { return this.GetSoftwareUpdates(); }
        }

        /// <summary>
        /// Shortcut to the underlying resource data
        /// </summary>
        private ResourceData ResourceData
        {
            get { return base.Data as ResourceData; }
        }

        /// <summary>
		/// Save the resource, set the key using product name and company, if its duplicate an exception will be thrown
		/// </summary>
		public void SaveWithKeyUpdate(bool replaceKey= true)
		{
			// Add the key with Name|Company data set if the data is there.  Otherwise, just save it.
			if((!string.IsNullOrEmpty(this.Name)) && (this.Company != Guid.Empty) &&
				(!string.IsNullOrEmpty(Item.GetName(this.Company))))
			{
                var key = BuildProductKey(this.Name, Item.GetName(this.Company));
                // ReplaceKey drops the existing product key; AddKey keeps it alongside the new
                // one, so a renamed product stays findable under its old key. Either way a clash
                // with another product throws as described above.
                if (replaceKey)
                {
                    this.ReplaceKey(key);
                }
                else
                {
                    this.AddKey(key);
                }
			}
			
			// Save runs even when no key was built.
			this.Save();
		}

        protected override void OnPreImport(XmlNode itemNode)
        {
            // The legacy dataclass is rewritten in the incoming XML before base import runs, so
            // the base import only ever sees the new filter format.
            ConvertLegacyFilters(itemNode);
            base.OnPreImport(itemNode);
        }

        internal static void ConvertLegacyFilters(XmlNode itemNode)
        {
            if (itemNode == null)
            {
                return;
            }

            // Only the first matching dataclass and its first row are converted; further rows are
            // ignored.
            var oldDataclassNode = itemNode.SelectSingleNode("resourceData/dataclasses/dataclass[@guid='f27b37c9-7896-4c26-a3a5-0ec51232c4d2']");
            if (oldDataclassNode == null)
            {
                if (EventLog.IsVerbose)
                {
                    EventLog.ReportVerbose("No legacy filter dataclass detected");
                }
                return;
            }

            var rowNode = oldDataclassNode.SelectSingleNode("row");
            if (rowNode == null)
            {
                // A legacy dataclass with no row is logged and left in the XML unchanged.
                EventLog.ReportException("Invalid legacy dataclass detected", null);
                return;
            }

            var dataclassParent = oldDataclassNode.ParentNode;
            var ownerDoc = oldDataclassNode.OwnerDocument;
            if (ownerDoc == null || dataclassParent == null)
            {
                EventLog.ReportException("Item XML format is not valid", null);
                return;
            }

            string nameFilter = string.Empty;
            string companyFilter = string.Empty;
            string versionFilter = string.Empty;

            // Each column may be stored either as a row attribute or as a child element; the
            // attribute wins when both exist. A column missing in both forms becomes an empty
            // filter.
            if (rowNode.Attributes != null && rowNode.Attributes["c1"] != null)
            {
                nameFilter = rowNode.Attributes["c1"].Value;
            }
            else
            {
                var nameNode = rowNode.SelectSingleNode("c1");
                if (nameNode != null)
                {
                    nameFilter = nameNode.InnerText;
                }
            }

            if (rowNode.Attributes != null && rowNode.Attributes["c2"] != null)
            {
                companyFilter = rowNode.Attributes["c2"].Value;
            }
            else
            {
                var companyNode = rowNode.SelectSingleNode("c2");
                if (companyNode != null)
                {
                    companyFilter = companyNode.InnerText;
                }
            }

            if (rowNode.Attributes != null && rowNode.Attributes["c3"] != null)
            {
                versionFilter = rowNode.Attributes["c3"].Value;
            }
            else
            {
                var versionNode = rowNode.SelectSingleNode("c3");
                if (versionNode != null)
                {
                    versionFilter = versionNode.InnerText;
                }
            }

            // The name, company and version values are passed through untouched into the new
            // filter dataclass.
            string filterXml = ProductManagementInternal.CreateProductFilterRawDataclass(new LegacySoftwareProductFilter() { NameFilter = nameFilter, CompanyFilter = companyFilter, VersionFilter = versionFilter });
            XmlDocument filterDoc = new XmlDocument();
            try
            {
                filterDoc.LoadXml(filterXml);
                // The old node is removed only once the replacement has parsed. On malformed
                // generated XML the original dataclass stays and the failure is only logged.
                if (filterDoc.DocumentElement != null)
                {
                    dataclassParent.RemoveChild(oldDataclassNode);
                    // ImportNode is needed because filterDoc's nodes belong to a different
                    // XmlDocument and cannot be appended to this one directly.
                    dataclassParent.AppendChild(ownerDoc.ImportNode(filterDoc.DocumentElement, true));
                }
            }
            catch (XmlException ex)
            {
                EventLog.ReportException("Failed to convert legacy filters dataclass", ex);
            }
        }


        /// <summary>
        /// Builds the product-level ResourceKey
        /// </summary>
        /// <param name="sName">Name of the product</param>
        /// <param name="sCompany">Company of the product</param>
        public static ResourceKey BuildProductKey(string sName, string sCompany)
        {
            // The key type string "vendor|product" pairs with the value "COMPANY|NAME" built from
            // the company name, not from its Guid, so renaming a vendor changes the key of every
            // product built after the rename.
            return new ResourceKey(ProductKey, BuildComponentResourceKey(sName, sCompany));
        }

		/// <summary>
		/// Builds the component-level key referenced by both generic and vendor-specific products
		/// </summary>
		/// <param name="sName">Name of the component/product</param>
		/// <param name="sCompany">Company of the component/product</param>
        public static string BuildComponentResourceKey(string sName, string sCompany)
        {
            string key = String.Empty;

			// Null, empty and whitespace-only inputs all become an empty string, so a product with
			// no vendor yields a key like "|SETUP".
			string name = !String.IsNullOrEmpty( sName ) ? sName.Trim() : String.Empty;
			string company = !String.IsNullOrEmpty( sCompany ) ? sCompany.Trim() : String.Empty;

			// Caps keep the key within the key column width: 75 company characters, one separator
			// and 179 name characters make at most 255 characters. Truncation happens after
			// trimming, so inner spaces count toward the cap.
			name = ( name.Length > 179 ) ? name.Substring( 0, 179 ) : name;
			company = ( company.Length > 75 ) ? company.Substring( 0, 75 ) : company;

            key += company;
            key += "|";
            key += name;

            // Upper-casing makes the key case-insensitive: name " Office " and company "Contoso"
            // give "CONTOSO|OFFICE". Any two inputs that differ only in case or outer spaces
            // therefore count as duplicates.
            return key.ToUpper();
        }

		/// <summary>
		/// Returns a collection of all SoftwareProduct products
		/// </summary>
		/// <returns>A collection of SoftwareProductResources</returns>
        public static SoftwareManagementReadOnlyCollection GetSoftwareProducts()
        {
            // The second argument to ExecuteGuidList is passed through as given. The result lists
            // every product with no paging.
            List<Guid> productGuids = DatabaseAbilities.ExecuteGuidList("select Guid from vSoftwareProductResource", 5);

            return new SoftwareManagementReadOnlyCollection(productGuids);
        }

		/// <summary>
		/// Finds a duplicate matching product, if any.  
		/// </summary>
		/// <param name="strName">Product name of the item</param>
		/// <param name="strCompany">Company of the item</param>
		/// <returns>Returns the guid of the product found</returns>
		[System.Diagnostics.CodeAnalysis.SuppressMessage( "CSharpWarnings::CS0168", "CS0168", Justification="We are fine with not doing anything if we cant find it." )]
        public static Guid FindDuplicateProduct(string strName, string strCompany)
        {
            SoftwareProductResource product = null;

            // An empty name never queries the store and is reported as "no duplicate". Callers
            // that need a name must check it themselves, as CreateSoftwareProduct does.
            if (!String.IsNullOrEmpty(strName))
            {
                try
                {
                    product = Brareza.NS.ResourceManagement.Resource.GetResourceByKey(ResourceTypes.SoftwareProduct, BuildProductKey(strName, strCompany)) as SoftwareProductResource;
                }
                catch (BrireRenItemNotFoundException)
                {
                }
            }

            if (product == null)
            {
                return Guid.Empty;
            }

            return product.Guid;
        }

		/// <summary>
		/// Creates a new SoftwareProductResource
		/// </summary>
		/// <param name="name">Name of the product</param>
		/// <param name="description">Description of the product</param>
		/// <param name="gCompany">Guid of the company associated with the product</param>
		/// <returns>The new product resource</returns>
		public static SoftwareProductResource CreateSoftwareProduct(string name, string  description, Guid gCompany)
		{
			if (String.IsNullOrEmpty(name))
            {
                throw new BrireRenException("Unable to create product due to Name parameter being blank");
            }

			// With no company the key is built from an empty company, so vendorless products with
			// the same name collide with each other.
			string strCompany = String.Empty;
			{
				if (gCompany != Guid.Empty)
				{
					strCompany = Item.GetName(gCompany);
				}
			}

			// The duplicate check and the Create call are separate steps, so two concurrent
			// creations can both pass this check.
			if (FindDuplicateProduct(name, strCompany) != Guid.Empty)
            {
                throw new BrireRenItemAlreadyExistsException("A software product matching the key of the one you are creating already exists");
            }
			
			
			SoftwareProductResource softwareProduct = new SoftwareProductResource();
			
			softwareProduct.Name = name;
			softwareProduct.Description = description;

			if (gCompany != Guid.Empty)
			{
				softwareProduct.Company = gCompany;
			}

			// The key is added before Create so it is stored together with the new item.
			softwareProduct.Keys.Add(BuildProductKey(name, strCompany));
			
			softwareProduct.Create(Constants.Guids.Product);

			return softwareProduct;
		}

#region Resource over-rides
		/// <summary>
		/// Called when the resource is imported.  Here we want to import any xml for any related tables.
		/// </summary>
		/// <param name="itemNode">The item's xml</param>
		protected override void OnImport( XmlNode itemNode )
		{
			// call the base import
			base.OnImport( itemNode );

			// call the related table import 
			IResourceData rawData = base.Data as IResourceData;
			// Import of related tables only happens when the data is the concrete ResourceData
			// type; any other implementation skips it.
			ResourceData data = rawData as ResourceData;
			if ( data != null )
			{
				data.Import( itemNode );
			}
		}

		/// <summary>
		/// Called when the resource is exported.  Here we want to export any child assocation tables into the xml.
		/// </summary>
		/// <param name="xmlBuilder">The xml writer to use to build the xml.</param>
		protected override void OnExport( XmlTextWriter xmlBuilder )
		{
			// call the base export
            base.OnExport(xmlBuilder);

			// Save any child assoications into the export.
			Helpers.ExportChildResourceAssociations(this, xmlBuilder);
           }
		protected ProductKnownAsDataTable ProductKnownAsDataTable 
		{ 
			get { return base.Data.Tables[Constants.DataClasses.ProductKnownAs.TableGuid] as Brareza.SoftwareManagement.DataClasses.ProductKnownAsDataTable; }	
		}

		
		/// <summary>
		/// Shortcut to the underlying DataRow collection
		/// </summary>
		protected DataRowCollection ProductKnownAsRows
		{
			get { return this.ProductKnownAsDataTable.Rows; }
		}

        #endregion

        #region Private methods

		/// <summary>
		/// Callback for the SoftwareProduct alias collection object
		/// </summary>
		/// <param name="sAlias">The alias to add / remove / clear</param>
		/// <param name="operation">The operation to perform on the database</param>
		private void AliasItemCallback(string sAlias, SoftwareManagementCollection<string>.Operations operation)
		{
            switch (operation)
            {
				case (SoftwareManagementCollection<string>.Operations.Add):
					this.ProductKnownAsDataTable.AddKnownAsEntry(sAlias);
                    break;
				case (SoftwareManagementCollection<string>.Operations.Remove):
					ProdKnownAsDataAccessLayer.Instance.spProdKnownAsDelete(this.Guid, sAlias);      
                    break;
				case (SoftwareManagementCollection<string>.Operations.Clear):
					// A null alias asks the delete procedure to remove every alias of this
					// product.
					ProdKnownAsDataAccessLayer.Instance.spProdKnownAsDelete(this.Guid, null);
                    break;
            }
		}

        protected override void OnGetCurrentContextMenu(Hashtable args, ContextMenu contextMenu)
        {
            base.OnGetCurrentContextMenu(args, contextMenu);
        }

        protected override string OnGetTreeNodeImage(TreeNodeImage treeNodeImage)
        {
            return "/Brareza/Icons/SETUP.ICO";
        }

        public override bool IsCacheable
        {
            get
            {
                return true;
            }
        }

        #endregion


        #region ISearchable Members

        public Guid SearchEngineClassGuid
        {
            get { return typeof(SearchSoftwareProduct).GUID; }
        }

        #endregion
    }
}
