/*
 * None is the first member, so it is the zero default.
 */
namespace Brareza.NS.ResourceManagement
{
    public enum ResourceAssociationOperationType
    {
        None,
        Update,
        Replace,
        Delete
    }
}
