using System;
using System.IO;
using System.Web.UI;
using System.Diagnostics.CodeAnalysis;
using System.ComponentModel;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlTypes;
using System.Runtime.InteropServices;
using System.Xml;

using Brareza.Common;
using Brareza.NS.Exceptions;
using Brareza.NS.ItemManagement;
using Brareza.NS.Logging;
using Brareza.NS.Utilities;
using Brareza.Resource;
using Brareza.NS;
using Brareza.NS.Security;
using Brareza.NS.StandardItems;
using Brareza.SoftwareManagement;
using Brareza.SoftwareManagement.DataClasses;
using Brareza.SoftwareManagement.Utilities;
using Brareza.SoftwareManagement.SearchEngine;

namespace Brareza.SoftwareManagement.Resources
{
	/// <summary>
	/// The SoftwareReleaseResource class is an implementation of the ResourceItem 
	/// class. It is the class that represents software release resources in the database.
	/// </summary>
	[Serializable, Guid("B6FE92FD-D5AC-4dc2-A023-A56C2973A413")]
	public class SoftwareReleaseResource : SoftwareComponentResource
	{
        #region Constructors
		/// <summary>
		/// Constructor.
		/// </summary>
		///	<remarks>
		/// Creates the instance with the appropriate default resource type.
        /// </remarks>
		public SoftwareReleaseResource() : base(Constants.ResourceTypes.SoftwareRelease)
		{
		}

		/// <summary>
		/// Constructor.
		/// </summary>
		///	<remarks>
		/// Creates the instance with the supplied resource type
        /// </remarks>
		public SoftwareReleaseResource(Guid guidResourceType) : base(guidResourceType)
		{
		}

        #endregion Constructors

        #region Protected Members

        /// <summary>
        /// Protected accessor for the ResourceData---wraps the protected base property
        /// </summary>
        protected ResourceData ResourceData
		{
			get
			{
				// Data is cast with "as", so this yields null rather than throwing when the
				// underlying data object is not a ResourceData.
				return( Data as ResourceData );
			}
		}

        #endregion Protected Members

        #region Public Members

        /// <summary>
        /// Returns a collection of software update resources that apply to this 
        /// release.
        /// </summary>
        /// <exception cref="BrireRenSecurityException " >The user does not have sufficient access to the association to read the data.</exception>
        public SoftwareManagementCollection ApplicableSoftwareUpdates
        {
            get
            {
                // The indexer returns null when the caller lacks read access to the association,
                // and that case is reported as a security failure rather than as an empty list.
                IResourceAssociations associations = Data.ChildResourceAssociations[Constants.ResourceAssociations.SoftwareUpdateAppliesToSoftwareRelease];
                if (associations == null)
                {
                    // The warning is logged before the throw so the missing permission still shows
                    // up in the event log if a caller swallows the exception.
                    EventLog.ReportWarning("The user does not have access to the service packs for the referenced software resource. Check that the user has read permissions for the \"Software Update Applies To Software Release\" resource association.");
                    throw new BrireRenSecurityException("The user does not have access to the service packs for the referenced software resource. Check that the user has read permissions for the \"Software Update Applies To Software Release\" resource association.");
                }
                else
                {
                    // A non-null association set, even an empty one, is wrapped as it is, so
                    // callers get an empty collection and no exception when nothing applies.
                    return new SoftwareManagementCollection(associations);
                }
            }
        }

        /// <summary>
        /// Returns a collection of service packs that can apply to this release.
        /// </summary>
        /// <exception cref="BrireRenSecurityException " >The user does not have sufficient access to the association to read the data.</exception>
		public SoftwareManagementCollection ApplicableServicePacks
		{
			get
			{
				// This follows the same rule as ApplicableSoftwareUpdates: a null association
				// means no read permission and is raised as an BrireRenSecurityException.
				IResourceAssociations associations = Data.ChildResourceAssociations[Constants.ResourceAssociations.ServicePackAppliesToSoftwareRelease];
				if (associations == null)
				{
                    EventLog.ReportWarning("The user does not have access to the service packs for the referenced software resource. Check that the user has read permissions for the \"Service Pack Applies To Software Release\" resource association.");
                    throw new BrireRenSecurityException("The user does not have access to the service packs for the referenced software resource. Check that the user has read permissions for the \"Service Pack Applies To Software Release\" resource association.");
                }
				else
				{
					return new SoftwareManagementCollection(associations);
				}
			}
		}

        /// <summary>
        /// Returns the dependent items of this resource.
        /// </summary>
        /// <returns></returns>
        public override GuidCollection GetDependentItems()
        {
            // This override adds nothing and defers entirely to the base implementation.
            return base.GetDependentItems();
        }

        #endregion Public Members

        #region Support Methods

        protected override void OnRestoreState(System.Xml.XmlElement restoreXmlElement)
        {
            // On an import with the overwrite option the base restore is skipped, so resource keys
            // are not restored onto the existing item; only a profiling parameter records the
            // skip.
            if (IsSoftwareImportWithOverwriteOption)
            {
                // skip restoring resource keys
                Brareza.Profiling.CodeProfiling.CodeProfiler.AttachFunctionParameter("RestoreKeys", false);
            }
            else
            {
                base.OnRestoreState(restoreXmlElement);
            }
        }

		protected override string DefaultImageUrl
        {
            get { return "/Brareza/SoftwareManagement/Images/Software Release.png"; }
        }

        /// <summary>
        /// Creates a new SoftwareRelease Resource
        /// </summary>
        /// <param name="name">Name for the new Software Release</param>
        /// <param name="version">Version for the new Software Release</param>
        /// <param name="product">GUID of the Software Product that will contain this Software Release</param>
        /// <returns></returns>
        public static SoftwareReleaseResource CreateSoftwareRelease(string name, string version,Guid product)
        {
            // The cast is valid because the type passed is SoftwareRelease, so the factory creates
            // that type.
            return (SoftwareReleaseResource)CreateSoftwareComponent( name,  version, product,  Constants.ResourceTypes.SoftwareRelease,true);
        }

        /// <summary>
        /// Gets a ReadOnlyCollection of all SoftwareRelease resources
        /// </summary>
        /// <returns>ReadOnlyCollection of all SoftwareRelease resources</returns>
        public static SoftwareManagementReadOnlyCollection GetSoftwareReleases()
        {
            // This reads every release Guid from the view with no filtering; the 5 is passed
            // through to ExecuteGuidList unchanged.
            List<Guid> itemList = Brareza.NS.DataAccessLayer.DatabaseAbilities.ExecuteGuidList("select Guid from vSoftwareReleaseResource", 5);
            return new SoftwareManagementReadOnlyCollection(itemList);
        }
		
        #endregion Support Methods

        #region ITreeNode Region

        /// <summary>
        /// Returns the node image for this SoftwareResource
        /// </summary>
        /// <param name="treeNodeImage">The type of node image</param>
        /// <returns>The image associated with the SoftwareResource</returns>
        protected override string OnGetTreeNodeImage(TreeNodeImage treeNodeImage)
        {
            
            return "/Brareza/SoftwareManagement/Images/Software Release.gif";
            
        }

        /// <summary>
        /// This method allows one to return a custom url to be used for the Item when the user double-clicks on the item
        /// within the tree view.  It can be useful to override this method and return a url pre-populated with the
        /// Guid of this item.  Please note that no query string parameters should be included in the url as the Guid
        /// parameter will automatically be appended to the end of the url when the user double-clicks.
        /// </summary>
        /// <param name="args">Parameters passed to methods delegated to from the browser, used primarily for post backs.
        /// <p>The args hashtable may include the following parameters:</p>
        /// <list type="definition">
        /// 	<item>
        /// 		<term>TreeNodeArgs</term>
        /// 		<description>The optional query string parameters portion of the url (the portion passed to the browser
        /// after the ? in the url string, including both the parameter name and values).</description>
        /// 	</item>
        /// </list>
        /// </param>
        /// <returns>
        /// <p>The process's output (the HTML/ASP.NET server control code to be output to the browser).</p>
        /// <p>The URL is returned from this method.  This method should be overridden instead of overriding the OnBaseUrl method, as 
        /// there is additional functionality that takes place when creating the URL for the item when someone double clicks on
        /// the item.</p>
        /// <p>Simply override this method with something like:</p>
        /// <code>
        /// return "myCustomPage.aspx?resourceGuid=" + this.Guid.ToString();
        /// </code>
        /// <p>If url values are to be passed back to the browser, they may be passed back in the TreeNode object
        /// in a TreeNodeArgs collection.  Use for post backs that require a Url change.</p>
        /// </returns>
        /// <remarks>
        /// Used for post backs.
        /// </remarks>
        protected override string OnGetBaseUrl(Hashtable args)
        {
            return "/Brareza/SoftwareManagement/Resources/SoftwareComponentResourceView.aspx";
        }
		
        #endregion ITreeNode Region
    }

	/// <summary>
	/// The SoftwareTypeResource class is an implementation of the ResourceItem 
	/// class. It is the class that represents software type resources in the database.
	/// </summary>
	[Serializable, Guid("194DBA8F-908F-4034-A59F-F22785129043")]
	public class SoftwareTypeResource : ResourceManagementItem, IItemCache, ISearchable
	{
		#region Constructors

		/// <summary>
		/// Constructor.
		/// </summary>
		///	<remarks>
		/// Creates the instance with the appropriate default resource type.
		/// </remarks>
		public SoftwareTypeResource() : base(Constants.ResourceTypes.SoftwareType)
		{
		}
  
		#endregion Constructors

		#region Public Members

        /// <summary>
        /// Obtains all of the software products from this software type instance
        /// </summary>
        public SoftwareManagementCollection SoftwareProducts
        {
            get
            {
                // There is no null check here, unlike ApplicableSoftwareUpdates, so a null
                // association set is passed straight into the collection constructor.
                SoftwareManagementCollection softwareProducts = new SoftwareManagementCollection(Data.ChildResourceAssociations[Constants.ResourceAssociations.SoftwareProductToSoftwareType]);
                return softwareProducts;
            }
        }

		/// <summary>
		/// Gets all of the software types from the database.
		/// </summary>
		/// <returns></returns>
		public static SoftwareManagementReadOnlyCollection GetSoftwareTypes()
		{
			List<Guid> SoftwareTypeResourceIds = Brareza.NS.DataAccessLayer.DatabaseAbilities.ExecuteGuidList("select Guid from vSoftwareTypeResource", 5);
			return new SoftwareManagementReadOnlyCollection(SoftwareTypeResourceIds);
		}

        /// <summary>
        /// Tests to see if a Software Type exists that has the same name as the supplied string.
        /// </summary>
        /// <param name="Name">The name to test for duplicate SoftwareType against</param>
        /// <returns>Returns the guid of the duplicate rule if found, else returns Guid.Empty</returns>
        public static Guid FindDuplicateSoftwareType(string Name)
        {
            Guid guid = Guid.Empty;
            DataSet dataSet = null;

            XmlDocument xmlDoc = new XmlDocument();
            // The name is placed inside a CDATA section without escaping, so a name containing
            // "]]>" would break the XML; the match is exact and case sensitive.
            xmlDoc.InnerXml = "<SearchEntries><SearchEntry><SearchOn>Name</SearchOn><Criteria>equals</Criteria><Value><![CDATA["
                + Name + "]]></Value><CaseSensitive>1</CaseSensitive></SearchEntry></SearchEntries>";
            SearchSoftwareType searchSoftwareType = new SearchSoftwareType();
            dataSet = searchSoftwareType.SearchSoftwareResources(xmlDoc);

            // A Guid is returned only when exactly one row matches; zero rows, several rows or a
            // null DataSet all give Guid.Empty.
            if (dataSet != null && dataSet.Tables[0].Rows.Count > 0 && dataSet.Tables[0].Rows.Count == 1)
            {
                guid = new Guid(dataSet.Tables[0].Rows[0]["Guid"].ToString());
            }

            return guid;
        }

		/// <summary>
		/// Convenience method to create a new Software Type resource of type SoftwareTypeResource.
		/// </summary>
		/// <param name="name">Software Type name</param>
        /// <param name="description">Software Type description</param>
		/// <returns>A new Software Type resource instance</returns>
		public static SoftwareTypeResource CreateSoftwareType(string name, string description)
		{
            // A null or empty name is rejected before any search or database work is done.
            if (string.IsNullOrEmpty(name))
                throw new BrireRenException(string.Format("Unable to create software type due to Name parameter being blank. Name: {0}", name));
            
            SoftwareTypeResource virtualSoftwareTypeResource;
            Guid guidDuplicateRule = SoftwareTypeResource.FindDuplicateSoftwareType(name);

            // Guid.Empty means the search found no single match, so the type is created; any
            // single match raises an already-exists exception instead.
            if (guidDuplicateRule == Guid.Empty)
            {
                virtualSoftwareTypeResource = new SoftwareTypeResource();
                virtualSoftwareTypeResource.Name = name;
                virtualSoftwareTypeResource.Description = description;
                virtualSoftwareTypeResource.Create(Constants.Guids.Product);
            }
            else
            {
                throw new BrireRenItemAlreadyExistsException(string.Format("A software type matching the one you are creating already exists. Name: {0}, Guid: {1}", name, guidDuplicateRule));
            }
			return virtualSoftwareTypeResource;
		}

		#endregion Public Members

		#region ITreeNode
		/// <summary>
		/// Allows for the extension of the built-in context menu.
		/// </summary>
		/// <param name="args"></param>
		/// <param name="contextMenu"></param>
		protected override void OnGetCurrentContextMenu(Hashtable args, ContextMenu contextMenu)
		{
			base.OnGetCurrentContextMenu( args, contextMenu );
		}

		/// <summary>
		/// Gets the file name of the image to be displayed in the tree control.
		/// </summary>
		/// <param name="treeNodeImage"></param>
		/// <returns></returns>
		protected override string OnGetTreeNodeImage(TreeNodeImage treeNodeImage)
		{
			return "/Brareza/Images/icn20Comp-Desktop.gif";
		}
		#endregion	// ITreeNode

		#region IItemCache Members

		/// <summary>
		/// This value indicates whether this resource type will be cached or not
		/// </summary>
		public override bool IsCacheable
		{
			get
			{
				return true;
			}
		}

		#endregion
        
		#region ISearchable Members

		/// <summary>
		/// This is the guid of the search engine associated with this resource type
		/// </summary>
		public Guid SearchEngineClassGuid
		{
			// This fixed Guid ties the type to its search engine class and must stay in step with
			// that registration.
			get { return new Guid("75295d89-fffd-4419-919e-1f4ef20fac4a"); }
		}

		#endregion

        #region Import/Export

        /// <summary>
        /// Don't forget to import more than just Guids when doing an overwrite
        /// </summary>
        /// <param name="itemNode"></param>
        protected override void OnImport(XmlNode itemNode)
        {
            // The base import runs first, then the resource data is imported as well, so an
            // overwrite import restores more than just the identifying Guids.
            base.OnImport (itemNode);

            IResourceData data = Data;
            if(data is ResourceData)
            {
                ResourceData vstData = data as ResourceData;
                vstData.Import(itemNode);
            }
        }

        /// <summary>
        /// Don't forget to export child resource associations
        /// </summary>
        /// <param name="xmlBuilder"></param>
        protected override void OnExport(XmlTextWriter xmlBuilder)
        {
            // Child resource associations are written after the base export so that they appear in
            // the same item element.
            base.OnExport(xmlBuilder);

			//Export associations
			Helpers.ExportChildResourceAssociations(this, xmlBuilder);
        }

        #endregion // Import/Export
	}
}
