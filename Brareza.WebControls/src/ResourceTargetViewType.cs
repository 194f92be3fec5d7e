/*
 * Five view types, set through IResourceTargetViewProvider.ViewType.
 */
namespace Brareza.WebControls
{
    public enum ResourceTargetViewType
    {
        AppliedBy,
        Resources,
        Computers,
        Targets,
        Users
    }


}
