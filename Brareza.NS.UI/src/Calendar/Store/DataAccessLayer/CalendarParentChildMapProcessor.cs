/*
 * Groups parent-child GUID rows into a dictionary keyed by parent GUID, creating that parent's
 * collection on first sight and appending each row's child GUID to it.
 */
using System;
using System.Collections.Generic;
using Brareza.Common;
using Brareza.Database;

namespace Brareza.NS.UI.Calendar.Store.DataAccessLayer
{
    public static class CalendarParentChildMapProcessor
    {
        public static void Add(Dictionary<Guid, GuidCollection> rval, ParentChildGuidDataSetRow e)
        {
            GuidCollection coll;

            if (!rval.TryGetValue(e.ParentItemGuid, out coll))
            {
                coll = new GuidCollection(4);
                rval[e.ParentItemGuid] = coll;
            }

            coll.Add(e.ChildItemGuid);
        }
    }
}
