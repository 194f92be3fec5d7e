/*
 * Plain data passed into and returned by ProductManagementHelper: settings for applying a filter,
 * one record per association added or removed, and one per component a filter matches.
 */
using System.Collections.Generic;
using Brareza.SoftwareManagement.Utilities;
using System;

namespace Brareza.SoftwareManagement.SDK
{
    public class AffectedAssociations
    {
        public Guid ComponentGuid { get; set; }
        public Guid ProductGuid { get; set; }
        /// <summary>
        /// Added for components this product gained, Removed for deleted associations, including
        /// ones taken from other products.
        /// </summary>
        public SetAssociationFlags flags;
    }

    public class SetProductFilterSettings
    {
        public SetProductFilterFlags flags;
        /// <summary>
        /// Components whose associations to other products survive a forced filter; null preserves
        /// none.
        /// </summary>
        public IReadOnlyCollection<Guid> preserveAssociation;
    }

    public class ComponentAssociation
    {
        public Guid ComponentGuid { get; set; }
        /// <summary>
        /// From GetComponentsByFilter this holds zero or one product.
        /// </summary>
        public IEnumerable<Guid> AssociatedProducts { get; set; }
    }

}
