using System;
using System.Collections.Generic;
using System.Data;
using Brareza.Common.Collections.Generic;
using Brareza.NS.ItemManagement;
using Brareza.NS.StandardItems.Collection.Scoping;
using Brareza.NS.StandardItems.SiteServer;
using Brareza.Resource.StandardResources;

namespace Brareza.NS.UI.DataProviders
{
	/// <summary>
	/// the data source for the Site Selector web control
	/// </summary>
    public class SiteSelectorProvider : ResourceSelectorProviderBase
    {
        // get list of all sites in the currentGroup.  This provider is for the include or
        // exclude window, so we must trim this list to sites that are members of the select
        // collection.
        public override DataTable GetGridData(Guid currentGroup)
        {
            // create the target data table structure
            DataTable replicationTable = new DataTable("siteTable");
            // The grid binds columns by position, so ItemGuid must stay at index 0 and Site at
            // index 1 to match the row writes below.
            replicationTable.Columns.Add("ItemGuid", typeof(Guid));
            replicationTable.Columns.Add("Site", typeof(string));
            
            // get the IResourceCollection under use.
            ScopeCollection collection = Item.GetItem<ScopeCollection>(currentGroup);
            // The cast assumes the scope collection's Members implement this IResourceList; any
            // other members type throws InvalidCastException here.
            Brareza.NS.Scoping.IResourceList members = (Brareza.NS.Scoping.IResourceList)collection.Members;

            // get all the sites
            IList<SiteResource> sites = UserData.GetAllSites();

            // for any such site, add a row to the target table.
            foreach (SiteResource r in sites)
            {
                // check to see if the resource is part of the current collection/group
                if (members.Contains((Brareza.NS.ResourceManagement.Resource)r))
                {
                    // if it is, add it to the new data table
                    DataRow row = replicationTable.NewRow();

                    // Index 0 is ItemGuid and index 1 is Site, as added above.
                    row[0] = r.Guid;
                    row[1] = r.Name;

                    replicationTable.Rows.Add(row);
                }
            }

            // done
            return replicationTable;
        }
    }
}
