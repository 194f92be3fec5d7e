/*
 * Exposes the notification server's service-account impersonation helpers through reflection,
 * resolving the type by name so no compile-time reference is needed. Each call invokes the member
 * again; the result is not cached here.
 */
using System;
using System.Reflection;
using System.Runtime;
using System.Runtime.CompilerServices;
using Brareza.DotNetLib.Constructs;

namespace Brareza.TaskManagement.Common.ClientTask.Communication
{
    internal static class NsUtilitiesImpersonate
    {
        private static readonly NsReflectedType NsType =
            new NsReflectedType("Brareza.NS.Utilities.Impersonate, Brareza");
        private static readonly NsReflectedMember NsImpersonateAsSvcMethod = new NsReflectedMember(NsType, "ImpersonateAsSvc", MemberTypes.Method, BindingFlags.Public | BindingFlags.Static);
        /// <summary>
        /// Reflected as a method, though this class exposes it as a property.
        /// </summary>
        private static readonly NsReflectedMember NsIsCurrentUserServiceAccount = new NsReflectedMember(NsType, "IsCurrentUserServiceAccount", MemberTypes.Method, BindingFlags.Public | BindingFlags.Static);

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        [TargetedPatchingOptOut("Performance critical")]
        public static IDisposable ImpersonateAsSvc()
        {
            // Callers in NsIdentityContext wrap the result in a using block, so it is disposed
            // when their work finishes.
            return NsImpersonateAsSvcMethod.CallMethod<IDisposable>(true, new object[0]);
        }

        public static bool IsCurrentUserServiceAccount
        {
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            [TargetedPatchingOptOut("Performance critical")]
            get
            {
                return NsIsCurrentUserServiceAccount.CallMethod<bool>(true, new object[0]);
            }
        }
    }
}
