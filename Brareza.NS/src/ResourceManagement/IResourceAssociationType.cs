/*
 * Settable description of a parent-child resource type association, with minimum and maximum
 * cardinality, editability and history retention options.
 */
using System;

namespace Brareza.NS.ResourceManagement
{
    public interface IResourceAssociationType
    {
        Guid ParentResourceType { get; set; }

        Guid ChildResourceType { get; set; }

        int MinimumCardinality { get; set; }

        int MaximumCardinality { get; set; }

        bool IsUserEditable { get; set; }

        bool UpdatableHistory { get; set; }

        bool KeepHistory { get; set; }

        int KeepHistoryDays { get; set; }
    }
}
