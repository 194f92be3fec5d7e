using System;
using System.Collections.Generic;

using Brareza.Common.Collections.Generic;

using Brareza.Database.DataAccessLayer.Attributes;

namespace Brareza.NS.Scoping.DataAccessLayer
{
    /// <summary>
    /// The new-stack Scoping DataAccessLayer.
    /// </summary>
    public abstract class ScopingDataAccessLayer : NS.DataAccessLayer.DataAccessLayer<ScopingDataAccessLayer>
    {
        #region SPs

        /// <summary>
        /// Returns a list of resource guids from the provided list that satisfy the scope criteria
        /// </summary>
        /// <param name="resources">a list of the resources to filter</param>
        /// <param name="trustees">the list of trustees</param>
        /// <returns>resulting list of resources</returns>
        [ProcedureName("spFilterResourcesByTrustees")]
        [CallingConventionByDelimitedList(int.MaxValue, ResultCountRatio = 1)]
        [RetryOnDeadlock]
        public abstract Set<Guid> spFilterResourcesByTrusteesAsSet(ICollection<Guid> resources, string trustees);


        /// <summary>
        /// Calls the same stored procedure as the set overload, but takes resources as a string and
        /// returns a single Guid. It carries no delimited-list calling convention attribute, so the
        /// string goes to the procedure as given, and deadlocks are retried.
        /// </summary>
        [RetryOnDeadlock]
        [ProcedureName("spFilterResourcesByTrustees")]
        public abstract Guid spFilterResourceByTrustees(string resources, string trustees);

        #endregion
    }
}
