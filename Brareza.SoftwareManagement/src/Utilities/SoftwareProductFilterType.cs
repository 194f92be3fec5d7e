namespace Brareza.SoftwareManagement.Utilities
{
    /// <summary>
    /// Values match FilterDefinitions.ArgType, which tokens are cast to.
    /// </summary>
    public enum SoftwareProductFilterType
    {
        ByName = 0,
        ByCompany = 1,
        ByVersion = 2
    }
}
