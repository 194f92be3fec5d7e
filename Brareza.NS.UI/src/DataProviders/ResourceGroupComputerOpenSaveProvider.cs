using System;
using System.Xml;
using Brareza.NS;
using Brareza.NS.ItemManagement;
using Brareza.NS.Targeting;
using Brareza.NS.Security;
using Brareza.NS.Logging;
using Brareza.NS.ResourceManagement;
using Brareza.NS.Utilities;
using Brareza.NS.StandardItems.Query;
using Brareza.NS.StandardItems.Collection.Scoping;
using Brareza.NS.StandardItems.Targeting;


namespace Brareza.NS.UI.DataProviders
{
    public class ResourceGroupComputerOpenSaveProvider : ResourceGroupOpenSaveProvider
    {
        // git 22175: By default computer collections are scoped to the "Computer" collection rather
        // than the "Local Resource" collection.
		public override string SaveObject( XmlDocument dataDocument )
		{
            // attempt to set the scope to the "computer" collection
            try
            {
                // If the computer collection item is missing, DefaultScopeCollectionGuid keeps the
                // base default. The all-scope collection is used only when the existence check
                // throws.
                Guid computerScope = new Guid("91c68fcb-1822-e793-b59c-2684e99a64cd");
                if (Item.ItemExists(computerScope))
                {
                    DefaultScopeCollectionGuid = computerScope;
                }
            }
            catch
            {
                DefaultScopeCollectionGuid = ScopeHelper.AllScopeCollectionGuid;
            }
            return base.SaveObject (dataDocument);
        }

        protected override IResourceTarget SaveObjectInternal( XmlDocument dataDocument )
        {
            try
            {
                // Read the data from the client into a resource target.
                IResourceTarget resourceTarget = base.SaveObjectInternal( dataDocument );
                if (resourceTarget == null)
                {
                    throw new InvalidResourceTargetException("Failed to construct a resource target");
                }

                // Make sure target filter exists
                bool hasComputerCollection = false;
                // The reserved computer filter is added only once, so saving an existing group
                // again does not duplicate it.
                foreach (ITargetFilter filter in resourceTarget.Filters)
                {
                    if (filter.FilterGuid == ResourceGroupOpenSaveProvider.ReservedComputerFilterGuid)
                    {
                        hasComputerCollection = true;
                        break;
                    }
                }

                // Add the target filter for the "computer" collection
                if (!hasComputerCollection)
                {
                    ResourceCollectionTargetFilter collectionFilter = new ResourceCollectionTargetFilter(
                        ResourceTargetOperation.Union,
						new Guid("{EB3A1A12-E1C7-4431-B060-F0333E4E488C}"),   // -- CollectionComponentIndependent.cs - Computer Collection (designated by ColectionGuid above) is under CollectionServer Guid
                        ResourceGroupOpenSaveProvider.ReservedComputerFilterGuid);
                    resourceTarget.Filters.Add( collectionFilter );
                }

                return resourceTarget;
            }
            catch (Exception e)
            {
                EventLog.ReportException("Faield to Save computer Resource Target", e);
                throw;
            }
        }
    }
}
