/*
 * Narrows the inherited resource search to computer resources: the three-argument GetMatches
 * passes the ComputerResource type GUID to the base class's four-argument GetMatches overload.
 */
using System.Collections.Generic;
using Brareza.Resource.StandardResources;
using Brareza.WebControls;
using Brareza.NS.ItemManagement;


namespace Brareza.NS.UI.DataProviders
{
    public class ComputerResourceSearchSelectProvider : ResourceSearchSelectProvider
    {
        public override IList<ISearchSelectItem> GetMatches(string searchString, string maxResults, string type)
        {
            return GetMatches(searchString, maxResults, type, typeof(ComputerResource).GUID);
        }

        public ComputerResourceSearchSelectProvider() : base() { }
    }
}
