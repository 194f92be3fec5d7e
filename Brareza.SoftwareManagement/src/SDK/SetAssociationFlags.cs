namespace Brareza.SoftwareManagement.SDK
{
    public enum SetAssociationFlags
    {
        Added,
        Removed
    }
}
