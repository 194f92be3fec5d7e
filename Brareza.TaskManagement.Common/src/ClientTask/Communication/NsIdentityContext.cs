/*
 * Runs a delegate under a required Windows identity, either the notification server service
 * account or Local System, and switches identity only when the caller is not already running as
 * it. Each family has a zero-argument core plus one- and two-argument overloads that close over
 * their arguments and delegate to the core. When a switch happens, the optional throttled log
 * action records the original user and the caller's stack trace, so unexpected impersonation can
 * be traced back to its call site.
 */
using System;
using System.Diagnostics;
using System.Runtime;
using System.Runtime.CompilerServices;
using System.Security.Principal;
using Brareza.DotNetLib.Constructs;

namespace Brareza.TaskManagement.Common.ClientTask.Communication
{
    internal static class NsIdentityContext
    {
        /// <summary>
        /// Passed as the error code with every impersonation log entry.
        /// </summary>
        private const int UnexpectedErrorCode = -2147418113;

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        [TargetedPatchingOptOut("Performance critical")]
        public static TResult EnsureExecutedAsNsAppIdentity<TResult>(Func<TResult> fn, ThrottledLogAction<string, Exception> logAction)
        {
            // Fast path: no impersonation and no log entry.
            if (NsUtilitiesImpersonate.IsCurrentUserServiceAccount)
            {
                return fn();
            }
            WindowsIdentity currentIdentity = WindowsIdentity.GetCurrent();
            string currentUserName = (currentIdentity == null ? "<unknown>" : currentIdentity.Name);
            TResult result;
            using (NsUtilitiesImpersonate.ImpersonateAsSvc())
            {
                // StackTrace(1) skips this method's frame so the trace starts at the caller; when
                // logAction is null, nothing is logged.
                logAction?.Execute($"Operation cannot be completed by current user [{currentUserName}], impersonated the Notification Server application user to complete operation:\r\n{new StackTrace(1)}", null, UnexpectedErrorCode);
                result = fn();
            }
            // The impersonation is disposed before returning, so the caller resumes under its
            // original identity.
            return result;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        [TargetedPatchingOptOut("Performance critical")]
        public static TResult EnsureExecutedAsNsAppIdentity<T1, TResult>(Func<T1, TResult> fn, T1 t1, ThrottledLogAction<string, Exception> logAction)
        {
            return EnsureExecutedAsNsAppIdentity(() =>
            {
                return fn(t1);
            }, logAction);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        [TargetedPatchingOptOut("Performance critical")]
        public static TResult EnsureExecutedAsNsAppIdentity<T1, T2, TResult>(Func<T1, T2, TResult> fn, T1 t1, T2 t2, ThrottledLogAction<string, Exception> logAction)
        {
            return EnsureExecutedAsNsAppIdentity(() =>
            {
                return fn(t1, t2);
            }, logAction);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        [TargetedPatchingOptOut("Performance critical")]
        public static TResult EnsureExecutedAsLocalSystemIdentity<TResult>(Func<TResult> fn, ThrottledLogAction<string, Exception> logAction)
        {
            using (var currentIdentity = WindowsIdentity.GetCurrent())
            {
                // Throws rather than logging an unnamed user, unlike the service-account path,
                // which falls back to "<unknown>".
                if (currentIdentity == null)
                {
                    throw new Exception("Failed to obtain current user identity.");
                }
                if (currentIdentity.IsSystem)
                {
                    return fn();
                }
                // Impersonating a zero token reverts the thread to the process identity, so this
                // reaches Local System only when the process itself runs as it; otherwise the
                // check below throws.
                using (var systemContext = WindowsIdentity.Impersonate(IntPtr.Zero))
                {
                    using (var currentIdentity2 = WindowsIdentity.GetCurrent())
                    {
                        if (!currentIdentity2.IsSystem)
                        {
                            throw new Exception("Failed to revert to Local System identity.");
                        }
                    }
                    logAction?.Execute($"Operation cannot be completed by current user [{currentIdentity.Name}], impersonated the Local System to complete operation:\r\n{new StackTrace(1)}", null, UnexpectedErrorCode);
                    // Returning inside the using disposes systemContext, restoring any previous
                    // impersonation after fn completes or throws.
                    return fn();
                }
            }
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        [TargetedPatchingOptOut("Performance critical")]
        public static TResult EnsureExecutedAsLocalSystemIdentity<T1, TResult>(Func<T1, TResult> fn, T1 t1, ThrottledLogAction<string, Exception> logAction)
        {
            return EnsureExecutedAsLocalSystemIdentity(() =>
            {
                return fn(t1);
            }, logAction);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        [TargetedPatchingOptOut("Performance critical")]
        public static TResult EnsureExecutedAsLocalSystemIdentity<T1, T2, TResult>(Func<T1, T2, TResult> fn, T1 t1, T2 t2, ThrottledLogAction<string, Exception> logAction)
        {
            return EnsureExecutedAsLocalSystemIdentity(() =>
            {
                return fn(t1, t2);
            }, logAction);
        }
    }
}
