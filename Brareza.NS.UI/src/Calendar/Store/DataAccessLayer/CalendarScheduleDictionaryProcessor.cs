/*
 * Stores each row's DateTime under its GUID; a later row with the same GUID overwrites the earlier
 * value.
 */
using System;
using System.Collections.Generic;

namespace Brareza.NS.UI.Calendar.Store.DataAccessLayer
{
    public static class CalendarScheduleDictionaryProcessor
    {
        public static void Add(Dictionary<Guid, DateTime> rval, GuidDateTimeDataSetRow e)
        {
            rval[e.Guid] = e.DateTime;
        }
    }
}
