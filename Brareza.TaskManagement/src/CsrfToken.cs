/*
 * Checks anti-forgery tokens that a request carries in its "CsrfToken" query-string value, laid
 * out as a session part, a hyphen, then a user part. The session part must equal the string stored
 * under the same key in the ASP.NET session. The user part must equal an MD5 hash of a UTC hour, a
 * per-process random salt and the lowercased user name, for the current hour or any of the
 * previous ten. Demand runs one check and falls back to the other, in an order chosen by a
 * configuration setting, and each check either returns false after logging through FailDemand or
 * throws CsrfTokenException.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using Brareza.Common;
using Brareza.NS.Configuration.Constructs;
using Brareza.NS.Logging;
using Brareza.NS.Settings;
using Brareza.NS.Utilities;


namespace Brareza.TaskManagement
{
    public static class CsrfToken
    {

        /// <summary>
        /// Serves as the event-log category and also as the key for both the session entry and the
        /// query-string parameter.
        /// </summary>
        private const string LogCategory = "CsrfToken";
        /// <summary>
        /// Created once per process, so user tokens issued before a restart or by another process
        /// stop matching.
        /// </summary>
        private static readonly Guid Salt = Guid.NewGuid();

        /// <summary>
        /// When true, Demand tries the user token first; the default false puts the session token
        /// first.
        /// </summary>
        private static readonly BoolConfigurationSetting PreferUser =
            new BoolConfigurationSetting("PreferCsrfUserToken", false);

        private static bool PreferCsrfUserToken
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
            get { return PreferUser.Value; }
        }

        public static string UserToken
        {
            get
            {
                // Minutes are dropped from the format, so every call within one UTC hour gives the
                // same hash; the layout must match the one built in GetValidUserTokens.
                var domainUserName = new DomainUserName(HttpContext.Current.User.Identity.Name);
                return
                Utils.GetMd5(DateTime.UtcNow.ToString(@"yyyy-MM-dd HH") + @" - " + Salt + @" - " +
                             domainUserName.User.ToLower());
            }
        }

        /// <summary>
        /// Gives empty rather than null when the session has no entry, and since an empty provided
        /// token is rejected first, a session without a token never matches.
        /// </summary>
        public static string SessionToken
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
            get { return (string)HttpContext.Current.Session[LogCategory] ?? string.Empty; }
        }

        public static string ProvidedUserToken
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
            get
            {
                // A missing parameter becomes an empty string; any value without exactly one
                // hyphen gives empty, which DemandUserToken rejects. For example "abc-def" gives
                // "def", while "abc" or "a-b-c" give empty.
                var tokens = (HttpContext.Current.Request.QueryString[LogCategory] ?? string.Empty).Split('-');
                return tokens.Length != 2 ? string.Empty : tokens[1];
            }
        }

        public static string ProvidedSessionToken
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
            get
            {
                // Split always returns at least one element, so this takes the text before the
                // first hyphen whatever the count: "abc" gives "abc", and a missing parameter
                // gives empty.
                var tokens = (HttpContext.Current.Request.QueryString[LogCategory] ?? string.Empty).Split('-');
                return tokens[0];
            }
        }

        /// <summary>
        /// Its layout, session part then hyphen then user part, is what the two Provided properties
        /// split apart, so neither part may contain a hyphen.
        /// </summary>
        public static string FullToken
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
            get { return SessionToken + '-' + UserToken; }
        }

        private static IEnumerable<string> GetValidUserTokens()
        {
            const string separator = @" - ";
            // Builds the same suffix as UserToken, so the candidate for i = 0 equals UserToken.
            var salt = separator + Salt + separator +
                       new DomainUserName(HttpContext.Current.User.Identity.Name).User.ToLower();
            // Eleven candidates, from the current hour (i = 0) back to ten hours before (i = 10),
            // so a token stays accepted for ten to eleven hours. The sequence is lazy, so Contains
            // stops hashing at the first match.
            for (var i = 0; i <= 10; i++)
            {
                yield return Utils.GetMd5(DateTime.UtcNow.Subtract(new TimeSpan(i, 0, 0)).ToString(@"yyyy-MM-dd HH") + salt);
            }
        }

        private static bool FailDemand(string message, bool forceException, int severity)
        {
            // Throwing skips logging; the Demand methods rethrow CsrfTokenException unchanged.
            if (forceException)
            {
                throw new CsrfTokenException(message);
            }

            // A severity of 0 means derive it from the verbose level; levels other than 1 to 3
            // leave it 0, and then nothing is logged.
            if (0 == severity)
            {
                switch (WebActivitySettings.VerboseLevel)
                {
                    case 1:
                        severity = EventLog.SEVERITY_VERBOSE;
                        break;
                    case 2:
                        severity = EventLog.SEVERITY_WARNING;
                        break;
                    case 3:
                        severity = EventLog.SEVERITY_ERROR;
                        break;
                }
            }

            if (0 != severity)
            {
                if (EventLog.IsLoggableSeverity(severity))
                {
                    EventLog.ReportEvent(severity, LogCategory, message);
                }
            }
            // Returns false whenever it does not throw, so callers can return its result directly.
            return false;
        }

        private static bool SucceedDemand(string token)
        {
            // Success is profiled above a token threshold of 1, while the "Checking" messages need
            // more than 2.
            if (Brareza.DotNetLib.Logging.LogHelper.Tokens > 1 && EventLog.IsProfile)
            {
                EventLog.ReportProfile(@"CSRF demand succeeded, " +
                                       HttpContext.Current.Request.Url,
                                       LogCategory);
            }
            return true;
        }

        public static bool DemandSessionToken(bool forceException, int severity = 16)
        {
            try
            {
                var token = ProvidedSessionToken;
                if (string.IsNullOrEmpty(token))
                {
                    return FailDemand(@"Invalid token. Possible CSRF attack attempt", forceException, severity);
                }
                var sessionToken = SessionToken;
                if (null == sessionToken)
                {
                    return FailDemand(@"Session csrf token validation is failed. Session csrf key is not present in active session",
                        forceException,
                        severity);
                }

                if (Brareza.DotNetLib.Logging.LogHelper.Tokens > 2 && EventLog.IsProfile)
                {
                    EventLog.ReportProfile(@"Checking current session token, " +
                                           HttpContext.Current.Request.Url,
                                           LogCategory);
                }
                // Exact string equality against the value held in the session.
                return sessionToken == token
                    ? SucceedDemand(token)
                    : FailDemand(@"Session csrf token validation is failed. Possible CSRF attack attempt",
                        forceException,
                        severity);
            }
            catch (CsrfTokenException)
            {
                throw;
            }
            catch (Exception ex)
            {
                // Other exceptions, such as those raised when no current request, user or session
                // is available, propagate only with forceException; otherwise they are logged at
                // verbose level and the method returns false.
                if (forceException)
                {
                    throw;
                }
                if (EventLog.IsVerbose)
                {
                    EventLog.ReportException(EventLog.SEVERITY_VERBOSE, @"Unable to demand session token", ex);
                }
            }
            return false;
        }

        public static bool DemandUserToken(bool forceException, int severity = 16)
        {
            try
            {
                var token = ProvidedUserToken;

                if (string.IsNullOrEmpty(token))
                {
                    return FailDemand(@"Invalid token. Possible CSRF attack attempt", forceException, severity);
                }
                if (Brareza.DotNetLib.Logging.LogHelper.Tokens > 2 && EventLog.IsProfile)
                {
                    EventLog.ReportProfile(
                        @"Checking current user token, " +
                        HttpContext.Current.Request.Url,
                        LogCategory);
                }
                // Compares the provided part against the hashes for the current hour and the ten
                // before it.
                return GetValidUserTokens().Contains(token)
                    ? SucceedDemand(token)
                    : FailDemand(@"Invalid token. Possible CSRF attack attempt", forceException, severity);
            }
            catch (CsrfTokenException)
            {
                throw;
            }
            catch (Exception ex)
            {
                // Same handling as in DemandSessionToken: rethrow only with forceException,
                // otherwise log verbosely and fall through to false.
                if (forceException)
                {
                    throw;
                }
                if (EventLog.IsVerbose)
                {
                    EventLog.ReportException(EventLog.SEVERITY_VERBOSE, @"Unable to demand user token", ex);
                }
            }
            return false;
        }

        public static void Demand
        (
            bool forceException = true
        )
        {
            // The first check never throws and logs its failure at severity 16 if that level is
            // loggable; only the fallback check honours forceException. Nothing is returned, so
            // with forceException false a failed demand shows only in the log.
            if (PreferCsrfUserToken)
            {
                if (!DemandUserToken(false))
                {
                    DemandSessionToken(forceException);
                }
            }
            else
            {
                if (!DemandSessionToken(false))
                {
                    DemandUserToken(forceException);
                }
            }
        }
    }
}
