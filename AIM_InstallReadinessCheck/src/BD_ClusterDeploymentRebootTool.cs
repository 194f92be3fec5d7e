namespace AIM_InstallReadinessCheck
{
    using System;
    using System.Diagnostics.CodeAnalysis;

    /// <summary>
    /// The possible return values from the call to perform the check.
    /// 
    /// Integer ordering relationship of the values developers should not rely on.
    /// </summary>
    [SuppressMessage(
        category: "Microsoft.Design",
        checkId: "CA1027:MarkEnumsWithFlags",
        Justification = "These values are not a bit mask.")]
    [CLSCompliant(true)]
    public enum InstallReadinessCheckResult
    {
        /// <summary>
        /// Default value, should never be returned.
        /// </summary>
        None = 0,

        /// <summary>
        /// The server meets the requirements for installing Analog Insurance Management, and is
        /// not missing any optional components.
        /// 
        /// The setup can proceed without interruption.
        /// </summary>
        Okay = 1,

        /// <summary>
        /// The server is missing one or more optional components.
        /// 
        /// A tablet client will not be able to be used to connect to this app server.
        /// 
        /// The user should decide if they need the optional components before installation.
        /// 
        /// In this case the CheckInstallReadiness method will have returned a JSON string with
        /// information about the optional component features this server is missing.
        /// </summary>
        Information = 2,

        /// <summary>
        /// The server is missing one or more required components.
        /// 
        /// If the setup is allowed to continue, AIM may experience operational issues.
        /// 
        /// In this case the CheckInstallReadiness method will have returned a JSON string with
        /// information about the required component features this server is missing.
        /// </summary>
        Warning = 3,

        /// <summary>
        /// The server does not meet the minimum requirements for installing Analog Insurance
        /// Management.
        /// 
        /// The setup should abort before installation.  The user will need to re-run the setup
        /// after resolving the failed checks.
        /// 
        /// In this case the CheckInstallReadiness method will have returned a JSON string with
        /// information about the failed checks.
        /// </summary>
        Failure = 4,
    }

    /// <summary>
    /// The possible return values from the call to repair the server.
    /// 
    /// Integer ordering relationship of the values developers should not rely on.
    /// </summary>
    [SuppressMessage(
        category: "Microsoft.Design",
        checkId: "CA1027:MarkEnumsWithFlags",
        Justification = "These values are not a bit mask.")]
    [CLSCompliant(true)]
    public enum InstallReadinessFixResult
    {
        /// <summary>
        /// Default value, should never be returned.
        /// </summary>
        None = 0,

        /// <summary>
        /// The missing features are installed.  The user may now proceed to installing Analog
        /// Insurance Management.
        /// </summary>
        Success = 1,

        /// <summary>
        /// Something went wrong.  The check could not be performed or the missing features could
        /// not be installed.  The user should check C:\LANBEREX\Logs\AIM_InstallReadinessCheckResult.txt
        /// for details
        /// </summary>
        Failure = 2,
    }
}
