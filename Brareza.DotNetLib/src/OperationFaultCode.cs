/*
 * Two enums describe a failed remote operation: OperationFaultCode gives the reason, and
 * OperationFaultLogLevel gives the level at which the failure is logged.
 */
namespace Brareza.DotNetLib
{
    /// <summary>
    /// Reason of a failed remote operation.
    /// </summary>
    public enum OperationFaultCode
    {
        /// <summary>
        /// Zero is the default enum value, so a field that is never set reads as None.
        /// </summary>
        None = 0,
        /// <summary>
        /// Explicit numbers fix each value, running from 0 to 22 without gaps, so reordering
        /// members doesn't change the integers.
        /// </summary>
        FailedLowMemory = 1,
        FailedServerIsUnreachable = 2,
        FailedActivitiesPaused = 3,
        FailedWebNotReady = 4,
        FailedServerGeneralFailure = 5,
        FailedWebGeneralFailure = 6,
        FailedAccessDenied = 7,
        FailedInvalidEvent = 8,
        FailedInvalidStatus = 9,
        FailedTsMaxComputersLimit = 10,
        FailedNotAllowedEndpoint = 11,
        FailedNotAllowedServer = 12,
        FailedAgentNeedsToRegister = 13,
        FailedAgentRegistrationInProgress = 14,
        UnspecifiedFatalException = 15,
        GenericMisconfiguration = 16,
        IncorrectClientGuidFormat = 17,
        PersistSettingsNoOperation = 18,
        InvalidOperation = 19,
        ObjectNotFound = 20,
        TaskNotSupported = 21,
        BadProtocol = 22
    }

    /// <summary>
    /// Level used to log a failed remote operation.
    /// </summary>
    public enum OperationFaultLogLevel
    {
        /// <summary>
        /// Zero is the default, so a level that is never set means NoLog.
        /// </summary>
        NoLog = 0,
        Informational = 1,
        Trace = 2,
        Warning = 3,
        Error = 4
    }
}
