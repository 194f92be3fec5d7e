/*
 * Replaces the raw condition held in IncludeConditions when Condition is assigned: the setter
 * removes the first RawCondition it finds and then appends the new value, leaving other condition
 * types untouched. Because Condition is declared with new, this replacement applies only when the
 * property is set through a RawQueryCollection reference.
 */
using System;
using Brareza.NS.Logging;
using Brareza.NS.StandardItems.Query;
using Brareza.NS.ItemManagement;
using Brareza.NS.StandardItems.NSMessaging;
using Brareza.Common;
using Brareza.DataSource;
using System.Runtime.InteropServices;
using Brareza.Parameters;

namespace Brareza.NS.StandardItems.Collection
{
	/// <summary>
	/// Raw Query Collection Type (for 6.2)
	/// </summary>
    [Guid("27977652-4C5E-4E7B-B3FD-E61401AF794A")]
    [Serializable]
    public class RawQueryCollection : ResourceCollection
    {
        public RawQueryCollection()
        {
        }

        /// <summary>
        /// Condition for 6.2
        /// </summary>
        public new RawCondition Condition
        {
            set
            {
                // Remove any existing raw queries
                RawCondition rawCondition = null;
                foreach (Object o in IncludeConditions)
                {
                    if (o is RawCondition)
                    {
                        rawCondition = (RawCondition)o;
                        // The loop stops at the first match, so each assignment removes at most
                        // one earlier raw condition.
                        break;
                    }
                }

                if (rawCondition != null)
                    IncludeConditions.Remove(rawCondition);

                IncludeConditions.Add(value);

            }
        }
    }
}
