using System;
using System.Runtime.InteropServices;
using Brareza.NS;
using Brareza.NS.ItemManagement;
using Brareza.NS.ResourceManagement;
using Brareza.Resource.Constants;
using Brareza.Resource.StandardResources;
using Brareza.Resource.StandardResources.DataAccessLayer;
using Brareza.Resource.Utilities;

namespace Brareza.Resource.StandardResources
{
	[Serializable]
	[Guid("8034B969-DACC-42c8-B0E4-B3C729110E5D")]
	public class FixedAssetResource : ResourceItem, IItemMenuCallback
	{			
		/// <summary>
		/// Retiring sets the asset state to a fixed state guid, and the AssetState setter saves the
		/// item straight away.
		/// </summary>
		public void RetireDispose()
		{
			AssetState = new Guid("{492C463B-AFA2-4dd6-AE73-6FD2C7B0E489}");
		}

		/// <summary>
		/// The guid value of the current state of this fixed asset.
		/// Tries to find the fixed asset state resource association type data relation,
		/// and if it can it returns a guid that represents the item guid value
		/// singleton resource that is related to it.
		/// </summary>
		public Guid AssetState
		{
			// Throws rather than returning Guid.Empty when the asset status association type is
			// not defined, so callers must be ready for the exception.
			get
			{
				ResourceAssociationsCollection collection = Data.ParentResourceAssociations;
				if( collection == null || collection.Count == 0 )
					throw new Brareza.NS.Exceptions.BrireRenException("Unable to set status. No resource association types have been defined for Asset resource type. Expecting to find at least the Asset Status Association Type");

				// The lookup is by the fixed asset state association guid; any other association
				// types present are ignored.
				IResourceAssociations assoc = collection[GeneralConstants.constFixedAssetStateAssociationItemGuid];
				if( assoc == null )
					throw new Brareza.NS.Exceptions.BrireRenException("Unable to set status. Failed to find Asset Status Association Type on Asset Resource Type.");

				return assoc.SingletonResource;
			}
			set
			{
				ResourceAssociationsCollection collection = Data.ParentResourceAssociations;
				if( collection == null || collection.Count == 0 )
					throw new Brareza.NS.Exceptions.BrireRenException("Unable to set status. No resource association types have been defined for Asset resource type. Expecting to find at least the Asset Status Association Type");

				IResourceAssociations assoc = collection[GeneralConstants.constFixedAssetStateAssociationItemGuid];
				if( assoc == null )
					throw new Brareza.NS.Exceptions.BrireRenException("Unable to set status. Failed to find Asset Status Association Type on Asset Resource Type.");

				// Assigning the state always saves the whole resource, so setting it in a loop
				// saves once per assignment.
				assoc.SingletonResource = value;
				this.Save();
			}
		}
	}
}
