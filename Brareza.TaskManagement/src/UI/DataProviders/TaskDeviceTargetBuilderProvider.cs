using System;
using Brareza.NS.StandardItems.Collection.Scoping;
using Brareza.NS.Targeting;
using Brareza.NS.UI.DataProviders;

namespace Brareza.TaskManagement.UI.DataProviders
{
    /// <summary>
    ///     The purpose of this class is to provide target builder data for the single
    ///     item selector used in the package target explorer. This is a greatly modified
    ///     version of the standard ComputerTargetBuilderProvider which only includes computers and
    ///     does not include filters.
    /// </summary>
    public class TaskDeviceTargetBuilderProvider : ResourceTargetBuilderProvider
    {
        #region Constructors

        public TaskDeviceTargetBuilderProvider ()
        {
            // this is the type of item this provider wants to appear in the add searchTargets window
            DefaultScopeCollectionGuid = ScopeHelper.ComputerScopeCollectionGuid;

            // add the post filter so that *only* computer collections appear
            var postFilter = new ResourceTargetBuilderPostFilter.ResourceCollectionPostFilter( 
                new Guid( "9b73f78b-4c75-45f4-a7e5-f01cba6c09f7" ), ResourceTargetOperation.Intersect, new Guid( "d5b24dce-0b17-474d-b949-a7815da3d3f0" ) );
            PostFilters.Add( postFilter );
        }

        #endregion
    }
}
