namespace Brareza.SoftwareManagement.CommandLineUtility
{
    public enum SwitchLevel
    {
        Secondary,
        Main
    }
}
