using System;
using System.Web.UI;
using System.Diagnostics.CodeAnalysis;
using System.Collections.Generic;
using System.Data.SqlTypes;
using System.Runtime.InteropServices;

using Brareza.Common;
using Brareza.NS.Exceptions;
using Brareza.NS.ItemManagement;
using Brareza.NS.Logging;
using Brareza.NS.Utilities;
using Brareza.Resource;
using Brareza.NS.Security;
using Brareza.NS.StandardItems;
using Brareza.SoftwareManagement;
using Brareza.SoftwareManagement.DataClasses;
using Brareza.SoftwareManagement.Utilities;

namespace Brareza.SoftwareManagement.Resources
{
	/// <summary>
	/// The SoftwareUpdateResource class is an implementation of the ResourceItem 
	/// class. It is the class that represents software update resources in the database.
	/// </summary>
	[Guid("948e1449-a1d3-41c4-9e0f-f4b0f30bf1e7")]
	public class SoftwareUpdateResource : SoftwareComponentResource
	{
        #region Constructors

		/// <summary>
		/// Constructor.
		/// </summary>
		///	<remarks>
		/// Creates the instance with the appropriate default resource type.
        /// </remarks>
		public SoftwareUpdateResource() : base(Constants.ResourceTypes.SoftwareUpdate)
		{
		}

		/// <summary>
		/// Constructor.
		/// </summary>
		///	<remarks>
		/// Creates the instance with the supplied resource type.
        /// </remarks>
        /// <param name="guidResourceType">Resource type to be used for constructing the new instance.</param>
		public SoftwareUpdateResource(Guid guidResourceType) : base(guidResourceType)
		{
		}

        #endregion Constructors
    
		#region Public Members

        /// <summary>
        /// This list of the software releases this software update applies to.  These software releases will be considered
        /// non-compliant if this software update is not installed successfully.
        /// </summary>
        public SoftwareManagementCollection AppliesToReleases
        {
            get
            {
                // Releases come from the parent side of the association because the update is the
                // child in the update-applies-to-release link.
                SoftwareManagementCollection collection = new SoftwareManagementCollection(Data.ParentResourceAssociations[Constants.ResourceAssociations.SoftwareUpdateAppliesToSoftwareRelease]);
                return collection;
            }
        }

        /// <summary>
        /// Returns the dependent items of this software update.
        /// </summary>
        /// <returns></returns>
        public override GuidCollection GetDependentItems()
        {
            return base.GetDependentItems();
        }

		/// <summary>
		/// Gets all of the software updates from the database.
		/// </summary>
		/// <returns></returns>
		public static SoftwareManagementReadOnlyCollection GetSoftwareUpdates()
		{
            // This reads every update Guid from the view with no filtering.
            List<Guid> itemList = Brareza.NS.DataAccessLayer.DatabaseAbilities.ExecuteGuidList("select Guid from vSoftwareUpdateResource", 5);
            return new SoftwareManagementReadOnlyCollection(itemList);
        }

        #endregion Public Members

		#region Support Methods

		/// <summary>
		/// Returns the default image url.
		/// </summary>
		protected override string DefaultImageUrl
		{
			get { return "/Brareza/SoftwareManagement/Images/Software Update.png"; }
		}

        /// <summary>
        /// Creates a new Software Update
        /// </summary>
        /// <param name="name">Name for the Software Update</param>
        /// <param name="version">Version for the Software Update</param>
        /// <param name="product">GUID of the Software Product that will contain this Software Update</param>
        /// <returns></returns>
        public static SoftwareUpdateResource CreateSoftwareUpdate(string name, string version,Guid product)
        {
            // The cast is valid because the SoftwareUpdate resource type is passed to the factory.
            return (SoftwareUpdateResource) CreateSoftwareComponent( name,  version, product,  Constants.ResourceTypes.SoftwareUpdate,true);
        }

		#endregion Support Methods


		#region ITreeNode Region

		/// <summary>
		/// Returns the node image for this SoftwareUpdateResource
		/// </summary>
		/// <param name="treeNodeImage">The type of node image</param>
		/// <returns>The image associated with the SoftwareUpdateResource</returns>
		protected override string OnGetTreeNodeImage(TreeNodeImage treeNodeImage)
		{

			return "/Brareza/SoftwareManagement/Images/Software Update.gif";

		}

		#endregion ITreeNode Region
	}
}
