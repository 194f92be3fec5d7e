/*
 * Holds a site's name and subnet guids as loaded, beside a separate current subnet set that
 * callers can edit or replace. The Guid constructor reads both from the site item and its assigned
 * subnets; the default constructor starts with an empty name and empty sets.
 */
using System;
using System.Collections.Generic;
using Brareza.Common.Collections.Generic;
using Brareza.NS.ItemManagement;
using Brareza.NS.StandardItems.SiteServer;
using Brareza.Resource.StandardResources;

namespace Brareza.NS.UI.SiteServer
{
	using Brareza.Common.Collections.Generic;
	class SiteEditDetails
	{
		/// <summary>
		/// Default constructor
		/// </summary>
		public SiteEditDetails()
		{
			_originalName = string.Empty;
			_originalSubnets = new Set<Guid>();
			_currentSubnets = new Set<Guid>();
		}
		public SiteEditDetails(Guid siteGuid)
		{
			SiteResource siteItem = Item.GetItem(siteGuid) as SiteResource;

			// The as cast gives null both when no item loads and when the item is not a
			// SiteResource.
			if (siteItem == null)
				throw new ArgumentException("Specified item is not a site or could not be loaded.", "siteGuid");

			_originalName = siteItem.Name;

			IList<Guid> subnets = UserData.GetSubnetGuidsAssignedToSite(siteGuid, false);
			_originalSubnets = new Set<Guid>(subnets);
			// Each set is built as its own instance from the same list.
			_currentSubnets = new Set<Guid>(subnets);
		}
		public string OriginalName
		{
			get { return _originalName; }
			set { _originalName = value; }
		}
		public ISet<Guid> OriginalSubnetGuids
		{
			get { return _originalSubnets; }
		}
		public ISet<Guid> CurrentSubnetGuids
		{
			get { return _currentSubnets; }
			// Assignment replaces the current set as a whole; the original set has no setter.
			set { _currentSubnets = value; }
		}

		private ISet<Guid> _originalSubnets;
		private string _originalName = string.Empty;
		private ISet<Guid> _currentSubnets = new Set<Guid>();
	}
}
