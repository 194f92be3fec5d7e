using System.ComponentModel;

namespace Brareza.SoftwareManagement.Constants
{
    /// <summary>
    /// Enumerates the possible types of command lines in BRIREREN.  Maps the BRIREREN values to strings.
    /// </summary>
    [TypeConverter(typeof(EnumConverter))]
    public enum CommandLineTypes
    {
        /// <summary>
        /// Represents a command line that causes the installation of some software.
        /// </summary>
        Install,

        /// <summary>
        /// Represents a command line that is invoked in the hope that some part of 
        /// the installation will go well.  This command is always run, even if
        /// the software has already been installed.
        /// </summary>
        Execute,

        /// <summary>
        /// Represents a command line that causes the uninstallation of some software.
        /// </summary>
        Uninstall,

        /// <summary>
        /// Represents a command line that is invoked at the end of 
        /// another command line.  Typically used to undo the 
        /// execution of some other command line(s) if that
        /// process was unsuccessful.
        /// </summary>
        Rollback,

        /// <summary>
        /// Represents a command line that is invoked to determine whether
        /// an installation of another command line worked.
        /// </summary>
        [BrireRenBackwardsCompatibility(BrireRenBackwardsCompatibilityLevel.Approved)]
        VerifyExecutionStatus
    }
}
