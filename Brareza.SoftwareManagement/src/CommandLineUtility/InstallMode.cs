namespace Brareza.SoftwareManagement.CommandLineUtility
{
    public enum InstallMode
    {
        NotSet,
        Any,
        Install,
        Uninstall,
        Advertise,
        Repair
    }
}
