/*
 * Resource is an alias of PerResource, so both names share the value 0.
 */
namespace Brareza.NS.ResourceManagement
{
    public enum ResourcePresentationType
    {
        PerResource = 0,
        PerResourceType = 1,
        Resource = PerResource
    }
}
