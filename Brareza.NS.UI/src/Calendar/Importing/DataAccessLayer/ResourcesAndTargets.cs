/*
 * Holds two GUID sets filled as result containers, and reports whether both are missing or empty.
 */
using System;

using Brareza.Common.Collections.Generic;
using Brareza.Database;
using Brareza.Database.DataAccessLayer.Attributes;

namespace Brareza.NS.UI.Calendar.Importing.DataAccessLayer {
    public class ResourcesAndTargets {
        [ResultContainer]
        public Set<Guid> Resources;

        [ResultContainer]
        public Set<Guid> Targets;

        /// <summary>
        /// A null set counts as empty, the same as a set with no members.
        /// </summary>
        public bool IsEmpty() {
            return (Resources == null || Resources.Count == 0) && (Targets == null || Targets.Count == 0);
        }
    }
}
