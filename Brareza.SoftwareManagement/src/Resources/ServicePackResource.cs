using System;
using System.Collections.Generic;

using System.Runtime.InteropServices;
using Brareza.NS;
using Brareza.NS.DataAccessLayer;
using Brareza.NS.Exceptions;
using Brareza.NS.ItemManagement;
using Brareza.SoftwareManagement.Constants;

using Brareza.SoftwareManagement.DataClasses;
using Brareza.Common;
using System.Collections;
using Brareza.NS.Logging;
using Brareza.SoftwareManagement.Utilities;
using Brareza.Database.DataAccessLayer.Attributes;
using Row = Brareza.SoftwareManagement.DataClasses.ServicePackRow;


namespace Brareza.SoftwareManagement.Resources
{
    /// <summary>
    /// Data access for service pack resources
    /// </summary>
    public abstract class ServicePackResourceDAL : DataAccessLayer<ServicePackResourceDAL>
    {
        /// <summary>
        /// Returns the guids of all service pack resources
        /// </summary>
        /// <returns><see cref="GuidCollection"/> of guids for all <see cref="Resource"/></returns>
        public abstract GuidCollection spServicePackResourceSelectGuids();

        /// <summary>
        /// Binds to the same stored procedure as spServicePackResourceSelectGuids but returns a
        /// List&lt;Guid&gt;, which GetServicePacks uses.
        /// </summary>
        [ProcedureName(@"spServicePackResourceSelectGuids")]
        public abstract List<Guid> spGetGuids();
    }

    /// <summary>
    /// Service Pack Resource
    /// </summary>
    [Serializable]
    [Guid( "640ED998-6AEF-4dd4-BC93-A348DD5A78E2" )]
	public class ServicePackResource : SoftwareComponentResource
	{
        /// <summary>
        /// Empty Constructor.  This is called by the framework, when the resource is being rebuilt.
        /// 
        /// Do Not call this, unless you are implementing serialization methods for your resource.
        /// </summary>
        public ServicePackResource()
            : base( ResourceTypes.ServicePack )
        {
            //Left Empty
        }

        /// <summary>
        /// Constructor used by the framework, for loading resources of different types within the
        /// same hierarchy
        /// </summary>
        /// <param name="guidResourceType"></param>
        public ServicePackResource( Guid guidResourceType )
            : base( guidResourceType )
        {
            //Left Empty
        }
        
        #region Public Properties
        /// <summary>
        /// Get the ServicePack table famment of the current resource
        /// </summary>
        public ServicePackRow PrimaryServicePackRow
        {
            get
            {
                // A service pack resource holds exactly one ServicePack row; every property below
                // reads and writes that row.
                return ServicePackDataTable.SingletonRow;
            }
        }

        /// <summary>
        /// Get a reference of the VirtualDataTable responsible for this SoftwarePackage
        /// </summary>
        public ServicePackDataTable ServicePackDataTable
        {
            get
            {
                // The as-cast yields null when the table is missing or of another type, and the
                // properties then fail on access.
                return Data.Tables[Constants.DataClasses.ServicePack.TableName] as ServicePackDataTable;
            }
        }

        /// <summary>
        /// Get/Set the release date for this service pack
        /// </summary>
        public DateTime ReleaseDate
        {
            get
            {
                // A database null maps to DateTime.MinValue, and setting MinValue stores null
                // again, so MinValue serves as "no release date" both ways.
                if ( PrimaryServicePackRow.IsReleaseDateNull() )
                {
                    return DateTime.MinValue;
                }

                return PrimaryServicePackRow.ReleaseDate;
            }
            set
            {
                if ( value == DateTime.MinValue )
                {
                    PrimaryServicePackRow.SetReleaseDateNull();
                }
                else
                {
                    PrimaryServicePackRow.ReleaseDate = value;
                }
            }
        }

        /// <summary>
        /// Get/Set the InfoURL for where a user can find out more information about
        /// this service pack.
        /// </summary>
        public string InfoURL
        {
            get
            {
                // A null URL reads back as an empty string. The setter stores the value as given,
                // so setting an empty string stores an empty string rather than null.
                if ( PrimaryServicePackRow.IsInfoUrlNull() )
                {
                    return string.Empty;
                }

                return PrimaryServicePackRow.InfoUrl;
            }
            set
            {
                PrimaryServicePackRow.InfoUrl = value;
            }
        }

        /// <summary>
        /// Returns a list of software releases that this service pack is applied to.
        /// </summary>
        public SoftwareManagementCollection AppliedSoftwareReleases
        {
            get
            {
                // The releases are found through parent associations of type
                // ServicePackAppliesToSoftwareRelease, so the service pack is the child in that
                // link.
                SoftwareManagementCollection releases = new SoftwareManagementCollection( Data.ParentResourceAssociations[Constants.ResourceAssociations.ServicePackAppliesToSoftwareRelease] );
                return releases;
            }
        }

        #endregion

        /// <summary>
        /// Overrides base method
        /// </summary>
        /// <returns></returns>
        public override GuidCollection GetDependentItems()
        {
            GuidCollection collection = base.GetDependentItems();
            return collection;
        }

        /// <summary>
        /// Service Packs should have this default Image
        /// </summary>
        protected override String DefaultImageUrl
        {
            get
            {
                return "/Brareza/SoftwareManagement/Images/Service Pack.png";
            }
        }

        /// <summary>
        /// Create a Service Pack Resource procedurally
        /// </summary>
        /// <param name="name"></param>
        /// <param name="version"></param>
        /// <param name="product"></param>
        /// <returns></returns>
        public static ServicePackResource CreateServicePack( string name, string version, Guid product )
        {
            // The final true is passed straight through to CreateSoftwareComponent together with
            // the ServicePack resource type.
            return (ServicePackResource)CreateSoftwareComponent( name, version, product, ResourceTypes.ServicePack, true );
        }

        /// <summary>
        /// Returns a all the service packs that are referenced in the database
        /// </summary>
        /// <returns></returns>
        public static SoftwareManagementReadOnlyCollection GetServicePacks()
        {
            List<Guid> guids = DataAccessLayer<ServicePackResourceDAL>.Instance.spGetGuids();
            return new SoftwareManagementReadOnlyCollection( guids );
        }

        #region Default UI
        /// <summary>
        /// Builds the context menu using the base implementation
        /// </summary>
        /// <param name="args"></param>
        /// <param name="contextMenu"></param>
        protected override void OnGetCurrentContextMenu( Hashtable args, ContextMenu contextMenu )
        {
            base.OnGetCurrentContextMenu( args, contextMenu );
        }

        /// <summary>
        /// Returns the correct tree node image
        /// </summary>
        /// <param name="treeNodeImage">The size of the image requested (tree node image id)</param>
        /// <returns>Image Path</returns>
        protected override String OnGetTreeNodeImage( TreeNodeImage treeNodeImage )
        {
            return "/Brareza/SoftwareManagement/Images/Service Pack.gif";
        }
        /// <summary>
        /// Gets the url of the page used to view this resource.
        /// </summary>
        protected override string OnGetBaseUrl(Hashtable args)
        {
            return "/Brareza/SoftwareManagement/Resources/SoftwareComponentResourceView.aspx";
        }

        #endregion
	}
}
