/*
 * Models a portal item whose resource type is stored as a single dependent-child reference under a
 * fixed key, and whose base URL is always the fixed summary page in ContainerURL. ResourceTypeGuid
 * reads and writes that reference instead of keeping its own field, so the value lives only in the
 * item's References collection.
 */
using System;
using System.Collections;
using Brareza.NS;
using Brareza.NS.Logging;
using Brareza.NS.UI.Portal;
using Brareza.NS.ItemManagement;
using Brareza.Resource;

namespace Brareza.AssetContractCommon
{
	[System.Runtime.InteropServices.Guid("47C09A7D-839E-4451-A551-1F1928A122B3")]
	public class AssetSummaryPortalItem : PortalItem, IAssetSummaryPortalItem
	{
		// Constants
		private readonly string RESOURCE_TYPE_SUMMARY = "resourcetypesummary";

		public AssetSummaryPortalItem() {}
		
		// Public Properties
		public virtual Guid ResourceTypeGuid
		{
			get
			{
				ItemReferenceCollection summaries = References[ RESOURCE_TYPE_SUMMARY ];
				// With no reference stored under the key yet, the item has no resource type, and
				// Guid.Empty is returned instead of a lookup.
				if (summaries.Count == 0)
				{
					return Guid.Empty;
				}
				return summaries.GetFirst( RESOURCE_TYPE_SUMMARY ).ChildItemGuid;
			}
			set
			{
				ItemReferenceCollection summaries = References[ RESOURCE_TYPE_SUMMARY ];
				if (summaries.Count == 0)
				{
					// The first assignment adds a dependency reference; later ones replace the
					// existing reference.
					References.Add( value, RESOURCE_TYPE_SUMMARY, ItemReferenceType.DependentChild );
				}
				else
				{
					// Only the reference returned by GetFirst is removed before the new one is
					// added.
					References.Remove( summaries.GetFirst( RESOURCE_TYPE_SUMMARY ) );
					References.Add( value, RESOURCE_TYPE_SUMMARY, ItemReferenceType.DependentChild );
				}
			}
		}

		public virtual string ContainerURL
		{
            get { return "/Brareza/AssetContractCommon/Summary/AssetSummaryPortalPage.aspx"; }
		}

		// Protected Methods

		protected override string OnGetBaseUrl(Hashtable args)
		{
			// The args table is ignored. The base URL is whatever ContainerURL returns, so a
			// subclass that overrides ContainerURL changes it.
			return ContainerURL;
		}
	}
}
