using System;
using System.Collections.Generic;
using Brareza.Diagnostics.Utility;

namespace Brareza.TaskManagement.DAL
{
    public static class Helper
    {
        /// <summary>
        /// Assembles a collection of GUIDs into a string of comma-separated Guid string representations
        /// </summary>
        /// <param name="guids">A collection of guids</param>
        /// <returns>comma-separated list of Guid string representations</returns>
        public static string GuidCollectionToSqlString(ICollection<Guid> guids)
        {
            // The separator is ','. Whatever consumes this string must split on that same
            // character.
            return GuidOps.Glue(guids, ',');
        }
    }
}
