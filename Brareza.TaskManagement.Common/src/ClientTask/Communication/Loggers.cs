/*
 * Holds one throttled log action, used when code must switch to the notification server
 * application identity, that reports its message at a computed severity.
 */
using System;
using Brareza.DotNetLib.Constructs;
using Brareza.DotNetLib.Logging;

namespace Brareza.TaskManagement.Common.ClientTask.Communication
{
    internal static class Loggers
    {
        /// <summary>
        /// Severity03 normally; adds LogAlways once LogHelper.General exceeds 1.
        /// </summary>
        private static EThrottleSeverity GeneralWarning1Severity(string name, Exception ex)
        {
            if (LogHelper.General > 1)
            {
                return EThrottleSeverity.Severity03 | EThrottleSeverity.LogAlways;
            }
            return EThrottleSeverity.Severity03;
        }
        public static readonly ThrottledLogAction<string, Exception> ExecuteNsAppIdentityLogAction = new ThrottledLogAction<string, Exception>(GeneralWarning1Severity, TimeSpan.FromMinutes(10), (message, ex, errorCode, severity) =>
        {
            SellarixLog.Report(severity, "Loggers", message);
        });
    }
}
