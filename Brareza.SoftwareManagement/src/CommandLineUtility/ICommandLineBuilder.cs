namespace Brareza.SoftwareManagement.CommandLineUtility
{
    /// <summary>
    /// Builds command lines for one kind of installation file.
    /// </summary>
    public interface ICommandLineBuilder
    {
    }
}
