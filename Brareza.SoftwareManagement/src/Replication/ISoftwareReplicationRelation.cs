using Brareza.Common;

namespace Brareza.SoftwareManagement.Replication
{
    /// <summary>
    /// An item naming the items a replicated software resource needs at its destination.
    /// </summary>
    public interface ISoftwareReplicationRelation
    {
        GuidCollection GetRelatedItems();
    }
}
