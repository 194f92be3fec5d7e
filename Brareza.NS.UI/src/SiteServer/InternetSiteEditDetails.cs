/*
 * Holds the edit state of an internet site: its name when loaded, plus two lists of the resource
 * targets manually assigned to it. One list keeps the targets as loaded and the other can be
 * changed. The Guid constructor loads the site and rejects any item that is not an internet site.
 * The parameterless constructor starts with an empty name and empty lists.
 */
using System;
using System.Collections.Generic;
using Brareza.NS.Logging;
using Brareza.NS.StandardItems.SiteServer;
using Brareza.NS.StandardItems.Targeting;
using Brareza.Resource.StandardResources;

namespace Brareza.NS.UI.SiteServer
{
    internal class InternetSiteEditDetails
    {
        internal InternetSiteEditDetails()
        {
            OriginalName = string.Empty;
            OriginalResourceTargets = new List<ResourceTarget>();
            CurrentResourceTargets = new List<ResourceTarget>();
        }

        internal InternetSiteEditDetails(Guid siteGuid)
        {
            // The as cast gives null both when no item loads and when the item is not a
            // SiteResource, so one check covers both cases.
            var site = ItemManagement.Item.GetItem(siteGuid) as SiteResource;
            if (site == null)
                throw new ArgumentException("Specified item is not a site or could not be loaded.","siteGuid");

            if ( ! site.IsInternetSite)
                throw new ArgumentException("Specified site is not an internet site.", "siteGuid");

            OriginalName = site.Name;

            var manualSiteTargets = UserData.GetResourceTargetsManuallyAssignedToSite(siteGuid);

            // Two separate lists are built from the same targets, so adding or removing entries in
            // CurrentResourceTargets leaves OriginalResourceTargets unchanged.
            OriginalResourceTargets = new List<ResourceTarget>(manualSiteTargets);
            CurrentResourceTargets = new List<ResourceTarget>(manualSiteTargets);
        }

        internal string OriginalName
        {
            get; set;
        }

        internal IList<ResourceTarget> OriginalResourceTargets
        {
            get; set; 
        }

        internal IList<ResourceTarget> CurrentResourceTargets
        {
            get; set;
        }
    }
}
