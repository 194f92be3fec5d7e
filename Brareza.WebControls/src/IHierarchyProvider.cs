namespace Brareza.WebControls
{
    /// <summary>
    /// Defines the functionality of an IHierarchyProvider
    /// </summary>
    public interface IHierarchyProvider:IProvider
    {
        /// <summary>
        /// Reports whether the hierarchy is managed.
        /// </summary>
        bool IsHierarchyManaged { get;}
    }
}
