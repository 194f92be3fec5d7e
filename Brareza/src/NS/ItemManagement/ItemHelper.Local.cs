using System;
using System.Collections.Generic;
using Brareza.NS.DataAccessLayer;

namespace Brareza.NS.ItemManagement
{
    public partial class ItemHelper
    {
        /// <summary>
        /// The given items that this server owns; items replicated from other servers are left out.
        /// </summary>
        public static IList<Guid> FilterOutNonLocalItemGuids(ICollection<Guid> itemGuids)
        {
            var guids = new List<string>(itemGuids.Count);
            foreach (Guid guid in itemGuids)
                guids.Add(guid.ToString());
            return DatabaseAbilities.ExecuteGuidList(
                "select i.[Guid] from dbo.fnListToGuidTableDal2(@guids) t join Item i on i.[Guid] = t.ui where i.[OwnerNSGuid] = @owner",
                itemGuids.Count, "@guids", string.Join(",", guids), "@owner", Server.OwnerNSGuid);
        }
    }
}
