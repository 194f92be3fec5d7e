using System;
using System.Runtime.InteropServices;

using Brareza.NS.ItemManagement;
using Brareza.NS.ResourceManagement.BulkResourceManagement;
using Brareza.NS.ResourceManagement.DataAccessLayer;
using Brareza.Common;
using System.Collections.Generic;

namespace Brareza.NS.ResourceManagement.Data
{
	/// <summary>
	/// The fixed GUID identifies this contract to COM, so it must stay the same while callers
	/// depend on it.
	/// </summary>
	[ Guid("5143886F-12E3-40f0-A6E9-8DBCDC32B006") ]
	public interface IResourceTypeInfo
	{
		Guid ResourceTypeClassGuid
		{
			get;
			set;
		}
		Guid BaseResourceTypeGuid
		{
			get;
			set;
		}
		Guid DefaultFolderGuid
		{
			get;
			set;
		}

		GuidCollection DataClasses
		{
			get;
			set;
		}
		bool IsUserEditable
		{
			get;
			set;
		}
		/// <summary>
		/// The merge and promote key lists are read-only properties, so changes go through the
		/// lists themselves.
		/// </summary>
		IList<ResourceTypeMergeKeyRow> MergeKeys
		{
			get;
		}
		IList<ResourceTypePromoteKeyRow> PromoteKeys
		{
			get;
		}
	}
    //We eventually want to make the resource type caches internal so as to not expose implementation
    //for resource promotion.  At this time we need a few more attributes than the cache promotion provides when
    //doing a bulk resource promotion, so to minimize API change, we create a new interface which has the new fields 
    //needed.  When the cache is ultimately internalized we can merge these two interfaces -- hopefully by shuffling
    //the code around enough to make this external access not required.
    [Guid("B22BF5E0-12A7-41aa-9E2D-DBF1065C8F0D")]
    internal interface IResourceTypeInfo2 : IResourceTypeInfo
    {
        Guid BaseResourceTypeGuidForPromotion
        {
            get;
        }

        /// <summary>
        /// A bulk operation is only allowed when its bit is set here.
        /// </summary>
        BulkOperationType SupportedBulkOperations
        {
            get;
        }

        /// <summary>
        /// Gives the GUIDs of the classes that handle bulk deletion and bulk creation for this
        /// type.
        /// </summary>
        Guid BulkDeletionClassGuidHandler
        {
            get;
        }

        Guid BulkCreationClassGuidHandler
        {
            get;
        }
    }
}
