/*
 * Limits the inherited resource search to user resources by passing the UserResource type GUID to
 * the base class's four-argument GetMatches. The constructors only forward to the base, one of
 * them with an item GUID.
 */
using System;
using System.Collections.Generic;
using Brareza.WebControls;
using Brareza.Resource.StandardResources;
using Brareza.NS.Logging;
using Brareza.NS.ItemManagement;
using Brareza.NS.Utilities;

namespace Brareza.NS.UI.DataProviders
{
    public class UserResourceSearchSelectProvider : ResourceSearchSelectProvider
    {
        public UserResourceSearchSelectProvider()
            : base()
        {
        }

        public UserResourceSearchSelectProvider(Guid itemGuid)
            : base(itemGuid)
        { }

        public override IList<ISearchSelectItem> GetMatches(string searchString, string maxResults, string type)
        {
            return GetMatches(searchString, maxResults, type, typeof(UserResource).GUID);
        }
    }
}
