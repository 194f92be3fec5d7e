/*
 * Builds the computer grid for a selector. The computers that are members of the chosen scope
 * group are intersected with the candidate set from OnGetComputers, which may first be filtered.
 * Their details are then fetched in one data access call and written as rows of a five-column
 * DataTable. Derived classes change the candidates by overriding OnGetComputers.
 * DefaultSelectedGuid, and GetGridData for an empty or views-folder group, both use the computer
 * scope collection. A membership lookup the user is not authorized for gives an empty member list
 * instead of an error, while any other failure is logged and rethrown.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Brareza.Resource.StandardResources;
using Brareza.NS;
using Brareza.NS.Exceptions;
using Brareza.NS.Logging;
using Brareza.NS.ResourceManagement;
using Brareza.NS.Security;
using Brareza.NS.StandardItems.Collection.Scoping;
using Brareza.NS.ItemManagement;
using Brareza.NS.ItemManagement.DelayLoad;
using Brareza.NS.Scoping;
using Brareza.WebControls;
using Brareza.Common.Collections.Generic;
using Brareza.NS.UI.DataProviders.DataAccessLayer;
using Brareza.NS.DataAccessLayer;


namespace Brareza.NS.UI.DataProviders
{
	// The namespace Brareza.Resource would hide the Resource class from code under Brareza.
	using Resource = Brareza.NS.ResourceManagement.Resource;
	using Brareza.Common.Collections.Generic;
    /// <summary>
    /// Computer selector item data provider. Provides information regarding all 
    /// computers within scope.
    /// </summary>
    public class ComputerSelectorProvider : ResourceSelectorProviderBase
    {
		public ComputerSelectorProvider()
			: base()
		{}
		
		/// <summary>
        /// Gets the default selected guid.
        /// </summary>
        /// <value></value>
        protected override Guid DefaultSelectedGuid
        {
            get
            {
                // This is the same collection GetGridData falls back to when given an empty or
                // views-folder group, so the default selection and the default grid agree.
                return ScopeHelper.ComputerScopeCollectionGuid;
            }
        }

        public ComputerSelectorProvider(Guid itemGuid)
            : base(itemGuid)
        { }

        /// <summary>
        /// Override GetGridData to filter on specific user settings.
        /// </summary>
        /// <returns></returns>
        public override DataTable GetGridData(Guid currentGroup)
        {
            try
            {
                DataTable dt = new DataTable("computerTable");

                // Rows below are filled by column index, so the order ItemGuid, Name, Domain,
                // IPAddress, MAC must stay as it is.
                dt.Columns.Add("ItemGuid");
                dt.Columns.Add("Name");
                dt.Columns.Add("Domain");
                dt.Columns.Add("IPAddress");
                dt.Columns.Add("MAC");

                // Treat the default view like the "All Computers" scope collection.
                if (currentGroup == ScopeHelper.ResourceViewsFolderGuid ||
                    currentGroup == Guid.Empty)
                    currentGroup = ScopeHelper.ComputerScopeCollectionGuid;

                IResourceList computers = null;

                try
                {
                    computers = ScopeHelper.GetInheritedMembershipByResourceType(currentGroup, new Guid("493435F7-3B17-4C4C-B07F-C23E7AB7781F")); // ComputerResource
                }
                catch(BrireRenUnauthorizedAccessException)
                {
                    // Lacking rights to the group is not an error here: the empty list means no
                    // computer can pass the intersection below.
                    computers = new ResourceList(new DelayLoadCollection<Resource>());
                }
                
                // Membership keys are copied into a set so they can be intersected with the
                // candidate set.
                ISet<Guid> scopedGuids = new Set<Guid>(computers.Keys);
                
                ISet<Guid> openGuids = new Set<Guid> (OnGetComputers());

                // The optional filter is applied to the candidate set before the intersection, so
                // only the filtered candidates are matched against scope membership.
                if (CanFilter())
                    Filter(openGuids);

                // Only computers that are both in scope and offered as candidates remain; e.g.
                // scope {A,B,C} and candidates {B,C,D} give {B,C}.
                ISet<Guid> validGuids = Set<Guid>.Intersection(scopedGuids, openGuids);

                List<Guid> guids = new List<Guid>(validGuids);
                // Details for all remaining computers are fetched in a single call rather than one
                // lookup per computer.
                List<ComputerSelectorRecord> records = DataProviderDataAccessLayer.Instance.spGetComputerSelectorDetails(guids);

                foreach (ComputerSelectorRecord rec in records)
                {
                    try
                    {
                        // Records with no name are left out of the grid entirely.
                        if (rec.Name == null)
                            continue;

                        DataRow row = dt.NewRow();
                        row[0] = rec.Guid;
                        row[1] = rec.Name;
                        // Missing domain, IP or MAC values become empty strings, so no cell holds
                        // null.
                        row[2] = rec.Domain ?? string.Empty;
                        row[3] = rec.IPAddress ?? string.Empty;
                        row[4] = rec.MacAddress ?? string.Empty;
                        dt.Rows.Add(row);
                    }
                    catch (Exception ex)
                    {
                        // A record that fails is logged at verbose level and skipped, so one bad
                        // record does not lose the other rows.
                        EventLog.ReportVerbose(String.Format("ComputerSelectorProvider failure: {0}", ex.Message));
                    }
                }

                return dt;
            }
            catch (Exception ex)
            {
                EventLog.ReportException("ComputerSelectorProvider failure", ex);
                // Any other failure is logged and then rethrown with its original stack, leaving
                // handling to the caller.
                throw;
            }
        }


        /// <summary>
        /// Context Menu Data Provider
        /// </summary>
        public override IMenuProvider ContextMenuDataProvider
        {
            get
            {
                return ReflectedProviders.CreateXmlMenuProvider();
            }
        }

        /// <summary>
        ///Any devired class need to override this method to provide printable
        ///computers.
        /// </summary>
        public virtual ICollection<Guid> OnGetComputers()
        {
            // Server & Workstation
            return ItemHelper.GetItemGuidsByClass(typeof(ComputerResource).GUID);
        }
    }
}
